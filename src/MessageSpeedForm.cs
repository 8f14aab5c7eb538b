/*
 * Reads and writes the "MessageDelay" setting: the seconds the browser automation waits after each
 * send. A whole number of 0 or more can be saved; 0 means no wait.
 */
using System;
using System.Windows.Forms;
using RCSMessage.Services;
using System.Drawing;

namespace RCSMessage
{
    /// <summary>
    /// Dialog that fills its one text box from the stored delay, or 0 when none is stored. On Save
    /// it stores the value only if the text parses as an integer of 0 or more, then closes;
    /// otherwise it warns and stays open. The service passed in is read once at construction and
    /// written only on a valid Save.
    /// </summary>
    public class MessageSpeedForm : Form
    {
        private Label lblDelay;
        private TextBox txtDelay;
        private Button btnSave;
        private readonly DatabaseService _databaseService;

        public MessageSpeedForm(DatabaseService databaseService)
        {
            _databaseService = databaseService;
            InitializeComponent();
            // Runs last because it needs both the service field and the text box, and calling it
            // before either is set would throw a null reference.
            LoadSettings();
        }

        private void InitializeComponent()
        {
            lblDelay = new Label();
            txtDelay = new TextBox();
            btnSave = new Button();
            SuspendLayout();

            lblDelay.AutoSize = true;
            lblDelay.Location = new Point(20, 30);
            lblDelay.Name = "lblDelay";
            lblDelay.Size = new Size(110, 15);
            lblDelay.Text = "Delay (Seconds):";

            txtDelay.Location = new Point(140, 27);
            txtDelay.Name = "txtDelay";
            txtDelay.Size = new Size(100, 23);

            btnSave.Location = new Point(140, 70);
            btnSave.Name = "btnSave";
            btnSave.Size = new Size(100, 30);
            btnSave.Text = "Save";
            btnSave.UseVisualStyleBackColor = true;
            btnSave.Click += btnSave_Click;

            ClientSize = new Size(284, 121);
            Controls.Add(btnSave);
            Controls.Add(txtDelay);
            Controls.Add(lblDelay);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "MessageSpeedForm";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Message Speed Settings";
            ResumeLayout(false);
            PerformLayout();
        }

        private void LoadSettings()
        {
            // The default is only displayed here and is stored only if the user presses Save.
            var delay = _databaseService.GetSetting("MessageDelay");
            txtDelay.Text = string.IsNullOrEmpty(delay) ? "0" : delay;
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            // Input such as "-1" or "abc" is rejected and the form stays open.
            if (int.TryParse(txtDelay.Text, out int delayValue) && delayValue >= 0)
            {
                // The parsed number is stored, not the raw text, so " 007" is saved as "7".
                _databaseService.SaveSetting("MessageDelay", delayValue.ToString());
                MessageBox.Show("Message speed saved successfully!", "Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
                this.Close();
            }
            else
            {
                MessageBox.Show("Please enter a valid number of seconds (0 or more).", "Invalid Input", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
    }
}
