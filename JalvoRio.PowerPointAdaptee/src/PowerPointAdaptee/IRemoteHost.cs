/*
 * Contract that exposes a read-only IRemoteBrowserManager, with no setter for callers.
 */
namespace JalvoRio.PowerPointAdaptee
{
  public interface IRemoteHost
  {
    IRemoteBrowserManager RemoteBrowserManager { get; }
  }
}
