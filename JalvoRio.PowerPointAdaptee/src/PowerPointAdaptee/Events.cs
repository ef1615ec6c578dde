/*
 * Declares delegate signatures for browser lifecycle notifications; only the fault handler carries
 * MessageEventArgs with a message.
 */
using System;
using Pipe;

namespace JalvoRio.PowerPointAdaptee
{
	public delegate void BrowserClosedEventHandler(object sender, EventArgs args);
	public delegate void BrowserError(object sender, EventArgs args);
	public delegate void BrowserReadyEventHandler(object sender, EventArgs e);
	public delegate void BrowserFaultEventHandler(object sender, MessageEventArgs args);
}
