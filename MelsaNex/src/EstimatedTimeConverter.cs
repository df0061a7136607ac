/*
 * Shows the estimated print duration as hh:mm:ss, taken from a Printer's current process, a
 * Process, or a double count of seconds.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using LorneDor;

namespace MelsaNex {
	public class EstimatedTimeConverter : IValueConverter{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture){
			var timeFormatString = "{0:00}:{1:00}:{2:00}";
			var defaultTime = "--:--:--";

			double? seconds = null;

			var printer = value as Printer;
			var process = value as Process;
			if (printer?.current_process != null){
				process = printer.current_process;
			}

			if (process != null){
				seconds = process.time_estimation;
			}

			if (value is double){
				seconds = (double) value;
			}
			if (seconds.HasValue && seconds > 0){
				// Fractions are truncated before splitting, so 59.9 shows 00:00:59 and 3600.5
				// shows 01:00:00. Values at or below zero show --:--:--.
				var totalSeconds = (long) seconds.Value;
				return string.Format(timeFormatString, totalSeconds / 3600, (totalSeconds / 60) % 60, totalSeconds % 60);
			}

			return defaultTime;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture){
			throw new NotSupportedException();
		}
	}
}
