/*
 * Shows whether a tool is fitted, for a WPF binding. The input is resolved to an Extruder, either
 * directly or as a Printer's first extruder, and its tool_present flag is read; a boxed bool
 * replaces that flag. The result is one of two fixed strings, and converting back throws.
 */
using LorneDor;
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace MelsaNex
{
    /// <summary>
    /// Turns the first extruder's tool_present flag into display text; a plain bool overrides it.
    /// </summary>
    class ToolheadPresentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var tn_Present = "Present";
            var tn_NotPresent = "Not Present";
            bool active = false;

            Printer printer = value as Printer;
            Extruder toolhead = value as Extruder;

            // Checking Count first stops First() throwing on an empty extruder list; extruders
            // after the first are never read.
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

            // Null or unrecognised input falls through to "Not Present".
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
