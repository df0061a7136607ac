using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LorneDor.Tests
{
    /// <summary>
    /// A JSON-RPC peer on a free loopback port that a test drives by hand: it accepts one client,
    /// reads the requests it sends and writes raw text back.
    /// </summary>
    public sealed class TestPeer : IDisposable
    {
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private TcpClient _client;
        private JsonTextReader _reader;

        public TestPeer()
        {
            _listener.Start();
        }

        public int Port { get { return ((IPEndPoint)_listener.LocalEndpoint).Port; } }

        public static int FreePort()
        {
            using (var peer = new TestPeer())
            {
                return peer.Port;
            }
        }

        private Stream Stream
        {
            get
            {
                if (_client == null)
                {
                    _client = _listener.AcceptTcpClient();
                    _client.ReceiveTimeout = 10000;
                    _reader = new JsonTextReader(new StreamReader(_client.GetStream(), Encoding.ASCII)) { SupportMultipleContent = true };
                }
                return _client.GetStream();
            }
        }

        public JObject ReadRequest()
        {
            _ = Stream;
            _reader.Read();
            return JObject.Load(_reader);
        }

        public void Write(string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            Stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Drops the client with a reset, as a service that goes away does; the next read or write
        /// accepts a new one.
        /// </summary>
        public void Reset()
        {
            _client.LingerState = new LingerOption(true, 0);
            _client.Dispose();
            _client = null;
        }

        public void Dispose()
        {
            _client?.Dispose();
            _listener.Stop();
        }
    }
}
