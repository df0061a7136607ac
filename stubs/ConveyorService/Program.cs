// A stand-in for the background service that finds and commands the printers; see StubService.
using System;
using System.IO;
using System.Threading;

namespace ConveyorService
{
    public static class Program
    {
        /// <summary>
        /// Arguments: the port (default 9999) and the state file (default sample-state.json beside it).
        /// </summary>
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 9999;
            string statePath = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "sample-state.json");
            var service = new StubService(statePath, port);
            service.Start();
            Console.WriteLine("Stand-in background service on 127.0.0.1:{0}, state from {1}; Ctrl+C stops it.", service.Port, statePath);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
