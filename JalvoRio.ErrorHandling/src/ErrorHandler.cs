using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Rollbar;

namespace JalvoRio.ErrorHandling
{
    /// <summary>
    /// Reports errors to the trace log and to Rollbar. There are two lazily created reporters with
    /// separate API keys; each has its own DetectedErrors list and Enabled flag.
    /// </summary>
    public class ErrorHandler
    {
        /// <summary>
        ///     Timeout in ms for sending messages to rollbar
        /// </summary>
        private const int TIMEOUT = 1000;

        /// <summary>
        ///     Singleton instance of the ErrorHandler
        /// </summary>
        private static ErrorHandler instance;

        /// <summary>
        ///     Singleton instance of the ErrorHandler for electron
        /// </summary>
        private static ErrorHandler instanceElectron;

        /// <summary>
        ///     Lock object for sending to rollbar
        /// </summary>
        private static readonly object protection = new object();

        /// <summary>
        ///     Rollbar instance
        /// </summary>
        private IRollbar rollbar;

        private ErrorHandler(string key)
        {
            Enabled = true;
            DetectedErrors = new List<string>();

            // The configuration comes first: Rollbar sends only for loggers made after it starts.
            var config = new RollbarConfig(key);
            this.rollbar = RollbarFactory.CreateNew();
            this.rollbar.Configure(config);

            this.rollbar.InternalEvent += OnRollbarInternalEvent;

            System.Diagnostics.Trace.TraceInformation("Created new rollbar instance");
        }

        /// <summary>
        ///     Internal list of detected error codes.
        /// </summary>
        public List<string> DetectedErrors { get; private set; }

        /// <summary>
        ///     Informs whether the error handler is enabled or not.
        /// </summary>
        public bool Enabled { get; set; }

        public static ErrorHandler Instance
        {
            get { return instance ?? (instance = new ErrorHandler(Properties.Settings.Default.api_key)); }
        }

        public static ErrorHandler Electron
        {
            get
            {
                return instanceElectron ??
                       (instanceElectron = new ErrorHandler(Properties.Settings.Default.electron_api_key));
            }
        }

        /// <summary>
        ///     Adds an error code to the internal error detection list
        /// </summary>
        /// <param name="error">Code of the error</param>
        private void addError(string error)
        {
            // Null or empty codes are ignored, and each code is kept once. The list preserves
            // first-seen order.
            if (!string.IsNullOrEmpty(error) && !this.DetectedErrors.Contains(error))
            {
                this.DetectedErrors.Add(error);
            }
        }

        /// <summary>
        ///     Handles an exception found internally in our code. The exception will be parsed and
        ///     sent to rollbar, similar to how it is handled in the Electron error handling.
        /// </summary>
        /// <param name="ex">Exception after executed in our code.</param>
        public void HandleException(Exception ex)
        {
            if (ex == null)
            {
                return;
            }
            // The code is derived from HResult, e.g. HResult -2147024894 gives "win_-2147024894".
            var code = $"win_{ex.HResult}";
            this.HandleException(ex, code);
        }

        /// <summary>
        ///     Handles an exception found internally in our code with a specially code provided.
        ///     The exception will be parsed and sent to rollbar, similar to how it is handled in
        ///     the Electron error handling.
        /// </summary>
        /// <param name="ex">Exception after executed in our code.</param>
        /// <param name="message">Additional message to display</param>
        public void HandleException(Exception ex, string message)
        {
            // The message argument doubles as the recorded error code.
            this.addError(message);
            message = $"Message: {message}\r\n\r\nException: {ex}\r\n\r\nStack: {Environment.StackTrace}";
            this.sendToRollbar(message);
        }

        /// <summary>
        ///     Logs an error that is not recognize currently. This will be written to the trace log.
        /// </summary>
        /// <param name="ex">Handled exception that we do not recognize</param>
        public void LogError(Exception ex)
        {
            if (ex == null)
            {
                return;
            }

            var code = $"win_{ex.HResult}";
            this.LogError(code, ex.Message);
        }

        /// <summary>
        ///     Logs an error into the trace log using a specific error code. Use this when you detect an internal error.
        /// </summary>
        /// <param name="errorCode">Code of the error</param>
        /// <param name="message">Message of the error</param>
        public void LogError(string errorCode, string message)
        {
            this.addError(errorCode);
            // This only traces; nothing is sent to Rollbar.
            System.Diagnostics.Trace.TraceError(errorCode + ": " + message + "\r\n\r\nStack: " + Environment.StackTrace);
        }

        /// <summary>
        ///     Logs an error into rollbar with a specific error code. We use this when we receive errors outside of our code and
        ///     we
        ///     want to confirm such problem. It also receives an additional message to explicitly explain what happened.
        /// </summary>
        /// <param name="errorCode">Code of the error</param>
        /// <param name="message">Additional message to attach to the call</param>
        public void HandleError(string errorCode, string message)
        {
            this.addError(errorCode);
            // Produces "code: Message: text" followed by the current stack, not an exception's
            // stack.
            message = errorCode + ": Message: " + message + "\r\n\r\nStack: " + Environment.StackTrace;
            this.sendToRollbar(message);
        }

        /// <summary>
        ///     Sends an error to rollbar
        /// </summary>
        private void sendToRollbar(string message)
        {
            // The lock is static, so sends from Instance and Electron are serialized together, not
            // just per reporter.
            lock (protection)
            {
                try
                {
                    // The message is traced even when Enabled is false. Enabled only gates the
                    // network send.
                    System.Diagnostics.Trace.TraceError(message);

                    var custom = new Dictionary<string, object>();
                    var uri = new Uri(Assembly.GetExecutingAssembly().CodeBase);

                    // The version tag is read from JalvoRio.PowerPointAdaptee.dll in the same
                    // folder as this assembly. CodeBase is a file URI, so it goes through
                    // Uri.LocalPath to get a usable directory. If that file is missing or can't
                    // load, the error is sent without the version.
                    string path = Path.Combine(Path.GetDirectoryName(uri.LocalPath), "JalvoRio.PowerPointAdaptee.dll");
                    try
                    {
                        string version = Assembly.LoadFile(path).GetName().Version.ToString();
                        custom.Add("version", version);
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.TraceError("No version for rollbar " + ex.Message);
                    }

                    System.Diagnostics.Trace.TraceError("Sending error to rollbar");
                    if (!this.Enabled)
                    {
                        return;
                    }
                    // This blocks for up to TIMEOUT (1000 ms) while holding the lock, so
                    // concurrent reports wait for each other.
                    this.rollbar.AsBlockingLogger(TimeSpan.FromMilliseconds(TIMEOUT)).Error(message, custom);
                }
                catch (Exception ex)
                {
                    // There probably was a network failure to send rollbar stuff
                    System.Diagnostics.Trace.TraceError("Could not send rollbar " + ex.ToString());

                    // Walks the whole exception tree with an explicit stack, tracing each message.
                    // AggregateException children and ReflectionTypeLoadException loader
                    // exceptions are expanded. For other types, only the InnerException chain is
                    // followed.
                    Stack<Exception> exceptionsStack = new Stack<Exception>();
                    exceptionsStack.Push(ex);

                    while (exceptionsStack.Count > 0)
                    {
                        Exception currentException = exceptionsStack.Pop();
                        System.Diagnostics.Trace.TraceError(currentException.Message);

                        if (currentException is AggregateException)
                        {
                            ((AggregateException)currentException).InnerExceptions.ToList()
                                .ForEach(delegate (Exception x) { exceptionsStack.Push(x); });
                        }
                        else if (currentException is ReflectionTypeLoadException)
                        {
                            ((ReflectionTypeLoadException)currentException).LoaderExceptions.ToList()
                                .ForEach(delegate (Exception x) { exceptionsStack.Push(x); });
                        }
                        else if (currentException.InnerException != null)
                        {
                            exceptionsStack.Push(currentException.InnerException);
                        }
                    }
                }
            }
        }

        /// <summary>
        ///     Called when rollbar reports an internal event
        /// </summary>
        private static void OnRollbarInternalEvent(object sender, RollbarEventArgs e)
        {
            try
            {
                System.Diagnostics.Trace.TraceError("Internal rollbar event");
                System.Diagnostics.Trace.TraceError(e.TraceAsString());
            }
            catch (Exception ex)
            {
                // The handler is static, so the code is always recorded on the add-in reporter,
                // even when the event came from the Electron reporter.
                ErrorHandler.Instance.addError("win_network_failure");
                System.Diagnostics.Trace.TraceError("Error in internal event " + ex.Message);
            }
        }
    }
}
