/*
 * Code-behind for the printer detail view: each button click casts the DataContext to
 * PrinterViewModel and forwards the action to one of its operations.
 */
using System.Windows;
using System.Windows.Controls;

namespace MelsaNex
{
    /// <summary>
    /// Interaction logic for BotDetail.xaml
    /// </summary>
    public partial class BotDetail : UserControl
    {
        public BotDetail(){
            InitializeComponent();
        }

        private void BtnUpdateFirmware_OnClick(object sender, RoutedEventArgs e){
            // This cast throws if the DataContext is anything other than a PrinterViewModel, so
            // the view must be hosted with that context.
            var context = (PrinterViewModel)DataContext;
            context.UpdateSelectedPrinterFirmware(true);
        }

        private void BtnBack_OnClick(object sender, RoutedEventArgs e){
            var context = (PrinterViewModel) DataContext;
            // The back action works by clearing the selection rather than by navigating.
            context.SelectedPrinter = null;
        }

        private void BtnDismissPrinterError_OnClick(object sender, RoutedEventArgs e){
            var context = (PrinterViewModel) DataContext;
            context.DismissSelectedPrinterError();
        }

        private void BtnAttachExtruder_OnClick(object sender, RoutedEventArgs e){
            var context = (PrinterViewModel) DataContext;
            context.AttachSelectedPrinterExtruder();
        }
    }
}
