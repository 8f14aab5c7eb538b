/*
 * Reads and writes the proxy address as the "ProxyServer" setting: one host:port with a port
 * from 1 to 65535, or empty for no proxy.
 */
using System;
using System.Windows.Forms;
using RCSMessage.Services;
using System.Drawing;

namespace RCSMessage
{
    public class ProxySettingsForm : Form
    {
        private Label lblProxy;
        private TextBox txtProxy;
        private Button btnSave;
        private readonly DatabaseService _databaseService;

        public ProxySettingsForm()
        {
            _databaseService = new DatabaseService();
            InitializeComponent();
            LoadSettings();
        }

        private void InitializeComponent()
        {
            lblProxy = new Label();
            txtProxy = new TextBox();
            btnSave = new Button();
            SuspendLayout();

            lblProxy.AutoSize = true;
            lblProxy.Location = new Point(20, 30);
            lblProxy.Name = "lblProxy";
            lblProxy.Size = new Size(110, 15);
            lblProxy.Text = "Proxy (host:port):";

            txtProxy.Location = new Point(140, 27);
            txtProxy.Name = "txtProxy";
            txtProxy.Size = new Size(180, 23);

            btnSave.Location = new Point(140, 70);
            btnSave.Name = "btnSave";
            btnSave.Size = new Size(100, 30);
            btnSave.Text = "Save";
            btnSave.UseVisualStyleBackColor = true;
            btnSave.Click += btnSave_Click;

            ClientSize = new Size(344, 121);
            Controls.Add(btnSave);
            Controls.Add(txtProxy);
            Controls.Add(lblProxy);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ProxySettingsForm";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Proxy Settings";
            ResumeLayout(false);
            PerformLayout();
        }

        private void LoadSettings()
        {
            txtProxy.Text = _databaseService.GetSetting("ProxyServer") ?? "";
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            // Empty text clears the proxy. Otherwise the host must be a valid host name or IP
            // address and the part after the last ':' a port; "host:port" is stored rebuilt.
            string proxy = txtProxy.Text.Trim();
            int colon = proxy.LastIndexOf(':');
            if (proxy.Length > 0)
            {
                string host = colon > 0 ? proxy.Substring(0, colon) : "";
                if (Uri.CheckHostName(host) == UriHostNameType.Unknown
                    || !int.TryParse(proxy.Substring(colon + 1), out int port) || port < 1 || port > 65535)
                {
                    MessageBox.Show("Please enter the proxy as host:port (port 1-65535), or leave it empty for none.", "Invalid Input", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                proxy = host + ":" + port;
            }
            _databaseService.SaveSetting("ProxyServer", proxy);
            MessageBox.Show("Proxy setting saved successfully!", "Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
            this.Close();
        }
    }
}
