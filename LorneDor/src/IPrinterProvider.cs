/*
 * Declares what a printer source offers. Its asynchronous request methods each end with an
 * optional message id, and its events deliver pushed updates about printers, jobs, ports, errors
 * and camera frames. Each delegate passes the sender and one already-parsed payload, so
 * subscribers receive typed objects rather than raw JSON.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LorneDor
{
    /// <summary>
    /// ConveyorPrinterProvider raises these with itself as the sender, each from the notification
    /// whose id matches.
    /// </summary>
    public delegate void PrinterUpdatedEventHandler(object sender, Printer printer);
    public delegate void JobUpdatedEventHandler(object sender, JobUpdate job);
    public delegate void PortAttachedEventHandler(object sender, Port port);
    public delegate void PortDetachedEventHandler(object sender, Port port);
    public delegate void PrinterErrorEventHandler(object sender, Error error);
    public delegate void CameraFrameReceivedEventHandler(object sender, CameraFrame frame);

    /// <summary>
    /// Most requests return the raw reply string. Only GetPrintersAsync, GetPortsAsync,
    /// ConnectToMachineAsync and RequestCameraStreamAsync return parsed values.
    /// </summary>
    public interface IPrinterProvider
    {
        event PrinterUpdatedEventHandler PrinterUpdatedEvent;
        event JobUpdatedEventHandler JobUpdatedEvent;
        event PortAttachedEventHandler PortAttachedEvent;
        event PortDetachedEventHandler PortDetachedEvent;
        event PrinterErrorEventHandler PrinterErrorEvent;
        event CameraFrameReceivedEventHandler CameraFrameReceivedEvent;
        Task<string> HelloAsync(string userName, string id = null);
        Task<string> DirAsync(string id = null);
        Task<List<Printer>> GetPrintersAsync(string id = null);
        Task<List<Port>> GetPortsAsync(string id = null);
        Task<string> AuthenticateBotAsync(string machineName, string clientSecret, string birdwingCode, string id = null);
        Task<string> GetJobsAsync(string id = null);
        /// <summary>
        /// The default jobId of "1" is the same in ConveyorPrinterProvider.
        /// </summary>
        Task<string> GetJobAsync(string jobId = "1", string id = null);
        Task<string> ErrorAckAsync(string machineName, string errorId, string id = null);
        Task<string> SetThingiverseCredentialsAsync(string machineName, string thingiverseUsername, string thingiverseToken, string id = null);
        Task<string> ExpireThingiverseCredentialsAsync(string machineName, string id = null);
        Task<string> SyncAccountToBotAsync(string machineName, string id = null);
        Task<string> GetLogPathAsync(string id = null);
        Task<string> GetDriversAsync(string id = null);
        Task<string> GetDriverAsync(string driverName, string id = null);
        Task<string> GetProfilesAsync(string driverName, string id = null);
        Task<string> GetProfileAsync(string driverName, string profileName, string id = null);
        Task<string> LoadToolHeadAsync(string machineName, int toolIndex, string id = null);
        Task<Printer> ConnectToMachineAsync(string machineName, string id = null);
        Task<string> StartUploadFirmwareJobAsync(string machineName, string fileName, string id = null);
        Task<bool> RequestCameraStreamAsync(string machineName, string folder, string id = null);
    }
}
