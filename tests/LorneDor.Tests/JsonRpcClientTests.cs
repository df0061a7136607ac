/*
 * Drives a JsonRpcClient over a real loopback socket against a TestPeer that each test scripts by
 * hand. The tests check how replies, errors and notifications reach the callers waiting for them.
 * Most tests share one PeerFixture, so they run one after another on a single connection. Each
 * test reads the request the client sent before it writes the raw reply text. Every wait is
 * bounded by Timeout, so a reply that never comes fails the test instead of hanging it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using LorneDor.instrumentation.Logging;
using LorneDor.JsonRpc;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LorneDor.Tests
{
    /// <summary>
    /// One client over one connection to a test peer, as the program joins them; disconnected when
    /// the class is done, since the connection's loop polls without waiting.
    /// </summary>
    public sealed class PeerFixture : IDisposable
    {
        public readonly INotifier Notifier = NotifierFactory.GetProvider();
        public readonly TestPeer Peer = new TestPeer();
        public readonly NetworkConnection Connection;
        public readonly JsonRpcClient Client;

        public PeerFixture()
        {
            Connection = new NetworkConnection(Notifier, "127.0.0.1", Peer.Port);
            Client = new JsonRpcClient(Connection, Notifier);
        }

        public void Dispose()
        {
            // Disconnect runs first to end the connection's polling loop; only then are the peer's
            // socket and listener closed.
            Connection.Disconnect();
            Peer.Dispose();
        }
    }

    public class JsonRpcClientTests : IClassFixture<PeerFixture>
    {
        public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);
        private readonly PeerFixture _f;

        public JsonRpcClientTests(PeerFixture fixture)
        {
            _f = fixture;
        }

        [Fact]
        public async Task RepliesAreMatchedToTheirRequestsById()
        {
            var msg = new JsonRpcMsg("hello", new Dictionary<string, object> { { "username", "ann" } }, "r1");
            Task<string> hello = _f.Client.SendJsonAsync(msg.ToString(), "r1");
            JObject request = _f.Peer.ReadRequest();
            Assert.Equal("r1", (string)request["id"]);
            Assert.Equal("ann", (string)request["params"]["username"]);
            // The reply for r0 comes first in the same write, so the result shows that a caller
            // gets only the reply whose id matches its request.
            _f.Peer.Write("{\"jsonrpc\":\"2.0\",\"id\":\"r0\",\"result\":\"not this\"}{\"jsonrpc\":\"2.0\",\"id\":\"r1\",\"result\":\"hi ann\"}");
            Assert.Equal("hi ann", await hello.WaitAsync(Timeout));

            Task<string> dir = _f.Client.SendCommandAsync("dir", "r2");
            request = _f.Peer.ReadRequest();
            Assert.Equal("dir", (string)request["method"]);
            Assert.Empty((JObject)request["params"]);
            _f.Peer.Write("{\"jsonrpc\":\"2.0\",\"id\":\"r2\",\"result\":[\"hello\",\"dir\"]}");
            Assert.Equal(new[] { "hello", "dir" }, JArray.Parse(await dir.WaitAsync(Timeout)).ToObject<string[]>());

            // Commands sent together without ids get ids of their own, and each waiter leaves when answered.
            int handlers = Handlers(_f.Client);
            Task<string>[] replies = Enumerable.Range(0, 5).Select(i => _f.Client.SendCommandAsync("getjobs")).ToArray();
            for (int i = 0; i < replies.Length; i++)
            {
                // The i-th request the peer reads is answered with its own id and result i, so the
                // assertion below also expects the five requests to reach the peer in the order
                // they were sent.
                _f.Peer.Write("{\"jsonrpc\":\"2.0\",\"id\":\"" + (string)_f.Peer.ReadRequest()["id"] + "\",\"result\":\"" + i + "\"}");
            }
            Assert.Equal(new[] { "0", "1", "2", "3", "4" }, await Task.WhenAll(replies).WaitAsync(Timeout));
            // An unchanged count means each waiter removed its handler from the event once its
            // reply arrived.
            Assert.Equal(handlers, Handlers(_f.Client));
        }

        private static int Handlers(JsonRpcClient client)
        {
            // The event exposes no count, so reflection reads the delegate stored in the client's
            // private field.
            var handlers = (Delegate)typeof(JsonRpcClient).GetField("ReceivedJsonMessageEvent", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(client);
            return handlers.GetInvocationList().Length;
        }

        [Fact]
        public async Task AnErrorReplyIsHandedBackAsTheResult()
        {
            Task<string> reply = _f.Client.SendCommandAsync("nosuch", "e1");
            _f.Peer.ReadRequest();
            _f.Peer.Write("{\"jsonrpc\":\"2.0\",\"id\":\"e1\",\"error\":{\"code\":-32601,\"message\":\"Method not found\"}}");
            JObject error = JObject.Parse(await reply.WaitAsync(Timeout));
            Assert.Equal(-32601, (int)error["code"]);
        }

        [Fact]
        public async Task ANotificationArrivesUnderItsMethodName()
        {
            // WaitForResponse sends nothing, and the peer accepts a client only when it first
            // writes, so the client has to connect first or that write would block.
            Assert.True(await _f.Client.Connect());
            Task<string> bare = _f.Client.WaitForResponse("jobadded");
            Task<string> notification = _f.Client.WaitForResponse("port_attached");
            _f.Peer.Write("{\"jsonrpc\":\"2.0\",\"method\":\"jobadded\"}{\"jsonrpc\":\"2.0\",\"method\":\"port_attached\",\"params\":{\"name\":\"COM3\"}}");
            // A notification without params comes back as an empty string; with params, the caller
            // gets the params object as JSON text.
            Assert.Equal("", await bare.WaitAsync(Timeout));
            Assert.Equal("COM3", (string)JObject.Parse(await notification.WaitAsync(Timeout))["name"]);
        }

        [Fact]
        public async Task SplitJoinedAndInvalidMessagesAreFramedByTheirBraces()
        {
            Assert.True(await _f.Client.Connect());
            var seen = new ConcurrentQueue<string>();
            ReceivedJsonMessageEventHandler record = (sender, args) => seen.Enqueue(args.MessageId + "=" + args.Message);
            _f.Client.ReceivedJsonMessageEvent += record;
            Task<string> last = _f.Client.WaitForResponse("m4");

            // m1 is split over two writes with a pause between them, so the client must hold the
            // partial text until its closing brace arrives.
            _f.Peer.Write("{\"jsonrpc\":\"2.0\",\"id\":\"m1\",\"result\":{\"a\":[1,");
            Thread.Sleep(200);
            _f.Peer.Write("2]}}");
            // m2's result has an escaped quote and braces inside a string, which must not count
            // toward framing, and m3 follows in the same write.
            _f.Peer.Write("{\"jsonrpc\":\"2.0\",\"id\":\"m2\",\"result\":\"b\\\"}[\"}{\"jsonrpc\":\"2.0\",\"id\":\"m3\",\"result\":\"c\"}");
            // The braced text that is not JSON is expected to raise no event, and m4 after it must
            // still arrive.
            _f.Peer.Write("{not json}{\"jsonrpc\":\"2.0\",\"id\":\"m4\",\"result\":\"d\"}");
            await last.WaitAsync(Timeout);
            _f.Client.ReceivedJsonMessageEvent -= record;

            // m1 is compared by id alone because the client renders its result object and need not
            // keep the sent spacing; the next line checks its content.
            Assert.Equal(new[] { "m1", "m2=b\"}[", "m3=c", "m4=d" }, seen.Select(s => s.StartsWith("m1=") ? "m1" : s));
            Assert.Equal(new[] { 1, 2 }, JObject.Parse(seen.First().Substring(3))["a"].ToObject<int[]>());
        }

        [Fact]
        public async Task AfterTheServiceResetsTheConnectionTheNextSendConnectsAgain()
        {
            using (var peer = new TestPeer())
            {
                var connection = new NetworkConnection(_f.Notifier, "127.0.0.1", peer.Port);
                var client = new JsonRpcClient(connection, _f.Notifier);
                // The test expects this call to hand back the id it was given, here c1.
                Assert.Equal("c1", await client.SendCommand("dir", "c1"));
                peer.ReadRequest();
                peer.Reset();
                // This send after the reset lets the client notice the dropped connection; the
                // loop below then waits until the connection no longer reports itself open.
                await client.SendCommand("dir", "c2");
                for (var waited = Stopwatch.StartNew(); connection.Connected; await Task.Delay(50))
                {
                    Assert.True(waited.Elapsed < Timeout, "the connection still counts as open");
                }

                // The next send is expected to open a fresh connection, which the peer accepts on
                // this read.
                Task<string> reply = client.SendCommandAsync("dir", "c3");
                Assert.Equal("c3", (string)peer.ReadRequest()["id"]);
                peer.Write("{\"jsonrpc\":\"2.0\",\"id\":\"c3\",\"result\":\"again\"}");
                Assert.Equal("again", await reply.WaitAsync(Timeout));
                connection.Disconnect();
            }
        }

        [Fact]
        public async Task WithNothingListeningSendingThrowsAndTheNotifierIsTold()
        {
            INotifier notifier = NotifierFactory.GetProvider();
            var told = new List<string>();
            notifier.NotificationEvent += (sender, notification) => told.Add(notification.Message);
            // FreePort stops its listener before returning, so nothing listens on this port and
            // the connect attempt fails.
            var client = new JsonRpcClient(new NetworkConnection(notifier, "127.0.0.1", TestPeer.FreePort()), notifier);

            await Assert.ThrowsAsync<ServiceUnavailableException>(() => client.SendJsonAsync("{}", "x1"));
            Assert.Contains("Error connecting to background service.", told);
        }
    }
}
