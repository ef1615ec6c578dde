/*
 * Describes a message with action, data and requester strings that can be serialized to JSON.
 */
namespace JalvoRio.PowerPointAdaptee
{
  public interface IIpcMessage
  {
    string action { get; set; }
    string data { get; set; }
    string requester { get; set; }
    string ToJson();
  }

}
