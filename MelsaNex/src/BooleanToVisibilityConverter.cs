/*
 * Maps true to Visible and anything else, including null or a non-bool, to Collapsed.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace MelsaNex {
    public sealed class BooleanToVisibilityConverter : IValueConverter{
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture){
            return (value is bool && ((bool)value)) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture){
            // The reverse mapping gives true only for Visible, so both Hidden and Collapsed
            // convert back to false.
            return (value is Visibility && ((Visibility)value) == Visibility.Visible);
        }
    }
}
