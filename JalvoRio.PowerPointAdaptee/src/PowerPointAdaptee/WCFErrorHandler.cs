/*
 * Acts as a WCF error handler: ProvideFault leaves the fault untouched, and HandleError passes the
 * exception to the shared error handler, then traces its message, the inner exception's message
 * (one level only) and the stack trace.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using JalvoRio.ErrorHandling;

namespace JalvoRio.PowerPointAdaptee
{
	public class WCFErrorHandler : IErrorHandler
    {
        /// <summary>
        /// WCF calls HandleError for the same error after this, which reports it once.
        /// </summary>
        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
        }

        public bool HandleError(Exception error)
        {
			ErrorHandler.Instance.HandleException(error);

            System.Diagnostics.Trace.TraceError("Caught WCF error: {0}", error.Message);

            if (error.InnerException != null)
            {
                System.Diagnostics.Trace.TraceError("{0}", error.InnerException.Message);
            }

            System.Diagnostics.Trace.TraceError("CallStack: {0}", error.StackTrace);
            // Returning false tells WCF the error is not fully handled, so its default handling,
            // such as aborting the session, still runs.
            return false;
        }
    }
}
