/*
 * Checks DatabaseService directly against its data file. It covers logging and reading transfer
 * rows, filtering by status and date, clearing, the pending queue, settings, and upgrading an
 * older TransferLogs table. Rows carry fresh GUIDs in their txn so each test can pick out its own
 * among rows left by others. The migration test instead points XDG_DATA_HOME at a new folder
 * holding a hand-made old table and opens a second service there.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using RCSMessage.Models;
using RCSMessage.Services;
using Xunit;

// One data.db serves the whole run (under a fresh XDG_DATA_HOME), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RCSMessage.Tests
{
    public class DatabaseServiceTests
    {
        /// <summary>
        /// A new service per test instance, opened on the run's shared file.
        /// </summary>
        private readonly DatabaseService _db = new DatabaseService();

        /// <summary>
        /// Fills every column with fixed values and returns the new row's LogId. The Amount of 2.5
        /// lets a test see it survive a status update.
        /// </summary>
        private int Log(string txnId, string status, DateTime timestamp) => _db.LogTransfer(new TransferLog
        {
            TxnId = txnId, Mobile = "919000000001", Message = "hello " + txnId, Type = "TEXT", Amount = 2.5m, Status = status, Response = "r", Timestamp = timestamp
        });

        [Fact]
        public void LoggedRowComesBackInRecentAndInTheStatusAndDateFilter()
        {
            var at = new DateTime(2011, 3, 4, 10, 0, 0);
            string txn = "DB_" + Guid.NewGuid().ToString("N");
            _db.LogTransfer(new TransferLog { TxnId = txn, Mobile = "919000000001", Message = "hi", Type = "MEDIA", Status = "SUCCESS", Response = "ok", Timestamp = at });

            // The row comes back with its fields and exact timestamp from a one-minute window
            // around it.
            var found = _db.GetLogsFiltered("SUCCESS", at.AddMinutes(-1), at.AddMinutes(1)).Single(l => l.TxnId == txn);
            Assert.Equal(("hi", "MEDIA", "ok", at), (found.Message, found.Type, found.Response, found.Timestamp));
            Assert.Contains(_db.GetLogsFiltered("ALL", at.AddMinutes(-1), at.AddMinutes(1)), l => l.TxnId == txn);
            Assert.DoesNotContain(_db.GetLogsFiltered("FAILED", at.AddMinutes(-1), at.AddMinutes(1)), l => l.TxnId == txn);
            // A window starting after the row excludes it.
            Assert.DoesNotContain(_db.GetLogsFiltered("SUCCESS", at.AddMinutes(1), at.AddMinutes(2)), l => l.TxnId == txn);

            string recent = "DB_" + Guid.NewGuid().ToString("N");
            // Dated a day ahead, so in newest-first order it sorts before rows logged now.
            Log(recent, "FAILED", DateTime.UtcNow.AddDays(1));
            var newest = _db.GetRecentLogs(30);
            Assert.Contains(newest, l => l.TxnId == recent);
            // Recent rows come newest first.
            Assert.Equal(newest.Select(l => l.Timestamp).OrderByDescending(t => t), newest.Select(l => l.Timestamp));
        }

        [Fact]
        public void ClearRemovesOnlyTheMatchingRows()
        {
            var at = new DateTime(2012, 5, 6, 12, 0, 0);
            string tag = Guid.NewGuid().ToString("N");
            Log("FAIL_IN_" + tag, "FAILED", at);
            Log("OK_IN_" + tag, "SUCCESS", at);
            // Same status, but outside the window cleared next.
            Log("FAIL_OUT_" + tag, "FAILED", at.AddHours(2));

            // A row is cleared only if both its status and its time match, so only FAIL_IN goes.
            _db.ClearLogs("FAILED", at.AddMinutes(-1), at.AddMinutes(1));

            var left = _db.GetLogsFiltered("ALL", at.AddHours(-1), at.AddHours(3)).Select(l => l.TxnId).Where(t => t.EndsWith(tag)).OrderBy(t => t);
            Assert.Equal(new[] { "FAIL_OUT_" + tag, "OK_IN_" + tag }, left);

            // ALL ignores status and clears the whole window.
            _db.ClearLogs("ALL", at.AddHours(-1), at.AddHours(3));
            Assert.Empty(_db.GetLogsFiltered("ALL", at.AddHours(-1), at.AddHours(3)));
        }

        [Fact]
        public void PendingRowLeavesTheQueueWhenItsStatusIsUpdated()
        {
            string txn = "Q_" + Guid.NewGuid().ToString("N");
            int id = Log(txn, "PENDING", DateTime.UtcNow);
            Assert.Contains(_db.GetPendingMessages(), l => l.LogId == id && l.TxnId == txn && l.Message == "hello " + txn && l.Type == "TEXT");

            // Changes one row's status and response by id, while its type and amount stay as
            // logged.
            _db.UpdateMessageStatus(id, "SUCCESS", "Message sent");

            Assert.DoesNotContain(_db.GetPendingMessages(), l => l.LogId == id);
            var sent = _db.GetLogsByStatus("SUCCESS").Single(l => l.LogId == id);
            Assert.Equal(("Message sent", "TEXT", 2.5m), (sent.Response, sent.Type, sent.Amount));
        }

        [Fact]
        public void SettingsRoundTripAndOverwrite()
        {
            string key = "Test_" + Guid.NewGuid().ToString("N");
            // An unknown key reads as null.
            Assert.Null(_db.GetSetting(key));
            _db.SaveSetting(key, "first");
            // Saving an existing key replaces its value rather than failing.
            _db.SaveSetting(key, "second");
            Assert.Equal("second", _db.GetSetting(key));
        }

        [Fact]
        public void OlderTableWithoutMessageAndTypeIsMigrated()
        {
            // Kept so the finally can restore it and later services go back to the shared file.
            string old = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            string home = Path.Combine(Path.GetTempPath(), "rcs-migrate-" + Guid.NewGuid().ToString("N"));
            // The service's folder under the new home. The test builds it itself so the old table
            // is in place first.
            string folder = Path.Combine(home, "Northwind Labs", "RCSMessage");
            Directory.CreateDirectory(folder);
            using (var connection = new SQLiteConnection($"Data Source={Path.Combine(folder, "data.db")};Version=3;"))
            {
                connection.Open();
                // The old schema lacks Message and Type, and one row is inserted before any
                // service opens the file.
                new SQLiteCommand("CREATE TABLE TransferLogs (LogId INTEGER PRIMARY KEY AUTOINCREMENT, TxnId TEXT NOT NULL, Mobile TEXT NOT NULL, Amount REAL NOT NULL, Status TEXT NOT NULL, Response TEXT, Timestamp DATETIME DEFAULT CURRENT_TIMESTAMP);" +
                    "INSERT INTO TransferLogs (TxnId, Mobile, Amount, Status, Response) VALUES ('OLD', '919000000001', 0, 'SUCCESS', 'x');", connection).ExecuteNonQuery();
            }
            try
            {
                // Set after the old connection is closed; the new service then finds its folder
                // through this variable.
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", home);
                var migrated = new DatabaseService();
                Assert.StartsWith(folder, migrated.GetDatabasePath());

                // After migration the old row reads as Type TEXT.
                Assert.Equal("TEXT", migrated.GetRecentLogs().Single(l => l.TxnId == "OLD").Type);
                Log(migrated, "NEW");
                // New rows can now carry a Message.
                Assert.Equal("hello NEW", migrated.GetRecentLogs().Single(l => l.TxnId == "NEW").Message);
            }
            finally { Environment.SetEnvironmentVariable("XDG_DATA_HOME", old); }
        }

        /// <summary>
        /// Logs through the given service, here the migrated one, rather than the shared field.
        /// </summary>
        private static void Log(DatabaseService db, string txnId) => db.LogTransfer(new TransferLog
        {
            TxnId = txnId, Mobile = "919000000001", Message = "hello " + txnId, Type = "TEXT", Status = "SUCCESS", Response = "", Timestamp = DateTime.UtcNow
        });
    }
}
