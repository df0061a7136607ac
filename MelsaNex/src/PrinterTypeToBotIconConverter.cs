/*
 * Picks a bot icon bitmap from the application's pack resources for a printer model. The model
 * comes from a Printer, a PrinterType or a string naming a PrinterType member. Z18 and Mini get
 * their own icons, and every other type, including unrecognised input, gets the Replicator icon.
 */
using LorneDor;
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace MelsaNex
{
    class PrinterTypeToBotIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Printer printer = value as Printer;
            PrinterType type = PrinterType.PrinterUnknown;


            // The default icon, which is kept unless one of the Z18 or Mini checks below matches.
            Uri output = new Uri("pack://application:,,,/images/icon_printer_replicator.png");

            if (printer != null)
            {
                type = printer.PrinterType;
            }

            if (value is string)
            {
                // If parsing fails, type becomes default(PrinterType), which falls through to the
                // default icon unless that value is Z18 or Mini.
                Enum.TryParse<PrinterType>((string)value, out type);
            }

            if (value is PrinterType)
            {
                type = (PrinterType)value;
            }

            if (type == PrinterType.PrinterReplicatorZ18)
            {
                output = new Uri("pack://application:,,,/images/icon_printer_z18.png");
            }

            if (type == PrinterType.PrinterReplicatorMini)
            {
                output = new Uri("pack://application:,,,/images/icon_printer_mini.png");
            }

            // A new BitmapImage is built on every call, loading the chosen pack URI.
            return new BitmapImage(output);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
