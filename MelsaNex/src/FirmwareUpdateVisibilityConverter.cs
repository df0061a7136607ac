/*
 * Decides whether a firmware-update indicator is shown. The bound value, either a Printer or a
 * PrinterViewModel, yields a printer. The printer's firmware version list is compared element by
 * element with the newest version that a firmware provider reports for its model name. The
 * indicator is Visible only when a newest version exists and differs from the printer's version. A
 * missing printer, a missing printer version or a missing newest entry collapses it.
 */
using LorneDor;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace MelsaNex
{
    public class FirmwareUpdateVisibilityConverter: DependencyObject, IValueConverter
    {
        public PrinterViewModel Context
        {
            get { return (PrinterViewModel)GetValue(ContextProperty); }
            set { SetValue(ContextProperty, value); }
        }

        /// <summary>
        /// Registered so that Context can be a binding target; the class derives from
        /// DependencyObject to get GetValue and SetValue.
        /// </summary>
        public static readonly DependencyProperty ContextProperty =
            DependencyProperty.Register("Context", typeof(PrinterViewModel), typeof(FirmwareUpdateVisibilityConverter));

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Printer printer = null;
            if (value is Printer)
            {
                printer = (Printer)value;
            }
            // A view model supplies its SelectedPrinter; the two type tests exclude each other, so
            // at most one of them sets printer.
            if (value is PrinterViewModel)
            {
                printer = ((PrinterViewModel)value).SelectedPrinter;
            }
            
            if (printer == null || printer.firmware_version == null)
            {
                return Visibility.Collapsed;
            }
      
            var provider = FirmwareVersionProviderFactory.GetProvider(null, null);
            
            FirmwareVersion mostrecentfirmware = provider.GetMostRecentFirmwareInfo(GetManifestPrinterType(printer));

            // SequenceEqual compares the lists position by position. Installed [1,2,3] against
            // newest [1,2,3] collapses, while [1,2,4] or [1,2] shows the indicator, so any
            // difference counts, not only an older install.
            if (mostrecentfirmware != null && !mostrecentfirmware.manifest.version.SequenceEqual(printer.firmware_version))
            {
                return Visibility.Visible;
            }
            return Visibility.Collapsed;
        }

        /// <summary>
        /// Maps the printer type to the model name used for the manifest lookup; other types give
        /// an empty string. currentPrinter must not be null, which Convert checks before calling.
        /// </summary>
        public string GetManifestPrinterType(Printer currentPrinter)
        {
            if (currentPrinter.PrinterType == PrinterType.PrinterReplicatorDesktop)
            {
                return "Replicator";
            }
            else if (currentPrinter.PrinterType == PrinterType.PrinterReplicatorMini)
            {
                return "Replicator Mini";
            }
            else if (currentPrinter.PrinterType == PrinterType.PrinterReplicatorZ18)
            {
                return "Replicator Z18";
            }
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
