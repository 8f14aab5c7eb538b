using System;
using System.Drawing;
using System.Windows.Forms;

namespace RCSMessage
{
    public partial class ComposeForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            pnlHeader = new Panel();
            lblHeaderTitle = new Label();
            tabControlCompose = new TabControl();
            tabPageSingle = new TabPage();
            tabPageBulk = new TabPage();
            lblMobile = new Label();
            txtMobile = new TextBox();
            lblMessage = new Label();
            txtMessage = new TextBox();
            btnAddFile = new Button();
            lblFileName = new Label();
            btnSend = new Button();
            lblEmoji = new Label();
            lblBulkTitle = new Label();
            btnUploadCSV = new Button();
            btnDownloadSample = new Button();
            lblCSVPath = new Label();
            dgvCSVPreview = new DataGridView();
            btnBulkSend = new Button();

            pnlHeader.SuspendLayout();
            tabControlCompose.SuspendLayout();
            tabPageSingle.SuspendLayout();
            tabPageBulk.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)dgvCSVPreview).BeginInit();
            SuspendLayout();

            // 
            // pnlHeader
            // 
            pnlHeader.BackColor = Color.FromArgb(0, 31, 63);
            pnlHeader.Dock = DockStyle.Top;
            pnlHeader.Controls.Add(lblHeaderTitle);
            pnlHeader.Location = new Point(0, 0);
            pnlHeader.Name = "pnlHeader";
            pnlHeader.Size = new Size(800, 70);

            lblHeaderTitle.Text = "RCS Messaging Center";
            lblHeaderTitle.AutoSize = true;
            lblHeaderTitle.Font = new Font("Segoe UI Semibold", 18F, FontStyle.Bold);
            lblHeaderTitle.ForeColor = Color.White;
            lblHeaderTitle.Location = new Point(20, 18);

            // 
            // tabControlCompose
            // 
            tabControlCompose.Controls.Add(tabPageSingle);
            tabControlCompose.Controls.Add(tabPageBulk);
            tabControlCompose.Location = new Point(0, 70);
            tabControlCompose.Dock = DockStyle.Fill;
            tabControlCompose.Font = new Font("Segoe UI", 10F);
            tabControlCompose.Name = "tabControlCompose";
            tabControlCompose.SelectedIndex = 0;
            tabControlCompose.Size = new Size(800, 530);

            // 
            // tabPageSingle
            // 
            tabPageSingle.Controls.Add(lblMobile);
            tabPageSingle.Controls.Add(txtMobile);
            tabPageSingle.Controls.Add(lblMessage);
            tabPageSingle.Controls.Add(txtMessage);
            tabPageSingle.Controls.Add(lblEmoji);
            tabPageSingle.Controls.Add(btnAddFile);
            tabPageSingle.Controls.Add(lblFileName);
            tabPageSingle.Controls.Add(btnSend);
            tabPageSingle.Location = new Point(4, 26);
            tabPageSingle.Padding = new Padding(30);
            tabPageSingle.Text = "Send Single";
            tabPageSingle.BackColor = Color.FromArgb(248, 249, 250);
            tabPageSingle.Size = new Size(792, 500);

            lblMobile.Text = "RECIPIENT MOBILE NUMBER (e.g. 919000000001)";
            lblMobile.Font = new Font("Segoe UI Semibold", 10F);
            lblMobile.Location = new Point(30, 30);
            lblMobile.AutoSize = true;

            txtMobile.Font = new Font("Segoe UI", 12F);
            txtMobile.Location = new Point(30, 55);
            txtMobile.Size = new Size(730, 29);

            lblMessage.Text = "MESSAGE CONTENT";
            lblMessage.Font = new Font("Segoe UI Semibold", 10F);
            lblMessage.Location = new Point(30, 105);
            lblMessage.AutoSize = true;

            txtMessage.Font = new Font("Segoe UI", 11F);
            txtMessage.Location = new Point(30, 130);
            txtMessage.Multiline = true;
            txtMessage.Size = new Size(730, 200);
            txtMessage.ScrollBars = ScrollBars.Vertical;

            lblEmoji.Text = "😀";
            lblEmoji.Font = new Font("Segoe UI", 14F);
            lblEmoji.Location = new Point(735, 102);
            lblEmoji.Cursor = Cursors.Hand;
            lblEmoji.AutoSize = true;
            lblEmoji.Click += lblEmoji_Click;

            btnAddFile.Text = "📎 ATTACH MEDIA";
            btnAddFile.Location = new Point(30, 345);
            btnAddFile.Size = new Size(140, 35);
            btnAddFile.BackColor = Color.White;
            btnAddFile.FlatStyle = FlatStyle.Flat;
            btnAddFile.FlatAppearance.BorderColor = Color.Silver;
            btnAddFile.Font = new Font("Segoe UI Semibold", 9F);
            btnAddFile.UseVisualStyleBackColor = false;
            btnAddFile.Click += btnAddFile_Click;

            lblFileName.Text = "No file selected (Optional)";
            lblFileName.Location = new Point(180, 355);
            lblFileName.Size = new Size(580, 20);
            lblFileName.Font = new Font("Segoe UI Italic", 9F);
            lblFileName.ForeColor = Color.Gray;
            lblFileName.AutoEllipsis = true;

            btnSend.Text = "CONFIRM AND SEND";
            btnSend.Font = new Font("Segoe UI", 14F, FontStyle.Bold);
            btnSend.Location = new Point(30, 410);
            btnSend.Size = new Size(730, 55);
            btnSend.BackColor = Color.FromArgb(40, 167, 69);
            btnSend.ForeColor = Color.White;
            btnSend.FlatStyle = FlatStyle.Flat;
            btnSend.FlatAppearance.BorderSize = 0;
            btnSend.UseVisualStyleBackColor = false;
            btnSend.Cursor = Cursors.Hand;
            btnSend.Click += btnSend_Click;

            // 
            // tabPageBulk
            // 
            tabPageBulk.Controls.Add(lblBulkTitle);
            tabPageBulk.Controls.Add(btnUploadCSV);
            tabPageBulk.Controls.Add(btnDownloadSample);
            tabPageBulk.Controls.Add(lblCSVPath);
            tabPageBulk.Controls.Add(dgvCSVPreview);
            tabPageBulk.Controls.Add(btnBulkSend);
            tabPageBulk.Location = new Point(4, 26);
            tabPageBulk.Text = "Bulk Campaigns";
            tabPageBulk.BackColor = Color.FromArgb(248, 249, 250);
            tabPageBulk.Size = new Size(792, 500);

            lblBulkTitle.Text = "Bulk RCS Campaign Upload (CSV Format)";
            lblBulkTitle.Font = new Font("Segoe UI Semibold", 12F);
            lblBulkTitle.Location = new Point(30, 25);
            lblBulkTitle.AutoSize = true;

            btnDownloadSample.Text = "⬇️ DOWNLOAD CSV TEMPLATE";
            btnDownloadSample.Location = new Point(30, 65);
            btnDownloadSample.Size = new Size(220, 35);
            btnDownloadSample.BackColor = Color.White;
            btnDownloadSample.FlatStyle = FlatStyle.Flat;
            btnDownloadSample.FlatAppearance.BorderColor = Color.Silver;
            btnDownloadSample.Font = new Font("Segoe UI", 9F);
            btnDownloadSample.UseVisualStyleBackColor = false;
            btnDownloadSample.Click += btnDownloadSample_Click;

            btnUploadCSV.Text = "📂 UPLOAD DATA FILE";
            btnUploadCSV.Location = new Point(265, 65);
            btnUploadCSV.Size = new Size(200, 35);
            btnUploadCSV.BackColor = Color.FromArgb(0, 123, 255);
            btnUploadCSV.ForeColor = Color.White;
            btnUploadCSV.FlatStyle = FlatStyle.Flat;
            btnUploadCSV.FlatAppearance.BorderSize = 0;
            btnUploadCSV.Font = new Font("Segoe UI Semibold", 10F);
            btnUploadCSV.UseVisualStyleBackColor = false;
            btnUploadCSV.Cursor = Cursors.Hand;
            btnUploadCSV.Click += btnUploadCSV_Click;

            lblCSVPath.Text = "Status: Awaiting file selection...";
            lblCSVPath.Location = new Point(30, 110);
            lblCSVPath.Size = new Size(730, 20);
            lblCSVPath.Font = new Font("Segoe UI Italic", 9F);
            lblCSVPath.ForeColor = Color.Gray;

            dgvCSVPreview.AllowUserToAddRows = false;
            dgvCSVPreview.BackgroundColor = Color.White;
            dgvCSVPreview.BorderStyle = BorderStyle.None;
            dgvCSVPreview.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            dgvCSVPreview.Location = new Point(30, 140);
            dgvCSVPreview.Size = new Size(730, 260);
            dgvCSVPreview.RowHeadersVisible = false;
            dgvCSVPreview.AlternatingRowsDefaultCellStyle.BackColor = Color.FromArgb(245, 245, 245);
            dgvCSVPreview.EnableHeadersVisualStyles = false;
            dgvCSVPreview.ColumnHeadersDefaultCellStyle.BackColor = Color.Navy;
            dgvCSVPreview.ColumnHeadersDefaultCellStyle.ForeColor = Color.White;
            dgvCSVPreview.ColumnHeadersDefaultCellStyle.Font = new Font("Segoe UI Semibold", 9);
            dgvCSVPreview.ColumnHeadersHeight = 35;

            btnBulkSend.Text = "START BULK CAMPAIGN";
            btnBulkSend.Font = new Font("Segoe UI", 14F, FontStyle.Bold);
            btnBulkSend.Location = new Point(30, 415);
            btnBulkSend.Size = new Size(730, 55);
            btnBulkSend.BackColor = Color.FromArgb(40, 167, 69);
            btnBulkSend.ForeColor = Color.White;
            btnBulkSend.FlatStyle = FlatStyle.Flat;
            btnBulkSend.FlatAppearance.BorderSize = 0;
            btnBulkSend.UseVisualStyleBackColor = false;
            btnBulkSend.Cursor = Cursors.Hand;
            btnBulkSend.Click += btnBulkSend_Click;

            // 
            // ComposeForm
            // 
            this.Text = "RCS Pro - Compose";
            this.ClientSize = new Size(800, 600);
            this.Controls.Add(tabControlCompose);
            this.Controls.Add(pnlHeader);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterParent;

            pnlHeader.ResumeLayout(false);
            pnlHeader.PerformLayout();
            tabControlCompose.ResumeLayout(false);
            tabPageSingle.ResumeLayout(false);
            tabPageSingle.PerformLayout();
            tabPageBulk.ResumeLayout(false);
            tabPageBulk.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)dgvCSVPreview).EndInit();
            ResumeLayout(false);
        }
    }
}
