/*
 * Reads and writes the port of the local API as the "ApiPort" setting. Only a whole number from
 * 1 to 65535 can be saved; the dialog then returns OK so the caller can refresh its endpoint label.
 */
using System;
using System.Windows.Forms;
using RCSMessage.Services;
using System.Drawing;

namespace RCSMessage
{
    public class PortSettingsForm : Form
    {
        private Label lblPort;
        private TextBox txtPort;
        private Button btnSave;
        private readonly DatabaseService _databaseService;

        public PortSettingsForm(DatabaseService databaseService)
        {
            _databaseService = databaseService;
            InitializeComponent();
            LoadSettings();
        }

        private void InitializeComponent()
        {
            lblPort = new Label();
            txtPort = new TextBox();
            btnSave = new Button();
            SuspendLayout();

            lblPort.AutoSize = true;
            lblPort.Location = new Point(20, 30);
            lblPort.Name = "lblPort";
            lblPort.Size = new Size(110, 15);
            lblPort.Text = "API Port:";

            txtPort.Location = new Point(140, 27);
            txtPort.Name = "txtPort";
            txtPort.Size = new Size(100, 23);

            btnSave.Location = new Point(140, 70);
            btnSave.Name = "btnSave";
            btnSave.Size = new Size(100, 30);
            btnSave.Text = "Save";
            btnSave.UseVisualStyleBackColor = true;
            btnSave.Click += btnSave_Click;

            ClientSize = new Size(284, 121);
            Controls.Add(btnSave);
            Controls.Add(txtPort);
            Controls.Add(lblPort);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "PortSettingsForm";
            StartPosition = FormStartPosition.CenterParent;
            Text = "API Port Settings";
            ResumeLayout(false);
            PerformLayout();
        }

        private void LoadSettings()
        {
            // The default is only displayed here and is stored only if the user presses Save.
            var port = _databaseService.GetSetting("ApiPort");
            txtPort.Text = string.IsNullOrEmpty(port) ? "1234" : port;
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            // Input such as "0", "70000" or "abc" is rejected and the form stays open. The parsed
            // number is saved, and the new port is used at the next server start.
            if (int.TryParse(txtPort.Text, out int portValue) && portValue >= 1 && portValue <= 65535)
            {
                _databaseService.SaveSetting("ApiPort", portValue.ToString());
                MessageBox.Show("Port setting saved successfully!", "Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
                DialogResult = DialogResult.OK;
                this.Close();
            }
            else
            {
                MessageBox.Show("Please enter a valid port number (1-65535).", "Invalid Input", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
    }
}
