/*
 * Reads and writes the key the local API asks for, as the "ApiKey" setting. Generate fills in a new
 * random key; an empty key means the API needs none.
 */
using System;
using System.Windows.Forms;
using RCSMessage.Services;
using System.Drawing;

namespace RCSMessage
{
    public class ApiSettingsForm : Form
    {
        private Label lblApiKey;
        private TextBox txtApiKey;
        private Button btnGenerate;
        private Button btnSave;
        private readonly DatabaseService _databaseService;

        public ApiSettingsForm()
        {
            _databaseService = new DatabaseService();
            InitializeComponent();
            LoadSettings();
        }

        private void InitializeComponent()
        {
            lblApiKey = new Label();
            txtApiKey = new TextBox();
            btnGenerate = new Button();
            btnSave = new Button();
            SuspendLayout();

            lblApiKey.AutoSize = true;
            lblApiKey.Location = new Point(20, 30);
            lblApiKey.Name = "lblApiKey";
            lblApiKey.Size = new Size(60, 15);
            lblApiKey.Text = "API Key:";

            txtApiKey.Location = new Point(90, 27);
            txtApiKey.Name = "txtApiKey";
            txtApiKey.Size = new Size(260, 23);

            btnGenerate.Location = new Point(90, 70);
            btnGenerate.Name = "btnGenerate";
            btnGenerate.Size = new Size(100, 30);
            btnGenerate.Text = "Generate";
            btnGenerate.UseVisualStyleBackColor = true;
            btnGenerate.Click += btnGenerate_Click;

            btnSave.Location = new Point(200, 70);
            btnSave.Name = "btnSave";
            btnSave.Size = new Size(100, 30);
            btnSave.Text = "Save";
            btnSave.UseVisualStyleBackColor = true;
            btnSave.Click += btnSave_Click;

            ClientSize = new Size(374, 121);
            Controls.Add(btnSave);
            Controls.Add(btnGenerate);
            Controls.Add(txtApiKey);
            Controls.Add(lblApiKey);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ApiSettingsForm";
            StartPosition = FormStartPosition.CenterParent;
            Text = "API Settings";
            ResumeLayout(false);
            PerformLayout();
        }

        private void LoadSettings()
        {
            txtApiKey.Text = _databaseService.GetSetting("ApiKey") ?? "";
        }

        private void btnGenerate_Click(object sender, EventArgs e)
        {
            // 32 hex characters; nothing is stored until Save.
            txtApiKey.Text = Guid.NewGuid().ToString("N");
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            _databaseService.SaveSetting("ApiKey", txtApiKey.Text.Trim());
            MessageBox.Show("API key saved successfully!", "Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
            this.Close();
        }
    }
}
