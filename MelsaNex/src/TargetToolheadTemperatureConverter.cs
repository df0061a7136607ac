/*
 * Formats a target temperature for a WPF binding. The input is resolved to an Extruder, either
 * directly or as a Printer's first extruder, and its target_temperature is read. A boxed int is
 * formatted as it is. Conversion runs one way only.
 */
using LorneDor;
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace MelsaNex
{
    /// <summary>
    /// Shows the first extruder's target temperature, e.g. 215 gives "215 ° c".
    /// </summary>
    public class TargetToolheadTemperatureConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var tn_Format = "{0} ° c";
            // Null or unknown input gives "0 ° c" rather than an empty string.
            int output = 0;

            Printer printer = value as Printer;
            Extruder toolhead = value as Extruder;

            // Checking Count first stops First() throwing when a printer has no extruders; such a
            // printer leaves toolhead null.
            if (printer != null && printer.toolheads.extruder.Count > 0)
            {
                toolhead = printer.toolheads.extruder.First();
            }

            if (toolhead != null)
            {
                output = toolhead.target_temperature;
            }

            // A bare int replaces any earlier value, so 0 gives "0 ° c".
            if (value is int)
            {
                output = (int)value;
            }
                        
            return string.Format(tn_Format, output);
        }

        /// <summary>
        /// Throwing here means bindings using this converter must be one-way.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
