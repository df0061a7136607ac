using System;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using LorneDor.instrumentation.Logging;

namespace LorneDor.JsonRpc
{

    public delegate void SentMessageEventHandler(object sender, string message);
    public delegate void ReceivedMessageEventHandler(object sender, string message);

    //helper to talk to jsonrpc
    //contains a task to send/receive
    public class NetworkConnection : IConnection
    {
        private INotifier _notifier;

        /// <summary>
        /// Empty handlers mean the events can be raised without a null check, even with no
        /// subscribers.
        /// </summary>
        public event SentMessageEventHandler SentMessageEvent = (s, m) => { };
        public event ReceivedMessageEventHandler ReceivedMessageEvent = (s, m) => { };

        protected bool _processMessages;
        /// <summary>
        /// Only clears the flag; the background loop notices it on its next pass, then closes the
        /// stream and client and clears _connected.
        /// </summary>
        public void Disconnect()
        {
            if (_notifier != null)
                _notifier.Debug("disconnecting from {0}:{1}", _address, _port);
            _processMessages = false;
        }

        protected string _address;
        protected int _port = 9999;
        protected ConcurrentQueue<string> _actions = new ConcurrentQueue<string>();
        /// <summary>
        /// Connection is not opened here; ConnectAsync does that.
        /// </summary>
        public NetworkConnection(INotifier notifier = null, string address = "127.0.0.1", int port = 9999)
        {
            _address = address;
            _port = port;
            _notifier = notifier;
        }

        /// <summary>
        /// Never writes directly; the command waits in the queue until the background loop dequeues
        /// it, so nothing is sent before a connect.
        /// </summary>
        public void Send(string command)
        {
            _actions.Enqueue(command);
        }

        public bool _connected;
        public bool Connected { get { return _connected; } }

        /// <summary>
        /// Returns false when the TCP connect or stream fails, after notifying; the listener task
        /// is started only on success.
        /// </summary>
        async Task<bool> IConnection.ConnectAsync()
        {
            if (Connected) return true;
            TcpClient client = null;
            NetworkStream stream = null;
            try
            {
                if (_notifier != null)
                    _notifier.Debug("connecting to {0}:{1}", _address, _port);
                client = new TcpClient(_address, _port);
                stream = client.GetStream();
                _processMessages = true;
            }
            catch (Exception e)
            {
                if (_notifier != null)
                {
                    _notifier.Notify(this, "Error connecting to background service.");
                    _notifier.Error("Error accessing network", e);
                }
            }

            //it waits for any messages, and processes them
            if (stream == null) return false;
            // Set before the task starts, so a loop that ends quickly leaves it false.
            _connected = true;
            //start the task listener
            Task.Factory.StartNew(() =>
            {
                // The finally closes the connection also when a read or write throws, so the
                // next send connects again.
                try
                {
                    //process the messages until we stop
                    while (_processMessages)
                    {
                        // The loop ends here, and the connection is closed.
                        if (!client.Connected)
                        {
                            //error out!
                            ReceivedMessageEvent(this, "disconnected from bot!");
                            break;
                        }

                        //see if we have a message to send
                        string command;
                        // At most one queued command is sent per pass, alternating with one read.
                        if (_actions.TryDequeue(out command))
                        {
                            //we do! send it
                            byte[] commandBytes = Encoding.UTF8.GetBytes(command);
                            stream.Write(commandBytes, 0, commandBytes.Length);
                            SentMessageEvent(this, command);
                        }


                        // The loop polls without waiting, so it spins while idle.
                        if (stream.DataAvailable)
                        {
                            //buffer size = 4096
                            byte[] data = new byte[4096];
                            // One read can hold part of a message or several messages; callers receive
                            // the raw text chunk.
                            int totalBytes = stream.Read(data, 0, data.Length);

                            // Text is UTF-8 in both directions.
                            string result = Encoding.UTF8.GetString(data, 0, totalBytes);
                            //invoke the network result
                            ReceivedMessageEvent(this, result);
                        }
                    }
                }
                finally
                {
                    //done sending/receiving, close the client
                    stream.Close();
                    client.Close();
                    _connected = false;
                }
            });
            return Connected;
        }
    }
}
