/*
 * Shows elapsed print time as hh:mm:ss, taken from a Printer's current process, a Process, or an
 * int count of seconds.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using LorneDor;

namespace MelsaNex {
	public class ElapsedTimeConverter : IValueConverter{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture){
			var timeFormatString = "{0:00}:{1:00}:{2:00}";
			var defaultTime = "--:--:--";

			int? seconds = null;

			var printer = value as Printer;
			var process = value as Process;
			if (printer?.current_process != null){
				process = printer.current_process;
			}

			if (process != null){
				seconds = process.elapsed_time;
			}

			if (value is int){
				seconds = (int) value;
			}
			// Zero, negative or missing time shows --:--:--. For example, 3725 seconds gives
			// 01:02:05, and hours do not wrap at 24.
			if (seconds.HasValue && seconds > 0){
				return string.Format(timeFormatString, seconds / 3600, (seconds / 60) % 60, seconds % 60);
			}

			return defaultTime;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture){
			throw new NotSupportedException();
		}
	}
}
