/*
 * Formats the filament mass of a print as grams with two decimals, taken from a Printer, a
 * Process, or a double.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using LorneDor;

namespace MelsaNex {
	class FilamentGramsToTextConverter : IValueConverter {
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture){
			var appendText = "{0:0.00} g";
			double grams = 0;
			var printer = value as Printer;
			var process = value as Process;
			// A Printer is used only when it has at least one extruder; otherwise the result stays
			// "0.00 g".
			if (printer != null && printer.toolheads.extruder.Count > 0){
				process = printer.current_process;
			}

			if (process != null){
				grams = process.extrusion_mass_a_grams;
			}

			if (value is double){
				grams = (double) value;
			}

			return string.Format(appendText, grams);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture){
			throw new NotSupportedException();
		}
	}
}
