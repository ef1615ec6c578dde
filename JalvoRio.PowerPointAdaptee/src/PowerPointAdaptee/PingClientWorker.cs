using System;
using System.ComponentModel;
using JalvoRio.WCFContracts;
using System.Threading;
using System.ServiceModel;
using JalvoRio.ErrorHandling;

namespace JalvoRio.PowerPointAdaptee
{
    /// <summary>
    /// Pings the browser container every 5 seconds until the channel faults.
    /// </summary>
    class PingClientWorker : BackgroundWorker
    {
        IBrowserContainer remoteManager;

        public PingClientWorker(IBrowserContainer remoteManager)
        {
            this.remoteManager = remoteManager;
        }

        protected override void OnDoWork(DoWorkEventArgs e)
        {
            base.OnDoWork(e);

            while (true)
            {
                try
                {
                    // Sleeping before Ping means the first ping goes out 5 seconds after start.
                    Thread.Sleep(5000);
                    remoteManager.Ping();
                }
                catch (ThreadAbortException)
                {
                    // The thread handling the ping may have been killed while this one was
                    // sleeping and got the abort message first. Let it die quietly; this isn't an error.
                }
                catch (CommunicationObjectFaultedException exception)
                {
                    // A faulted channel can't be used again, so the loop ends here.
                    ErrorHandler.Instance.HandleException(exception);
                    return;
                }
                catch (Exception exception)
                {
                    // Other errors are reported and pinging goes on.
                    ErrorHandler.Instance.HandleException(exception);
                }
            }
        }
    }
}
