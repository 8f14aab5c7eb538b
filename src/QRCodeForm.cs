/*
 * Pop-up that shows the pairing QR code of Messages for Web, with a status line and a Refresh
 * button that asks the owner for a new code. Its setters may be called from any thread. Closing
 * it only hides it, so the main window can show the same instance again.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RCSMessage
{
    public class QRCodeForm : Form
    {
        private PictureBox picQRCode;
        private Label lblStatus;
        private Button btnRefresh;

        public event EventHandler? RefreshRequested;

        public QRCodeForm()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            picQRCode = new PictureBox();
            lblStatus = new Label();
            btnRefresh = new Button();
            SuspendLayout();

            picQRCode.BackColor = Color.White;
            picQRCode.BorderStyle = BorderStyle.FixedSingle;
            picQRCode.Location = new Point(20, 20);
            picQRCode.Name = "picQRCode";
            picQRCode.Size = new Size(300, 300);
            picQRCode.SizeMode = PictureBoxSizeMode.Zoom;

            lblStatus.Font = new Font("Segoe UI", 10F);
            lblStatus.Location = new Point(20, 330);
            lblStatus.Name = "lblStatus";
            lblStatus.Size = new Size(300, 40);
            lblStatus.TextAlign = ContentAlignment.MiddleCenter;

            btnRefresh.Location = new Point(110, 380);
            btnRefresh.Name = "btnRefresh";
            btnRefresh.Size = new Size(120, 30);
            btnRefresh.Text = "Refresh";
            btnRefresh.UseVisualStyleBackColor = true;
            btnRefresh.Click += btnRefresh_Click;

            ClientSize = new Size(340, 425);
            Controls.Add(btnRefresh);
            Controls.Add(lblStatus);
            Controls.Add(picQRCode);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "QRCodeForm";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Scan QR Code - Google Messages";
            TopMost = true;
            ResumeLayout(false);
        }

        public void SetStatus(string text, bool waiting)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => SetStatus(text, waiting)));
                return;
            }
            lblStatus.Text = text;
            lblStatus.ForeColor = waiting ? Color.DarkOrange : Color.Green;
        }

        public void SetQRCodeImage(Image image)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => SetQRCodeImage(image)));
                return;
            }
            picQRCode.Image = image;
            SetStatus("Scan this QR code with Google Messages on your phone", false);
        }

        private void btnRefresh_Click(object sender, EventArgs e)
        {
            RefreshRequested?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // The user's close only hides the window; Form1 keeps this instance and shows it again.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
            base.OnFormClosing(e);
        }
    }
}
