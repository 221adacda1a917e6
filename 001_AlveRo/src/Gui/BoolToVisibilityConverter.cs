using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace AlveRo.Gui {
    
    /// <summary>
    /// Maps true to Visible and false to Collapsed, or to the Visibility given as parameter; e.g.
    /// false with parameter Hidden gives Hidden.
    /// </summary>
    public class BoolToVisibilityConverter : IValueConverter {

        /// <summary>
        /// Shared instance usable without declaring a resource; the converter keeps no state, so
        /// one instance serves every binding.
        /// </summary>
        public static readonly BoolToVisibilityConverter Instance = new BoolToVisibilityConverter();

        /// <summary>
        /// Converts a boolean to a <see cref="Visibility"/>.
        /// This method accepts boolean and <see cref="string"/> values and
        /// ignores the <c>culture</c> parameter.
        /// </summary>
        /// <param name="value">
        /// <para>
        /// The value to convert. This can be a boolean or a <see cref="string"/>.
        /// </para>
        /// <para>
        /// If the value is <see cref="bool"/> and the <c>false</c> value, <see cref="Visibility.Collapsed"/>
        /// will be returned; otherwise, <see cref="Visibility.Visible"/>.
        /// </para>
        /// </param>
        /// <param name="targetType">
        /// The type of the target property. This is unused and can be <c>null</c>.
        /// </param>
        /// <param name="parameter">
        /// <para>
        /// This parameter is optional but useful when the false value
        /// should be <see cref="Visibility.Hidden"/> rather than <see cref="Visibility.Collapsed"/>.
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
        /// A <see cref="Visibility"/> value.
        /// </para>
        /// <para>
        /// If <c>value</c> is <c>true</c> or a string that parses to <c>true</c>, this method returns <see cref="Visibility.Visible"/>;
        /// otherwise, the <see cref="Visibility"/> given as parameter or <see cref="Visibility.Collapsed"/>.
        /// </para>
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            Visibility result = Visibility.Visible;
            Visibility falseValue; // Get false alternative when parameter is not null.

            // Only bool and string values are accepted; any other value, null included, throws.
            if (value is bool) {
                // Culture does not apply to <see cref="bool"/> value.

                // Get alternative visibility from parameter.
                falseValue = parameter is Visibility ? (Visibility)parameter : Visibility.Collapsed;

                bool boolValue = (bool)value;

                result = boolValue ? Visibility.Visible : falseValue;
            } else if (value is string) {
                // Parsing value from convertible string.
                string input = (value as string);

                // TryParse ignores letter case and surrounding whitespace, so " TRUE " gives
                // Visible; culture plays no part, and a string that does not parse is treated as
                // false.
                if (bool.TryParse(input, out bool convertedValue)) {
                    // Parsing is successfully done.
                    falseValue = parameter is Visibility ? (Visibility)parameter : Visibility.Collapsed;

                    result = convertedValue ? Visibility.Visible : falseValue;
                } else {
                    // Too bad.
                    result = parameter is Visibility ? (Visibility)parameter : Visibility.Collapsed;
                }
            } else {
                // Invlaid argument exception.
                throw new ArgumentNullException();
            }
        
            return result;
        }

        /// <summary>
        /// Converts a <see cref="Visibility"/> value to a boolean value.
        /// </summary>
        /// <param name="value">
        /// <para>
        /// A value of <see cref="Visibility"/>.
        /// </para>
        /// <para>
        /// If value is <see cref="Visibility"/>, this returns
        /// <c>true</c> if the value is <see cref="Visibility.Visible"/>;
        /// <c>false</c> when <see cref="Visibility.Hidden"/> or <see cref="Visibility.Collapsed"/>.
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
        /// If <c>value</c> is <see cref="Visibility"/>, this method returns the value that
        /// represents: <c>true</c> on <see cref="Visibility.Visible"/>,
        /// <c>false</c> on <see cref="Visibility.Hidden"/> and <see cref="Visibility.Collapsed"/>.
        /// </para>
        /// </returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            // Any value that is not a Visibility, null included, converts back to true.
            bool convertedValue = true;
            
            if (value is Visibility visibility) {
                // Hidden and Collapsed both give false, so the round trip does not keep which one
                // the parameter chose.
                convertedValue = visibility == Visibility.Visible;
            }

            return convertedValue;
        }
    }
}
