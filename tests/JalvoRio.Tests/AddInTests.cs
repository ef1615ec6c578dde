using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace JalvoRio.Tests
{
    /// <summary>The add-in's own jobs: updates and the network settings.</summary>
    public class AddInTests
    {
        /// <summary>
        /// Returns a copy of the install whose appcast lists 9.9.9, so the add-in there always sees
        /// a newer release. The config sets update_interval, which is 60 unless a test passes
        /// another value.
        /// </summary>
        private static string newerRelease(string name, int updateInterval = 60)
        {
            string copy = HostSession.CopyInstall(name);
            File.WriteAllText(copy + "appcast.xml", "<item><version>9.9.9</version></item>");
            File.WriteAllText(copy + "POWERPNT.exe.config", $@"<?xml version=""1.0"" encoding=""utf-8""?>
<configuration>
  <configSections>
    <sectionGroup name=""applicationSettings"" type=""System.Configuration.ApplicationSettingsGroup, System"">
      <section name=""JalvoRio.PowerPointAddIn.Properties.Settings"" type=""System.Configuration.ClientSettingsSection, System"" />
    </sectionGroup>
  </configSections>
  <applicationSettings>
    <JalvoRio.PowerPointAddIn.Properties.Settings>
      <setting name=""update_interval"" serializeAs=""String""><value>{updateInterval}</value></setting>
    </JalvoRio.PowerPointAddIn.Properties.Settings>
  </applicationSettings>
</configuration>");
            return copy;
        }

        /// <summary>
        /// The plain install has no newer release, so the first session must report that it is up
        /// to date.
        /// </summary>
        [Fact]
        public void CheckForUpdatesTellsTheStatus()
        {
            using (var host = new HostSession())
            {
                host.Send("click update");
                host.Send("dialog");
                host.WaitFor(@"dialog ""You're up-to-date!""");
                host.Send("press OK");
            }

            // DisableUpdate is written machine-wide, so this test needs rights to write HKLM. The
            // finally removes the value so later sessions see updates enabled.
            using (var key = Registry.LocalMachine.CreateSubKey(@"Software\JalvoRio"))
            {
                key.SetValue("DisableUpdate", 1);
                key.Flush();
                try
                {
                    using (var host = new HostSession())
                    {
                        host.Send("click update");
                        host.Send("dialog");
                        host.WaitFor(@"dialog ""Updates disabled""");
                        host.Send("press OK");
                    }
                }
                finally
                {
                    key.DeleteValue("DisableUpdate", false);
                }
            }

            // In Request mode the user is asked first; declining installs nothing.
            using (var host = new HostSession(newerRelease("jalvorio-newer-release")))
            {
                host.WaitFor("Loaded the add-in");
                host.Send("ribbon");
                host.WaitFor(@"update\s+Update available\s+enabled=True", 1, 10);
                host.Send("click update");
                host.Send("dialog");
                host.WaitFor(@"dialog ""Update available""");
                host.Send("press No");
                host.Send("ribbon");
                // Declining must leave the update on offer, with the same label and the button
                // still enabled.
                host.WaitFor(@"update\s+Update available\s+enabled=True", 2);
            }
        }

        [Fact]
        public void AnAutomaticUpdateWaitsForTheShowToEnd()
        {
            string deck = HostSession.Deck("update", new[] { "One" });
            using (var key = Registry.CurrentUser.CreateSubKey(@"Software\JalvoRio"))
            {
                // AutoUpdate is set per user, and with an update_interval of 1 the add-in finds
                // the release while the show runs. The sleep gives that check time. The label must
                // still say "Update available", because nothing is installed during a show.
                key.SetValue("AutoUpdate", 1);
                key.Flush();
                try
                {
                    using (var host = new HostSession(newerRelease("jalvorio-automatic-update", 1)))
                    {
                        host.Send("open " + deck);
                        host.Send("show");
                        host.WaitFor("Showing slide 1");
                        System.Threading.Thread.Sleep(6000);
                        host.Send("ribbon");
                        host.WaitFor(@"update\s+Update available\s+enabled=True");

                        host.Send("end");
                        // Ending the show lets the update go ahead. The browser is told to shut
                        // down, and the button then reads "Updating" and is disabled.
                        host.WaitFor(@"received \{""action"":""shutdown""", 1, 20);
                        host.Send("ribbon");
                        host.WaitFor(@"update\s+Updating\s+enabled=False");
                    }
                }
                finally
                {
                    key.DeleteValue("AutoUpdate", false);
                }
            }
        }

        [Fact]
        public void TheNetworkSettingsAreSavedAndReachTheBrowser()
        {
            try
            {
                using (var host = new HostSession())
                {
                    // The browser must be running first, so that the settings change shows up as a
                    // restart with the new arguments.
                    host.WaitFor(@"\[browser\] started");
                    host.Send("click menu-settings-network");
                    host.Send("set host proxy.test");
                    host.Send("set port 3128");
                    host.Send("press ok");
                    host.WaitFor(@"\[browser\] started with --proxy-server=proxy\.test:3128");
                    // A browser that dies after the change is started again.
                    foreach (var browser in Process.GetProcessesByName("bririria_browsers"))
                    {
                        browser.Kill();
                    }
                    // The restarted browser must carry the same proxy argument.
                    host.WaitFor(@"\[browser\] started with --proxy-server=proxy\.test:3128", 2);
                }
                // A new session starts with the proxy, so the settings outlast the session.
                using (var host = new HostSession())
                {
                    host.WaitFor(@"\[browser\] started with --proxy-server=proxy\.test:3128");
                    // An empty port leaves the port out.
                    host.Send("click menu-settings-network");
                    host.Send("set port");
                    host.Send("press ok");
                    // The proxy argument has to come right before the pipe argument for this
                    // pattern to match.
                    host.WaitFor(@"\[browser\] started with --proxy-server=proxy\.test --bririria-pipe");
                }
            }
            finally
            {
                // Clears host and port so later sessions start the browser without a proxy; the
                // expected "started with --bririria-pipe" confirms this.
                using (var host = new HostSession())
                {
                    host.Send("click menu-settings-network");
                    host.Send("set host");
                    host.Send("set port");
                    host.Send("press ok");
                    host.WaitFor(@"\[browser\] started with --bririria-pipe");
                }
            }
        }
    }
}
