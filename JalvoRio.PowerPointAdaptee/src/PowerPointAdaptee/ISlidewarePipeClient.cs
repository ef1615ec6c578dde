/*
 * Pipe client contract for connecting, disconnecting and sending IIpcMessage values, with failures
 * reported through a FaultEvent from Pipe.
 */
using System.Diagnostics;
using Pipe;

namespace JalvoRio.PowerPointAdaptee
{
  public interface ISlidewarePipeClient
  {
    Process BrowserProcess { get; set; }
    bool Connected { get;  }
    event FaultEvent Fault;

    bool Connect();
    bool Disconnect();
    /// <summary>
    /// Returns a bool, so callers can detect a send that did not succeed.
    /// </summary>
    bool SendMessage(IIpcMessage ipcMessage);
    void DestroyClient();

  }
}
