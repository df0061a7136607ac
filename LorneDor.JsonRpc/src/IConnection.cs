/*
 * Declares a text connection with connect, send and disconnect operations and events for sent and
 * received messages.
 */
using System.Threading.Tasks;

namespace LorneDor.JsonRpc
{
    public interface IConnection
    {
        bool Connected { get; }

        event SentMessageEventHandler SentMessageEvent;
        event ReceivedMessageEventHandler ReceivedMessageEvent;

        void Disconnect();
        void Send(string command);

        Task<bool> ConnectAsync();
    }
}
