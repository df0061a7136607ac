/*
 * Shows an element only when the bound error code is positive. The hard cast means null or non-int
 * values throw instead of collapsing.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace MelsaNex {
	class ErrorCodeToVisibilityConverter : IValueConverter {
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture){
			return (int) value > 0 ? Visibility.Visible : Visibility.Collapsed;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture){
			throw new NotSupportedException();
		}
	}
}
