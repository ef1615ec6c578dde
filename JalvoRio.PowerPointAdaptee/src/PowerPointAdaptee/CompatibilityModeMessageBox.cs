using System.Diagnostics;
using System.Windows.Forms;

namespace JalvoRio.PowerPointAdaptee
{
    public static class CompatibilityModeMessageBox
    {
        /// <summary>
        /// Modal: blocks the caller until the dialog closes. Cancel or the close box opens nothing.
        /// </summary>
        public static void ShowMessage()
        {
            var message = "In order to present your JalvoRio activities, you will need to update your PowerPoint settings, quit, and reload.\n" +
                "Once you have done so the activities in your presentation should display successfully. \n\nClick 'OK' to view the JalvoRio support article for how to update this setting.";
            var supportUrl = "https://support.jalvorio.com/hc/en-us/articles/24285506096155--Activities-will-not-display-in-PowerPoint-compatibility-mode";
            
            // Show the message box with OK and Cancel buttons. The cancel button hides the message box
            var result = MessageBox.Show(message, "JalvoRio PowerPoint Compatibility Mode Warning", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);

            // If the user clicks OK, open the support link in the default browser
            if (result == DialogResult.OK)
            {
                // On .NET Framework, Process.Start with a string uses the shell, so the URL opens
                // in the default browser. Any exception from the shell is not caught here.
                Process.Start(supportUrl);
            }
        }
    }
}
