/*
 * Contract for starting, restarting, monitoring, killing and shutting down a browser process,
 * which is exposed through the settable BrowserProcess property.
 */
using System.Diagnostics;

namespace JalvoRio.PowerPointAdaptee
{
  public interface IProcessManager
  {
    Process BrowserProcess { get; set; }
    void StartBrowser();
    void RestartBrowser();
    void StartMonitoring();
    void StopMonitoring();
    void Shutdown();
    bool BrowserRunning();
    void KillBrowser();
    /// <summary>
    /// The kill timer is switched on and off separately from the direct KillBrowser call.
    /// </summary>
    void EnableKillTimer();
    void DisableKillTimer();
  }
}
