/*
 * Owns the client end of the named pipe to the browser process and turns each incoming JSON
 * request into a call on the adaptee or the browser manager, answering with an IpcMessageResponse.
 * The constructor creates a random pipe name and password. Start creates the PipeClient, retrying
 * every half second, and Connect opens it. IpcReady turns true on a pong and false on disconnect,
 * and SendMessage refuses to send while it is false. No request is served until the server sends a
 * password message matching PipePassword; password messages themselves never get a reply.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Pipe;
using JalvoRio.ErrorHandling;
using JalvoRio.SharedUtilities;
using JalvoRio.PowerPointAdaptee.Properties;

namespace JalvoRio.PowerPointAdaptee
{
	internal class SlidewarePipeClient
	{
		#region Events
		
		public event PongEvent Pong;
		public event BrowserFaultEventHandler Faulted;

		#endregion
	
		#region Properties

		/// <summary>
		/// Null until setupClient succeeds and again after DestroyClient. Connected dereferences
		/// it, so read Connected only after Start.
		/// </summary>
		private PipeClient _client;
		private const string passwordAction = "password";
		public bool IpcReady { get; private set; }
		public string PipeName { get; private set; }
		/// <summary>
		/// Compared with the data of incoming password messages; until one matches, all other
		/// requests are dropped.
		/// </summary>
		public string PipePassword { get; private set; }
		/// <summary>
		/// Once true, it stays true for the life of this instance; DestroyClient does not reset it.
		/// </summary>
		private bool passwordAuthenticated { get; set; }
		public bool Connected => _client.Connected;

		#endregion
		
		#region Attributes
		private Adaptee adaptee;
		private IRemoteBrowserManager manager;
		#endregion


		public SlidewarePipeClient(Adaptee adaptee, IRemoteBrowserManager manager)
		{
			// New GUID strings per instance, so the name and password differ on every
			// construction.
			PipeName = Guid.NewGuid().ToString();
			PipePassword = Guid.NewGuid().ToString();
			passwordAuthenticated = false;
			this.adaptee = adaptee;
			this.manager = manager;
		}

		/// <summary>
		/// The finalizer calls DestroyClient as well, and the null check there makes a second call
		/// do nothing.
		/// </summary>
		~SlidewarePipeClient()
		{
			DestroyClient();
		}

		/*
		 * This method will attempt to spin up the client for the slideware
		 */
		public void Start()
		{
			Trace.TraceInformation("Setting client up");
			// Blocks the caller until a PipeClient is constructed, sleeping 500 ms between
			// failures with no retry limit.
			while (!setupClient())
			{
				Thread.Sleep(500);
			}
		}

		private bool setupClient()
		{
			try
			{
				_client = new PipeClient(PipeName);
				
			}
			catch (Exception e)
			{
				ErrorHandler.Electron.HandleException(e, "Unable to create the pipe client.");
				return false;
			}

			Trace.TraceInformation("Pipeclient created.");

			// The handlers are attached only after construction succeeds; DestroyClient detaches
			// the same four.
			_client.Pong += clientOnPong;
			_client.Disconnect += clientOnDisconnect;
			_client.MessageReceived += clientOnMessageReceived;
			_client.Fault += clientOnFault;

			return true;
		}

		/*
		 * This method will attempt to connect to the remote electron process
		 */
		public bool Connect()
		{
			// Returns false when Start has not been called or the client was destroyed.
			if (_client == null)
			{
				ErrorHandler.Instance.LogError("win_spc_client_null", "Unable to connect. Create the pipe client first.");
				return false;
			}

			try
			{
				_client.Open();
			}
			catch (Exception e)
			{
				ErrorHandler.Electron.HandleException(e, "win_spc_client_open");
				return false;
			}

			return true;
		}

		/*
		 * This method will tell the remote process to close and then close the client
		 */
		public bool Disconnect()
		{
			// Also refuses when no pong has arrived yet, logging the same null-client code in both
			// cases.
			if (_client == null || !IpcReady)
			{
				ErrorHandler.Instance.LogError("win_spc_client_null", "IPC client object is null. Unable to disconnect.");
				return false;
			}

			try
			{
				_client.Close();
			}
			catch (Exception e)
			{
				ErrorHandler.Electron.HandleException(e, "win_spc_client_close");
				return false;
			}

			return true;
		}

		/*
		 * This method will attempt to send a given message to the remote process via the pipe
		 */

		public bool SendMessage(IIpcMessage ipcMessage)
		{
			string jsonMessage = "";
			try
			{
				// Serialized first so the JSON can appear in the not-ready log; it is serialized
				// again for the actual send.
				jsonMessage = ipcMessage.ToJson();

				if (!IpcReady)
				{
					ErrorHandler.Instance.LogError("win_spc_client_send_not_ready",
						"Unable to send message, not (ready) connected to client.\n\r" + jsonMessage);
					return false;
				}

				_client.SendMessage(ipcMessage.ToJson());
			}
			catch (Exception e)
			{
				ErrorHandler.Electron.HandleException(e,
					"Unable to send message to client, not (ready) connected to named pipe.\n\r" + jsonMessage);
				return false;
			}

			return true;
		}

		/*
		 * This method will clean up everything and the client will be inactive after calling it
		 */
		public void DestroyClient()
		{
			if (_client != null)
			{
				_client.Close();
				_client.Pong -= clientOnPong;
				_client.Disconnect -= clientOnDisconnect;
				_client.MessageReceived -= clientOnMessageReceived;
				_client.Fault -= clientOnFault;
				_client.Reconnect = false; 
				_client = null;
				// After this, Connect logs and returns false until Start runs again.
				IpcReady = false;
			}
		}


		#region Client pipe event handlers

		private void clientOnPong(object sender, EventArgs args)
		{
			// The only place IpcReady becomes true, so a pong must arrive before anything can be
			// sent.
			IpcReady = true;
			Trace.TraceInformation("SlidewarePipeClient pongReceived");
			Pong?.Invoke(this, EventArgs.Empty);
		}

		private void clientOnDisconnect(object sender, EventArgs args)
		{
			IpcReady = false;
			Trace.TraceInformation("SlidewarePipeClient disconnect");
		}
		
		private void clientOnMessageReceived(object sender, Pipe.MessageEventArgs args)
		{
			// Prevents logging the password
			if (args != null && args.Message != null && !args.Message.StartsWith("{\"action\":\"password\",", StringComparison.Ordinal))
			{
				Trace.TraceInformation("Received from server: "+args.Message);
			}
			
			if (args == null || String.IsNullOrEmpty(args.Message))
			{
				ErrorHandler.Instance.LogError("win_spc_message_invalid_args", "IPC: No arguments received. Ignoring message");
				return;
			}

			if (adaptee == null)
			{
				ErrorHandler.Instance.LogError("win_adaptee_null", "IPC: Adaptee is null.  Ignoring message.");
				return;
			}
			
			if (manager == null)
			{
				ErrorHandler.Instance.LogError("win_manager_null", "IPC: Adaptee is null.  Ignoring message.");
				return;
			}
			
			try
			{
				// Deserialize the json string into a new IpcMessage object.
				var message = Newtonsoft.Json.JsonConvert.DeserializeObject<IpcMessage>(args.Message);
				// Instatiate a new generic response for appropraite messages
				var response = new IpcMessageResponse(message.action, message.requester);

				// Messages that arrive before a matching password are dropped without a reply.
				if (!authenticatePassword(message))
				{
					Trace.TraceError("Unable to verify named pipe server");
					return;
				}
				
				switch (message.action)
				{
					// Go to the next slide in the PowerPoint deck
					case "nextSlide":
						manager.NextSlide();
						break;
					// Go to the prev slide in the PowerPoint deck
					case "prevSlide":
						manager.PrevSlide();
						break;
					case "presentationEnd":
						manager.ExitPresentationFromBrowser();
						break; 
					// Send whether or not the presentation is in slide-show mode
					case "isPresenting":
						// Booleans become lowercase text (True becomes true), matching JSON
						// literals inside the data string.
						response.data = (manager.IsPresenting().ToString().ToLower(Resources.Culture));
						break;
					// Send the current slide number, 0 indexed.
					case "currentSlide":
						// Numbers are formatted with the resource culture; ToLower leaves digits
						// unchanged.
						response.data = (manager.CurrentSlide().ToString(Resources.Culture).ToLower(Resources.Culture));
						break;
					// Send the total number of slides
					case "totalSlides":
						response.data = (manager.TotalSlides().ToString(Resources.Culture).ToLower(Resources.Culture));
						break;
					// Send the master slide height
					case "masterSlideHeight":
						response.data = (manager.MasterSlideHeight().ToString(Resources.Culture)).ToLower(Resources.Culture);
						break;
					// Send the master slide width
					case "masterSlideWidth":
						response.data = (manager.MasterSlideWidth().ToString(Resources.Culture)).ToLower(Resources.Culture);
						break;
					// Send whether or not the presentation is insertable
					case "isInsertable":
						response.data = (manager.SlidesInsertable().ToString().ToLower(Resources.Culture));
						break;
					case "insertImageSlidesByBytes":
						Trace.TraceInformation($"insertImageSlidesByBytes reached");
						// ObjectFromJson returns null on empty or invalid data. The member access
						// then throws, and the outer catch logs it without replying.
						var imageInsertionData = IpcMessage.ObjectFromJson<InsertImageSlidesByBytesMessage>(message.data);
						adaptee.InsertImageSlidesByBytes(imageInsertionData.titles, imageInsertionData.urls, imageInsertionData.encodedImageBytes);
						break;
					case "insertScreenshotSlidesByBytes":
						Trace.TraceInformation($"insertScreenshotSlidesByBytes reached");
						var screenshotInsertionData = IpcMessage.ObjectFromJson<InsertImageSlidesByBytesMessage>(message.data);
						adaptee.InsertScreenshotSlidesByBytes(screenshotInsertionData.titles, screenshotInsertionData.urls, screenshotInsertionData.encodedImageBytes);
						break;
					// Insert a slide containing the given URL selecting the title given.
					case "insertSlideWidget":
						Trace.TraceInformation($"insertSlideWidget");
						var widgetData = IpcMessage.ObjectFromJson<InsertSlideWidgetMessage>(message.data);
						adaptee.AddWebSlide(widgetData.url, widgetData.title);
						break;
					case "setParent":
						Trace.TraceInformation("setParent");
						var parentData = IpcMessage.ObjectFromJson<SetParentMessage>(message.data);
						manager.SetParent(parentData); 
						break;
					case "openBrowser":
						Trace.TraceInformation("openBrowser reached");
						var browserData = IpcMessage.ObjectFromJson<OpenExternalBrowserMessage>(message.data);
						// A raw integer is cast to the enum, so a number with no defined member
						// still passes through unchanged.
						manager.OpenExternalBrowser((UrlUtilities.AppRoute) browserData.route, browserData.urlParams);
						break;
					case "updatePlaceholdersByBytes":
						var placeholdersData = IpcMessage.ObjectFromJson<UpdatePlaceholdersByBytesMessage>(message.data);
						if (placeholdersData.activityUrls == null || placeholdersData.encodedImagesBytes == null)
						{
							ErrorHandler.Instance.LogError(
								"win_slideware_binding_arg_errors",
								$"UpdatePlaceholdersByBytes: encodedImageBytes are null"); 
						}						
						adaptee.UpdatePlaceholdersByBytes(placeholdersData.activityUrls, placeholdersData.encodedImagesBytes);
						break;
					case "title":
						response.data = manager.Title();
						break;
					case "notes":
						response.data = manager.Notes();
						break;
					case "pollUrl":
						response.data = manager.PollUrl().ToString();
						break;
					case "allActivityUrls":
						response.data = manager.AllActivityUrlsJson();
						break;
					case "login":
						Trace.TraceInformation("login received");
						LoginMessage loginData = IpcMessage.ObjectFromJson<LoginMessage>(message.data);
						adaptee.HandleLogin(loginData.username);
						break;
					case "logout":
						adaptee.HandleLogout();
						break;
					case "fileName":
						Trace.TraceInformation("get filename received");
						response.data = manager.FileName();
						break;
					case "configApp":
						Trace.TraceInformation("configApp received");
						// The raw data string goes to the manager without parsing.
						manager.ConfigApp(message.data);
						break;
					// Reached only after authenticatePassword has succeeded, so both the password
					// that just matched and any later repeat end here without a reply.
					case passwordAction:
						if (!passwordAuthenticated)
						{
							Trace.TraceError("Pipe passwords do not match, unable to verify pipeserver. Please restart powerpoint. If this continues, ensure to check for updates and reinstall if none are available.");
						}
						return;
					// Unknown actions still get a reply, with the error field set so the requester
					// receives the error text.
					default:
						var errorMsg = "action (" + message.action + ") not recognized. Ignoring message.";
						response.error = errorMsg;
						ErrorHandler.Instance.LogError("win_spc_message_not_recognized", errorMsg);
						break;
				}
				// Send a success for all handled messages that didn't send an error
				Trace.TraceInformation("Responding with: "+response.ToJson());
				// Sent through SendMessage, so the reply is logged and dropped if no pong has
				// arrived yet.
				SendMessage(response);
			}
			catch (Exception e)
			{
				ErrorHandler.Electron.HandleException(e, "Client message recieved error");
			}
								
		}

		private void clientOnFault(object sender, Pipe.MessageEventArgs args)
		{
			// Re-raises a pipe fault with this client as the sender, in a new MessageEventArgs
			// carrying the same message text.
			Faulted?.Invoke(this, new MessageEventArgs()
			{
				Message = args.Message,
			});
		}

		/// <summary>
		/// Each password message is compared until one matches; after that, every message passes
		/// without a check. With PipePassword abc, a password message with data abd fails, a later
		/// one with abc succeeds, and a following title request is then served.
		/// </summary>
		private bool authenticatePassword(IpcMessage message)
		{
			// If already authenticated, the server is good.
			if (passwordAuthenticated)
			{
				return true;
			}

			// Cannot process messages until the server is authenticated.
			if (message.action != passwordAction)
			{
				Trace.TraceInformation($"Password not verified. Unable to process message type \"{message.action}\". Please verify connection with password to proceed.");
				return false;
			}
			
			Trace.TraceInformation("Password received, comparing passwords.");
			// Server is not authenticated, this is the first message and must be a password
			passwordAuthenticated = message.data == PipePassword;

			if (passwordAuthenticated)
			{
				Trace.TraceInformation("Server authenticated.");
			}
			else
			{
				ErrorHandler.Instance.LogError("win_pipe_password", "Pipe passwords do not match, unable to verify pipeserver.");
			}

			return passwordAuthenticated;
		}

		#endregion
	}
}
