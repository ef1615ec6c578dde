using System;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using JalvoRio.ErrorHandling;
using Xunit;

namespace JalvoRio.Tests
{
    public class ErrorHandlingTests
    {
        [Fact]
        public void ErrorsAreTracedAndRecordedOnce()
        {
            // Instance is shared across tests, so DetectedErrors also holds earlier tests' errors.
            // For that reason the asserts look at single names only.
            var handler = ErrorHandler.Instance;
            using (var trace = new TraceCapture())
            {
                handler.LogError("test_logged", "first");
                handler.LogError("test_logged", "again");
                handler.LogError(new InvalidOperationException("bad state"));

                Assert.Contains("test_logged: first", trace.Text);
                // An exception is named "win_" plus its HResult; -2146233079 is the HResult of
                // InvalidOperationException.
                Assert.Contains("win_-2146233079: bad state", trace.Text);
                // A second error with the same name is traced but not recorded again.
                Assert.Equal(1, handler.DetectedErrors.Count(e => e == "test_logged"));
                Assert.Contains("win_-2146233079", handler.DetectedErrors);
                // LogError traces and records the error but starts no send.
                Assert.DoesNotContain("Sending error to rollbar", trace.Text);
            }
        }

        [Fact]
        public void ADisabledReporterTracesButSendsNothing()
        {
            var handler = ErrorHandler.Instance;
            // Enabled is restored in finally because the shared Instance is used by the other
            // tests.
            handler.Enabled = false;
            try
            {
                using (var trace = new TraceCapture())
                {
                    handler.HandleError("test_disabled", "kept here");
                    Assert.Contains("test_disabled: Message: kept here", trace.Text);
                    // When disabled, the send line is still traced, but no send failure follows
                    // it.
                    Assert.Contains("Sending error to rollbar", trace.Text);
                    Assert.DoesNotContain("Could not send rollbar", trace.Text);
                }
            }
            finally
            {
                handler.Enabled = true;
            }
        }

        [Fact]
        public void AReportReachesTheRollbarService()
        {
            int port = HostSession.FreePort();
            var start = new ProcessStartInfo("mono", $"\"{HostSession.Install}RollbarService.exe\" {port}") { UseShellExecute = false, RedirectStandardOutput = true };
            using (var service = Process.Start(start))
            {
                // The service prints one line once it listens, then two lines for each item it
                // receives.
                Assert.StartsWith("[rollbar] listening", service.StandardOutput.ReadLine());
                // This is set before the HostSession starts, so the host process inherits the
                // endpoint.
                Environment.SetEnvironmentVariable("ROLLBAR_ENDPOINT", $"http://127.0.0.1:{port}/api/1/");
                try
                {
                    using (var host = new HostSession())
                    {
                        // The plugin reports a message that it cannot handle.
                        host.Browser("pollUrl");
                        // The read runs on a task so that a silent service fails the test after 30
                        // s instead of blocking it.
                        var item = Task.Run(() => service.StandardOutput.ReadLine() + "\n" + service.StandardOutput.ReadLine());
                        Assert.True(item.Wait(30000), "no item reached the service");
                        string version = typeof(JalvoRio.PowerPointAdaptee.Proxy).Assembly.GetName().Version.ToString();
                        Assert.Matches($@"^\[rollbar\] item \w+ token=\S+ level=error version={Regex.Escape(version)}\n\[rollbar\] message Message: Client message recieved error", item.Result);
                    }
                }
                finally
                {
                    // Cleared so that later sessions in this process do not report to the stopped
                    // service.
                    Environment.SetEnvironmentVariable("ROLLBAR_ENDPOINT", null);
                    service.Kill();
                }
            }
        }

        [Fact]
        public void ReportsThatCannotBeSentAreTraced()
        {
            using (var trace = new TraceCapture())
            {
                // Electron is a separate handler: its errors stay out of Instance's list, and a
                // failed send is traced rather than thrown. A null exception is handled without
                // throwing.
                ErrorHandler.Electron.HandleError("test_handled", "no network");
                ErrorHandler.Electron.HandleException(null);

                Assert.Contains("test_handled", ErrorHandler.Electron.DetectedErrors);
                Assert.DoesNotContain("test_handled", ErrorHandler.Instance.DetectedErrors);
                Assert.Contains("Could not send rollbar", trace.Text);
            }
        }
    }
}
