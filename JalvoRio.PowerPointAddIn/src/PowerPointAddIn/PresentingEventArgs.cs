using System;

namespace JalvoRio.PowerPointAddIn
{
    /// <summary>
    /// Tells whether a slideshow has started (true) or ended (false).
    /// </summary>
    public class PresentingEventArgs : EventArgs
    {
        public PresentingEventArgs(bool presenting)
        {
            Presenting = presenting;
        }

        public bool Presenting { get; }
    }
}
