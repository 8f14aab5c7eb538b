using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Forms;
using RCSMessage.Services;
using StandIn;
using Xunit;

namespace RCSMessage.Tests
{
    /// <summary>
    /// The main window as a user opens it (under Xvfb), its controls read through reflection.
    /// </summary>
    [Collection("StandIn")]
    public class Form1Tests
    {
        private readonly StandInFixture _stand;
        private readonly DatabaseService _db;

        /// <summary>
        /// Before each test, Reset empties the settings tests may change and unpairs the phone. The
        /// cleared licence keeps the window in trial mode, and an install date of now starts a
        /// fresh trial. VendorApiUrl goes back to the fixture's server because the update test aims
        /// it elsewhere.
        /// </summary>
        public Form1Tests(StandInFixture stand)
        {
            _stand = stand;
            _db = stand.Db;
            stand.Reset();
            LicenseManager.ClearLicense(_db);
            _db.SaveSetting("InstallDate", DateTime.UtcNow.ToString("O"));
            _db.SaveSetting("VendorApiUrl", stand.Server.BaseUrl);
        }

        private static bool HasBanner(Form1 form, string version) => form.Controls.OfType<Label>().Any(l => l.Text == $"New Version v{version} Available!");

        [Fact]
        public void OpensWithEndpointHistoryAndTrialCountdown()
        {
            _db.SaveSetting("ApiPort", "8085");
            _db.SaveSetting("LoginPassword", "secret");
            // The rows are dated a year ahead so they sort above anything other tests log at the
            // current time, which keeps row 0 of the newest-first grid one of this test's rows.
            var at = DateTime.UtcNow.AddYears(1);
            Action<string, int> log = (mobile, second) => _db.LogTransfer(new Models.TransferLog { TxnId = "F1", Mobile = mobile, Message = "shown", Type = "TEXT", Status = "SUCCESS", Response = "", Timestamp = at.AddSeconds(second) });
            for (int i = 0; i < 30; i++) log("919800000020", i);
            using var form = new Form1();
            form.Show();
            var history = Ui.Field<DataGridView>(form, "dgvHistory");
            var firstShown = history.Rows[0].Cells["Mobile"].Value.ToString();
            // A newer row shows at the next reload, though all 30 statuses stay the same.
            log("919800000023", 60);
            Ui.Click(form, "historyRefreshTimer_Tick");
            // Removes this test's rows, all dated within a day of at, from the shared database
            // after both grid readings and before any assertion can fail.
            _db.ClearLogs("ALL", at.AddDays(-1), at.AddDays(1));

            Assert.Contains("http://localhost:8085/api/rcs/send (POST)", Ui.Field<Label>(form, "lblApiEndpoint").Text);
            Assert.Equal("Not Connected", Ui.Field<Button>(form, "btnConnectionStatus").Text);
            Assert.Equal(("919800000020", "919800000023"), (firstShown, history.Rows[0].Cells["Mobile"].Value.ToString()));
            var countdown = Ui.Field<Label>(form, "_lblTrialCountdown");
            // The trial started when the constructor ran, so almost three days remain and the text
            // reads 2d 23h; the pump gives the countdown timer up to 5 s to write it.
            Ui.Pump(() => countdown.Text.StartsWith("Trial remaining: 2d 23h"), 5);
            Assert.True(Ui.Field<Button>(form, "_btnBuyCountdown").Visible && Ui.Field<Button>(form, "btnStartStop").Enabled);
        }

        [Fact]
        public void AnExpiredTrialDisablesStartServerAndCompose()
        {
            // Three days and five minutes ago puts the install past the trial's end, and the
            // window is never shown: the controls are already disabled once the constructor
            // returns.
            _db.SaveSetting("InstallDate", DateTime.UtcNow.AddDays(-3).AddMinutes(-5).ToString("O"));
            using var form = new Form1();

            Assert.False(Ui.Field<Button>(form, "btnStartStop").Enabled);
            Assert.False(Ui.Field<Button>(form, "btnCompose").Enabled);
            Assert.Contains(form.Controls.OfType<Panel>(), p => p.Controls.OfType<Label>().Any(l => l.Text.Contains("Trial Version Expired")));
        }

        [Fact]
        public void StartServerPairsOnTheApiPortAndStopFreesIt()
        {
            int port = StandInFixture.FreePort();
            _db.SaveSetting("ApiPort", port.ToString());
            _db.SaveSetting("RefreshInterval", "2");
            using var form = new Form1();
            form.Show();
            var connection = Ui.Field<Button>(form, "btnConnectionStatus");
            // The API logs into the window, so the window's loop runs while the call waits.
            Func<bool> apiAnswers = () =>
            {
                var call = Task.Run(() => _stand.Http.GetAsync($"http://localhost:{port}/"));
                Ui.Pump(() => call.IsCompleted, 30);
                // Only a completed call answered with 404 counts, meaning the API listens but has
                // no route at the root; after a stop the connection fails and the task ends
                // faulted instead.
                return call.Status == TaskStatus.RanToCompletion && call.Result.StatusCode == System.Net.HttpStatusCode.NotFound;
            };

            // Two rounds show that after a stop the same port can be started, paired and freed
            // again.
            for (int run = 0; run < 2; run++)
            {
                Ui.Click(form, "btnStartStop_Click");
                Assert.Equal($"Status: Running on Port {port}", Ui.Field<Label>(form, "lblStatus").Text);
                Assert.True(apiAnswers());
                var popup = Ui.Field<QRCodeForm>(form, "_qrCodeForm");
                Assert.True(popup.Visible);

                Ui.Pump(() => _stand.Control("scan", "+919812345678").Result == System.Net.HttpStatusCode.OK, 30);
                Ui.Pump(() => connection.Text == "Connected", 30);
                Assert.Equal("+919812345678", Ui.Field<Button>(form, "btnDeviceStatus").Text);
                Assert.False(popup.Visible);

                // Queued after the sender's first run, so only RefreshInterval (2 s, not 30) sends it.
                int id = _db.LogTransfer(new Models.TransferLog { TxnId = "BULK_F" + run, Mobile = "919800000021", Message = "queued", Type = "TEXT", Status = "PENDING", Response = "", Timestamp = DateTime.UtcNow });
                // The row is looked up by its own id, so SUCCESS rows left by other tests or the
                // earlier round do not match.
                Ui.Pump(() => _db.GetLogsByStatus("SUCCESS").Any(l => l.LogId == id), 15);

                _stand.Control("unpair").Wait();
                Ui.Pump(() => connection.Text == "Not Connected", 30);
                Assert.True(popup.Visible);

                Ui.Click(form, "btnStartStop_Click");
                Assert.Equal("Status: Stopped", Ui.Field<Label>(form, "lblStatus").Text);
                Assert.False(apiAnswers());
            }
        }

        [Fact]
        public void PortDialogRefreshesTheEndpointAndTheMenusOpenTheirWindows()
        {
            using var form = new Form1();
            form.Show();
            // With no buttons named, the answerer presses OK on each message box, so modal boxes
            // from the handlers below return and their captions are kept in order.
            using var boxes = new MessageBoxAnswerer();
            // The port dialog is modal and blocks Ui.Click, so this timer, ticking inside the
            // dialog's loop, types 8099 and saves it.
            using var typist = new System.Windows.Forms.Timer { Interval = 100 };
            typist.Tick += (s, e) =>
            {
                foreach (var dialog in Application.OpenForms.OfType<PortSettingsForm>().ToList())
                {
                    Ui.Field<TextBox>(dialog, "txtPort").Text = "8099";
                    Ui.Field<Button>(dialog, "btnSave").PerformClick();
                }
            };
            typist.Start();
            Ui.Click(form, "portSettingToolStripMenuItem_Click");
            Assert.Contains("http://localhost:8099/api/rcs/send", Ui.Field<Label>(form, "lblApiEndpoint").Text);

            Ui.Click(form, "apiDocsToolStripMenuItem_Click");
            using var docs = Application.OpenForms.OfType<ApiDocsForm>().Single();
            Assert.Contains("http://localhost:8099/api/rcs/check?mobile=", Ui.Field<TextBox>(docs, "txtDocs").Text);

            Ui.Click(form, "aboutToolStripMenuItem_Click");
            // Exactly two boxes appear across the three menus, Success before About.
            Assert.Equal(new[] { "Success", "About" }, boxes.Captions);
        }

        [Fact]
        public void UpdateCheckShowsTheBannerOnlyForANewerVersion()
        {
            using var newer = new StandInServer(StandInFixture.FreePort(), "99.0.0");
            newer.Start();
            _db.SaveSetting("VendorApiUrl", newer.BaseUrl);
            using (var form = new Form1()) Ui.Pump(() => HasBanner(form, "99.0.0"), 15);

            using var same = new StandInServer(StandInFixture.FreePort(), Application.ProductVersion);
            same.Start();
            _db.SaveSetting("VendorApiUrl", same.BaseUrl);
            using (var form = new Form1())
            {
                // A missing banner cannot be waited for, so the loop is pumped for 3 s to give the
                // update check time to finish before asserting.
                var until = DateTime.UtcNow.AddSeconds(3);
                Ui.Pump(() => DateTime.UtcNow > until, 5);
                Assert.False(HasBanner(form, Application.ProductVersion));
            }
        }
    }
}
