/*
 * Builds a two-tab compose dialog: one tab sends a single message right away, and the other turns
 * a comma-separated file into queued log rows. Single sends pass the typed number, the text and an
 * optional attachment path to AutomationService and wait for its status. The bulk tab parses the
 * file into _bulkData, shows it in the grid, and then writes one PENDING TransferLog per usable
 * row through DatabaseService. Both paths close the dialog only on success, so after a failure the
 * input is still there to retry.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using RCSMessage.Services;
using RCSMessage.Models;

namespace RCSMessage
{
    public partial class ComposeForm : Form
    {
        /// <summary>
        /// Injected by the caller; only the single-send path uses it.
        /// </summary>
        private readonly AutomationService _automationService;
        /// <summary>
        /// Used only to queue bulk rows; nothing here reads from it.
        /// </summary>
        private readonly DatabaseService _dbService;

        /// <summary>
        /// Designer controls are nullable fields that InitializeComponent assigns, which is why
        /// handlers dereference them with the null-forgiving operator.
        /// </summary>
        private Panel? pnlHeader;
        private Label? lblHeaderTitle;
        private TabControl? tabControlCompose;
        private TabPage? tabPageSingle;
        private TabPage? tabPageBulk;

        private Label? lblMobile;
        private TextBox? txtMobile;

        private Label? lblMessage;
        private TextBox? txtMessage;
        private Button? btnAddFile;
        private Label? lblFileName;
        private Button? btnSend;

        private Label? lblBulkTitle;
        private Button? btnUploadCSV;
        private Button? btnDownloadSample;
        private Label? lblCSVPath;
        private DataGridView? dgvCSVPreview;
        private Button? btnBulkSend;
        private Label? lblEmoji;

        /// <summary>
        /// Set only by btnAddFile_Click. An empty string means no attachment, and btnSend_Click
        /// passes it on as it is.
        /// </summary>
        private string _selectedFilePath = string.Empty;
        /// <summary>
        /// Starts empty and is replaced on every parse. btnBulkSend_Click refuses to run while it
        /// has no rows.
        /// </summary>
        private DataTable _bulkData = new DataTable();

        public ComposeForm(AutomationService automationService, DatabaseService dbService)
        {
            InitializeComponent();
            _automationService = automationService;
            _dbService = dbService;

            // Fix TabControl header width
            tabControlCompose!.SizeMode = TabSizeMode.Fixed;
            // Fixed mode is what makes ItemSize apply, so every tab header is 150 by 40 pixels.
            tabControlCompose!.ItemSize = new Size(150, 40);

            this.Load += (s, e) => {
                txtMobile!.Focus();
            };
        }

        /// <summary>
        /// Picking a new file replaces any earlier choice. Cancelling the dialog keeps the earlier
        /// choice.
        /// </summary>
        private void btnAddFile_Click(object? sender, EventArgs e)
        {
            using (OpenFileDialog ofd = new OpenFileDialog())
            {
                ofd.Filter = "All Media Files|*.jpg;*.jpeg;*.png;*.gif;*.webp;*.mp4;*.mp3;*.wav;*.pdf|Image Files|*.jpg;*.jpeg;*.png;*.gif;*.webp|Video Files|*.mp4|Audio Files|*.mp3;*.wav|PDF Files|*.pdf";
                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    _selectedFilePath = ofd.FileName;
                    lblFileName!.Text = "Path: " + _selectedFilePath;
                    lblFileName.ForeColor = Color.Green;
                }
            }
        }

        private void lblEmoji_Click(object? sender, EventArgs e)
        {
            try
            {
                // Sends Ctrl+Esc and then a period to the active window, and then shows the manual
                // shortcut. Any exception from either call is swallowed.
                SendKeys.Send("^{ESC}.");
                MessageBox.Show("Press 'Windows key + .' (Period) to open the Emoji picker.", "Emoji Tip");
                txtMessage!.Focus();
            }
            catch { }
        }

        private async void btnSend_Click(object? sender, EventArgs e)
        {
            string mobile = txtMobile!.Text.Trim();
            string message = txtMessage!.Text.Trim();

            if (string.IsNullOrEmpty(mobile))
            {
                MessageBox.Show("Please enter a mobile number.", "Validation Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // A file with no text passes this check, so empty message text can reach
            // SendRcsMessageAsync.
            if (string.IsNullOrEmpty(message) && string.IsNullOrEmpty(_selectedFilePath))
            {
                MessageBox.Show("Please enter a message or select a file.", "Validation Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Disabling the button stops a second click from starting a parallel send while the
            // await is pending.
            btnSend!.Enabled = false;
            btnSend!.Text = "Sending...";

            try
            {
                // Tick counts for current dates have 18 digits, so Substring(10) keeps the last
                // eight, giving a value such as MANUAL_12345678.
                string txnId = "MANUAL_" + DateTime.Now.Ticks.ToString().Substring(10);
                var result = await _automationService.SendRcsMessageAsync(mobile, message, txnId, _selectedFilePath, -1);

                // Only the exact string SUCCESS counts as sent. Any other status shows
                // result.Reason.
                if (result.Status == "SUCCESS")
                {
                    MessageBox.Show("Message sent successfully!", "Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    this.Close();
                }
                else
                {
                    MessageBox.Show("Failed to send message: " + result.Reason, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("An error occurred: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Runs after success, failure or exception, and sets the caption to SEND MESSAGE
                // rather than the designer's CONFIRM AND SEND.
                btnSend!.Enabled = true;
                btnSend!.Text = "SEND MESSAGE";
            }
        }

        private void btnDownloadSample_Click(object? sender, EventArgs e)
        {
            using (SaveFileDialog sfd = new SaveFileDialog())
            {
                sfd.Filter = "CSV Files (*.csv)|*.csv";
                sfd.FileName = "SampleBulkRcs.csv";
                if (sfd.ShowDialog() == DialogResult.OK)
                {
                    string content = "Mobile,Message\n919000000001,Hello this is test RCS\n919000000002,This is a bulk message test";
                    File.WriteAllText(sfd.FileName, content);
                    MessageBox.Show("Sample CSV downloaded successfully!", "Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
        }

        private void btnUploadCSV_Click(object? sender, EventArgs e)
        {
            using (OpenFileDialog ofd = new OpenFileDialog())
            {
                ofd.Filter = "CSV Files (*.csv)|*.csv";
                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    lblCSVPath!.Text = "Path: " + ofd.FileName;
                    ParseCSV(ofd.FileName);
                }
            }
        }

        private void ParseCSV(string filePath)
        {
            try
            {
                // The old table is dropped before reading, so if ReadAllLines throws, _bulkData is
                // left empty and bulk send refuses. The grid still shows the previous file.
                _bulkData = new DataTable();
                _bulkData.Columns.Add("Mobile");
                _bulkData.Columns.Add("Message");

                var lines = File.ReadAllLines(filePath);
                // Skip header
                for (int i = 1; i < lines.Length; i++)
                {
                    var line = lines[i].Trim();
                    if (string.IsNullOrEmpty(line)) continue;

                    // The split limit of 2 keeps commas inside the message: 919000000001,Hello,
                    // world gives 919000000001 and Hello, world. Lines with no comma are dropped
                    // without notice, and quote characters stay part of the text.
                    var parts = line.Split(new[] { ',' }, 2);
                    if (parts.Length >= 2)
                    {
                        _bulkData.Rows.Add(parts[0].Trim(), parts[1].Trim());
                    }
                }

                // Binding after the loop ensures the Mobile and Message columns exist when their
                // widths are set below.
                dgvCSVPreview!.DataSource = _bulkData;
                dgvCSVPreview.Columns["Mobile"]!.Width = 150;
                dgvCSVPreview.Columns["Message"]!.Width = 500;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error parsing CSV: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void btnBulkSend_Click(object? sender, EventArgs e)
        {
            if (_bulkData.Rows.Count == 0)
            {
                MessageBox.Show("Please upload a CSV file with data first.", "Validation Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            btnBulkSend!.Enabled = false;
            btnBulkSend!.Text = "Inserting into queue...";

            try
            {
                foreach (DataRow row in _bulkData.Rows)
                {
                    // Cells hold the trimmed strings added in ParseCSV. The ?? only guards a null
                    // ToString result.
                    string mobile = row["Mobile"].ToString() ?? "";
                    string msg = row["Message"].ToString() ?? "";

                    // Rows with an empty number or text are skipped without notice, yet the
                    // success box below still appears.
                    if (!string.IsNullOrEmpty(mobile) && !string.IsNullOrEmpty(msg))
                    {
                        // Uses the same last-eight-tick-digits scheme as the single send, with a
                        // BULK_ prefix and the row's index, so rows queued within one clock tick
                        // still get their own IDs.
                        string txnId = "BULK_" + DateTime.Now.Ticks.ToString().Substring(10) + "_" + _bulkData.Rows.IndexOf(row);
                        var log = new TransferLog
                        {
                            TxnId = txnId,
                            Mobile = mobile,
                            Message = msg,
                            Type = "TEXT",
                            Amount = 0,
                            Status = "PENDING",
                            Response = "Queued for sending",
                            Timestamp = DateTime.UtcNow
                        };
                        // The log is written once per row. If one call throws, the loop stops, and
                        // rows written earlier are not undone here.
                        _dbService.LogTransfer(log);
                    }
                }

                MessageBox.Show("Bulk messages added to the queue successfully! The system will now send them in the background.", "Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
                this.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error adding to queue: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Also runs after a successful Close, restoring a caption that differs from the
                // designer text.
                btnBulkSend!.Enabled = true;
                btnBulkSend!.Text = "START BULK SENDING";
            }
        }
    }
}
