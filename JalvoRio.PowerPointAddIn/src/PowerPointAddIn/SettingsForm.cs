using System;
using System.Drawing;
using System.Windows.Forms;
using JalvoRio.ErrorHandling;
using JalvoRio.PowerPointAddIn.Properties;

namespace JalvoRio.PowerPointAddIn
{
    /// <summary>
    /// The network settings dialog: the proxy that the browser and the updater go through.
    /// OK saves it in the user's settings and passes it on to the plugin.
    /// </summary>
    public class SettingsForm : Form
    {
        private readonly TextBox host = new TextBox { Name = "host" };
        private readonly TextBox port = new TextBox { Name = "port" };
        private readonly TextBox username = new TextBox { Name = "username" };
        private readonly TextBox password = new TextBox { Name = "password", UseSystemPasswordChar = true };

        public SettingsForm()
        {
            Text = "Network settings";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(320, 170);

            Settings settings = Settings.Default;
            host.Text = settings.proxy_host;
            port.Text = settings.proxy_port > 0 ? settings.proxy_port.ToString() : "";
            username.Text = settings.proxy_username;
            password.Text = settings.proxy_password;

            addRow(0, "Proxy host", host);
            addRow(1, "Proxy port", port);
            addRow(2, "User name", username);
            addRow(3, "Password", password);

            var ok = new Button { Name = "ok", Text = "OK", Location = new Point(150, 135), DialogResult = DialogResult.OK };
            var cancel = new Button { Name = "cancel", Text = "Cancel", Location = new Point(235, 135), DialogResult = DialogResult.Cancel };
            ok.Click += (sender, e) => save();
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        private void addRow(int row, string label, TextBox box)
        {
            Controls.Add(new Label { Text = label, Location = new Point(10, 13 + row * 30), AutoSize = true });
            box.Location = new Point(100, 10 + row * 30);
            box.Width = 210;
            Controls.Add(box);
        }

        private void save()
        {
            int portNumber;
            int.TryParse(port.Text, out portNumber);
            Settings settings = Settings.Default;
            settings.proxy_host = host.Text;
            settings.proxy_port = portNumber;
            settings.proxy_username = username.Text;
            settings.proxy_password = password.Text;
            settings.Save();
            try
            {
                if (Adapter.Instance.Remote != null)
                {
                    Adapter.Instance.Remote.SetProxy(settings.proxy_host, settings.proxy_port, settings.proxy_username, settings.proxy_password);
                }
            }
            catch (Exception e)
            {
                ErrorHandler.Instance.LogError(e);
            }
        }
    }
}
