/*
 * Configures a set of PowerPoint ribbon buttons that the Adaptee already holds, and links them to
 * web pages opened through the Adaptee's BrowserManager. Setup picks each button by its position
 * in Adaptee.Items, then sets its label, image, tips and click handler. When the Adaptee raises
 * LoginStateChanged, the login and logout buttons trade visibility. Convert needs a template
 * stored earlier by ToggleConvert. ToggleInsertWebpage reads the registry to decide whether the
 * live-slide button shows, and the class keeps itself and its button images alive across remoting
 * boundaries.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using Microsoft.Office.Core;
using Microsoft.Office.Tools;
using JalvoRio.Interface;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Web;
using JalvoRio.ErrorHandler;
using System.Linq;

namespace JalvoRio.PowerPointAdaptee
{
    [Serializable]
    class AdapteeRibbon : MarshalByRefObject, IRibbon
    {
        internal Microsoft.Office.Tools.Ribbon.RibbonTab peTab;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup group1;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup group2;
        /// <summary>
        /// These button fields are filled by Setup from Adaptee.Items; LoginStateChanged does not
        /// use them and finds the login and logout buttons again by their Name.
        /// </summary>
        internal Microsoft.Office.Tools.Ribbon.RibbonButton mypolls;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton convertToPoll;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton logout;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton login;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton settingsButton;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton insertWebPage;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton aboutButton;

        private Adaptee adaptee;

        public Adaptee Adaptee {
            get { return adaptee; }
            set { adaptee = value; }
        }
        /// <summary>
        /// Set by ToggleConvert and read by Convert; while it is null, Convert does nothing.
        /// </summary>
        private TemplateSlide currentTemplate = null;
            
        public AdapteeRibbon(Adaptee adapter)
        {
            // Any exception is swallowed here, so a failure part-way through Setup leaves the
            // ribbon partly configured and reports nothing.
            try
            {
                Adaptee = adapter;
                // The handler is attached before Setup runs, so it stays attached even if Setup
                // throws.
                Adaptee.LoginStateChanged += new JalvoRio.Interface.LoginEventHandler(LoginStateChanged);
                Setup();
            }
            catch (Exception)
            { }
        }

        public void Setup()
        {
            // Two index counters walk Adaptee.Items: i covers the Tools buttons from 0, and
            // loginIndex covers the Configuration buttons from 10; aboutIndex is never read.
            int i = 0;
            int loginIndex = 10;
            int aboutIndex = 20;

            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AdapteeRibbon));

            // Setup assumes at least two groups and that the item list holds RibbonButtons at
            // indexes 0–2, 10, 11 and 13; a missing item or a different control type throws, and
            // the constructor catches it.
            Adaptee.Groups[0].Label = "Tools";
            Adaptee.Groups[1].Label = "Configuration";
            mypolls = (Microsoft.Office.Tools.Ribbon.RibbonButton)Adaptee.Items[i++];
            mypolls.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            addImageToButton(mypolls,JalvoRio.PowerPointAdaptee.Properties.Resources.logo_plus);
            mypolls.Label = "Poll slide";
            mypolls.Name = "mypolls";
            mypolls.ScreenTip = "Insert a poll";
            mypolls.ShowImage = true;
            mypolls.SuperTip = "Insert a poll from your My Polls list";
            mypolls.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.Polls);
            mypolls.Visible = true;
            mypolls.Enabled = true;
            mypolls.PerformLayout();

            convertToPoll = (Microsoft.Office.Tools.Ribbon.RibbonButton)Adaptee.Items[i++];
            convertToPoll.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            addImageToButton(convertToPoll, JalvoRio.PowerPointAdaptee.Properties.Resources.convert_slide);
            convertToPoll.Label = "Convert to poll";
            convertToPoll.Name = "convert";
            convertToPoll.ScreenTip = "Convert a slide to a poll.";
            convertToPoll.ShowImage = true;
            convertToPoll.SuperTip = "Quickly convert a question and a bulletted list of answers to a poll!";
            convertToPoll.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.Convert);
            convertToPoll.Visible = true;
            convertToPoll.Enabled = true;
            convertToPoll.PerformLayout();

            insertWebPage = (Microsoft.Office.Tools.Ribbon.RibbonButton)Adaptee.Items[i++];
            insertWebPage.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            addImageToButton(insertWebPage, JalvoRio.PowerPointAdaptee.Properties.Resources.add_webpage_icon_32);
            insertWebPage.Label = "Live slide";
            insertWebPage.Name = "insertWebPage";
            insertWebPage.ScreenTip = "Insert a webpage";
            insertWebPage.ShowImage = true;
            insertWebPage.SuperTip = "Insert a webpage from anywhere!";
            insertWebPage.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.InsertUrl);
            // Starts hidden; only ToggleInsertWebpage can make this button visible.
            insertWebPage.Visible = false;
            insertWebPage.PerformLayout();
             
            // Trace: loginIndex 10 gives logout, 11 gives login, and the counter ends at 12.
            logout = (Microsoft.Office.Tools.Ribbon.RibbonButton)Adaptee.Items[loginIndex++];
            logout.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            addImageToButton(logout, JalvoRio.PowerPointAdaptee.Properties.Resources.logout);
            logout.Label = "Log out";
            logout.Name = "logout";
            logout.ScreenTip = "Log out of JalvoRio";
            logout.ShowImage = true;
            logout.SuperTip = "Log out of JalvoRio";
            logout.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.Logout);
            // Logout starts hidden and login visible, matching a logged-out state until
            // LoginStateChanged reports otherwise.
            logout.Visible = false;
            logout.Enabled = true;
            logout.PerformLayout();

            login = (Microsoft.Office.Tools.Ribbon.RibbonButton)Adaptee.Items[loginIndex++];
            login.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            addImageToButton(login, JalvoRio.PowerPointAdaptee.Properties.Resources.login);
            login.Label = "Log in";
            login.Name = "login";
            login.ScreenTip = "Log into JalvoRio";
            login.ShowImage = true;
            login.SuperTip = "Log into JalvoRio";
            login.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.Login);
            login.Visible = true;
            login.Enabled = true;
            login.PerformLayout();



            // This skips index 12, so the About button comes from Items[13].
            loginIndex++;

            aboutButton = (Microsoft.Office.Tools.Ribbon.RibbonButton)Adaptee.Items[loginIndex++];
            aboutButton.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            addImageToButton(aboutButton, JalvoRio.PowerPointAdaptee.Properties.Resources.about);
            aboutButton.Label = "About";
            aboutButton.Name = "aboutButton";
            aboutButton.ScreenTip = "About BririRia Presenter";
            aboutButton.ShowImage = true;
            aboutButton.SuperTip = "About the BririRia Plugin";
            aboutButton.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.About);
            aboutButton.Visible = true;
            aboutButton.Enabled = true;
            aboutButton.PerformLayout();
        }

        /// <summary>
        /// This function is respnsible to set the visibility of "insert webpage" button 
        /// </summary>
        public void ToggleInsertWebpage()
        {
            try
            {
                // Both keys are opened read-only, and either may be missing, which gives null.
                Microsoft.Win32.RegistryKey userKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\JalvoRio", false);
                Microsoft.Win32.RegistryKey machineKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\JalvoRio", false);
                // The user key is read first and the machine key second, so a machine value
                // overrides a user value; e.g. user 1 and machine 0 leaves the button visible.
                if (userKey != null)
                {
                    if (userKey.GetValue(JalvoRio.PowerPointAdaptee.Properties.Resources.Slide_widgets) != null)
                    {
                        // The button shows only when the stored value is 0. The cast throws if the
                        // value is not an integer; the catch below then swallows it and stops the
                        // remaining checks.
                        insertWebPage.Visible = (int)userKey.GetValue(JalvoRio.PowerPointAdaptee.Properties.Resources.Slide_widgets) == 0;
                    }
                }
                if (machineKey != null)
                {
                    if (machineKey.GetValue(JalvoRio.PowerPointAdaptee.Properties.Resources.Slide_widgets) != null)
                    {
                        insertWebPage.Visible = (int)machineKey.GetValue(JalvoRio.PowerPointAdaptee.Properties.Resources.Slide_widgets) == 0;
                    }
                }
                // The button is hidden when neither key holds the value.
                if ((userKey == null && machineKey == null) || (userKey?.GetValue(JalvoRio.PowerPointAdaptee.Properties.Resources.Slide_widgets) == null && machineKey?.GetValue(JalvoRio.PowerPointAdaptee.Properties.Resources.Slide_widgets) == null))
                {
                    insertWebPage.Visible = false;
                }
                userKey?.Dispose();
                machineKey?.Dispose();
            }
            catch (Exception)
            { }
        }

        public void InsertUrl(Object sender, Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs e)
        {
            // Opens the address in the slide_widgets setting as-is, with no path appended, unlike
            // the other handlers, which add a fragment to web_presenter_url.
            this.Adaptee.BrowserManager.OpenWebApp(JalvoRio.PowerPointAdaptee.Properties.Settings.Default.slide_widgets, "Insert Webpage", 426, 300, 50, 50, false);
        }

        public void Polls(Object sender, Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs e)
        {
            this.Adaptee.BrowserManager.OpenWebApp(JalvoRio.PowerPointAdaptee.Properties.Settings.Default.web_presenter_url + "/#my/polls", "My Polls", 800, 600, 50, 50, false);
        }

        public void Convert(Object sender, Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs e)
        {
            // With no template recorded, the click does nothing and gives no feedback.
            if (currentTemplate == null) {
                return;
            }
            // The current slide is hidden before the create page opens, with the template's query
            // string placed after the "#create" fragment.
            currentTemplate.hideSlide();
            this.Adaptee.BrowserManager.OpenWebApp(JalvoRio.PowerPointAdaptee.Properties.Settings.Default.web_presenter_url + "/#create" + currentTemplate.toQueryString(), "Convert to Poll", 800, 600, 50, 50, false);
        }

        public void Paste(Object sender, Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs e)
        {
           
        }

        public void Logout(Object sender, Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs e)
        {
            try
            {
                // Unlike the other OpenWebApp calls, this passes zeros for all four numbers and
                // true as the last argument; errors go to GardaTro rather than being dropped.
                this.Adaptee.BrowserManager.OpenWebApp(JalvoRio.PowerPointAdaptee.Properties.Settings.Default.web_presenter_url + "/#logout", "Logout", 0, 0, 0, 0, true);
            }
            catch (Exception ex)
            {
                JalvoRio.ErrorHandler.GardaTro.HandleUnexpectedException(ex, null);
            }
        }

        public void Login(Object sender, Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs e) 
        {
            try
            {
                // Any failure in opening the login page is passed to GardaTro with a null second
                // argument.
                this.Adaptee.BrowserManager.OpenWebApp(JalvoRio.PowerPointAdaptee.Properties.Settings.Default.web_presenter_url + "/#login", "Login", 400, 575, 50, 50, false);
            }
            catch (Exception ex)
            {
                JalvoRio.ErrorHandler.GardaTro.HandleUnexpectedException(ex, null);
            }
        }

        public void About(Object sender, Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs e) { 
            // A new AboutForm opens on each click, shown non-modally, and receives the same
            // Adaptee.
            AboutForm f = new AboutForm();
            f.Adaptee = this.Adaptee;
            f.Show();
        }

        public void LoginStateChanged(Object sender, LoginStateArgs e)
        {
            LoginStateArgs args = e;
            try
            {
                Microsoft.Office.Tools.Ribbon.RibbonButton login = null;
                Microsoft.Office.Tools.Ribbon.RibbonButton logout = null;
                // The buttons are found by the Name values set in Setup, "login" and "logout". If
                // either is missing, the method returns without changing visibility.
                if (this.Adaptee.Items.Where(x => x.Name == "login").ToArray().Length > 0)
                {
                    login = (Microsoft.Office.Tools.Ribbon.RibbonButton)this.Adaptee.Items.Where(x => x.Name == "login").ToArray()[0];
                }
                else
                {
                    return;
                }
                if (this.Adaptee.Items.Where(x => x.Name == "logout").ToArray().Length > 0)
                {
                    logout = (Microsoft.Office.Tools.Ribbon.RibbonButton)this.Adaptee.Items.Where(x => x.Name == "logout").ToArray()[0];
                    
                }
                else
                {
                    return;
                }
                
                logout.PerformLayout();
                // Exactly one of the two buttons ends up visible, chosen by args.LoggedIn;
                // exceptions here are swallowed, which leaves both as they were.
                logout.Visible = args.LoggedIn;
                login.Visible = !args.LoggedIn;
            }
            catch (Exception)
            {
            }
        }

        public override object InitializeLifetimeService()
        {
            // Returning null gives the remoted object no lease, so remoting never disconnects it
            // for lease expiry while the add-in runs.
            return null;
        }

        private void addImageToButton(Microsoft.Office.Tools.Ribbon.RibbonButton button, Image icon)
        {
            button.Image = icon;
            // The image is reached through remoting, so its own lease is taken and renewed to 1825
            // days, about five years, so the button's image is not disconnected after the default
            // lease time.
            System.Runtime.Remoting.Lifetime.ILease lease = ((System.Runtime.Remoting.Lifetime.ILease)(System.Runtime.Remoting.RemotingServices.GetLifetimeService(button.Image)));
            lease.Renew(System.TimeSpan.FromDays(1825));
        }

        public void ToggleConvert(bool enabled, TemplateSlide template)
        {
            // Convert reads the template stored here, so this call must come before a click for
            // Convert to act; passing enabled true with a null template leaves the button
            // clickable but inert.
            convertToPoll.Enabled = enabled;
            currentTemplate = template;
            
        }
    }
}
