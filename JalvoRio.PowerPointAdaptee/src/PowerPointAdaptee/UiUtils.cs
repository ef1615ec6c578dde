/*
 * Shows a modal warning box with only an OK button, telling the user the service could not be
 * reached.
 */
using System.Windows.Forms;

namespace JalvoRio.PowerPointAdaptee
{
    class UiUtils
    {
        public static void showConnectionErrorMessage()
        {
            MessageBox.Show("Could not connect to JalvoRio. Please check your internet connection and/or try again later.", "JalvoRio Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
        }
    }
}
