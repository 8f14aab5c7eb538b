using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using RCSMessage.Services;
using Xunit;

namespace RCSMessage.Tests
{
    [Collection("StandIn")]
    public class ApiServerTests
    {
        /// <summary>
        /// Shared through the StandIn collection. xUnit builds a new test class instance per test,
        /// so Reset runs before each test.
        /// </summary>
        private readonly StandInFixture _stand;
        /// <summary>
        /// Chosen per test instance, so each test listens on its own port, and Call always targets
        /// it.
        /// </summary>
        private readonly int _port = StandInFixture.FreePort();

        public ApiServerTests(StandInFixture stand)
        {
            _stand = stand;
            stand.Reset();
        }

        /// <summary>
        /// Builds the URL from the fixed port and adds a JSON body and the key header only when
        /// they are given. It parses the answer body as JSON whatever the status, so every answer,
        /// refusals and 404 included, must carry a JSON body or Parse throws.
        /// </summary>
        private async Task<(HttpStatusCode Code, JsonElement Json)> Call(HttpMethod method, string pathAndQuery, string? body = null, string? keyHeader = null)
        {
            var request = new HttpRequestMessage(method, $"http://localhost:{_port}{pathAndQuery}");
            if (body != null) request.Content = new StringContent(body, Encoding.UTF8, "application/json");
            if (keyHeader != null) request.Headers.Add("X-API-KEY", keyHeader);
            var answer = await _stand.Http.SendAsync(request);
            return (answer.StatusCode, JsonDocument.Parse(await answer.Content.ReadAsStringAsync()).RootElement);
        }

        /// <summary>
        /// GetProperty throws when the field is absent, which fails the test; a JSON null reads as
        /// an empty string.
        /// </summary>
        private static string Field(JsonElement json, string name) => json.GetProperty(name).GetString() ?? "";

        [Fact]
        public async Task SendAndCheckThroughTheApi()
        {
            var automation = await _stand.PairedAutomation("+919812345678");
            var api = new ApiServer(automation, _stand.Db);
            api.Start(_port);
            try
            {
                // The txnid given in the body is echoed back unchanged.
                var sent = await Call(HttpMethod.Post, "/api/rcs/send", "{\"mobile\":\"919800000010\",\"message\":\"api hello\",\"txnid\":\"API_T1\"}");
                Assert.Equal((HttpStatusCode.OK, "SUCCESS", "API_T1"), (sent.Code, Field(sent.Json, "status"), Field(sent.Json, "txnid")));
                // The delivered list shows the mobile and text reached the phone side exactly as
                // sent.
                Assert.Contains("\"to\":\"919800000010\",\"text\":\"api hello\"", await _stand.Http.GetStringAsync(_stand.Server.BaseUrl + "/control/delivered"));

                // Without a txnid in the body, the server makes one prefixed with API_.
                var madeId = await Call(HttpMethod.Post, "/api/rcs/send", "{\"mobile\":\"919800000010\",\"message\":\"second\"}");
                Assert.StartsWith("API_", Field(madeId.Json, "txnid"));

                // Only this number is marked RCS-capable; the next number, left unmarked, is
                // answered as SMS.
                await _stand.Control("rcs", "919800000011");
                var rcs = await Call(HttpMethod.Get, "/api/rcs/check?mobile=919800000011");
                var sms = await Call(HttpMethod.Get, "/api/rcs/check?mobile=919800000012");
                Assert.Equal(("SUCCESS", "RCS"), (Field(rcs.Json, "status"), Field(rcs.Json, "message")));
                Assert.Equal(("SUCCESS", "SMS"), (Field(sms.Json, "status"), Field(sms.Json, "message")));

                // After unpairing, a check fails with a reason instead of naming a channel.
                await _stand.Control("unpair");
                var unpaired = await Call(HttpMethod.Get, "/api/rcs/check?mobile=919800000011");
                Assert.Equal("FAILED", Field(unpaired.Json, "status"));
                Assert.Contains("not paired", Field(unpaired.Json, "reason"));
            }
            finally
            {
                api.Stop();
                automation.Dispose();
            }
        }

        [Fact]
        public async Task MissingFieldsWrongKeyAndUnknownPathsAreRefused()
        {
            // The automation is never initialized, so any request that passes validation and the
            // key check meets an unstarted browser.
            var api = new ApiServer(new AutomationService(_stand.Db), _stand.Db);
            api.Start(_port);
            try
            {
                // A send without a message is refused with 400 and FAILED. So is a check without a
                // mobile, while an unknown path gets 404.
                var noMessage = await Call(HttpMethod.Post, "/api/rcs/send", "{\"mobile\":\"919800000010\"}");
                Assert.Equal((HttpStatusCode.BadRequest, "FAILED"), (noMessage.Code, Field(noMessage.Json, "status")));
                Assert.Equal(HttpStatusCode.BadRequest, (await Call(HttpMethod.Get, "/api/rcs/check")).Code);
                Assert.Equal(HttpStatusCode.NotFound, (await Call(HttpMethod.Get, "/api/rcs/other")).Code);

                // Once an ApiKey setting exists, a request with no key or a wrong key gets 401 and
                // the reason Invalid API key.
                _stand.Db.SaveSetting("ApiKey", "secret-key");
                var noKey = await Call(HttpMethod.Post, "/api/rcs/send", "{\"mobile\":\"919800000010\",\"message\":\"x\"}");
                Assert.Equal((HttpStatusCode.Unauthorized, "Invalid API key"), (noKey.Code, Field(noKey.Json, "reason")));
                Assert.Equal(HttpStatusCode.Unauthorized, (await Call(HttpMethod.Get, "/api/rcs/check?mobile=1", keyHeader: "wrong")).Code);
                // With the key, by header or by query, the request reaches the automation, whose
                // browser is not started here.
                var byHeader = await Call(HttpMethod.Get, "/api/rcs/check?mobile=1", keyHeader: "secret-key");
                var byQuery = await Call(HttpMethod.Get, "/api/rcs/check?mobile=1&apikey=secret-key");
                Assert.Contains("not started", Field(byHeader.Json, "reason"));
                Assert.Contains("not started", Field(byQuery.Json, "reason"));
            }
            finally { api.Stop(); }
        }

        [Fact]
        public async Task APortInUseThrowsAndStopFreesIt()
        {
            // Two servers with separate automations compete for one port.
            var first = new ApiServer(new AutomationService(_stand.Db), _stand.Db);
            var second = new ApiServer(new AutomationService(_stand.Db), _stand.Db);
            first.Start(_port);
            // Binding a port that is already held fails at Start itself.
            Assert.ThrowsAny<Exception>(() => second.Start(_port));
            first.Stop();
            // After Stop, the same port can be bound again at once. The root path is not an API
            // route, so it answers 404.
            second.Start(_port);
            try { Assert.Equal(HttpStatusCode.NotFound, (await Call(HttpMethod.Get, "/")).Code); }
            finally { second.Stop(); }
        }
    }
}
