/*
 * Runs ConveyorPrinterProvider against StubService over a real loopback socket, and against a test
 * peer for messages StubService never sends. One ServiceFixture is shared by every test of its
 * class, so the in-memory state changes those tests make carry over to later tests in the same
 * run: a cleared error, a loaded tool, an added job, kept or expired credentials. Every await goes
 * through a timeout, so a missing reply or notification fails the test instead of hanging it.
 * Tests that wait for an event subscribe before sending the request, because StubService writes
 * its notifications right after the reply.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ConveyorService;
using LorneDor.instrumentation.Logging;
using LorneDor.JsonRpc;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LorneDor.Tests
{
    /// <summary>
    /// The stand-in service on a free port with its sample state, and the provider joined to it as
    /// the program joins them.
    /// </summary>
    public sealed class ServiceFixture : IDisposable
    {
        public readonly StubService Service = new StubService(Path.Combine(AppContext.BaseDirectory, "sample-state.json"), 0);
        public readonly NetworkConnection Connection;
        public readonly ConveyorPrinterProvider Provider;

        public ServiceFixture()
        {
            // Start must come before Service.Port is read, because the listener was built with
            // port 0 and its endpoint shows the port it was given only once it is listening.
            Service.Start();
            INotifier notifier = NotifierFactory.GetProvider();
            Connection = new NetworkConnection(notifier, "127.0.0.1", Service.Port);
            Provider = new ConveyorPrinterProvider(new JsonRpcClient(Connection, notifier), notifier);
        }

        public void Dispose()
        {
            // The client disconnects before the listener stops; Stop makes the pending accept
            // throw, which ends StubService's accept loop.
            Connection.Disconnect();
            Service.Stop();
        }
    }

    public class ConveyorPrinterProviderTests : IClassFixture<ServiceFixture>
    {
        private static readonly TimeSpan Timeout = JsonRpcClientTests.Timeout;
        private readonly IPrinterProvider _provider;

        public ConveyorPrinterProviderTests(ServiceFixture fixture)
        {
            _provider = fixture.Provider;
        }

        private static async Task<T> Within<T>(Task<T> task)
        {
            // WaitAsync throws TimeoutException once Timeout passes, which turns a lost reply into
            // a failed test.
            return await task.WaitAsync(Timeout);
        }

        [Fact]
        public async Task Hello()
        {
            Assert.Equal("Hello, ann", await Within(_provider.HelloAsync("ann")));
            // Requests made together each get a new id, so each gets its own reply.
            Task<string>[] hellos = Enumerable.Range(0, 5).Select(i => _provider.HelloAsync("user" + i)).ToArray();
            // Task.WhenAll keeps the order of the tasks, so reply i must name user i; a reply
            // matched to the wrong id would show up as a swapped name.
            Assert.Equal(Enumerable.Range(0, 5).Select(i => "Hello, user" + i), await Within(Task.WhenAll(hellos)));
        }

        [Fact]
        public async Task PrintersEachHaveACurrentProcess()
        {
            // The order and values come from sample-state.json, which getprinters returns
            // unchanged, so reordering that file breaks these indexes.
            List<Printer> printers = await Within(_provider.GetPrintersAsync());
            Assert.Equal(new[] { PrinterType.PrinterReplicatorDesktop, PrinterType.PrinterReplicatorMini, PrinterType.PrinterReplicatorZ18 },
                printers.Select(p => p.PrinterType));
            Assert.Equal(215, printers[0].toolheads.extruder[0].target_temperature);
            Assert.Equal(new List<int> { 1, 5, 0 }, printers[0].firmware_version);
            // Code 0 means no error, so the Mini is expected to start without one.
            Assert.Equal(0, printers[1].current_process.error.code);
        }

        [Fact]
        public async Task Ports()
        {
            Assert.Equal(new[] { "COM3", "/dev/ttyACM0" }, (await Within(_provider.GetPortsAsync())).Select(p => p.name));
        }

        [Fact]
        public async Task ConnectingAndAuthenticating()
        {
            // connect_to_machine answers with the matching printer from the state, so its type is
            // the Mini's.
            Printer printer = await Within(_provider.ConnectToMachineAsync("Mini-B2"));
            Assert.Equal(PrinterType.PrinterReplicatorMini, printer.PrinterType);
            // StubService answers a JSON boolean, which comes back here as the string True or
            // False; an empty birdwing code gives False.
            Assert.Equal("True", await Within(_provider.AuthenticateBotAsync("Mini-B2", "secret", "4711")));
            Assert.Equal("False", await Within(_provider.AuthenticateBotAsync("Mini-B2", "secret", "")));
        }

        [Fact]
        public async Task JobsAndOneJob()
        {
            // Both calls return raw JSON text, parsed here; index 0 stays the sample job even
            // after AFirmwareUploadJob runs, since new jobs are appended to the end.
            Assert.Equal("1", (string)JArray.Parse(await Within(_provider.GetJobsAsync()))[0]["id"]);
            Assert.Equal("Replicator-A1", (string)JObject.Parse(await Within(_provider.GetJobAsync("1")))["machine_name"]);
        }

        [Fact]
        public async Task AcknowledgingAnErrorClearsIt()
        {
            // RunContinuationsAsynchronously keeps the test's continuation from running inside the
            // provider's event call, and TrySetResult ignores a second update instead of throwing.
            var updated = new TaskCompletionSource<Printer>(TaskCreationOptions.RunContinuationsAsynchronously);
            PrinterUpdatedEventHandler handler = (sender, printer) => updated.TrySetResult(printer);
            // The handler is subscribed before the request because the notification follows the
            // reply at once and could arrive before a later subscription.
            _provider.PrinterUpdatedEvent += handler;
            // 1042 must equal Z18-C3's error code in the state file; both are compared as strings,
            // and after the first ack the code is 0, so a second ack in the same fixture would
            // answer False.
            Assert.Equal("True", await Within(_provider.ErrorAckAsync("Z18-C3", "1042")));
            Printer cleared = await Within(updated.Task);
            // The handler is removed so the shared provider stops calling it in later tests.
            _provider.PrinterUpdatedEvent -= handler;
            Assert.Equal("Z18-C3", cleared.machine_name);
            Assert.Equal(0, cleared.current_process.error.code);
        }

        [Fact]
        public async Task CredentialsAreSetSyncedAndExpired()
        {
            Assert.Equal("True", await Within(_provider.SetThingiverseCredentialsAsync("Replicator-A1", "ann", "t0ken")));
            Assert.Equal("ann", await Within(_provider.SyncAccountToBotAsync("Replicator-A1")));
            Assert.Equal("True", await Within(_provider.ExpireThingiverseCredentialsAsync("Replicator-A1")));
            // Once the credentials are removed, StubService answers with error code 1, and the
            // provider returns that error object as JSON text instead of throwing.
            Assert.Equal(1, (int)JObject.Parse(await Within(_provider.SyncAccountToBotAsync("Replicator-A1")))["code"]);
        }

        [Fact]
        public async Task DirAndLogPath()
        {
            Assert.Contains("getprinters", JArray.Parse(await Within(_provider.DirAsync())).Select(m => (string)m));
            string logPath = await Within(_provider.GetLogPathAsync());
            // StubService appends each request to the log before answering it, so this
            // get_log_path call is already in the file.
            Assert.Contains("\"get_log_path\"", File.ReadAllText(logPath));
        }

        [Fact]
        public async Task DriversAndProfiles()
        {
            Assert.Equal(new[] { "s3g", "birdwing" }, JArray.Parse(await Within(_provider.GetDriversAsync())).Select(d => (string)d));
            Assert.Equal("birdwing", (string)JObject.Parse(await Within(_provider.GetDriverAsync("birdwing")))["name"]);
            Assert.Equal(2, JArray.Parse(await Within(_provider.GetProfilesAsync("s3g"))).Count);
            Assert.Equal("Replicator2X", (string)JObject.Parse(await Within(_provider.GetProfileAsync("s3g", "Replicator2X")))["name"]);
        }

        [Fact]
        public async Task LoadingAToolhead()
        {
            var updated = new TaskCompletionSource<Printer>(TaskCreationOptions.RunContinuationsAsynchronously);
            PrinterUpdatedEventHandler handler = (sender, printer) => updated.TrySetResult(printer);
            _provider.PrinterUpdatedEvent += handler;
            Assert.Equal("True", await Within(_provider.LoadToolHeadAsync("Mini-B2", 0)));
            Printer loaded = await Within(updated.Task);
            _provider.PrinterUpdatedEvent -= handler;
            Assert.Equal("Mini-B2", loaded.machine_name);
            Assert.True(loaded.toolheads.extruder[0].tool_present);
        }

        [Fact]
        public async Task AFirmwareUploadJob()
        {
            // GetTempFileName creates an empty file, so StubService's File.Exists check passes;
            // the file can be deleted afterwards because the job keeps only its path.
            string firmware = Path.GetTempFileName();
            var changed = new TaskCompletionSource<JobUpdate>(TaskCreationOptions.RunContinuationsAsynchronously);
            JobUpdatedEventHandler handler = (sender, job) => changed.TrySetResult(job);
            _provider.JobUpdatedEvent += handler;
            JObject started = JObject.Parse(await Within(_provider.StartUploadFirmwareJobAsync("Z18-C3", firmware)));
            JobUpdate update = await Within(changed.Task);
            _provider.JobUpdatedEvent -= handler;
            File.Delete(firmware);
            Assert.Equal((string)started["id"], update.id);
            Assert.Equal("Z18-C3", update.machine_name);
            // Contains checks the job's raw JSON text, which carries the filename the job was
            // started with.
            Assert.Contains(firmware, await Within(_provider.GetJobAsync(update.id)));
        }

        [Fact]
        public async Task TheCameraStream()
        {
            var received = new TaskCompletionSource<CameraFrame>(TaskCreationOptions.RunContinuationsAsynchronously);
            CameraFrameReceivedEventHandler handler = (sender, frame) => received.TrySetResult(frame);
            _provider.CameraFrameReceivedEvent += handler;
            // One camera_frame notification follows the reply, and its frame is 320 × 240 pixels
            // at 2 bytes each, 153600 bytes.
            Assert.True(await Within(_provider.RequestCameraStreamAsync("Replicator-A1", Path.GetTempPath())));
            CameraFrame frame = await Within(received.Task);
            _provider.CameraFrameReceivedEvent -= handler;
            Assert.Equal("Replicator-A1", frame.machine_name);
            Assert.Equal(320 * 240 * 2, frame.data.Length);
        }

        [Fact]
        public async Task UnknownNamesComeBackAsTheServicesError()
        {
            // -32602 is the JSON-RPC invalid-params code, which StubService's Find gives for any
            // name it does not know; the provider returns that error as text.
            Assert.Equal(-32602, (int)JObject.Parse(await Within(_provider.LoadToolHeadAsync("nosuch", 0)))["code"]);
            Assert.Equal(-32602, (int)JObject.Parse(await Within(_provider.GetProfileAsync("s3g", "nosuch")))["code"]);
        }

        [Fact]
        public async Task WithNothingListeningTheNotifierIsToldAndEmptyAnswersReturn()
        {
            INotifier notifier = NotifierFactory.GetProvider();
            var told = new List<string>();
            notifier.NotificationEvent += (sender, notification) => told.Add(notification.Message);
            // Nothing listens on this port, so every connection attempt fails.
            var provider = new ConveyorPrinterProvider(new JsonRpcClient(new NetworkConnection(notifier, "127.0.0.1", TestPeer.FreePort()), notifier), notifier);
            // Clearing here leaves only the messages from the two calls below to be counted.
            told.Clear();

            Assert.Equal("", await Within(provider.HelloAsync("ann")));
            Assert.Empty(await Within(provider.GetPrintersAsync()));
            // Failures come back as an empty string and an empty list rather than as exceptions,
            // and the two calls together report the connection error four times.
            Assert.Equal(4, told.Count(m => m == "Error connecting to background service."));
        }
    }

    /// <summary>
    /// The notifications and replies that the stand-in has no reason to send, from a test peer.
    /// </summary>
    public class ConveyorPrinterProviderNotificationTests : IClassFixture<PeerFixture>
    {
        private readonly PeerFixture _f;

        public ConveyorPrinterProviderNotificationTests(PeerFixture fixture)
        {
            _f = fixture;
        }

        [Fact]
        public async Task EachMappedNotificationRaisesItsEvent()
        {
            // The peer writes raw JSON into the connection that _f.Client reads, so each test
            // builds its own provider on that client.
            var provider = new ConveyorPrinterProvider(_f.Client, _f.Notifier);
            var error = new TaskCompletionSource<Error>(TaskCreationOptions.RunContinuationsAsynchronously);
            var attached = new TaskCompletionSource<Port>(TaskCreationOptions.RunContinuationsAsynchronously);
            var detached = new TaskCompletionSource<Port>(TaskCreationOptions.RunContinuationsAsynchronously);
            var frame = new TaskCompletionSource<CameraFrame>(TaskCreationOptions.RunContinuationsAsynchronously);
            provider.PrinterErrorEvent += (sender, e) => error.TrySetResult(e);
            provider.PortAttachedEvent += (sender, p) => attached.TrySetResult(p);
            provider.PortDetachedEvent += (sender, p) => detached.TrySetResult(p);
            provider.CameraFrameReceivedEvent += (sender, f) => frame.TrySetResult(f);

            // Four notifications are written back to back with no separator, and each must still
            // raise its own event; the camera_still data is base64 text expected as the bytes 1,
            // 2, 3.
            _f.Peer.Write("{\"jsonrpc\":\"2.0\",\"method\":\"error_notification\",\"params\":{\"code\":81}}"
                + "{\"jsonrpc\":\"2.0\",\"method\":\"port_attached\",\"params\":{\"name\":\"COM4\"}}"
                + "{\"jsonrpc\":\"2.0\",\"method\":\"port_detached\",\"params\":{\"name\":\"COM5\"}}"
                + "{\"jsonrpc\":\"2.0\",\"method\":\"camera_still\",\"params\":{\"machine_name\":\"Mini-B2\",\"data\":\"AQID\"}}");

            Assert.Equal(81, (await error.Task.WaitAsync(JsonRpcClientTests.Timeout)).code);
            Assert.Equal("COM4", (await attached.Task.WaitAsync(JsonRpcClientTests.Timeout)).name);
            Assert.Equal("COM5", (await detached.Task.WaitAsync(JsonRpcClientTests.Timeout)).name);
            Assert.Equal(new byte[] { 1, 2, 3 }, (await frame.Task.WaitAsync(JsonRpcClientTests.Timeout)).data);
        }

        [Fact]
        public async Task ANullPrinterListComesBackEmpty()
        {
            var provider = new ConveyorPrinterProvider(_f.Client, _f.Notifier);
            // The explicit id p1 lets the hand-written reply below match this request.
            Task<List<Printer>> printers = provider.GetPrintersAsync("p1");
            // Reading the request first makes sure it has been sent before the reply is written.
            _f.Peer.ReadRequest();
            // A null result must give an empty list, not null or an exception.
            _f.Peer.Write("{\"jsonrpc\":\"2.0\",\"id\":\"p1\",\"result\":null}");
            Assert.Empty(await printers.WaitAsync(JsonRpcClientTests.Timeout));
        }
    }
}
