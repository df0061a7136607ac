/*
 * Acts as a go-between for callers and a JSON-RPC client. Each request method builds a command
 * name with named parameters, tags it with a message id, sends it through IClient and returns the
 * reply text or a parsed object. Unrequested notifications arrive through the client's
 * ReceivedJsonMessageEvent and are routed by their message id to this class's typed events. The
 * client is connected in the constructor, so requests can be made once an instance exists.
 * HelloAsync, GetPortsAsync and GetPrintersAsync report a ServiceUnavailableException through
 * INotifier, and the other methods let exceptions reach the caller.
 */
using LorneDor.instrumentation.Logging;
using LorneDor.JsonRpc;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LorneDor
{
    public class ConveyorPrinterProvider : IPrinterProvider
    {
        /// <summary>
        /// Set once in the constructor, this client carries every request and is also the source of
        /// every notification this class raises as an event.
        /// </summary>
        IClient _client;
        /// <summary>
        /// Used only to report a ServiceUnavailableException, both as a user-facing message and as
        /// a logged error, in HelloAsync, GetPortsAsync and GetPrintersAsync.
        /// </summary>
        INotifier _notifier;

        /// <summary>
        /// Each event starts with an empty delegate, so the message handler can raise it without a
        /// null check even when nobody has subscribed.
        /// </summary>
        public event PrinterUpdatedEventHandler PrinterUpdatedEvent = delegate { };
        public event JobUpdatedEventHandler JobUpdatedEvent = delegate { };
        public event PortAttachedEventHandler PortAttachedEvent = delegate { };
        public event PortDetachedEventHandler PortDetachedEvent = delegate { };
        public event PrinterErrorEventHandler PrinterErrorEvent = delegate { };
        public event CameraFrameReceivedEventHandler CameraFrameReceivedEvent = delegate { };

        /// <summary>
        /// The id is a new GUID, so no two requests share one.
        /// </summary>
        private string GetNewMessageId()
        {
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Every Json.NET deserialization error is marked handled, so a member that fails to
        /// convert is skipped and parsing goes on instead of throwing. Only GetPortsAsync,
        /// GetPrintersAsync and ConnectToMachineAsync pass these settings.
        /// </summary>
        JsonSerializerSettings _jsonSettings = new JsonSerializerSettings
        {
            Error = delegate (object sender, ErrorEventArgs args)
            {
                args.ErrorContext.Handled = true;
            }
        };

        public ConveyorPrinterProvider(IClient client, INotifier notifier)
        {
            _notifier = notifier;
            _client = client;

            // The handler is attached before Connect, so notifications sent as soon as the link
            // opens already have a listener.
            _client.ReceivedJsonMessageEvent += Conveyor_ReceivedJsonMessageEventHandler;
            _client.Connect();
        }

        // there are two types of messages
        // async notifications
        // responses
        void Conveyor_ReceivedJsonMessageEventHandler(object sender, ReceivedJsonMessageEventArgs args)
        {
            // The checks are separate ifs, so every id is tested against each case. Only the
            // camera case matches a substring, so an id such as "front_camera" raises
            // CameraFrameReceivedEvent, while the other cases need the exact id. An id that
            // matches no case raises nothing. These calls use default Json.NET settings rather
            // than _jsonSettings, so a payload that cannot be parsed throws out of the handler.
            if (args.MessageId.Contains("camera"))
            {
                Error error = JsonConvert.DeserializeObject<Error>(args.Message);
                CameraFrame frame = JsonConvert.DeserializeObject<CameraFrame>(args.Message);
                CameraFrameReceivedEvent(this, frame);
            }

            if (args.MessageId == "error_notification")
            {
                // The parsed Error is handed to subscribers as is; acknowledging it is a separate
                // request made through ErrorAckAsync.
                Error error = JsonConvert.DeserializeObject<Error>(args.Message);
                PrinterErrorEvent(this, error);
            }

            if (args.MessageId == "machine_state_changed")
            {
                // A state change carries a whole Printer object, which is passed on to subscribers
                // unchanged.
                Printer printer = JsonConvert.DeserializeObject<Printer>(args.Message);
                PrinterUpdatedEvent(this, printer);
            }

            if (args.MessageId == "jobchanged")
            {
                JobUpdate jobUpdated = JsonConvert.DeserializeObject<JobUpdate>(args.Message);
                JobUpdatedEvent(this, jobUpdated);
            }

            if (args.MessageId == "jobadded")
            {
                JobUpdate jobAdded = JsonConvert.DeserializeObject<JobUpdate>(args.Message);
            }

            if (args.MessageId == "port_detached")
            {
                Port port_detached = JsonConvert.DeserializeObject<Port>(args.Message);
                PortDetachedEvent(this, port_detached);
            }

            if (args.MessageId == "port_attached")
            {
                Port port_attached = JsonConvert.DeserializeObject<Port>(args.Message);
                PortAttachedEvent(this, port_attached);
            }
        }

        public async Task<string> HelloAsync(string userName, string id = null)
        {
            // When the caller gives no id a new id is generated, and the same id is passed
            // to SendJsonAsync to match the reply.
            id = id ?? GetNewMessageId();
            var command = "hello";

            var dict = new Dictionary<string, object> {
                { "username", userName }
            };

            var message = new JsonRpcMsg(command, dict, id);

            // Only ServiceUnavailableException is caught here. The user is told through the
            // notifier, the exception is logged, and an empty string is returned in place of a
            // reply. Any other exception reaches the caller.
            try
            {
                string res = await _client.SendJsonAsync(message.ToString(), id);
                return res;
            }
            catch (ServiceUnavailableException e)
            {
                _notifier.Notify(this, "Error connecting to background service.");
                _notifier.Error("Error accessing network", e);
            }

            return "";
        }

        public async Task<string> DirAsync(string id = null)
        {
            // get list from response
            try
            {
                // The id goes to SendCommandAsync as given, null included; no id is generated
                // here, unlike the methods that build a JsonRpcMsg. GetLogPathAsync,
                // GetDriversAsync and GetJobsAsync follow the same pattern and also let any
                // exception reach the caller unchanged.
                string res = await _client.SendCommandAsync("dir", id);

                return res;
            }
            catch (Exception ) {
                throw;
            }
        }

        public async Task<string> GetLogPathAsync(string id = null)
        {
            try
            {
                string res = await _client.SendCommandAsync("get_log_path", id);

                return res;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<List<Port>> GetPortsAsync(string id = null)
        {
            // An id is generated before SendCommandAsync is called. If a
            // ServiceUnavailableException occurs, the notifier reports it and the empty list
            // created below is what gets returned.
            id = id ?? GetNewMessageId();
            List<Port> ports = new List<Port>();

            // get list from response
            try
            {
                string res = await _client.SendCommandAsync("getports", id);

                // Parsed with _jsonSettings, so a port entry whose members fail to convert keeps
                // default values for those members instead of aborting the whole list.
                ports = JsonConvert.DeserializeObject<List<Port>>(res, _jsonSettings);
            }
            catch (ServiceUnavailableException e)
            {
                _notifier.Notify(this, "Error connecting to background service.");
                _notifier.Error("Error accessing network", e);
            }

            return ports;
        }

        public async Task<string> GetDriversAsync(string id = null)
        {
            // get list from response
            try
            {
                string res = await _client.SendCommandAsync("get_drivers", id);

                return res;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<List<Printer>> GetPrintersAsync(string id = null)
        {
            // Same flow as GetPortsAsync: a generated id, an empty list kept on
            // ServiceUnavailableException, and lenient parsing through _jsonSettings.
            id = id ?? GetNewMessageId();
            List<Printer> printers = new List<Printer>();

            // get list from response
            try
            {
                var printersResponse = await _client.SendCommandAsync("getprinters", id);

                // An empty or "null" reply gives no list, and then the empty one stays.
                printers = JsonConvert.DeserializeObject<List<Printer>>(printersResponse, _jsonSettings) ?? printers;
            }
            catch (ServiceUnavailableException e)
            {
                _notifier.Notify(this, "Error connecting to background service.");
                _notifier.Error("Error accessing network", e);
            }

            // Each printer without a current_process gets one whose error code is 0, so callers
            // can read printer.current_process.error.code without null checks. A printer that
            // already has a current_process is left as it is, even if that process's error is
            // null.
            foreach (var printer in printers)
            {
                if (printer.current_process == null)
                {
                    printer.current_process = new Process
                    {
                        error = new Error
                        {
                            code = 0
                        }
                    };
                }
            }

            return printers;
        }

        public async Task<string> GetJobsAsync(string id = null)
        {
            // get list from response
            try
            {
                string res = await _client.SendCommandAsync("getjobs", id);

                return res;
            }
            catch (Exception)
            {
                throw;
            }

        }

        public async Task<string> ErrorAckAsync(string machineName, string errorId, string id = null)
        {
            // The same id goes into the JsonRpcMsg and to SendJsonAsync, so the reply carrying
            // that id is the one returned. Parameters travel as a name-to-value dictionary under
            // snake_case keys.
            id = id ?? GetNewMessageId();
            var command = "error_acknowledged";

            var dict = new Dictionary<string, object> {
                { "machine_name", machineName },
                { "error_id", errorId }
            };

            var message = new JsonRpcMsg(command, dict, id);

            try
            {
                string res = await _client.SendJsonAsync(message.ToString(), id);

                return res;
            }
            catch (Exception)
            {
                throw;
            }

        }

        public async Task<string> ExpireThingiverseCredentialsAsync(string machineName, string id = null)
        {
            // A one-key request naming the machine; SyncAccountToBotAsync below has the same shape
            // and differs only in its command name.
            id = id ?? GetNewMessageId();
            var command = "expire_thingiverse_credentials";

            var dict = new Dictionary<string, object> {
                { "machine_name", machineName }
            };

            var message = new JsonRpcMsg(command, dict, id);

            try
            {
                string res = await _client.SendJsonAsync(message.ToString(), id);

                return res;
            }
            catch (Exception)
            {
                throw;
            }

        }

        public async Task<string> SyncAccountToBotAsync(string machineName, string id = null)
        {
            id = id ?? GetNewMessageId();
            var command = "sync_account_to_bot";

            var dict = new Dictionary<string, object> {
                { "machine_name", machineName }
            };

            var message = new JsonRpcMsg(command, dict, id);

            try
            {
                string res = await _client.SendJsonAsync(message.ToString(), id);
                return res;
            }
            catch (Exception)
            {
                throw;
            }

        }

        public async Task<string> SetThingiverseCredentialsAsync(string machineName, string thingiverseUsername, string thingiverseToken, string id = null)
        {
            id = id ?? GetNewMessageId();
            var command = "set_thingiverse_credentials";

            // The username and the token are sent as ordinary parameters in the request body, next
            // to the machine name.
            var dict = new Dictionary<string, object> {
                { "machine_name", machineName },
                { "thingiverse_username", thingiverseUsername },
                { "thingiverse_token", thingiverseToken }
            };

            var message = new JsonRpcMsg(command, dict, id);

            try
            {
                string res = await _client.SendJsonAsync(message.ToString(), id);
                return res;
            }
            catch (Exception)
            {
                throw;
            }

        }

        public async Task<string> AuthenticateBotAsync(string machineName, string clientSecret, string birdwingCode, string id = null)
        {
            // Unlike the other requests this sends without awaiting, waiting for the reply by id
            // from before the send so that a quick reply is not missed; a null argument throws
            // NullReferenceException at ToString before anything is sent.
            id = id ?? GetNewMessageId();

            var command = "authenticate_connection";

            var dict = new Dictionary<string, object> {
                { "machine_name", machineName.ToString()},
                { "client_secret", clientSecret.ToString()},
                { "birdwing_code", birdwingCode.ToString()}
            };

            var message = new JsonRpcMsg ( command, dict, id );

            // WaitForResponse is started first and its task is held, so the reply is awaited only
            // after SendJson has gone out.
            Task<string> response = _client.WaitForResponse ( id );

            _client.SendJson ( message.ToString (), true );

            // Awaiting the held task yields the reply text. Nothing here catches exceptions, so a
            // failed wait reaches the caller.
            return await response;

        }

        public async Task<string> GetJobAsync(string jobId = "1", string id = null)
        {
            // With no jobId the request asks for job "1". The job id goes under the key "id",
            // which is separate from the message id used to match the reply.
            id = id ?? GetNewMessageId();

            var command = "getjob";

            var dict = new Dictionary<string, object> {
                { "id", jobId }
            };

            var message = new JsonRpcMsg ( command, dict, id );

            try
            {
                string res =  await _client.SendJsonAsync ( message.ToString (), id );

                return res;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<string> GetDriverAsync(string driverName, string id = null)
        {
            id = id ?? GetNewMessageId();

            var command = "get_driver";

            // The driver name is the only parameter; GetProfilesAsync sends the same dictionary
            // under a different command name.
            var dict = new Dictionary<string, object> {
                { "driver_name", driverName },
            };

            var message = new JsonRpcMsg ( command, dict, id );

            try
            {
                string res = await _client.SendJsonAsync ( message.ToString (), id );

                return res;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<string> GetProfilesAsync(string driverName, string id = null)
        {
            id = id ?? GetNewMessageId();

            var command = "get_profiles";

            var dict = new Dictionary<string, object> {
                { "driver_name", driverName },
            };

            var message = new JsonRpcMsg ( command, dict, id );

            // get list from response
            try
            {
                string res = await _client.SendJsonAsync ( message.ToString (), id );

                return res;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<string> LoadToolHeadAsync(string machineName, int toolIndex, string id = null)
        {
            id = id ?? GetNewMessageId();

            var command = "load_print_tool";

            // toolIndex is put in as an int, the only non-string parameter among these requests.
            var dict = new Dictionary<string, object> {
                { "machine_name", machineName},
                { "tool_index", toolIndex}
            };

            var message = new JsonRpcMsg(command, dict, id);

            try
            {
                string res = await _client.SendJsonAsync ( message.ToString (), id );

                return res;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<string> GetProfileAsync(string driverName, string profileName, string id = null)
        {
            id = id ?? GetNewMessageId();

            var command = "get_profile";

            // A profile is looked up by both its driver name and its profile name.
            var dict = new Dictionary<string, object> {
                { "driver_name", driverName },
                { "profile_name", profileName }
            };

            var message = new JsonRpcMsg ( command, dict, id );

            try
            {
                string res = await _client.SendJsonAsync ( message.ToString (), id );

                return res;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<Printer> ConnectToMachineAsync(string machineName, string id = null)
        {
            id = id ?? GetNewMessageId();

            var command = "connect_to_machine";

            var dict = new Dictionary<string, object> {
                { "machine_name", machineName }
            };

            var message = new JsonRpcMsg ( command, dict, id );

            try
            {
                var resResult = await _client.SendJsonAsync (message.ToString (), id);

                // Parsed with _jsonSettings, so members that fail to convert are skipped. A reply
                // of "null" gives a null Printer rather than an exception.
                return JsonConvert.DeserializeObject<Printer>(resResult, _jsonSettings);
            }
            catch (Exception)
            {
                throw;
            }

        }

        public async Task<string> StartUploadFirmwareJobAsync(string machineName, string fileName, string id = null)
        {
            id = id ?? GetNewMessageId();

            var command = "start_upload_firmware_job";

            // The file name is sent under the key "filename", next to the machine name.
            var dict = new Dictionary<string, object> {
                { "machine_name", machineName },
                { "filename", fileName},
            };

            var message = new JsonRpcMsg ( command, dict, id );

            try
            {
                string res = await _client.SendJsonAsync ( message.ToString (), id );

                return res;
            }
            catch (Exception)
            {
                throw;
            }

        }

        public async Task<bool> RequestCameraStreamAsync(string machineName, string folder, string id = null)
        {
            id = id ?? GetNewMessageId();

            var command = "request_camera_stream";

            // The folder argument is sent under the key "path".
            var dict = new Dictionary<string, object> {
                { "machine_name", machineName },
                { "path", folder}
            };

            var message = new JsonRpcMsg(command, dict, id);

            try
            {
                var resResult = await _client.SendJsonAsync ( message.ToString (), id );
              
                bool isTrue = false;
                // Boolean.TryParse accepts only "true" or "false", ignoring case and surrounding
                // whitespace. For example, "True" gives true, while "1", "yes" or a JSON object
                // gives false, as does "false" itself.
                return Boolean.TryParse(resResult, out isTrue) ? isTrue : false;
            }
            catch (Exception)
            {
                throw;
            }

        }

    }
}
