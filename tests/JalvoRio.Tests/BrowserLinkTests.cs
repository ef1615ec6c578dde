using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace JalvoRio.Tests
{
    /// <summary>The plugin's link with the browser process, run from the start command.</summary>
    public class BrowserLinkTests
    {
        [Fact]
        public void BrowserStartsWithItsFlagsAndAnswersOnceReady()
        {
            using (var host = new HostSession())
            {
                var started = host.WaitFor(@"\[browser\] started with (.*)");
                // The pipe flag holds two GUID-shaped values (36 hex digits and dashes each),
                // separated by a comma.
                Assert.Matches(@"--bririria-pipe=[0-9a-f-]{36},[0-9a-f-]{36}", started.Groups[1].Value);
                Assert.Contains("--bririria-presenter-url=https://presenter.jalvorio.com/presentation_root/", started.Groups[1].Value);

                // An action is answered only once the pipe is authenticated and the browser ready.
                host.Browser("totalSlides");
                // The plugin answers -1 for totalSlides here, in a session that opened no deck.
                host.WaitFor(@"received \{""action"":""totalSlides"",""data"":""-1""");
                Assert.True(host.Quit());
                // Contains rather than WaitFor: Quit has already waited up to 30 s for the host to
                // exit, by which time the shutdown line is in the output.
                Assert.Contains("[browser] received {\"action\":\"shutdown\"", host.Output);
                host.WaitFor(@"\[browser\] closed");
            }
        }

        [Fact]
        public void ModifiedBrowserFilesStopTheStartWithNoRestart()
        {
            string copy = HostSession.CopyInstall("jalvorio-modified-install");
            File.AppendAllText(copy + "bririria_browsers-win32-x64/Resources/app.asar", "modified");

            using (var host = new HostSession(copy))
            {
                host.WaitFor("Loaded the add-in");
                host.Send("click help");
                // With no browser start there is nothing to wait for, so a fixed pause gives the
                // plugin time to start one if it would.
                Thread.Sleep(5000);
                Assert.Equal(0, host.Count(@"\[browser\] started"));
            }
        }

        [Fact]
        public void ABrowserThatDiesIsRestarted()
        {
            using (var host = new HostSession())
            {
                host.Browser("isPresenting");
                host.WaitFor(@"received \{""action"":""isPresenting"",""data"":""false""");
                foreach (var browser in Process.GetProcessesByName("bririria_browsers"))
                {
                    browser.Kill();
                }
                // WaitFor counts every match since the session began, so count 2 waits for the
                // restart and not the first start.
                host.WaitFor(@"\[browser\] started", 2);
                host.Browser("isPresenting");
                host.WaitFor(@"received \{""action"":""isPresenting""", 2);
            }
        }
    }
}
