/*
 * Strategy contract with a single method that composes a UserMessage.
 */
namespace JalvoRio.PowerPointAdaptee
{
    public interface IUserNotificationStrategy
    {
        void compose(UserMessage message);
    }
}
