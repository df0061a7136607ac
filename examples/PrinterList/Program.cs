/*
 * Connects to the background service, greets it with the user's name, and prints one line per
 * printer with its name, type, first extruder's current and target temperature, and job progress,
 * then disconnects.
 */
using System;
using System.Threading.Tasks;
using LorneDor;
using LorneDor.instrumentation.Logging;
using LorneDor.JsonRpc;

namespace PrinterList
{
    /// <summary>
    /// Says hello to the background service and lists its printers.
    /// Arguments: host and port, else NetworkConnection's defaults.
    /// </summary>
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            INotifier notifier = NotifierFactory.GetProvider();
            notifier.NotificationEvent += (sender, notification) => Console.Error.WriteLine(notification.Message);
            // Host and port are needed together; with one argument alone the defaults are used,
            // and a port that is not a number makes int.Parse throw.
            NetworkConnection connection = args.Length > 1
                ? new NetworkConnection(notifier, args[0], int.Parse(args[1]))
                : new NetworkConnection(notifier);
            IPrinterProvider provider = new ConveyorPrinterProvider(new JsonRpcClient(connection, notifier), notifier);

            Console.WriteLine(await provider.HelloAsync(Environment.UserName));
            foreach (Printer printer in await provider.GetPrintersAsync())
            {
                // Only the first extruder is read.
                Extruder extruder = printer.toolheads.extruder[0];
                Console.WriteLine("{0} {1}: {2}/{3} C, {4}%", printer.machine_name, printer.PrinterType,
                    extruder.current_temperature, extruder.target_temperature, printer.current_process.progress);
            }
            connection.Disconnect();
        }
    }
}
