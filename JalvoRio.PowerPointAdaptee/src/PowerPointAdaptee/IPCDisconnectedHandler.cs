/*
 * Declares the IPCDisconnected delegate, a standard handler signature taking a sender and
 * EventArgs.
 */
using System;

namespace JalvoRio.PowerPointAdaptee
{
  public delegate void IPCDisconnected(object sender, EventArgs args);
}
