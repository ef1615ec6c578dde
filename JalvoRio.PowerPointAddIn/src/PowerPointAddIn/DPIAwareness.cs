/*
 * Picks a bitmap resource matched to the desktop DPI, falling back to the plain resource name. The
 * DPI is read from GDI device caps of the screen DC, and GetDPIAwareImageResource builds the
 * lookup name from it.
 */
using System;
using System.Drawing;
using JalvoRio.ErrorHandling;

namespace JalvoRio.PowerPointAddIn
{
    class DPIAwareness
    {
        /// <summary>
        /// Averages horizontal and vertical logical DPI, so 96 and 96 give (96 + 96) * 0.5 = 96.
        /// The screen DC is released before returning.
        /// </summary>
        public static float SystemDpiForDesktop()
        {
            IntPtr hdc = NativeMethods.GetDC(IntPtr.Zero);
            int dpiX = NativeMethods.GetDeviceCaps(hdc, (int)NativeMethods.DeviceCap.LOGPIXELSX);
            int dpiY = NativeMethods.GetDeviceCaps(hdc, (int)NativeMethods.DeviceCap.LOGPIXELSY);
            NativeMethods.ReleaseDC(IntPtr.Zero, hdc);
            return (float)((dpiX + dpiY) * 0.5);
        }

        public static Bitmap GetDPIAwareImageResource(string name)
        {
            Bitmap ret = null;
            try
            {
                // Looks up "name_DPI_dpi", for example "settings_96_dpi" at 96 DPI. A missing
                // resource or an exception leaves ret null, and finally then loads the plain name,
                // which may itself be null.
                Bitmap resource = (Bitmap)Properties.Resources.ResourceManager.GetObject(string.Format("{0}_{1}_dpi", name, SystemDpiForDesktop()), Properties.Resources.Culture);
                if (resource != null)
                {
                    ret = resource;
                }

            }
            catch (System.Exception e)
            {
                ErrorHandler.Instance.LogError("win_adaptee_dpi_awareness_resource", "Failed to load dpi aware image " + e.Message);
            }
            finally
            {
                if (ret == null)
                {
                    ret = (Bitmap)Properties.Resources.ResourceManager.GetObject(name, Properties.Resources.Culture);
                }
            }
            return ret;
        }
    }

}
