using System;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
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

        public Form1Tests(StandInFixture stand)
        {
            _stand = stand;
            _db = stand.Db;
            stand.Reset();
            LicenseManager.ClearLicense(_db);
            _db.SaveSetting("InstallDate", DateTime.UtcNow.ToString("O"));
            _db.SaveSetting("VendorApiUrl", stand.Server.BaseUrl);
        }

        private static T Get<T>(Form1 form, string field) => (T)typeof(Form1).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(form);

        private static void Click(Form1 form, string handler) =>
            typeof(Form1).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(form, new object[] { form, EventArgs.Empty });

        /// <summary>
        /// Runs the window's message loop until the condition holds.
        /// </summary>
        private static void Pump(Func<bool> condition, int seconds)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < end, $"Not reached within {seconds} s");
                Application.DoEvents();
                Thread.Sleep(50);
            }
        }

        private static bool HasBanner(Form1 form, string version) => form.Controls.OfType<Label>().Any(l => l.Text == $"New Version v{version} Available!");

        [Fact]
        public void OpensWithEndpointHistoryAndTrialCountdown()
        {
            _db.SaveSetting("ApiPort", "8085");
            _db.LogTransfer(new Models.TransferLog { TxnId = "F1", Mobile = "919800000020", Message = "shown", Type = "TEXT", Status = "SUCCESS", Response = "", Timestamp = DateTime.UtcNow.AddYears(1) });
            using var form = new Form1();
            form.Show();

            Assert.Contains("http://localhost:8085/api/rcs/send (POST)", Get<Label>(form, "lblApiEndpoint").Text);
            Assert.Equal("919800000020", Get<DataGridView>(form, "dgvHistory").Rows[0].Cells["Mobile"].Value);
            var countdown = Get<Label>(form, "_lblTrialCountdown");
            Pump(() => countdown.Text.StartsWith("Trial remaining: 2d 23h"), 5);
            Assert.True(Get<Button>(form, "_btnBuyCountdown").Visible && Get<Button>(form, "btnStartStop").Enabled);
        }

        [Fact]
        public void AnExpiredTrialDisablesStartServerAndCompose()
        {
            _db.SaveSetting("InstallDate", DateTime.UtcNow.AddDays(-3).AddMinutes(-5).ToString("O"));
            using var form = new Form1();

            Assert.False(Get<Button>(form, "btnStartStop").Enabled);
            Assert.False(Get<Button>(form, "btnCompose").Enabled);
            Assert.Contains(form.Controls.OfType<Panel>(), p => p.Controls.OfType<Label>().Any(l => l.Text.Contains("Trial Version Expired")));
        }

        [Fact]
        public void StartServerPairsOnTheApiPortAndStopFreesIt()
        {
            int port = StandInFixture.FreePort();
            _db.SaveSetting("ApiPort", port.ToString());
            using var form = new Form1();
            form.Show();
            var connection = Get<Button>(form, "btnConnectionStatus");
            // The API logs into the window, so the window's loop runs while the call waits.
            Func<bool> apiAnswers = () =>
            {
                var call = Task.Run(() => _stand.Http.GetAsync($"http://localhost:{port}/"));
                Pump(() => call.IsCompleted, 30);
                return call.Status == TaskStatus.RanToCompletion && call.Result.StatusCode == System.Net.HttpStatusCode.NotFound;
            };

            for (int run = 0; run < 2; run++)
            {
                Click(form, "btnStartStop_Click");
                Assert.Equal($"Status: Running on Port {port}", Get<Label>(form, "lblStatus").Text);
                Assert.True(apiAnswers());
                var popup = Get<QRCodeForm>(form, "_qrCodeForm");
                Assert.True(popup.Visible);

                Pump(() => _stand.Control("scan", "+919812345678").Result == System.Net.HttpStatusCode.OK, 30);
                Pump(() => connection.Text == "Connected", 30);
                Assert.Equal("+919812345678", Get<Button>(form, "btnDeviceStatus").Text);
                Assert.False(popup.Visible);

                _stand.Control("unpair").Wait();
                Pump(() => connection.Text == "Not Connected", 30);
                Assert.True(popup.Visible);

                Click(form, "btnStartStop_Click");
                Assert.Equal("Status: Stopped", Get<Label>(form, "lblStatus").Text);
                Assert.False(apiAnswers());
            }
        }

        [Fact]
        public void UpdateCheckShowsTheBannerOnlyForANewerVersion()
        {
            using var newer = new StandInServer(StandInFixture.FreePort(), "99.0.0");
            newer.Start();
            _db.SaveSetting("VendorApiUrl", newer.BaseUrl);
            using (var form = new Form1()) Pump(() => HasBanner(form, "99.0.0"), 15);

            using var same = new StandInServer(StandInFixture.FreePort(), Application.ProductVersion);
            same.Start();
            _db.SaveSetting("VendorApiUrl", same.BaseUrl);
            using (var form = new Form1())
            {
                var until = DateTime.UtcNow.AddSeconds(3);
                Pump(() => DateTime.UtcNow > until, 5);
                Assert.False(HasBanner(form, Application.ProductVersion));
            }
        }
    }
}
