using System;
using System.Diagnostics;
using System.Text;

namespace JalvoRio.Tests
{
    /// <summary>Collects what is traced while it is open.</summary>
    public sealed class TraceCapture : TraceListener
    {
        private readonly StringBuilder text = new StringBuilder();

        /// <summary>
        /// Registers itself globally; it keeps collecting until disposed.
        /// </summary>
        public TraceCapture() { Trace.Listeners.Add(this); }

        /// <summary>
        /// Lock because tracing may come from other threads.
        /// </summary>
        public string Text { get { lock (text) return text.ToString(); } }

        public override void Write(string message) { lock (text) text.Append(message); }

        public override void WriteLine(string message) { lock (text) text.AppendLine(message); }

        protected override void Dispose(bool disposing) { Trace.Listeners.Remove(this); base.Dispose(disposing); }
    }
}
