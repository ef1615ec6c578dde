using System;
using System.Linq;
using JalvoRio.ErrorHandling;
using Xunit;

namespace JalvoRio.Tests
{
    public class ErrorHandlingTests
    {
        [Fact]
        public void ErrorsAreTracedAndRecordedOnce()
        {
            var handler = ErrorHandler.Instance;
            using (var trace = new TraceCapture())
            {
                handler.LogError("test_logged", "first");
                handler.LogError("test_logged", "again");
                handler.LogError(new InvalidOperationException("bad state"));

                Assert.Contains("test_logged: first", trace.Text);
                Assert.Contains("win_-2146233079: bad state", trace.Text);
                Assert.Equal(1, handler.DetectedErrors.Count(e => e == "test_logged"));
                Assert.Contains("win_-2146233079", handler.DetectedErrors);
                Assert.DoesNotContain("Sending error to rollbar", trace.Text);
            }
        }

        [Fact]
        public void ADisabledReporterTracesButSendsNothing()
        {
            var handler = ErrorHandler.Instance;
            handler.Enabled = false;
            try
            {
                using (var trace = new TraceCapture())
                {
                    handler.HandleError("test_disabled", "kept here");
                    Assert.Contains("test_disabled: Message: kept here", trace.Text);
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
        public void ReportsThatCannotBeSentAreTraced()
        {
            using (var trace = new TraceCapture())
            {
                ErrorHandler.Electron.HandleError("test_handled", "no network");
                ErrorHandler.Electron.HandleException(null);

                Assert.Contains("test_handled", ErrorHandler.Electron.DetectedErrors);
                Assert.DoesNotContain("test_handled", ErrorHandler.Instance.DetectedErrors);
                Assert.Contains("Could not send rollbar", trace.Text);
            }
        }
    }
}
