using System;
using System.Globalization;
using System.Windows.Data;

namespace AlveRo.Gui {

    /// <summary>
    /// True gives 1.0; false gives 0.5, or the parameter when it is a boxed double, e.g. false with
    /// parameter 0.3 gives 0.3.
    /// </summary>
    public class BoolToOpacityConverter : IValueConverter {
        private const double defaultEnabledOpacity = 1.0;

        /// <summary>
        /// Provides a singleton instance of the converter.
        /// </summary>
        public static readonly BoolToOpacityConverter Instance = new BoolToOpacityConverter();

        /// <summary>
        /// Converts a boolean to an opacity value.
        /// This method accepts boolean and <see cref="string"/> values and
        /// ignores the <c>culture</c> parameter.
        /// </summary>
        /// <param name="value">
        /// <para>
        /// The value to convert. This can be a boolean or a <see cref="string"/>.
        /// </para>
        /// <para>
        /// If the value is <c>true</c>, 1.0 will be returned;
        /// otherwise, 0.5 (semi-transparent).
        /// </para>
        /// </param>
        /// <param name="targetType">
        /// The type of the target property. This is unused and can be <c>null</c>.
        /// </param>
        /// <param name="parameter">
        /// <para>
        /// This parameter is optional but useful, it allows to specify
        /// an alternative <see cref="double"/> value instead of the default one when false.
        /// </para>
        /// <para>
        /// When it is a <see cref="string"/>, you must convert yourself to the required type.
        /// </para>
        /// </param>
        /// <param name="culture">
        /// Ignored in this implementation.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// Exception when value is neither a boolean nor a string;
        /// </exception>
        /// <returns>
        /// <para>
        /// A <see cref="double"/> value representing opacity.
        /// </para>
        /// <para>
        /// If <c>value</c> is <c>true</c> or a string that parses to <c>true</c>, this method returns 1.0;
        /// otherwise, the parameter value or 0.5.
        /// </para>
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            object result = defaultEnabledOpacity;
            double falseValue; // Get false alternative when parameter is not null.

            // Only bool or string values are accepted; any other value, null included, throws. A
            // parameter written as text in XAML arrives as a string, not a double, so 0.5 applies.
            if (value is bool) {
                // Culture does not apply to <see cref="bool"/> value.

                // Get alternative opacity from parameter.
                falseValue = parameter is double ? (double)parameter : 0.5;

                bool boolValue = (bool)value;
                
                result = boolValue ? defaultEnabledOpacity : falseValue;
            } else if (value is string) {
                // Parsing value from convertible string.
                string input = (value as string);

                // TryParse accepts any letter case; a string that does not parse is treated as
                // false.
                if (bool.TryParse(input, out bool convertedValue)) {
                    // Parsing is successfully done.
                    falseValue = parameter is double ? (double)parameter : 0.5;
                    
                    result = convertedValue ? defaultEnabledOpacity : falseValue;
                } else {
                    // Too bad.
                    result = parameter is double ? (double)parameter : 0.5;
                }
            } else {
                // Invlaid argument exception.
                throw new ArgumentNullException();
            }
        
            return result;
        }

        /// <summary>
        /// Converts an opacity value to a boolean value.
        /// </summary>
        /// <param name="value">
        /// <para>
        /// A value of <see cref="double"/>.
        /// </para>
        /// <para>
        /// If value is <see cref="double"/>, this returns
        /// <c>true</c> if the value is 1.0;
        /// <c>false</c> otherwise.
        /// </para>
        /// </param>
        /// <param name="targetType">
        /// The type of the target property. This is unused and can be <c>null</c>.
        /// </param>
        /// <param name="parameter">
        /// Ignored in this implementation.
        /// </param>
        /// <param name="culture">
        /// Ignored in this implementation.
        /// </param>
        /// <returns>
        /// <para>
        /// A boolean value.
        /// </para>
        /// <para>
        /// If <c>value</c> is <see cref="double"/>, this method returns the value that
        /// represents: <c>true</c> on 1.0,
        /// <c>false</c> on any other value.
        /// </para>
        /// </returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            bool convertedValue = true;
            
            if (value is double doubleVal) {
                // The comparison is exact: only 1.0 maps back to true, so 0.999 gives false. Input
                // that is not a double, null included, gives true.
                convertedValue = doubleVal == defaultEnabledOpacity;
            }

            return convertedValue;
        }
    }
}
