using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using LorneDor.instrumentation.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;

namespace LorneDor.JsonRpc
{
	public class ReceivedJsonMessageEventArgs
	{
		public string Message { get; set; }
		public string MessageId { get; set; }
	}

	public class JsonRpcClient : IClient
	{
		protected IConnection _connection;
		protected INotifier _notifier;
		protected bool _connected = false;
		protected bool _authenticate = false;
		protected string _token = null;
		protected int _numBraces = 0;
		protected bool _inString = false;
		protected bool _escaped = false;
		private object Lock = new object();

		public event SentJsonMessageEventHandler SentJsonMessageEvent = delegate { };
		public event ReceivedJsonMessageEventHandler ReceivedJsonMessageEvent = delegate { };

		public bool Connected { get { return _connected; } set { _connected = value; } }

		protected Queue<string> _actions = new Queue<string>();
		protected StringBuilder _message = new StringBuilder();

		public JsonRpcClient(IConnection connection, INotifier notifier)
		{
			_notifier = notifier;

			_connection = connection;
			_connection.ReceivedMessageEvent += _connection_ReceivedMessageEvent;
			_connection.SentMessageEvent += _connection_SentMessageEvent;
		}

		void _connection_SentMessageEvent (object sender, string message)
		{
			SentJsonMessageEvent (this, message);
		}

		void _connection_ReceivedMessageEvent (object sender, string message)
		{
			DigestJson (message);
		}
			
		/// <summary>
		/// Counts opening and closing braces and brackets across calls, so a message split over
		/// several receives is held in _message until its braces balance. Braces inside string
		/// values are not counted.
		/// </summary>
		private void DigestJson(string json)
		{
			lock (Lock)
			{
				foreach(char currentChar in json)
				{
					// Inside a string only an unescaped quote matters: it ends the string.
					if(_inString)
					{
						_inString = _escaped || currentChar != '"';
						_escaped = !_escaped && currentChar == '\\';
						_message.Append(currentChar);
						continue;
					}
					_inString = _numBraces > 0 && currentChar == '"';

					// Look for the end of a curly brace, if we see it decrement the numBraces
					if(currentChar == '{' || currentChar == '[')
					{
						_numBraces += 1;
					}
	
					// Text outside any brace, such as whitespace between messages, is dropped.
					if(_numBraces > 0)
					{
						_message.Append(currentChar);
					}
	
					if(currentChar == '}' || currentChar == ']')
					{
						_numBraces -= 1;
	
						// We have found the end of a clause...process the message, clear the string builder
						if(_numBraces == 0)
						{
							// Each balanced object is parsed on its own, so two messages in one
							// receive are both delivered.
							ProcessJsonRpcMessage(_message.ToString());
							_message = new StringBuilder();
						}
					}
				}
			}
		}

		private void ProcessJsonRpcMessage(string json)
		{
			JObject obj;

			// Check if this json object is well formed
			try
			{
				// A bracketed array or malformed text fails here and is logged and dropped;
				// buffering continues with the next message.
				obj = JObject.Parse(json);
			}
			catch (Exception ex)
			{
				_notifier.Debug("got invalid json");
				_notifier.Error("Error processing JSON", ex);
				return;
			}

			// Parse the id.  If it is a response we're going to need it otherwise we can just discard it since notifications don't have one
			JToken id = null;

			if(obj.TryGetValue("id", out id))
			{
				string messageId = obj["id"].ToString();

				try
				{
					// A missing "result" returns null and the ToString call throws, which falls
					// through to reading "error" instead.
					string message = obj["result"].ToString();
					ReceivedJsonMessageEvent(this, new ReceivedJsonMessageEventArgs { Message = message, MessageId = messageId });
				}
				catch (NullReferenceException)
				{
					string message = obj["error"].ToString();
					ReceivedJsonMessageEvent(this, new ReceivedJsonMessageEventArgs { Message = message, MessageId = messageId });
				}
			}

			/*
			 * Parse the method... if the method is not null then it's a notification (since a response cannot have a method).
			 * Check if the notifications matches one that we want to respond to async.  If it don't just drop since the
			 * action it's being used for most likely timed out.
			 */
			JToken method = null;
			if (obj.TryGetValue("method", out method))
			{
				string notification = obj["method"].ToString();
				// A notification without params is delivered with an empty message.
				string jsonparams = obj["params"]?.ToString() ?? "";
				// For notifications the method name is used as the MessageId, so a waiter keyed on
				// a method name receives its params.
				ReceivedJsonMessageEvent (this, new ReceivedJsonMessageEventArgs { Message = jsonparams, MessageId = notification });
			}
		}

		public void Disconnect()
		{
			_connection.Disconnect();
		}

		public async Task<string> WaitForResponse(string messageId)
		{
			_notifier.Debug ("Waiting for json-rpc message with id {0}", messageId);

			AutoResetEvent trigger = new AutoResetEvent(false);
			string message = "";

			// The handler is removed once its message has arrived.
			ReceivedJsonMessageEventHandler handler = (o, a) => {
				if (a.MessageId == messageId) {
					message = a.Message;
					trigger.Set();
				}
			};
			ReceivedJsonMessageEvent += handler;

			// Blocks a pool thread until a message with this id arrives; there is no timeout, so
			// an id that never comes waits forever.
			return await Task.Factory.StartNew<string> (() => {
				trigger.WaitOne();
				ReceivedJsonMessageEvent -= handler;

				_notifier.Debug ("got for json-rpc message with id {0}", messageId);

				return message;
			});
		}

		public async Task<string> SendJsonAsync(string json, string messageId)
		{
            _notifier.Debug("Waiting for json-rpc message with id {0}", messageId);
            // Subscribing before sending means a response that arrives quickly is not missed.
            Task<string> response = WaitForResponse(messageId);
            if (!await SendJson(json))
            {
                throw new ServiceUnavailableException();
            }
            return await response;
		}

		public async Task<string> SendCommandAsync(string command, string messageId = null)
		{
            if (messageId == null)
            {
                // Default ids are new GUIDs, so no two commands share one.
                messageId = Guid.NewGuid().ToString();
            }
            _notifier.Debug("Waiting for json-rpc message with id {0}", messageId);
            Task<string> response = WaitForResponse(messageId);
            string message = await SendCommand(command, messageId);
            // SendCommand returns null only when connecting failed.
            if (string.IsNullOrEmpty(message))
            {
                throw new ServiceUnavailableException();
            }
            return await response;
		}

		public async Task<bool> Connect()
		{
			return await _connection.ConnectAsync ();
		}

		public async Task<bool> SendJson(string command, bool requireAuth = false)
		{
			// Connects on every send; Send runs only after the connection reports success.
			if(await Connect() == false)
				return false;

			_connection.Send(command);
			return true;
		}
        public async Task<string> SendCommand(string command, string id = null)
        {
            id = id ?? Guid.NewGuid().ToString();
            // Commands are always sent with an empty params object.
            JsonRpcMsg message = new JsonRpcMsg(command, new Dictionary<string, object>(), id);
            if (!await SendJson(message.ToString()))
            {
                return null;
            }
            return id;
        }
	}
}
