/*
 * Reads and writes the "RefreshInterval" setting: the seconds between runs of the background
 * sender that sends queued (PENDING) messages. It is read when the server starts. Only a positive
 * whole number can be saved.
 */
using System;
using System.Windows.Forms;
using RCSMessage.Services;
using System.Drawing;

namespace RCSMessage
{
    public class RefreshSettingsForm : Form
    {
        private Label lblInterval;
        private TextBox txtInterval;
        private Button btnSave;
        private readonly DatabaseService _databaseService;

        public RefreshSettingsForm(DatabaseService databaseService)
        {
            _databaseService = databaseService;
            InitializeComponent();
            LoadSettings();
        }

        private void InitializeComponent()
        {
            lblInterval = new Label();
            txtInterval = new TextBox();
            btnSave = new Button();
            SuspendLayout();

            lblInterval.AutoSize = true;
            lblInterval.Location = new Point(20, 30);
            lblInterval.Name = "lblInterval";
            lblInterval.Size = new Size(110, 15);
            lblInterval.Text = "Interval (Seconds):";

            txtInterval.Location = new Point(140, 27);
            txtInterval.Name = "txtInterval";
            txtInterval.Size = new Size(100, 23);

            btnSave.Location = new Point(140, 70);
            btnSave.Name = "btnSave";
            btnSave.Size = new Size(100, 30);
            btnSave.Text = "Save";
            btnSave.UseVisualStyleBackColor = true;
            btnSave.Click += btnSave_Click;

            ClientSize = new Size(284, 121);
            Controls.Add(btnSave);
            Controls.Add(txtInterval);
            Controls.Add(lblInterval);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "RefreshSettingsForm";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Refresh Interval Settings";
            ResumeLayout(false);
            PerformLayout();
        }

        private void LoadSettings()
        {
            // The default is only displayed here and is stored only if the user presses Save.
            var interval = _databaseService.GetSetting("RefreshInterval");
            txtInterval.Text = string.IsNullOrEmpty(interval) ? "30" : interval;
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            // Input such as "0", "-5" or "abc" is rejected and the form stays open.
            if (int.TryParse(txtInterval.Text, out int intervalValue) && intervalValue > 0)
            {
                _databaseService.SaveSetting("RefreshInterval", intervalValue.ToString());
                MessageBox.Show("Refresh interval saved successfully!", "Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
                this.Close();
            }
            else
            {
                MessageBox.Show("Please enter a valid number of seconds.", "Invalid Input", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
    }
}
