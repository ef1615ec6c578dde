using System;

namespace JalvoRio.PowerPointAdaptee
{
    /// <summary>
    /// Carries the error code or text of a browser fault.
    /// </summary>
    public class MessageEventArgs : EventArgs
    {
        public string Message { get; set; }
    }
}
