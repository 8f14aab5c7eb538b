/*
 * Lets the user pick a hidden or a visible browser run mode and stores the choice as the
 * "AutomationMode" setting through the database service. The form shows the stored choice when it
 * opens.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using RCSMessage.Services;

namespace RCSMessage
{
    public class SoftwareModeForm : Form
    {
        private RadioButton rbHeadless;
        private RadioButton rbBrowser;
        private Button btnSave;
        private Label lblDescription;
        private readonly DatabaseService _databaseService;

        public SoftwareModeForm(DatabaseService databaseService)
        {
            _databaseService = databaseService;
            InitializeComponent();
            LoadSettings();
        }

        private void InitializeComponent()
        {
            rbHeadless = new RadioButton();
            rbBrowser = new RadioButton();
            btnSave = new Button();
            lblDescription = new Label();
            SuspendLayout();

            lblDescription.AutoSize = true;
            lblDescription.Font = new Font("Segoe UI", 10F);
            lblDescription.Location = new Point(20, 20);
            lblDescription.Name = "lblDescription";
            lblDescription.Size = new Size(300, 20);
            lblDescription.Text = "Select Automation Running Mode:";

            rbHeadless.AutoSize = true;
            rbHeadless.Location = new Point(30, 50);
            rbHeadless.Name = "rbHeadless";
            rbHeadless.Size = new Size(150, 19);
            rbHeadless.TabIndex = 0;
            rbHeadless.TabStop = true;
            rbHeadless.Text = "Headless (Background)";
            rbHeadless.UseVisualStyleBackColor = true;

            rbBrowser.AutoSize = true;
            rbBrowser.Location = new Point(30, 80);
            rbBrowser.Name = "rbBrowser";
            rbBrowser.Size = new Size(150, 19);
            rbBrowser.TabIndex = 1;
            rbBrowser.Text = "Browser Based (Visible)";
            rbBrowser.UseVisualStyleBackColor = true;

            btnSave.Location = new Point(30, 120);
            btnSave.Name = "btnSave";
            btnSave.Size = new Size(100, 30);
            btnSave.TabIndex = 2;
            btnSave.Text = "Save";
            btnSave.UseVisualStyleBackColor = true;
            btnSave.Click += btnSave_Click;

            ClientSize = new Size(350, 180);
            Controls.Add(btnSave);
            Controls.Add(rbBrowser);
            Controls.Add(rbHeadless);
            Controls.Add(lblDescription);
            Name = "SoftwareModeForm";
            Text = "Software Mode Configuration";
            StartPosition = FormStartPosition.CenterParent;
            ResumeLayout(false);
            PerformLayout();
        }

        private void LoadSettings()
        {
            // A missing or empty setting, or "Headless", selects Headless. Any other stored text
            // selects Browser.
            var mode = _databaseService.GetSetting("AutomationMode");
            if (string.IsNullOrEmpty(mode) || mode == "Headless")
            {
                rbHeadless.Checked = true;
            }
            else
            {
                rbBrowser.Checked = true;
            }
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            // Only the two fixed values are written back. The form closes after saving, and the
            // new mode applies after a restart.
            string selectedMode = rbHeadless.Checked ? "Headless" : "Browser";
            _databaseService.SaveSetting("AutomationMode", selectedMode);
            
            MessageBox.Show("Settings saved successfully. Please restart the server for changes to take effect.", "Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
            this.Close();
        }
    }
}
