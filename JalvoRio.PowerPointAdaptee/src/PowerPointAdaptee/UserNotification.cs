/*
 * Passes user messages to a notification strategy. Instance is the most recently constructed
 * object and stays null until one is built, so Show callers depend on construction having happened
 * earlier.
 */
namespace JalvoRio.PowerPointAdaptee {
  public class UserNotification {
    private static UserNotification instance;
    public static UserNotification Instance {
      get {
        return instance;
      }
    }

    private IUserNotificationStrategy strategy;

    public UserNotification(IUserNotificationStrategy strategy) {
      this.strategy = strategy;
      instance = this;
    }

    public void Show(UserMessage message) {
      this.strategy.compose(message);
    }
  }
}
