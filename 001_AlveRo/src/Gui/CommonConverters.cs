using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace AlveRo.Gui {
    /// <summary>
    /// Opposite of BoolToVisibilityConverter: true gives Collapsed and false gives Visible.
    /// </summary>
    public class ReversedBoolToVisibilityConverter: IValueConverter {

        /// <summary>
        /// Converts a <see cref="bool"/> to a <see cref="Visibility"/>.
        /// This method accepts boolean and <see cref="string"/> values and
        /// ignores the <c>culture</c> parameter.
        /// </summary>
        /// <param name="value">
        /// <para>
        /// A boolean value.
        /// </para>
        /// <para> 
        /// If value is boolean, this method returns <see cref="Visibility.Collapsed"/> on <c>true</c> 
        /// or <see cref="Visibility.Visible"/> on <c>false</c>.
        /// </para>
        /// </param>
        /// <param name="targetType">
        /// The type of the target property. This is unused and can be <c>null</c>.
        /// </param>
        /// <param name="parameter">
        /// An optional <see cref="Visibility"/> used for the <c>false</c> value before it is reversed.
        /// </param>
        /// <param name="culture">
        /// Ignored in this implementation.
        /// </param>
        /// <returns>
        /// A <see cref="Visibility" /> value.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            Visibility result = Visibility.Visible;
            Visibility falseValue; // Get false alternative when parameter is not null.
            
            // Same acceptance as BoolToVisibilityConverter: only bool or string, anything else
            // including null throws, and an unparsable string counts as false.
            if (value is bool boolVal) {
                // Culture does not apply to <see cref="bool"/> value.

                // Get alternative visibility from parameter.
                falseValue = parameter is Visibility ? (Visibility)parameter : Visibility.Collapsed;

                result = boolVal ? Visibility.Visible : falseValue;
            } else if (value is string strVal) {
                // Parsing value from convertible string.
                if (bool.TryParse(strVal, out bool convertedValue)) {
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

            // Inversion happens last, so any non-Visible intermediate becomes Visible; e.g. false
            // with parameter Hidden yields Hidden, then Visible.
            return result == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Converts the <see cref="Visibility"/> to <see cref="bool"/> value.
        /// </summary>
        /// <param name="value">
        /// A <see cref="Visibility"/> to convert.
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
        /// A <see cref="bool"/> value or <c>true</c> when the given value was not
        /// <see cref="Visibility"/>.
        /// </returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            // A value that is not a Visibility, null included, gives true; Collapsed gives true,
            // while Visible and Hidden give false.
            return value is not Visibility visibility || visibility == Visibility.Collapsed;
        }
    }

    /// <summary>
    /// Converts a boolean value and inverses it.
    /// </summary>
    public class InverseBooleanConverter : IValueConverter {
        /// <summary>
        /// Input that is not a bool, null included, yields false in both directions.
        /// </summary>
        public object Convert(object value, Type type, object parameter, CultureInfo culture) {
            if (value is bool boolValue) return !boolValue;
            return false;
        }

        public object ConvertBack(object value, Type type, object parameter, CultureInfo culture) {
            if (value is bool boolValue) return !boolValue;
            return false;
        }
    }

    /// <summary>
    /// Converts a visibility value and inverses it.
    /// </summary>
    public class InverseVisibilityConverter : IValueConverter {
        public object Convert(object value, Type type, object parameter, CultureInfo culture) {
	        // Visible becomes Collapsed, Hidden and Collapsed become Visible, and anything else
	        // gives Collapsed; applied twice, Hidden ends as Collapsed.
	        if (value is Visibility visibilityValue && visibilityValue != Visibility.Visible) return Visibility.Visible;
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type type, object parameter, CultureInfo culture) {
            if (value is Visibility visibilityValue && visibilityValue != Visibility.Visible) return Visibility.Visible;
            return Visibility.Collapsed;
        }
    }
}
