using JalvoRio.PowerPointAdaptee;
using Microsoft.Win32;
using Xunit;

namespace JalvoRio.Tests
{
    public class ConfigTests
    {
        [Fact]
        public void TheWebAppConfigMovesTheScreensOnlyToAJalvoRioDomain()
        {
            using (var host = new HostSession())
            {
                host.Browser(@"configApp {""name"":""eu"",""presenter_url"":""https://eu.jalvorio.com/""}");
                // A jalvorio.com presenter url moves the window to that host's login page, opened
                // in the background.
                host.WaitFor(@"""updateWindow"",""data"":""\{\\""url\\"":\\""https://eu\.jalvorio\.com/login_information/\\"".*\\""backgroundWindow\\"":true");
                // The second config points outside jalvorio.com. Waiting for its second receipt
                // makes the help click come after it was handled.
                host.Browser(@"configApp {""name"":""elsewhere"",""presenter_url"":""https://presenter.example.com/""}");
                host.WaitFor(@"received \{""action"":""configApp""", 2);
                host.Send("click help");
                host.WaitFor(@"""updateWindow"",""data"":""\{\\""url\\"":\\""https://eu\.jalvorio\.com/help/");
                // The help page stays on the eu host set by the first config.
                Assert.DoesNotContain("presenter.example.com/help", host.Output);
            }
        }

        [Fact]
        public void WebContentFollowsTheMachineSetting()
        {
            // This writes to HKLM, so the test needs rights to it. The value is deleted in finally
            // so later tests see the default, which is enabled.
            using (var key = Registry.LocalMachine.CreateSubKey(@"Software\JalvoRio"))
            {
                try
                {
                    Assert.True(AppConfigManager.IsFeatureEnabled(AppConfigManager.Feature.InsertWebContent));
                    key.SetValue("WebContent", 0);
                    Assert.False(AppConfigManager.IsFeatureEnabled(AppConfigManager.Feature.InsertWebContent));
                    key.SetValue("WebContent", 1);
                    Assert.True(AppConfigManager.IsFeatureEnabled(AppConfigManager.Feature.InsertWebContent));
                }
                finally
                {
                    key.DeleteValue("WebContent", false);
                }
            }
        }

        [Fact]
        public void AChangedConfigFiresFeaturesEnabledChangedOnce()
        {
            var manager = new AppConfigManager();
            int fired = 0;
            manager.FeaturesEnabledChanged += () => fired++;
            var config = AppConfigJson.DeserializeJson(@"{""name"":""eu"",""presenter_url"":""https://eu.jalvorio.com/""}");
            Assert.True(manager.UpdateAppConfig(config));
            // Applying the same config again returns false and does not fire the event, so fired
            // stays at 1.
            Assert.False(manager.UpdateAppConfig(config));
            Assert.Equal(1, fired);
        }
    }
}
