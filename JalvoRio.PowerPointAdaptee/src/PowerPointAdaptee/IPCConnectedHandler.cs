/*
 * Declares the IPCConnected delegate, a standard handler signature taking a sender and EventArgs.
 */
using System;

namespace JalvoRio.PowerPointAdaptee
{
  public delegate void IPCConnected(object sender, EventArgs args);
}
