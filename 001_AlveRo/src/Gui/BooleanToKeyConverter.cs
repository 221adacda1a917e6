using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace AlveRo.Gui {
    /// <summary>
    /// Returns the parameter as a Key while the bound value is true; otherwise returns FalseKey.
    /// </summary>
    public class BooleanToKeyConverter : IValueConverter {

        /// <summary>
        /// Gets or sets the returned value when the given value cannot
        /// match the parameter to give a <see cref="Key"/> value.
        /// By default, the value is <see cref="Key.None"/>.
        /// </summary>
        public Key FalseKey { get; set; } = Key.None;

        /// <summary>
        /// Converts a boolean value to the <see cref="Key"/> value given by the parameter.
        /// </summary>
        /// <param name="value">
        /// A value of <see cref="bool"/>.
        /// </param>
        /// <param name="targetType">
        /// The type of the target property. This is unused and can be <c>null</c>.
        /// </param>
        /// <param name="parameter">
        /// A <see cref="Key"/> type or a string value that represents the <see cref="Key"/> value.
        /// </param>
        /// <param name="culture">
        /// Ignored in this implementation.
        /// </param>
        /// <returns>
        /// <para>
        /// A <see cref="Key"/> value.
        /// </para>
        /// <para>
        /// When the <paramref name="value"/> is not <see cref="bool"/>,
        /// <c>false</c>, or if <paramref name="parameter"/> is <c>null</c> /
        /// <see cref="DependencyProperty.UnsetValue"/> or a non convertible string to a <see cref="Key"/>,
        /// it will return <see cref="BooleanToKeyConverter.FalseKey"/>.
        /// </para>
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // Valid values to accept to continue.
            if (value is bool boolval && boolval) {
                // Valid parameter values.
                if (parameter != null && parameter != DependencyProperty.UnsetValue) {
                    // Key value.
                    if (parameter is Key key) {
                        // A Key parameter, for example one supplied through x:Static, is returned
                        // unchanged.
                        return key;
                    }

                    // String value.
                    if (Enum.TryParse(parameter.ToString(), out Key keyValue)) {
                        // Parsing is case-sensitive and works on the parameter's ToString(), so
                        // "F5" gives Key.F5 but "f5" falls through; a numeric string parses to
                        // that value even when no member has it.
                        return keyValue;
                    }
                }
            }

            // Reached for a false, null or non-bool value, a null or unset parameter, or text that
            // names no Key.
            return FalseKey;
        }

        /// <summary>
        /// Back conversion is not supported.
        /// </summary>
        /// <param name="value">
        /// The value that is produced by the binding target.
        /// </param>
        /// <param name="targetType">
        /// The type to convert to.
        /// </param>
        /// <param name="parameter">
        /// The converter parameter to use.
        /// </param>
        /// <param name="culture">
        /// The culture to use in the converter.
        /// </param>
        /// <returns>
        /// Never returns.
        /// </returns>
        /// <exception cref="NotSupportedException"/>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            // One-way only; a TwoWay binding through this converter throws when the target updates
            // the source.
            throw new NotSupportedException();
        }
    }
}
