/*
 * Defines the typed payloads exchanged with the browser process over the pipe. IpcMessageResponse
 * adds an error string to the base message and writes it as a fourth JSON key. The other
 * IpcMessage subclasses serve as targets that ObjectFromJson fills from a request's data string.
 * SlidewareMessage, MessageRect, ShowPollMessage and PresentationStartMessage serialize all their
 * public properties directly, so the property names become the JSON keys.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace JalvoRio.PowerPointAdaptee
{
	public class IpcMessageResponse : IpcMessage
	{
		public string error { get; set; }

		public IpcMessageResponse() 
			: base("", "", "")
		{ 
			error = ""; 
		}

		public IpcMessageResponse(string action, string requester) 
			: base(action, "", requester) 
		{ 
			error = ""; 
		}

		/// <summary>
		/// Error-only reply: data is the empty string, not serialized JSON.
		/// </summary>
		public IpcMessageResponse(string action, string requester, string error) 
			: base(action, "", requester)
		{
			this.error = error;
		}
	
		/// <summary>
		/// An object passes through to the base constructor that serializes it, so data becomes
		/// JSON text.
		/// </summary>
		public IpcMessageResponse(string action, object data, string requester, string error) 
			: base(action, data, requester)
		{
			this.error = error;
		}

		/// <summary>
		/// A string is kept unchanged, which suits data that is already JSON or plain text.
		/// </summary>
		public IpcMessageResponse(string action, string data, string requester, string error) 
			: base(action, data, requester)
		{
			this.error = error;
		}
		
		public override string ToJson()
		{
			return JsonConvert.SerializeObject(
				new Dictionary<string, string>
				{
					{"action", action},
					{"data", data},
					{"requester", requester},
					{"error", error}
				},
				Formatting.None);
		}
	}

	public class InsertImageSlidesByBytesMessage : IpcMessage 
	{
		public string[] titles { get; set; }
		public Uri[] urls { get; set; }
		public string[] encodedImageBytes { get; set; }
	}

	public class InsertSlideWidgetMessage : IpcMessage 
	{
		public string title { get; set; }
		public Uri url { get; set; }
		public bool cache { get; set; }
		public string bytes { get; set; }
	}

	public class SetParentMessage : IpcMessage 
	{
		public int electronHWND{ get; set; }
		public int slideshowHWND{ get; set; }
	}

	public class SlidewareMessage : ISlidewareMessage
	{
		public string url { get; set; }
		public MessageRect rect { get; set; }
		public bool backgroundWindow { get; set; }

		public SlidewareMessage(Uri url, int x, int y, int width, int height, bool backgroundWindow)
		{
			rect = new MessageRect(x,y,width,height);
			// A null url is stored as an empty string, so the JSON always carries a string here.
			this.url = (url == null) ? "" : url.ToString();
			this.backgroundWindow = backgroundWindow;

		}

		public SlidewareMessage()
		{
			this.url = "";
			this.backgroundWindow = false;
			// A zero-size rectangle keeps rect non-null, so the JSON always has a nested rect
			// object.
			this.rect = new MessageRect(0,0,0,0);
		}

		public string ToJson()
		{
			// Serializes every public property, including the nested rect. For the parameterless
			// constructor this gives
			// {"url":"","rect":{"x":0,"y":0,"width":0,"height":0},"backgroundWindow":false}.
			return JsonConvert.SerializeObject(this, Formatting.None);
		}
	}

	public class MessageRect
	{
		public int x { get; set; }
		
		public int y { get; set; }
		
		public int width { get; set; }
		
		public int height {get; set; }

		public MessageRect(int x, int y, int width, int height)
		{
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}

		public string ToJson()
		{
			return JsonConvert.SerializeObject(this, Formatting.None);
		}
	}

	public class UpdatePlaceholdersByBytesMessage : IpcMessage
	{
		public string[] activityUrls { get; set; }
		public string[] encodedImagesBytes { get; set; }
	}

	public class OpenExternalBrowserMessage : IpcMessage
	{
		/// <summary>
		/// The pipe client's openBrowser handler casts this integer to UrlUtilities.AppRoute.
		/// </summary>
		public int route { get; set; }
		public string urlParams { get; set; }
	}

	public class LoginMessage : IpcMessage
	{
		public string username { get; set; }
	}
	
	public class ShowPollMessage
	{
		public int slideIndex { get; set; }
		public MessageRect bounds { get; set; }
		public string title { get; set; }
		public string url { get; set; }
		public string notes { get; set; }
		public string ToJson()
		{
			return JsonConvert.SerializeObject(this, Formatting.None);
		}
	}

	public class PresentationStartMessage
	{
		public List<ShowPollMessage> slides { get; set; }
		/// <summary>
		/// The window handle is carried as a string here, unlike the integer handles in
		/// SetParentMessage.
		/// </summary>
		public string slideshowHWnd { get; set; }
		public string ToJson()
		{
			return JsonConvert.SerializeObject(this, Formatting.None);
		}
	}
}
