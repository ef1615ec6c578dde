/*
 * Shows a user message by asking the web app controller to open the error-help route in a fixed
 * window, with the message's error code and text sent as query values. A null message or an unset
 * controller is reported to the error handler, and nothing opens.
 */
using System;
using System.Drawing;
using JalvoRio.ErrorHandling;
using JalvoRio.SharedUtilities;
using static JalvoRio.SharedUtilities.UrlUtilities;

namespace JalvoRio.PowerPointAdaptee {
  public class ModalNotificationStrategy : IUserNotificationStrategy {
    /// <summary>
    /// Must be assigned before compose is called, or compose only reports an error.
    /// </summary>
    public IWebAppController WebAppController { get; set; }

    /// <summary>
    /// Origin and size are combined into one Rectangle, so the window sits 50 pixels in from the
    /// top-left and measures 568 by 340.
    /// </summary>
    private static readonly Size SIZE = new Size(568 /* SLIDE_WIDTH - WINDOW_PADDING * 2 */, 340 /* SLIDE_HEIGHT - WINDOW_HEADER - WINDOW_PADDING * 2 */);
    private static readonly Point WINDOW_ORIGIN = new Point(50 /* WINDOW_PADDING */, 50 /* WINDOW_PADDING */);

    private const int HEADER = 20;
    private const string WINDOW_TITLE = "";

    public void compose(UserMessage message) {
      if (message == null) {
        ErrorHandler.Instance.HandleError("win_notification_message_null", "Null message passed to ModalNotificationStrategy ");
        return;
      }
      if (WebAppController == null) {
        ErrorHandler.Instance.HandleError("win_notification_controller_null", "Null IWebAppController passed to ModalNotificationStrategy ");
        return;
      }
      // Error code and message are encoded as query values.
      WebAppController.OpenWebApp(AppRoute.ErrorHelp, "?error_code=" + Uri.EscapeDataString(message.errorCode) + "&message=" + Uri.EscapeDataString(message.message), "", new Rectangle(WINDOW_ORIGIN, SIZE), false);
    }
  }
}
