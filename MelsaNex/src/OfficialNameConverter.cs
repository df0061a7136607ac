/*
 * Maps a printer model to its display name, taking the model from a Printer or parsing it from a
 * string holding a PrinterType member name. Anything that matches no known model gives "Unknown".
 */
using LorneDor;
using System;
using System.Globalization;
using System.Windows.Data;

namespace MelsaNex
{
    public class OfficialNameConverter : IValueConverter
    {
        public object Convert(object value ,Type targetType, object parameter,CultureInfo culture)
        {
            var tn_Withdesktop = "Replicator";
            var tn_Mini = "Replicator Mini";
            var tn_Z18 = "Replicator Z18";
            var tn_Unknown = "Unknown";

            Printer printer = value as Printer;
            PrinterType type = PrinterType.PrinterUnknown;


            if (printer != null)
            {
                type = printer.PrinterType;
            }

            // On failure TryParse writes default(PrinterType), the value zero, rather than
            // PrinterUnknown. For example, "PrinterReplicatorMini" gives "Replicator Mini", and
            // the matching is case-sensitive.
            if(value is string)
            {
                Enum.TryParse<PrinterType>((string)value,out type);
            }

            // These display names match the manifest names returned by GetManifestPrinterType in
            // FirmwareUpdateVisibilityConverter.
            if (type == PrinterType.PrinterReplicatorDesktop)
            {
                return tn_Withdesktop;
            }


            if (type == PrinterType.PrinterReplicatorMini)
            {
                return tn_Mini;
            }

            if (type == PrinterType.PrinterReplicatorZ18)
            {
                return tn_Z18;
            }

            return tn_Unknown;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
