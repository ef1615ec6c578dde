/*
 * Message fields: a url, a MessageRect and a backgroundWindow flag, all of them settable.
 */
namespace JalvoRio.PowerPointAdaptee
{
  public interface ISlidewareMessage
  {
    string url { get; set; }
    MessageRect rect { get; set; }
    bool backgroundWindow { get; set; }
  }
}
