/*
 * Formats a firmware version as dot-separated text, for example [1, 5, 2] becomes "1.5.2". The
 * version comes either from a Printer or directly from a List<int>.
 */
using LorneDor;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace MelsaNex
{
    public class FirmwareVersionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Starts empty so that a null, unknown or versionless input yields an empty string
            // instead of failing in Select.
            List<int> versionArray = new List<int>(); 
            Printer printer = value as Printer;
            if(printer != null && printer.firmware_version != null)
            {
                versionArray = printer.firmware_version;
            }

            if(value is List<int>)
            {
                versionArray = value as List<int>;
            }

            // An empty list joins to "", and a single element such as [7] gives "7" with no dot.
            return String.Join(".",versionArray.Select(x => x.ToString()).ToArray());
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
