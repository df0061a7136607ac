/*
 * Holds one JSON-RPC request and turns it into JSON text through Newtonsoft, which writes id,
 * method, params and a fixed jsonrpc version.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace LorneDor.JsonRpc
{
	public class JsonRpcMsg
	{
		public string id;

		public string method { get; set; }

		[JsonProperty("params")]
		public Dictionary<string, object> parameters { get; set; }

		public string jsonrpc 
		{
			get {
				return "2.0";
			} 

			// The setter drops its value, so deserializing never changes the version from 2.0.
			set {} 
		}

		public JsonRpcMsg() 
		{
			parameters = new Dictionary<string, object>();
		}

		public JsonRpcMsg(string method, Dictionary<string,object> parameters, string id)  
		{
			this.method = method;
			this.parameters = parameters;
			this.id = id;
		}
	
		public override string ToString()
		{
			return JsonConvert.SerializeObject(this);
		}
	}
}
