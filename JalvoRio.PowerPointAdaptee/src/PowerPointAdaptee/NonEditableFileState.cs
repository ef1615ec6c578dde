/*
 * Decides whether a presentation cannot be edited and, if so, shows the user a message and logs
 * it. The checks run in the order protected, final, read-only, and the first match wins, so only
 * one notice appears. True means non-editable. A null presentation is logged and returns false.
 */
namespace JalvoRio.PowerPointAdaptee {
  using JalvoRio.ErrorHandling;
  using System.Diagnostics;

  public static class NonEditableFileState {

    /// <summary>
    /// The message key and log code are built from errorType. For example, "final" gives
    /// "final_mode_error" and "win_presentation_final".
    /// </summary>
    private static void showAndLogError(string errorType) {
      UserNotification.Instance.Show(new UserMessage($"{errorType}_mode_error"));
      ErrorHandler.Instance.LogError($"win_presentation_{errorType}", $"non editable - presentation is {errorType}");
    }
    
    public static bool CheckAndNotify(PresentationProxy presentation) {
      Trace.TraceInformation("Checking file state...");
      if (presentation == null) {
        ErrorHandler.Instance.LogError("win_com_communication", "non editable - presentation is null");
        return false;
      }
      if (presentation.IsProtected) {
        showAndLogError("protected");
        return true;
      }
      if (presentation.IsFinal){ 
        showAndLogError("final");
        return true;
      }
      if (presentation.IsReadOnly) {
        showAndLogError("read_only");
        return true; 
      }
      return false;
    }
  }
}
