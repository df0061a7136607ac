/*
 * Inverts a bound boolean in both directions, and any value that is not a bool, including null,
 * converts to true rather than false.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace MelsaNex {
    public sealed class BooleanNegationConverter : IValueConverter{
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture){
            return !(value is bool) || !((bool)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture){
            return !(value is bool) || !((bool)value);
        }
    }
}
