/*
 * Declares the contract for a JSON-RPC client that connects, sends commands or raw JSON, returns
 * response text as strings, and raises events for sent and received messages.
 */
using System.Threading.Tasks;

namespace LorneDor.JsonRpc
{
    public delegate void SentJsonMessageEventHandler(object sender, string message);
    public delegate void ReceivedJsonMessageEventHandler(object sender, ReceivedJsonMessageEventArgs args);

    public interface IClient
    {
        event SentJsonMessageEventHandler SentJsonMessageEvent;
        event ReceivedJsonMessageEventHandler ReceivedJsonMessageEvent;

        /// <summary>
        /// Unlike IConnection, this contract lets callers set Connected as well as read it.
        /// </summary>
        bool Connected { get; set; }
        void Disconnect();

        Task<string> WaitForResponse(string messageId);
        Task<bool> Connect();
        Task<bool> SendJson(string command, bool requireAuth = false);
        Task<string> SendCommand(string command, string id = null);
        Task<string> SendJsonAsync(string json, string messageId);
        Task<string> SendCommandAsync(string command, string messageId);
    }
}
