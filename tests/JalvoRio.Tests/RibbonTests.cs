using System.Reflection;
using JalvoRio.PowerPointAddIn;
using Xunit;

namespace JalvoRio.Tests
{
    /// <summary>The ribbon: the plugin's buttons, their screens, and the login state.</summary>
    public class RibbonTests
    {
        /// <summary>
        /// Pairs of button id and screen path, split on '='.
        /// </summary>
        private static readonly string[] screens =
        {
            "insert-activities=activities", "create-activity=new_activity", "join-instructions=insert_join_instructions",
            "user-profile=user_profile", "help=help", "login=login"
        };

        [Fact]
        public void EachButtonOpensItsScreen()
        {
            using (var host = new HostSession())
            {
                // Clicks wait until the browser has started and answered once.
                host.WaitFor(@"\[browser\] started");
                host.Browser("isPresenting");
                host.WaitFor(@"received \{""action"":""isPresenting""");
                foreach (string screen in screens)
                {
                    host.Send("click " + screen.Split('=')[0]);
                    host.WaitFor($@"""updateWindow"".*presenter\.jalvorio\.com/{screen.Split('=')[1]}/");
                }
                // This button opens no screen; it asks the browser to flush its logs.
                host.Send("click contact-support");
                host.WaitFor(@"received \{""action"":""flushLogs""");
            }
        }

        [Fact]
        public void LoginAndLogoutFromTheBrowserChangeTheRibbon()
        {
            using (var host = new HostSession())
            {
                host.Send("ribbon");
                // Before any login the login button shows.
                Assert.Matches(@"login\s+Log in\s+enabled=True visible=True", host.WaitFor(@"login\s+.*\n").Value);

                host.Browser(@"login {""username"":""ann""}");
                host.WaitFor(@"received \{""action"":""login""");
                host.Send("ribbon");
                // After login the profile button is labelled with the user name.
                host.WaitFor(@"user-profile\s+ann\s+enabled=True");
                Assert.Matches(@"logout\s+Log out\s+enabled=True visible=True", host.WaitFor(@"logout\s+.*\n", 2).Value);

                host.Browser("logout");
                host.WaitFor(@"received \{""action"":""logout""");
                host.Send("ribbon");
                // After logout the logout button stays enabled but is hidden.
                host.WaitFor(@"logout\s+Log out\s+enabled=True visible=False");
            }
        }

        [Fact]
        public void TheRibbonMarkupPassesTheSchemaAndAMalformedOneDoesNot()
        {
            // Found by name. GetMethod returns null if the method is renamed, and Invoke then
            // throws.
            var valid = typeof(BririRiaRibbon).GetMethod("validRibbonXml", BindingFlags.NonPublic | BindingFlags.Static);
            string ribbon = JalvoRio.PowerPointAdaptee.Properties.Resources.Ribbon;

            Assert.True((bool)valid.Invoke(null, new object[] { ribbon }));
            // An attribute the schema does not allow must fail validation.
            Assert.False((bool)valid.Invoke(null, new object[] { ribbon.Replace("<button id=\"help\"", "<button id=\"help\" color=\"red\"") }));
            // A group directly under tabs must fail validation.
            Assert.False((bool)valid.Invoke(null, new object[] { ribbon.Replace("<tabs>", "<tabs><group id=\"stray\" />") }));
        }
    }
}
