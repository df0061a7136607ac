// A stand-in for the background service that finds and commands the printers. It is not that
// service: it commands no real printer, but answers the JSON-RPC requests that
// ConveyorPrinterProvider sends from a state file (printers, ports, jobs, drivers with their
// profiles) and the request's params, and sends the notifications that follow them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ConveyorService
{
    public class StubService
    {
        private static readonly string[] Methods =
        {
            "hello", "dir", "get_log_path", "getprinters", "getports", "getjobs", "getjob", "get_drivers",
            "get_driver", "get_profiles", "get_profile", "connect_to_machine", "authenticate_connection",
            "set_thingiverse_credentials", "sync_account_to_bot", "expire_thingiverse_credentials",
            "load_print_tool", "error_acknowledged", "start_upload_firmware_job", "request_camera_stream"
        };

        private readonly object _lock = new object();
        private readonly JObject _state;
        private readonly TcpListener _listener;
        private readonly Dictionary<string, JObject> _credentials = new Dictionary<string, JObject>();

        public StubService(string statePath, int port)
        {
            _state = JObject.Parse(File.ReadAllText(statePath));
            _listener = new TcpListener(IPAddress.Loopback, port);
        }

        public int Port { get { return ((IPEndPoint)_listener.LocalEndpoint).Port; } }

        /// <summary>
        /// Each request is written to this file, one line each.
        /// </summary>
        public string LogPath { get { return Path.Combine(Path.GetTempPath(), "conveyor-service-" + Port + ".log"); } }

        public void Start()
        {
            _listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient client;
                    try
                    {
                        client = await _listener.AcceptTcpClientAsync();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    _ = Task.Run(() => Serve(client));
                }
            });
        }

        public void Stop()
        {
            _listener.Stop();
        }

        /// <summary>
        /// Requests come as JSON objects back to back, with no separator, as JsonRpcClient writes them.
        /// </summary>
        private void Serve(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                var reader = new JsonTextReader(new NetworkReader(stream))
                {
                    SupportMultipleContent = true,
                    DateParseHandling = DateParseHandling.None
                };
                try
                {
                    while (reader.Read())
                    {
                        JObject request = JObject.Load(reader);
                        var notifications = new List<JObject>();
                        var reply = new JObject { { "jsonrpc", "2.0" }, { "id", request["id"] } };
                        try
                        {
                            lock (_lock)
                            {
                                File.AppendAllText(LogPath, request.ToString(Formatting.None) + Environment.NewLine);
                                reply["result"] = Answer((string)request["method"], (JObject)request["params"] ?? new JObject(), notifications);
                            }
                        }
                        catch (RpcException e)
                        {
                            reply["error"] = new JObject { { "code", e.Code }, { "message", e.Message } };
                        }
                        Write(stream, reply);
                        foreach (JObject notification in notifications)
                        {
                            Write(stream, notification);
                        }
                    }
                }
                catch (Exception e) when (e is IOException || e is JsonException)
                {
                    // The client went away or sent what is not JSON: this connection ends.
                }
            }
        }

        /// <summary>
        /// Hands the JSON reader what one read of the stream gives. A StreamReader asked for more
        /// characters than it holds reads the stream again, and so holds a whole request back until
        /// the next one arrives.
        /// </summary>
        private sealed class NetworkReader : TextReader
        {
            private readonly Stream _stream;
            private readonly Decoder _decoder = Encoding.UTF8.GetDecoder();

            public NetworkReader(Stream stream)
            {
                _stream = stream;
            }

            public override int Read(char[] buffer, int index, int count)
            {
                // UTF-8 gives no more characters than bytes, but for one byte that ends a pair.
                var bytes = new byte[Math.Max(1, count - 1)];
                int read, chars;
                do
                {
                    read = _stream.Read(bytes, 0, bytes.Length);
                    chars = _decoder.GetChars(bytes, 0, read, buffer, index);
                }
                while (read > 0 && chars == 0);
                return chars;
            }
        }

        private static void Write(Stream stream, JObject message)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(message.ToString(Formatting.None));
            stream.Write(bytes, 0, bytes.Length);
        }

        private static JObject Notification(string method, JToken parameters)
        {
            return new JObject { { "jsonrpc", "2.0" }, { "method", method }, { "params", parameters } };
        }

        private JToken Answer(string method, JObject p, List<JObject> notifications)
        {
            switch (method)
            {
                case "hello":
                    return "Hello, " + (string)p["username"];
                case "dir":
                    return new JArray(Methods);
                case "get_log_path":
                    return LogPath;
                case "getprinters":
                    return _state["printers"];
                case "getports":
                    return _state["ports"];
                case "getjobs":
                    return _state["jobs"];
                case "getjob":
                    return Find(_state["jobs"], "id", p["id"], "job");
                case "get_drivers":
                    return new JArray(_state["drivers"].Select(d => d["name"]));
                case "get_driver":
                    return Driver(p);
                case "get_profiles":
                    return Driver(p)["profiles"];
                case "get_profile":
                    return Find(Driver(p)["profiles"], "name", p["profile_name"], "profile");
                case "connect_to_machine":
                    return Printer(p);
                case "authenticate_connection":
                    Printer(p);
                    return !string.IsNullOrEmpty((string)p["client_secret"]) && !string.IsNullOrEmpty((string)p["birdwing_code"]);
                case "set_thingiverse_credentials":
                    _credentials[(string)Printer(p)["machine_name"]] = new JObject
                    {
                        { "thingiverse_username", p["thingiverse_username"] },
                        { "thingiverse_token", p["thingiverse_token"] }
                    };
                    return true;
                case "sync_account_to_bot":
                    JObject credentials;
                    if (!_credentials.TryGetValue((string)Printer(p)["machine_name"], out credentials))
                    {
                        throw new RpcException(1, "No Thingiverse credentials are kept for this machine");
                    }
                    return credentials["thingiverse_username"];
                case "expire_thingiverse_credentials":
                    return _credentials.Remove((string)Printer(p)["machine_name"]);
                case "load_print_tool":
                {
                    JToken printer = Printer(p);
                    JToken extruder = printer["toolheads"]["extruder"][(int)p["tool_index"]];
                    extruder["tool_present"] = true;
                    notifications.Add(Notification("machine_state_changed", printer.DeepClone()));
                    return true;
                }
                case "error_acknowledged":
                {
                    JToken printer = Printer(p);
                    JToken error = printer["current_process"]?["error"];
                    if (error == null || (string)error["code"] != (string)p["error_id"])
                    {
                        return false;
                    }
                    error["code"] = 0;
                    notifications.Add(Notification("machine_state_changed", printer.DeepClone()));
                    return true;
                }
                case "start_upload_firmware_job":
                {
                    JToken printer = Printer(p);
                    if (!File.Exists((string)p["filename"]))
                    {
                        throw new RpcException(2, "No such firmware file: " + (string)p["filename"]);
                    }
                    var jobs = (JArray)_state["jobs"];
                    var job = new JObject
                    {
                        { "id", (jobs.Count + 1).ToString() },
                        { "machine_name", printer["machine_name"] },
                        { "name", "firmware upload" },
                        { "filename", p["filename"] }
                    };
                    jobs.Add(job);
                    notifications.Add(Notification("jobchanged", new JObject { { "id", job["id"] }, { "machine_name", job["machine_name"] } }));
                    return job;
                }
                case "request_camera_stream":
                {
                    JToken printer = Printer(p);
                    notifications.Add(Notification("camera_frame", new JObject { { "machine_name", printer["machine_name"] }, { "data", CameraFrame() } }));
                    return true;
                }
                default:
                    throw new RpcException(-32601, "Method not found: " + method);
            }
        }

        private JToken Printer(JObject p)
        {
            return Find(_state["printers"], "machine_name", p["machine_name"], "machine");
        }

        private JToken Driver(JObject p)
        {
            return Find(_state["drivers"], "name", p["driver_name"], "driver");
        }

        private static JToken Find(JToken list, string key, JToken value, string what)
        {
            JToken found = list.FirstOrDefault(item => (string)item[key] == (string)value);
            if (found == null)
            {
                throw new RpcException(-32602, "Unknown " + what + ": " + (string)value);
            }
            return found;
        }

        /// <summary>
        /// One 320x240 YUYV frame: luma rises left to right, chroma stays neutral.
        /// </summary>
        private static byte[] CameraFrame()
        {
            var frame = new byte[320 * 240 * 2];
            for (int i = 0; i < frame.Length; i += 2)
            {
                frame[i] = (byte)((i / 2) % 320 * 255 / 319);
                frame[i + 1] = 128;
            }
            return frame;
        }

        private class RpcException : Exception
        {
            public int Code { get; private set; }

            public RpcException(int code, string message) : base(message)
            {
                Code = code;
            }
        }
    }
}
