/*
 * Activates a licence: sends the email, the licence key and this machine's name to the vendor's
 * licence server ("VendorApiUrl" setting) and stores the key only when the server accepts it.
 */
using System;
using System.Drawing;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Forms;
using RCSMessage.Services;

namespace RCSMessage
{
    public class RegisterForm : Form
    {
        private Label lblEmail;
        private TextBox txtEmail;
        private Label lblLicenceKey;
        private TextBox txtLicenceKey;
        private Button btnActivate;
        private readonly DatabaseService _databaseService;

        public RegisterForm(DatabaseService databaseService)
        {
            _databaseService = databaseService;
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            lblEmail = new Label();
            txtEmail = new TextBox();
            lblLicenceKey = new Label();
            txtLicenceKey = new TextBox();
            btnActivate = new Button();
            SuspendLayout();

            lblEmail.AutoSize = true;
            lblEmail.Location = new Point(20, 30);
            lblEmail.Name = "lblEmail";
            lblEmail.Size = new Size(80, 15);
            lblEmail.Text = "Email:";

            txtEmail.Location = new Point(110, 27);
            txtEmail.Name = "txtEmail";
            txtEmail.Size = new Size(240, 23);

            lblLicenceKey.AutoSize = true;
            lblLicenceKey.Location = new Point(20, 65);
            lblLicenceKey.Name = "lblLicenceKey";
            lblLicenceKey.Size = new Size(80, 15);
            lblLicenceKey.Text = "Licence Key:";

            txtLicenceKey.Location = new Point(110, 62);
            txtLicenceKey.Name = "txtLicenceKey";
            txtLicenceKey.Size = new Size(240, 23);

            btnActivate.Location = new Point(110, 105);
            btnActivate.Name = "btnActivate";
            btnActivate.Size = new Size(100, 30);
            btnActivate.Text = "Activate";
            btnActivate.UseVisualStyleBackColor = true;
            btnActivate.Click += btnActivate_Click;

            ClientSize = new Size(374, 156);
            Controls.Add(btnActivate);
            Controls.Add(txtLicenceKey);
            Controls.Add(lblLicenceKey);
            Controls.Add(txtEmail);
            Controls.Add(lblEmail);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "RegisterForm";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Register";
            ResumeLayout(false);
            PerformLayout();
        }

        private async void btnActivate_Click(object sender, EventArgs e)
        {
            string email = txtEmail.Text.Trim();
            string key = txtLicenceKey.Text.Trim();
            if (email.Length == 0 || key.Length == 0)
            {
                MessageBox.Show("Please enter your email and licence key.", "Invalid Input", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Disabling the button stops a second click from sending a parallel request.
            btnActivate.Enabled = false;
            btnActivate.Text = "Activating...";
            try
            {
                string? reason = await ActivateAsync(email, key);
                if (reason == null)
                {
                    MessageBox.Show("Licence activated successfully!", "Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    DialogResult = DialogResult.OK;
                    this.Close();
                }
                else
                {
                    MessageBox.Show("Activation failed: " + reason, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("An error occurred: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                btnActivate.Enabled = true;
                btnActivate.Text = "Activate";
            }
        }

        /// <summary>
        /// Asks the licence server to activate the key. Returns null when it answered HTTP 200 with
        /// "success": true (the key is then saved), otherwise the reason; nothing is saved then.
        /// </summary>
        internal async Task<string?> ActivateAsync(string email, string key)
        {
            string baseUrl = _databaseService.GetSetting("VendorApiUrl");
            if (string.IsNullOrWhiteSpace(baseUrl)) baseUrl = "https://rcs.vendor.example";
            string body = JsonSerializer.Serialize(new { licence_key = key, email, machine_name = Environment.MachineName });

            HttpResponseMessage response;
            string text;
            try
            {
                using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
                response = await client.PostAsync(baseUrl.Trim().TrimEnd('/') + "/api/desktop/activate",
                    new StringContent(body, Encoding.UTF8, "application/json"));
                text = await response.Content.ReadAsStringAsync();
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException)
            {
                return "The licence server could not be reached.";
            }

            bool success = false;
            string? message = null;
            try
            {
                using var doc = JsonDocument.Parse(text);
                if (doc.RootElement.ValueKind == JsonValueKind.Object)
                {
                    success = doc.RootElement.TryGetProperty("success", out var s) && s.ValueKind == JsonValueKind.True;
                    if (doc.RootElement.TryGetProperty("message", out var m) && m.ValueKind == JsonValueKind.String) message = m.GetString();
                }
            }
            catch (JsonException) { }

            if (response.StatusCode == HttpStatusCode.OK && success)
            {
                LicenseManager.SaveLicense(_databaseService, key, email);
                return null;
            }
            return string.IsNullOrWhiteSpace(message) ? $"The licence server answered HTTP {(int)response.StatusCode}." : message;
        }
    }
}
