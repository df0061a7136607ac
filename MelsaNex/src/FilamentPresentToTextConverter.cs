/*
 * Turns a printer, an extruder or a bool into the text "Present" or "Not Present" for WPF
 * bindings, reading filament_presence from the extruder; ConvertBack throws, so the binding can
 * only be one-way.
 */
using LorneDor;
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace MelsaNex
{
    class FilamentPresentToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var tn_Present = "Present";
            var tn_NotPresent = "Not Present";
            bool active = false;
            Printer printer = value as Printer;
            Extruder toolhead = value as Extruder;

            // A printer with at least one extruder uses only the first one; a printer with no
            // extruders leaves active false, so it reads "Not Present".
            if (printer != null && printer.toolheads.extruder.Count > 0)
            {
                toolhead = printer.toolheads.extruder.First();
            }

            if (toolhead != null)
            {
                active = toolhead.filament_presence;
            }

            if (value is bool)
            {
                active = (bool)value;
            }

            // Null or unrecognised input falls through with active still false and gives "Not
            // Present".
            if (!active)
            {
                return tn_NotPresent;
            }

            return tn_Present;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
