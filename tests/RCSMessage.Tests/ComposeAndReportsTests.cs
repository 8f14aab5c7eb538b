using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using RCSMessage.Models;
using RCSMessage.Services;
using Xunit;

namespace RCSMessage.Tests
{
    [Collection("StandIn")]
    public class ComposeAndReportsTests
    {
        private readonly StandInFixture _stand;
        private readonly DatabaseService _db;

        public ComposeAndReportsTests(StandInFixture stand)
        {
            _stand = stand;
            _db = stand.Db;
            stand.Reset();
        }

        [Fact]
        public void ComposeSendsOneMessageAndLogsIt()
        {
            var automation = _stand.PairedAutomation("+919812345678").Result;
            try
            {
                using var compose = new ComposeForm(automation, _db);
                compose.Show();
                Ui.Field<TextBox>(compose, "txtMobile").Text = "919800000040";
                Ui.Field<TextBox>(compose, "txtMessage").Text = "typed in compose";
                // Created before the click so the boxes the handler raises are answered and their
                // captions recorded.
                using var boxes = new MessageBoxAnswerer();
                Ui.Call(compose, "btnSend_Click", null, EventArgs.Empty);
                // The send finishes asynchronously, so the test waits, up to 60, until its result
                // box has appeared.
                Ui.Pump(() => boxes.Captions.Count > 0, 60);

                Assert.Equal("Success", boxes.Captions.Single());
                var log = _db.GetRecentLogs(30).First(l => l.Mobile == "919800000040");
                Assert.Equal(("SUCCESS", "TEXT", "typed in compose"), (log.Status, log.Type, log.Message));
                // A manual send gets a MANUAL_ txn, and with no attachment it is typed TEXT.
                Assert.StartsWith("MANUAL_", log.TxnId);
            }
            finally { automation.Dispose(); }
        }

        [Fact]
        public void BulkCsvIsPreviewedAndQueuedAsPending()
        {
            string csv = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".csv");
            // The header is skipped, and a message keeps everything after the first comma. The
            // line without a comma and the blank line give no rows.
            File.WriteAllText(csv, "Mobile,Message\n919800000041,Hello, world\nno comma here\n\n919800000042,Second\n");
            using var compose = new ComposeForm(new AutomationService(_db), _db);
            compose.Show();
            Ui.Call(compose, "ParseCSV", csv);

            var preview = Ui.Field<DataGridView>(compose, "dgvCSVPreview");
            Assert.Equal(new[] { "919800000041|Hello, world", "919800000042|Second" },
                preview.Rows.Cast<DataGridViewRow>().Select(r => r.Cells["Mobile"].Value + "|" + r.Cells["Message"].Value));

            using var boxes = new MessageBoxAnswerer();
            // Bulk send only queues the rows, so they can be read back at once as PENDING.
            Ui.Call(compose, "btnBulkSend_Click", null, EventArgs.Empty);
            var pending = _db.GetPendingMessages();
            // The finally removes every PENDING row from any date, so these queued rows are not
            // left for background sending in later tests.
            try
            {
                Assert.Equal("Success", boxes.Captions.Single());
                Assert.Contains(pending, l => l.Mobile == "919800000041" && l.Message == "Hello, world" && l.TxnId.StartsWith("BULK_"));
                Assert.Contains(pending, l => l.Mobile == "919800000042" && l.Message == "Second");
                // Every pending row has its own txn; none repeats.
                Assert.Equal(pending.Count, pending.Select(l => l.TxnId).Distinct().Count());
            }
            finally { _db.ClearLogs("PENDING", DateTime.MinValue, DateTime.MaxValue); }
        }

        [Fact]
        public void ReportsFilterByStatusAndClearOnlyWhatTheyShow()
        {
            // All three rows share one fixed time, inside the two-hour window set below.
            var at = new DateTime(2015, 7, 8, 9, 0, 0);
            foreach (var status in new[] { "SUCCESS", "FAILED", "FAILED" })
                _db.LogTransfer(new TransferLog { TxnId = "R_" + status, Mobile = "919800000050", Message = "m", Type = "TEXT", Status = status, Response = "", Timestamp = at });

            using var reports = new ReportsForm(_db, "ALL");
            reports.Show();
            Ui.Field<DateTimePicker>(reports, "dtpFrom").Value = at.AddHours(-1);
            Ui.Field<DateTimePicker>(reports, "dtpTo").Value = at.AddHours(1);
            // Filtering by FAILED leaves the two failed rows in the grid.
            Ui.Field<ComboBox>(reports, "cmbStatus").SelectedItem = "FAILED";
            Ui.Field<Button>(reports, "btnFilter").PerformClick();
            var grid = Ui.Field<DataGridView>(reports, "dgvReports");
            Assert.Equal(2, grid.Rows.Count);

            // Answers Yes to the confirmation and then OK to the result, in that order.
            using (var boxes = new MessageBoxAnswerer("Yes", "OK"))
            {
                Ui.Field<Button>(reports, "btnClear").PerformClick();
                Assert.Equal(new[] { "Confirm Clear", "Success" }, boxes.Captions);
            }
            Assert.Equal(0, grid.Rows.Count);
            // Clearing removed only what the grid showed, so the SUCCESS row from the same time
            // remains.
            Assert.Equal(new[] { "R_SUCCESS" }, _db.GetLogsFiltered("ALL", at.AddHours(-1), at.AddHours(1)).Select(l => l.TxnId));
        }
    }
}
