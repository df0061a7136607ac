/*
 * Formats a toolhead temperature for display from a Printer, an Extruder or a plain int. The
 * format string can be overridden from XAML through a dependency property.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using LorneDor;

namespace MelsaNex {
    public class CurrentToolheadTemperatureConverter : DependencyObject, IValueConverter{
        public static readonly DependencyProperty TemperatureFormatProperty = DependencyProperty.Register
            ("TemperatureFormat", typeof(string), typeof(CurrentToolheadTemperatureConverter),
                new PropertyMetadata(null));

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture){
            var appendText = TemperatureFormat ?? "{0} ° c";
            var temperature = 0;
            var printer = value as Printer;
            var toolhead = value as Extruder;
            // For a Printer, only the first extruder is read, and a printer with no extruders
            // leaves the temperature at 0.
            if (printer != null && printer.toolheads.extruder.Count > 0){
                toolhead = printer.toolheads.extruder.First();
            }

            if (toolhead != null){
                temperature = toolhead.current_temperature;
            }

            // An int is taken as the temperature itself, while null or any other type falls
            // through to 0.
            if (value is int){
                temperature = (int) value;
            }

            // With the default format, 215 renders as "215 ° c", and a custom format must use the
            // {0} placeholder.
            return string.Format(appendText, temperature);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture){
            throw new NotSupportedException();
        }

        public string TemperatureFormat {
            get { return (string) GetValue(TemperatureFormatProperty); }
            set { SetValue(TemperatureFormatProperty, value); }
        }
    }
}
