/*
 * Holds a pipe message as three strings (action, data and requester) and converts it to and from
 * JSON with Newtonsoft.Json. Constructors that take an object serialize it into the data string,
 * so a payload travels as JSON text nested inside the outer JSON. ObjectFromJson parses such a
 * nested payload back into a typed class, logging and returning null on empty or malformed input.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using JalvoRio.ErrorHandling;

namespace JalvoRio.PowerPointAdaptee
{
	public class IpcMessage : IIpcMessage
	{
		public string action { get; set; }
		public string data { get; set; }
		public string requester { get; set; }
		public IpcMessage() 
			: this("", "", "") { }
		
		public IpcMessage(string action) 
			: this(action, "", "") { }
		
		public IpcMessage(string action, object data)
			: this(action, data, "") { }

		public IpcMessage(string action, object data, string requester)
		{
			this.action = action;
			// Every call through the two-argument constructor ends here, because that constructor
			// types data as object. A string passed there is serialized too, so hello becomes
			// "hello" with quotes, while the three-string overload stores text as-is.
			this.data = JsonConvert.SerializeObject(data, Formatting.None);
			this.requester = requester;
		}
		
		public IpcMessage(string action, string data, string requester)
		{
			this.action = action;
			this.data = data;
			this.requester = requester;
		}

		public virtual string ToJson()
		{
			// A fresh dictionary means only these three keys are written, even for subclasses with
			// extra properties. Data stays a string, so a nested payload such as {"a":1} appears
			// escaped inside the outer JSON.
			return JsonConvert.SerializeObject(
				new Dictionary<string, string>
				{
					{"action", action},
					{"data", data},
					{"requester", requester}
				},
			Formatting.None);
		}

		/// <summary>
		/// Returns default(T), which is null under the class constraint, for null, empty or
		/// unparsable input, so every caller must be ready for null.
		/// </summary>
		public static T ObjectFromJson<T>(string jsonData) where T : class
		{
			if (string.IsNullOrEmpty(jsonData))
			{
				ErrorHandler.Instance.LogError("win_json_empty", "No jsonData");
				return default(T);
			}
			
			try
			{
				return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(jsonData); 
			}
			catch (Exception e)
			{
				ErrorHandler.Instance.LogError("win_json_invalid", typeof(T).Name + " Json DeserializeJson failed: " + e);
				return default(T);
			}
		}
	}

}
