/*
 * Shows progress as a percent string such as "42%". The progress comes from a printer's current
 * process, or from a Process or int given directly. Zero, negative, missing or null progress
 * yields an empty string.
 */
using LorneDor;
using System;
using System.Globalization;
using System.Windows.Data;

namespace MelsaNex
{
    public class PercentProgressConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var tn_Format = "{0}%";
            string output = "";

            int? percent = null;
            Printer printer = value as Printer;
            LorneDor.Process process = value as LorneDor.Process;

            if (printer != null && printer.current_process != null)
            {
                process = printer.current_process;
            }

            if (process != null)
            {
                percent = process.progress;
            }

            // A raw int is used as the percent directly, since none of the object casts above
            // match it.
            if(value is int)
            {
                percent = (int)value;
            }

            if (percent.HasValue)
            {
                // Zero is left blank as well, so a process at 0 shows nothing rather than "0%"; 42
                // formats through "{0}%" to "42%".
                if (percent > 0)
                {
                    output = String.Format(tn_Format, percent);
                }
            }

            return output;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
