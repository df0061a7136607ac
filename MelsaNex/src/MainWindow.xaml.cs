using System.Windows;
using LorneDor;
using LorneDor.instrumentation.Logging;
using LorneDor.JsonRpc;

namespace MelsaNex {
    /// <summary>
    /// Joins the program's classes: the notifier, the connection to the background service with its
    /// defaults, the JSON-RPC client, the printer provider and the view model the views bind to.
    /// </summary>
    public partial class MainWindow : Window {
        public MainWindow(){
            InitializeComponent();

            var notifier = NotifierFactory.GetProvider();
            notifier.NotificationEvent += (sender, notification) => Dispatcher.InvokeAsync(() => StatusText.Text = notification.Message);
            var provider = new ConveyorPrinterProvider(new JsonRpcClient(new NetworkConnection(notifier), notifier), notifier);
            DataContext = new PrinterViewModel(provider, notifier);
        }
    }
}
