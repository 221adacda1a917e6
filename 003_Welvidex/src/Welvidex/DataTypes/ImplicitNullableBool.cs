namespace Welvidex.DataTypes
{
    /// <summary>
    /// A nullable bool that converts implicitly to bool, falling back to DefaultValue when it has
    /// no value.
    /// </summary>
    public struct ImplicitNullableBool
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of <see cref="ImplicitNullableBool"/> struct.
        /// </summary>
        /// <param name="nullableBool">The nullable bool.</param>
        public ImplicitNullableBool(bool? nullableBool) : this()
        {
            this.nullableBool = nullableBool;
        }

        /// <summary>
        /// Initializes a new instance of <see cref="ImplicitNullableBool"/> struct.
        /// </summary>
        /// <param name="boolValue">bool value</param>
        public ImplicitNullableBool(bool boolValue) : this()
        {
            nullableBool = boolValue;
        }
        #endregion

        #region Public fields
        /// <summary>
        /// The nullable bool
        /// </summary>
        public bool? nullableBool;

        /// <summary>
        /// This field is false unless DefaultValue is set. Every constructor and conversion starts
        /// it at false through this().
        /// </summary>
        private bool bDefaultValue;
        #endregion

        #region Implicit type conversions
        public static implicit operator bool(ImplicitNullableBool implicitNullableBool)
        {
            // A null value yields DefaultValue. Because conversions build a new struct, a value
            // made from bool? always falls back to false.
            return implicitNullableBool.nullableBool ?? implicitNullableBool.DefaultValue;
        }

        public static implicit operator bool?(ImplicitNullableBool implicitNullableBool)
        {
            // The null state is kept here and DefaultValue is ignored.
            return implicitNullableBool.nullableBool;
        }

        public static implicit operator ImplicitNullableBool(bool? nullableBool)
        {
            return new ImplicitNullableBool(nullableBool);
        }

        public static implicit operator ImplicitNullableBool(bool boolValue)
        {
            return new ImplicitNullableBool(boolValue);
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Determines if a value exists
        /// </summary>
        public bool HasValue { get { return nullableBool.HasValue; } }
        /// <summary>
        /// The nullable value
        /// </summary>
        public bool Value { get { return nullableBool.Value; } }
        /// <summary>
        /// The default value, if a <see cref="ImplicitNullableBool"/> has no value.
        /// </summary>
        public bool DefaultValue
        {
            get { return bDefaultValue; }
            set { bDefaultValue = value; }
        }
        #endregion

        #region Public methods
        public override string ToString()
        {
            // Prints the stored value when there is one and the default otherwise, so a null value
            // with default true prints "True".
            return (nullableBool.HasValue ? nullableBool : DefaultValue).ToString();
        }
        #endregion
    }
}
