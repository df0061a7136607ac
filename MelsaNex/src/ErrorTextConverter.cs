/*
 * Turns a printer Error or a raw int code into display text such as "name (code)", looking the
 * name up in the JSON error tables. The format string and the fallback name are dependency
 * properties that XAML can override.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using LorneDor;

namespace MelsaNex {
	public class ErrorTextConverter : DependencyObject, IValueConverter {
		public static readonly DependencyProperty ContextProperty = DependencyProperty.Register
			("Context", typeof (PrinterViewModel), typeof (ErrorTextConverter), new PropertyMetadata(null));

		public static readonly DependencyProperty ErrorFormatProperty = DependencyProperty.Register
			("ErrorFormat", typeof (string), typeof (ErrorTextConverter), new PropertyMetadata(null));

		public static readonly DependencyProperty DefaultErrorTextProperty = DependencyProperty.Register
			("DefaultErrorText", typeof (string), typeof (ErrorTextConverter), new PropertyMetadata(null));

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture){
			
				var format = ErrorFormat ?? "{0} ({1})";
				var defaultText = DefaultErrorText ?? "Unknown Error";
				int errorCode = 0;
				var printerError = value as Error;
				if (printerError != null){
					errorCode = printerError.code;
				}

				if (value is int){
					errorCode = (int) value;
				}

				// Code 0 means no error, so it yields an empty string and skips the lookup
				// entirely.
				if (errorCode == 0) return "";
				// A fresh provider is created and loaded on every conversion. Its Load contains no
				// await, so it finishes synchronously and the tables are ready for the next line.
				var eProvider = ErrorProviderFactory.GetProvider();
				eProvider.Load();
				// A code found in neither table uses the fallback, so with the defaults 42 renders
				// as "Unknown Error (42)".
				var error = (eProvider.GetMachineErrorText(errorCode) ?? defaultText);
				return string.Format(format, error, errorCode);
		}


		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture){
			throw new NotSupportedException();
		}

		public PrinterViewModel Context {
			get { return (PrinterViewModel) GetValue(ContextProperty); }
			set { SetValue(ContextProperty, value); }
		}

		public string ErrorFormat {
			get { return (string) GetValue(ErrorFormatProperty); }
			set { SetValue(ErrorFormatProperty, value); }
		}

		public string DefaultErrorText {
			get { return (string) GetValue(DefaultErrorTextProperty); }
			set { SetValue(DefaultErrorTextProperty, value); }
		}
	}
}
