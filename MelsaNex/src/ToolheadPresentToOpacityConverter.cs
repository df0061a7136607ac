/*
 * Dims an element to opacity 0.3 when a toolhead is absent and shows it at 1.0 when present. It
 * reads tool_present from a Printer's first extruder or from an Extruder, or takes a bool
 * directly.
 */
using LorneDor;
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace MelsaNex
{
    class ToolheadPresentToOpacityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var tn_False = 0.3;
            var tn_True = 1.0;
            bool active = false;

            Printer printer = value as Printer;
            Extruder toolhead = value as Extruder;

            // Only the first extruder counts; a printer with no extruders leaves active false.
            if (printer != null && printer.toolheads.extruder.Count > 0)
            {
                toolhead = printer.toolheads.extruder.First();
            }

            if (toolhead != null)
            {
                active = toolhead.tool_present;
            }

            if (value is bool)
            {
                active = (bool)value;
            }

            // Returns a double so the result can bind to Opacity; null or unrecognised input gives
            // 0.3.
            return active ? tn_True : tn_False;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
