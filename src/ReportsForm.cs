/*
 * Shows send-log rows in a grid for one status and a date-time range. From the grid the user can
 * export the visible rows to a CSV file, delete the matching rows, or copy the database file. The
 * constructor builds the controls before the first LoadData, because LoadData reads the two date
 * pickers. _statusFilter is the one status used by loading, clearing and the export file name.
 * When the form opens with "ALL", the user can change it through the status list, and Load Data
 * copies that choice into it before reloading.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Text;
using System.Data;
using System.Drawing;
using System.Linq;
using RCSMessage.Services;
using System.Collections.Generic;

using RCSMessage.Models;

namespace RCSMessage
{
    public class ReportsForm : Form
    {
        private readonly DatabaseService _dbService;
        private string _statusFilter; // "ALL", "SUCCESS", "FAILED", "PENDING"
        /// <summary>
        /// Fixed at construction. Only a form opened with "ALL" shows the status list and lets Load
        /// Data replace _statusFilter, so any other form keeps its status for its whole lifetime.
        /// </summary>
        private readonly bool _canChooseStatus;

        public ReportsForm(DatabaseService dbService, string statusFilter)
        {
            _dbService = dbService;
            _statusFilter = statusFilter;
            _canChooseStatus = statusFilter == "ALL";
            InitializeComponent();
            LoadData();
        }

        private DataGridView dgvReports;
        private Label lblTitle;
        private DateTimePicker dtpFrom;
        private DateTimePicker dtpTo;
        private ComboBox cmbStatus;
        private Button btnFilter, btnExport, btnClear, btnBackup;

        /// <summary>
        /// Builds and places every control. The status list is put on the form only in "ALL" mode.
        /// The pickers start at midnight today and at the current time, so the first load covers
        /// today up to the moment the form opened.
        /// </summary>
        private void InitializeComponent()
        {
            lblTitle = new Label();
            dgvReports = new DataGridView();
            dtpFrom = new DateTimePicker();
            dtpTo = new DateTimePicker();
            cmbStatus = new ComboBox();
            btnFilter = new Button();
            btnExport = new Button();
            btnClear = new Button();
            btnBackup = new Button();

            // Title
            lblTitle.AutoSize = true;
            lblTitle.Font = new Font("Segoe UI", 18F, FontStyle.Bold);
            lblTitle.Location = new Point(20, 15);
            lblTitle.Text = (_statusFilter == "ALL" ? "Global" : _statusFilter) + " RCS Reports";
            lblTitle.ForeColor = Color.Navy;

            // Filters
            var lblFrom = new Label { Text = "From Date:", Location = new Point(20, 65), AutoSize = true, Font = new Font("Segoe UI", 9F, FontStyle.Bold) };
            dtpFrom.Format = DateTimePickerFormat.Custom;
            dtpFrom.CustomFormat = "dd-MM-yyyy HH:mm:ss";
            dtpFrom.Location = new Point(100, 62);
            dtpFrom.Size = new Size(180, 25);
            dtpFrom.Value = DateTime.Now.Date;

            var lblTo = new Label { Text = "To Date:", Location = new Point(300, 65), AutoSize = true, Font = new Font("Segoe UI", 9F, FontStyle.Bold) };
            dtpTo.Format = DateTimePickerFormat.Custom;
            dtpTo.CustomFormat = "dd-MM-yyyy HH:mm:ss";
            dtpTo.Location = new Point(360, 62);
            dtpTo.Size = new Size(180, 25);
            dtpTo.Value = DateTime.Now;

            if (_statusFilter == "ALL")
            {
                var lblStatus = new Label { Text = "Status:", Location = new Point(560, 65), AutoSize = true, Font = new Font("Segoe UI", 9F, FontStyle.Bold) };
                cmbStatus.Items.AddRange(new object[] { "ALL", "SUCCESS", "FAILED", "PENDING" });
                cmbStatus.SelectedIndex = 0;
                cmbStatus.Location = new Point(610, 62);
                cmbStatus.Size = new Size(100, 25);
                cmbStatus.DropDownStyle = ComboBoxStyle.DropDownList;
                Controls.Add(lblStatus);
                Controls.Add(cmbStatus);
            }

            btnFilter.Text = "🔍 Load Data";
            btnFilter.Location = new Point(730, 60);
            btnFilter.Size = new Size(120, 30);
            btnFilter.FlatStyle = FlatStyle.Flat;
            btnFilter.BackColor = Color.White;
            btnFilter.Click += (s, e) => { if (_canChooseStatus) _statusFilter = cmbStatus.Text; LoadData(); };

            // Buttons
            btnExport.Text = "📥 Export Excel";
            btnExport.BackColor = Color.ForestGreen;
            btnExport.ForeColor = Color.White;
            btnExport.Location = new Point(860, 60);
            btnExport.Size = new Size(120, 30);
            btnExport.FlatStyle = FlatStyle.Flat;
            btnExport.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            btnExport.Click += (s, e) => ExportToCsv();

            btnClear.Text = "🗑️ Clear Data";
            btnClear.BackColor = Color.Crimson;
            btnClear.ForeColor = Color.White;
            btnClear.Location = new Point(990, 60);
            btnClear.Size = new Size(120, 30);
            btnClear.FlatStyle = FlatStyle.Flat;
            btnClear.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            btnClear.Click += (s, e) => ClearData();

            btnBackup.Text = "💾 Backup DB";
            btnBackup.BackColor = Color.RoyalBlue;
            btnBackup.ForeColor = Color.White;
            btnBackup.Location = new Point(1120, 60);
            btnBackup.Size = new Size(120, 30);
            btnBackup.FlatStyle = FlatStyle.Flat;
            btnBackup.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            btnBackup.Click += (s, e) => BackupDatabase();

            // DataGridView
            dgvReports.AllowUserToAddRows = false;
            dgvReports.AllowUserToDeleteRows = false;
            dgvReports.BackgroundColor = Color.White;
            dgvReports.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dgvReports.Location = new Point(20, 105);
            dgvReports.Name = "dgvReports";
            dgvReports.ReadOnly = true;
            dgvReports.RowHeadersVisible = false;
            dgvReports.Size = new Size(1240, 610);
            dgvReports.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            dgvReports.BorderStyle = BorderStyle.None;
            dgvReports.EnableHeadersVisualStyles = false;
            dgvReports.ColumnHeadersDefaultCellStyle.BackColor = Color.Navy;
            dgvReports.ColumnHeadersDefaultCellStyle.ForeColor = Color.White;
            dgvReports.ColumnHeadersDefaultCellStyle.Font = new Font("Segoe UI", 10F, FontStyle.Bold);

            // Form
            ClientSize = new Size(1280, 750);
            Controls.Add(lblTitle);
            Controls.Add(dgvReports);
            Controls.Add(lblFrom);
            Controls.Add(dtpFrom);
            Controls.Add(lblTo);
            Controls.Add(dtpTo);
            Controls.Add(btnFilter);
            Controls.Add(btnExport);
            Controls.Add(btnClear);
            Controls.Add(btnBackup);
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Advanced Reports & Data Maintenance";
            WindowState = FormWindowState.Maximized;
        }

        /// <summary>
        /// Queries the service with the current status and picker values and binds the result to
        /// the grid.
        /// </summary>
        private void LoadData()
        {
            try
            {
                var logs = _dbService.GetLogsFiltered(_statusFilter, dtpFrom.Value, dtpTo.Value);
                dgvReports.DataSource = logs;
                
                // Which columns exist depends on what the bound data exposes, so each change is
                // guarded by a null check. Hiding LogId and Amount also keeps them out of the CSV,
                // since the export writes visible columns only.
                if (dgvReports.Columns["LogId"] != null) dgvReports.Columns["LogId"].Visible = false;
                if (dgvReports.Columns["TxnId"] != null) dgvReports.Columns["TxnId"].Width = 150;
                if (dgvReports.Columns["Mobile"] != null) dgvReports.Columns["Mobile"].Width = 120;
                if (dgvReports.Columns["Message"] != null) dgvReports.Columns["Message"].Width = 400;
                if (dgvReports.Columns["Status"] != null) dgvReports.Columns["Status"].Width = 100;
                if (dgvReports.Columns["Response"] != null) 
                {
                    dgvReports.Columns["Response"].HeaderText = "Failure Reason / Details";
                    dgvReports.Columns["Response"].Width = 350;
                }
                if (dgvReports.Columns["Timestamp"] != null)
                {
                    dgvReports.Columns["Timestamp"].HeaderText = "Date/Time";
                    dgvReports.Columns["Timestamp"].Width = 160;
                }
                if (dgvReports.Columns["Amount"] != null) dgvReports.Columns["Amount"].Visible = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error loading reports: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void ExportToCsv()
        {
            try
            {
                // The grid allows no user-added rows, so zero here means the last load returned
                // nothing.
                if (dgvReports.Rows.Count == 0)
                {
                    MessageBox.Show("No data to export.", "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                SaveFileDialog sfd = new SaveFileDialog();
                sfd.Filter = "CSV files (*.csv)|*.csv";
                // The suggested name joins the status in use with the current date and time to the
                // minute.
                sfd.FileName = $"{_statusFilter}_Reports_{DateTime.Now:yyyyMMdd_HHmm}.csv";

                if (sfd.ShowDialog() == DialogResult.OK)
                {
                    StringBuilder sb = new StringBuilder();
                    
                    var headers = dgvReports.Columns.Cast<DataGridViewColumn>()
                                   .Where(c => c.Visible)
                                   .Select(c => c.HeaderText);
                    // Header texts are written unquoted, so the renamed Response column appears as
                    // Failure Reason / Details.
                    sb.AppendLine(string.Join(",", headers));

                    foreach (DataGridViewRow row in dgvReports.Rows)
                    {
                        // Each value is wrapped in quotes with its inner quotes doubled, so He
                        // said "hi" becomes "He said ""hi""". A null value gives an empty quoted
                        // field, because the null-conditional makes the expression null and string
                        // concatenation treats null as empty.
                        var cells = row.Cells.Cast<DataGridViewCell>()
                                    .Where(c => c.OwningColumn.Visible)
                                    .Select(c => "\"" + c.Value?.ToString().Replace("\"", "\"\"") + "\"");
                        sb.AppendLine(string.Join(",", cells));
                    }

                    // The whole text is written in one call, replacing any existing file of that
                    // name.
                    File.WriteAllText(sfd.FileName, sb.ToString(), Encoding.UTF8);
                    MessageBox.Show("Exported successfully!", "Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Export failed: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void ClearData()
        {
            var confirm = MessageBox.Show($"Are you sure you want to delete matches between {dtpFrom.Value} and {dtpTo.Value}?\n\nThis action cannot be undone.", 
                                          "Confirm Clear", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
            
            if (confirm == DialogResult.Yes)
            {
                try
                {
                    // Deletes by _statusFilter, the status applied by the last Load Data, not an
                    // unapplied pick in the status list, together with the picker values as they
                    // are now. LoadData then refreshes the grid so it shows what remains.
                    _dbService.ClearLogs(_statusFilter, dtpFrom.Value, dtpTo.Value);
                    MessageBox.Show("Data cleared successfully.", "Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    LoadData();
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Clear failed: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void BackupDatabase()
        {
            try
            {
                string dbPath = _dbService.GetDatabasePath();
                // Stops before any dialog opens when the path from the service has no file.
                if (!File.Exists(dbPath))
                {
                    MessageBox.Show("Database file not found at " + dbPath, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                SaveFileDialog sfd = new SaveFileDialog();
                sfd.Filter = "SQLite Database (*.db)|*.db";
                sfd.FileName = $"RCS_Backup_{DateTime.Now:yyyyMMdd_HHmm}.db";

                if (sfd.ShowDialog() == DialogResult.OK)
                {
                    // Copies the database file as it is on disk. Overwrite is true, so an existing
                    // file chosen in the dialog is replaced.
                    File.Copy(dbPath, sfd.FileName, true);
                    MessageBox.Show("Database backup created successfully!", "Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Backup failed: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
