using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using RCSMessage.Services;
using StandIn;
using Xunit;

namespace RCSMessage.Tests
{
    /// <summary>
    /// One stand-in for the run, with the settings that point the automation at it and at this
    /// machine's Chromium. Its codes live 6 seconds, so expiry is seen within a test.
    /// </summary>
    public sealed class StandInFixture : IDisposable
    {
        public readonly StandInServer Server = new StandInServer(FreePort(), "1.0.0", 6);
        public readonly DatabaseService Db = new DatabaseService();
        public readonly HttpClient Http = new HttpClient();

        public StandInFixture()
        {
            Server.Start();
            Db.SaveSetting("MessagesWebUrl", Server.BaseUrl);
            Db.SaveSetting("VendorApiUrl", Server.BaseUrl);
            Db.SaveSetting("ChromePath", "/usr/bin/chromium");
            Db.SaveSetting("ChromeDriverPath", "/usr/bin/chromedriver");
        }

        /// <summary>
        /// Settings that a test may change go back to their defaults, and the phone unpairs.
        /// </summary>
        public void Reset()
        {
            foreach (var key in new[] { "AutomationMode", "ProxyServer", "MessageDelay", "ApiKey", "ApiPort" }) Db.SaveSetting(key, "");
            Db.SaveSetting("AutomationTimeout", "20");
            Control("unpair").Wait();
        }

        public async Task<HttpStatusCode> Control(string call, string number = "")
        {
            var answer = await Http.PostAsync($"{Server.BaseUrl}/control/{call}?number={Uri.EscapeDataString(number)}", new StringContent("")).ConfigureAwait(false);
            return answer.StatusCode;
        }

        /// <summary>
        /// Starts the browser and pairs the phone with the code on show.
        /// </summary>
        public async Task<AutomationService> PairedAutomation(string number, int refreshInterval = 30)
        {
            var automation = new AutomationService(Db);
            automation.InitializeBrowser(refreshInterval);
            await Until(async () => await Control("scan", number) == HttpStatusCode.OK, 30);
            await Until(automation.CheckAuthenticationStatusAsync, 30);
            return automation;
        }

        public static async Task Until(Func<Task<bool>> condition, int seconds)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!await condition())
            {
                Assert.True(DateTime.UtcNow < end, $"Not reached within {seconds} s");
                await Task.Delay(250);
            }
        }

        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose()
        {
            Server.Dispose();
            Http.Dispose();
        }
    }

    [CollectionDefinition("StandIn")]
    public class StandInCollection : ICollectionFixture<StandInFixture> { }
}
