using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using RCSMessage.Models;
using RCSMessage.Services;
using Xunit;

namespace RCSMessage.Tests
{
    [Collection("StandIn")]
    public class AutomationServiceTests
    {
        private readonly StandInFixture _stand;
        private readonly DatabaseService _db;

        public AutomationServiceTests(StandInFixture stand)
        {
            _stand = stand;
            _db = stand.Db;
            stand.Reset();
        }

        private Task<string> Delivered() => _stand.Http.GetStringAsync(_stand.Server.BaseUrl + "/control/delivered");

        [Fact]
        public async Task PairingShowsTheCodeThenTheNumberAndSurvivesARestart()
        {
            var automation = new AutomationService(_db);
            var codes = new List<Image>();
            // Every code image the automation raises is collected, so a non-empty list means the
            // pairing page is showing a code.
            automation.QRCodeDetected += codes.Add;
            try
            {
                automation.InitializeBrowser(30);
                await StandInFixture.Until(() => Task.FromResult(codes.Count > 0), 30);
                // While only a code is on show, the automation does not count as authenticated.
                Assert.False(await automation.CheckAuthenticationStatusAsync());

                // The control call is repeated until it answers OK; only then is the pairing made
                // with this number.
                await StandInFixture.Until(async () => await _stand.Control("scan", "+919812345678") == System.Net.HttpStatusCode.OK, 30);
                await StandInFixture.Until(automation.CheckAuthenticationStatusAsync, 30);
                Assert.Equal("+919812345678", await automation.GetAuthenticatedPhoneNumberAsync());

                // Disposing drops authentication. Initializing again then authenticates without
                // another scan, which shows the pairing outlives a restart.
                automation.Dispose();
                Assert.False(await automation.CheckAuthenticationStatusAsync());
                automation.InitializeBrowser(30);
                await StandInFixture.Until(automation.CheckAuthenticationStatusAsync, 30);
            }
            finally { automation.Dispose(); }
        }

        [Fact]
        public async Task AnExpiredCodeIsReportedAndReplaced()
        {
            var automation = new AutomationService(_db);
            int detected = 0, expired = 0, detectedAfterExpiry = 0;
            // detectedAfterExpiry counts only codes that arrive once at least one expiry has been
            // raised. Reaching 1 therefore proves a replacement code followed an expiry.
            automation.QRCodeDetected += image => { detected++; if (expired > 0) detectedAfterExpiry++; };
            automation.QRCodeExpired += () => expired++;
            try
            {
                automation.InitializeBrowser(30);
                await StandInFixture.Until(() => Task.FromResult(detectedAfterExpiry > 0), 40);
                // The first code plus at least one replacement.
                Assert.True(detected >= 2);
            }
            finally { automation.Dispose(); }
        }

        [Fact]
        public async Task SingleSendWithAFileReachesThePhoneAndIsLogged()
        {
            // A unique name, because the delivered record is matched on the attachment's file name
            // alone.
            string file = Path.Combine(Path.GetTempPath(), "photo-" + Guid.NewGuid().ToString("N") + ".png");
            File.WriteAllBytes(file, new byte[] { 1, 2, 3 });
            var automation = await _stand.PairedAutomation("+919812345678");
            try
            {
                string txn = "MANUAL_" + Guid.NewGuid().ToString("N");
                // With -1 no existing log row is named. The send's own row is then found by txn
                // and, carrying a file, is typed MEDIA.
                var result = await automation.SendRcsMessageAsync("+919800000001", "Hello 😀", txn, file, -1);

                Assert.Equal(("SUCCESS", txn, "+919800000001"), (result.Status, result.TxnId, result.Mobile));
                // The emoji text arrives unchanged, with the attachment given by its file name.
                Assert.Contains("\"to\":\"+919800000001\",\"text\":\"Hello 😀\",\"attachment\":\"" + Path.GetFileName(file) + "\"", await Delivered());
                var log = _db.GetRecentLogs(30).Single(l => l.TxnId == txn);
                Assert.Equal(("SUCCESS", "MEDIA", "Hello 😀"), (log.Status, log.Type, log.Message));
            }
            finally { automation.Dispose(); }
        }

        [Fact]
        public async Task PendingRowIsSentInTheBackgroundAndMarkedSuccess()
        {
            // Queued as PENDING before any automation exists, so only background sending can move
            // the row to SUCCESS.
            int id = _db.LogTransfer(new TransferLog { TxnId = "BULK_" + Guid.NewGuid().ToString("N"), Mobile = "919800000002", Message = "queued text", Type = "TEXT", Status = "PENDING", Response = "Queued for sending", Timestamp = DateTime.UtcNow });
            // A refresh interval of 1 keeps the background pass frequent; the poll below allows up
            // to 60.
            var automation = await _stand.PairedAutomation("+919812345678", refreshInterval: 1);
            try
            {
                await StandInFixture.Until(() => Task.FromResult(_db.GetLogsByStatus("SUCCESS").Any(l => l.LogId == id)), 60);
                Assert.Contains("\"to\":\"919800000002\",\"text\":\"queued text\"", await Delivered());
            }
            finally { automation.Dispose(); }
        }

        [Fact]
        public async Task FailedSendsEndWithAReasonAndAreLogged()
        {
            var automation = new AutomationService(_db);
            // A never initialized automation still returns a FAILED result with a reason rather
            // than throwing.
            var notStarted = await automation.SendRcsMessageAsync("919800000003", "x", "T1_" + Guid.NewGuid().ToString("N"), "", -1);
            Assert.Equal("FAILED", notStarted.Status);
            Assert.Contains("not started", notStarted.Reason);

            automation = await _stand.PairedAutomation("+919812345678");
            try
            {
                string txn = "T2_" + Guid.NewGuid().ToString("N");
                // An invalid number ends with the generic reason and is still logged as FAILED
                // under its txn.
                var notANumber = await automation.SendRcsMessageAsync("not-a-number", "x", txn, "", -1);
                Assert.Equal(("FAILED", "Message not sent"), (notANumber.Status, notANumber.Reason));
                Assert.Equal("FAILED", _db.GetRecentLogs(30).Single(l => l.TxnId == txn).Status);

                // A missing file is caught with its own reason.
                var noFile = await automation.SendRcsMessageAsync("919800000003", "x", "T3", "/nonexistent/file.png", -1);
                Assert.Equal("FAILED", noFile.Status);
                Assert.Contains("File not found", noFile.Reason);

                // An existing SUCCESS row dated far back. Passing its id to the failing send makes
                // that row FAILED, with the reason as its response.
                int id = _db.LogTransfer(new TransferLog { TxnId = "T4", Mobile = "919800000003", Message = "x", Type = "TEXT", Status = "SUCCESS", Response = "", Timestamp = DateTime.UtcNow.AddYears(-30) });
                await _stand.Control("unpair");
                var unpaired = await automation.SendRcsMessageAsync("919800000003", "x", "T4", "", id);
                Assert.Equal("FAILED", unpaired.Status);
                Assert.Contains("not paired", unpaired.Reason);
                Assert.Equal(unpaired.Reason, _db.GetLogsByStatus("FAILED").Single(l => l.LogId == id).Response);
                // The invalid number never reached the phone side.
                Assert.DoesNotContain("not-a-number", await Delivered());
            }
            finally { automation.Dispose(); }
        }

        [Fact]
        public async Task MessageDelayIsWaitedAfterEachSend()
        {
            var automation = await _stand.PairedAutomation("+919812345678");
            try
            {
                // Saved after pairing and still honoured by the next send. The value is in
                // seconds, as the 3-second lower bound below shows.
                _db.SaveSetting("MessageDelay", "3");
                var watch = Stopwatch.StartNew();
                var result = await automation.SendRcsMessageAsync("919800000004", "slow", "D1", "", -1);
                Assert.Equal("SUCCESS", result.Status);
                // The send returns only after the delay, so a value of 3 makes it take at least 3
                // seconds.
                Assert.True(watch.Elapsed >= TimeSpan.FromSeconds(3));
            }
            finally { automation.Dispose(); }
        }

        [Fact]
        public async Task TheBrowserGoesThroughTheProxySetting()
        {
            // The proxy answers every request itself and keeps the request lines it was sent.
            var proxy = new TcpListener(System.Net.IPAddress.Loopback, 0);
            // Port 0 lets the system choose a free port, which is read back from LocalEndpoint
            // below.
            proxy.Start();
            var seen = new List<string>();
            // Runs detached for the whole test. From each connection it reads and keeps only the
            // first line, sends a fixed two-byte page, and then the using closes the connection.
            _ = Task.Run(async () =>
            {
                while (true)
                {
                    using var client = await proxy.AcceptTcpClientAsync();
                    var stream = client.GetStream();
                    var line = new StreamReader(stream, Encoding.ASCII).ReadLine();
                    // The list is shared with the test thread, so both sides lock it.
                    lock (seen) seen.Add(line ?? "");
                    var page = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/html\r\nContent-Length: 2\r\nConnection: close\r\n\r\nok");
                    await stream.WriteAsync(page, 0, page.Length);
                }
            });
            _db.SaveSetting("ProxyServer", "127.0.0.1:" + ((System.Net.IPEndPoint)proxy.LocalEndpoint).Port);
            // A .test host cannot resolve, so the page can only load through the proxy.
            _db.SaveSetting("MessagesWebUrl", "http://messages.stand-in.test");
            var automation = new AutomationService(_db);
            try
            {
                automation.InitializeBrowser(30);
                // A browser using an HTTP proxy puts the absolute URL in the request line. This is
                // checked right after InitializeBrowser returns, with no wait.
                lock (seen) Assert.Contains("GET http://messages.stand-in.test/web/authentication HTTP/1.1", seen);
            }
            finally
            {
                automation.Dispose();
                _db.SaveSetting("MessagesWebUrl", _stand.Server.BaseUrl);
                proxy.Stop();
            }
        }
    }
}
