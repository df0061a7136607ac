/*
 * Turns a boolean into one of two labels, both of which XAML can set through dependency
 * properties. Deriving from DependencyObject is what allows those labels to be bound or set as
 * attributes on the converter resource.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace MelsaNex {
    class BotsConnectedToTextConverter : DependencyObject, IValueConverter{
        /// <summary>
        /// Defaults to null so that Convert falls back to its built-in text.
        /// </summary>
        public static readonly DependencyProperty PrintersConnectedTextProperty = DependencyProperty.Register
            ("PrintersConnectedText", typeof (string), typeof (BotsConnectedToTextConverter),
                new PropertyMetadata(null));

        /// <summary>
        /// Also null by default, which Convert replaces with its own fallback label.
        /// </summary>
        public static readonly DependencyProperty NoPrintersConnectedTextProperty = DependencyProperty.Register
            ("NoPrintersConnectedText", typeof (string), typeof (BotsConnectedToTextConverter),
                new PropertyMetadata(null));

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture){
            var connectedText = PrintersConnectedText ?? "Connected Printers";
            var notConnectedText = NoPrintersConnectedText ?? "No Printers Connected";

            // This is a hard cast, so null or a non-bool value throws instead of selecting the
            // no-printers text.
            return (bool) value ? connectedText : notConnectedText;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture){
            // The conversion is one-way only.
            throw new NotSupportedException();
        }

        public string PrintersConnectedText {
            get { return (string) GetValue(PrintersConnectedTextProperty); }
            set { SetValue(PrintersConnectedTextProperty, value); }
        }

        public string NoPrintersConnectedText {
            get { return (string) GetValue(NoPrintersConnectedTextProperty); }
            set { SetValue(NoPrintersConnectedTextProperty, value); }
        }
    }
}
