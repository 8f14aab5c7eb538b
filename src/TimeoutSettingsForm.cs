/*
 * Reads and writes the automation step timeout, in seconds, as the "AutomationTimeout" setting.
 * Only a positive whole number can be saved.
 */
using System;
using System.Windows.Forms;
using RCSMessage.Services;
using System.Drawing;

namespace RCSMessage
{
    public class TimeoutSettingsForm : Form
    {
        private Label lblTimeout;
        private TextBox txtTimeout;
        private Button btnSave;
        private readonly DatabaseService _databaseService;

        public TimeoutSettingsForm(DatabaseService databaseService)
        {
            _databaseService = databaseService;
            InitializeComponent();
            LoadSettings();
        }

        private void InitializeComponent()
        {
            lblTimeout = new Label();
            txtTimeout = new TextBox();
            btnSave = new Button();
            SuspendLayout();

            lblTimeout.AutoSize = true;
            lblTimeout.Location = new Point(20, 30);
            lblTimeout.Name = "lblTimeout";
            lblTimeout.Size = new Size(110, 15);
            lblTimeout.Text = "Timeout (Seconds):";

            txtTimeout.Location = new Point(140, 27);
            txtTimeout.Name = "txtTimeout";
            txtTimeout.Size = new Size(100, 23);

            btnSave.Location = new Point(140, 70);
            btnSave.Name = "btnSave";
            btnSave.Size = new Size(100, 30);
            btnSave.Text = "Save";
            btnSave.UseVisualStyleBackColor = true;
            btnSave.Click += btnSave_Click;

            ClientSize = new Size(284, 121);
            Controls.Add(btnSave);
            Controls.Add(txtTimeout);
            Controls.Add(lblTimeout);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "TimeoutSettingsForm";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Automation Timeout Settings";
            ResumeLayout(false);
            PerformLayout();
        }

        private void LoadSettings()
        {
            var timeout = _databaseService.GetSetting("AutomationTimeout");
            if (string.IsNullOrEmpty(timeout))
            {
                // The default is only displayed here and is stored only if the user presses Save.
                // A stored value is shown as it is, without checks.
                txtTimeout.Text = "60"; // Default 60 seconds
            }
            else
            {
                txtTimeout.Text = timeout;
            }
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            // Input such as "0", "-5" or "abc" is rejected and the form stays open. The parsed
            // number is saved rather than the raw text, so " 30 " is stored as "30".
            if (int.TryParse(txtTimeout.Text, out int timeoutValue) && timeoutValue > 0)
            {
                _databaseService.SaveSetting("AutomationTimeout", timeoutValue.ToString());
                MessageBox.Show("Timeout setting saved successfully!", "Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
                this.Close();
            }
            else
            {
                MessageBox.Show("Please enter a valid number of seconds.", "Invalid Input", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
    }
}
