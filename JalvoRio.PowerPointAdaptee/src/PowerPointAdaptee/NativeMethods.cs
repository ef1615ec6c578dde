/*
 * Declares Win32 calls that find the foreground window's thread, join thread input, raise and show
 * a window, and move one window under another parent.
 */
using System;
using System.Runtime.InteropServices;

namespace JalvoRio.PowerPointAdaptee
{
    /// <summary>
    /// The window calls that bring the slideshow to the front and place the browser's windows.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// Passed as nCmdShow to ShowWindow: shows the window at its current size and position.
        /// </summary>
        public const int SW_SHOW = 5;

        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        /// <summary>
        /// Passing IntPtr.Zero for lpdwProcessId skips the process id; only the thread id is
        /// returned.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern uint GetWindowThreadProcessId(IntPtr hWnd, IntPtr lpdwProcessId);

        [DllImport("kernel32.dll")]
        public static extern uint GetCurrentThreadId();

        /// <summary>
        /// With fAttach true the two threads share input state; calling again with false detaches
        /// them.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool AttachThreadInput(uint idAttach, uint idAttachTo, bool fAttach);

        [DllImport("user32.dll")]
        public static extern bool BringWindowToTop(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        public static extern long SetParent(IntPtr hWndChild, IntPtr hWndNewParent);
    }
}
