/*
 * Local HTTP API of the gateway, on http://localhost:{port}/. POST /api/rcs/send takes a JSON body
 * {"mobile","message","txnid"} and sends the message through the automation service;
 * GET /api/rcs/check?mobile=... tells whether a number is reached by RCS or by SMS. When the
 * "ApiKey" setting is not empty, every request must carry it as query parameter "apikey" or header
 * "X-API-KEY". Every answer is an ApiResponse in JSON; requests and results go to LogMessage.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using RCSMessage.Models;

namespace RCSMessage.Services
{
    /// <summary>
    /// Each accepted request is handled on its own task, so several requests can be inside
    /// RouteAsync at once; browser work is still done one call at a time, because AutomationService
    /// runs every browser call under its own lock.
    /// </summary>
    public class ApiServer
    {
        private readonly AutomationService _automationService;
        private readonly DatabaseService _dbService;
        private HttpListener? _listener;

        /// <summary>
        /// Raised from background tasks, never on the thread that called Start, so handlers that
        /// touch a UI must marshal themselves.
        /// </summary>
        public event Action<string>? LogMessage;

        public ApiServer(AutomationService automationService, DatabaseService dbService)
        {
            _automationService = automationService;
            _dbService = dbService;
        }

        /// <summary>
        /// Keys that are missing from the JSON leave their property null; RouteAsync turns a null
        /// or empty mobile or message into a 400.
        /// </summary>
        private class SendRequest
        {
            [JsonPropertyName("mobile")]
            public string? Mobile { get; set; }

            [JsonPropertyName("message")]
            public string? Message { get; set; }

            [JsonPropertyName("txnid")]
            public string? TxnId { get; set; }
        }

        /// <summary>
        /// Throws when the listener cannot start (for example the port is in use); the listener
        /// is then closed again, so nothing is left half-started.
        /// </summary>
        public void Start(int port)
        {
            var listener = new HttpListener();
            // Only requests whose host is localhost match this prefix.
            listener.Prefixes.Add($"http://localhost:{port}/");
            try
            {
                listener.Start();
            }
            catch
            {
                listener.Close();
                throw;
            }
            // The field is set only after a successful start, so Stop never sees a listener that
            // failed to start.
            _listener = listener;
            // The loop gets this listener rather than the field, so after Stop clears the field
            // the loop still watches the listener that Stop ends.
            Task.Run(() => AcceptLoopAsync(listener));
        }

        public void Stop()
        {
            var listener = _listener;
            // Clearing the field first makes a second Stop return at once.
            _listener = null;
            if (listener == null) return;
            try
            {
                listener.Stop();
                listener.Close();
            }
            catch (Exception) { }
        }

        private async Task AcceptLoopAsync(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception ex)
                {
                    // Stop ends a pending wait with an exception; that ends the loop.
                    if (!listener.IsListening) break;
                    // While the listener is still running, a failed wait is only logged and the
                    // loop waits for the next request.
                    LogMessage?.Invoke("API error: " + ex.Message);
                    continue;
                }
                // Not awaited, so the next wait starts at once; HandleAsync catches both routing
                // and writing failures itself.
                _ = Task.Run(() => HandleAsync(context));
            }
        }

        private async Task HandleAsync(HttpListenerContext context)
        {
            var request = context.Request;
            string method = request.HttpMethod;
            string path = request.Url.AbsolutePath;
            int code;
            ApiResponse response;
            try
            {
                (code, response) = await RouteAsync(request, method, path);
            }
            catch (Exception ex)
            {
                (code, response) = (500, Failed(ex.Message, null));
            }
            // Logged before the body is written, so a response that later fails to send still
            // appears here.
            LogMessage?.Invoke($"API response: {code} {response.Status} {response.Reason}");

            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(response));
                context.Response.StatusCode = code;
                context.Response.ContentType = "application/json";
                // The length is the UTF-8 byte count, not the character count, and must be set
                // before anything is written.
                context.Response.ContentLength64 = bytes.Length;
                await context.Response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception ex)
            {
                LogMessage?.Invoke("API error writing response: " + ex.Message);
                // Abort drops the connection when the client can no longer take the answer.
                context.Response.Abort();
            }
        }

        private async Task<(int, ApiResponse)> RouteAsync(HttpListenerRequest request, string method, string path)
        {
            // Method and path must match exactly and are case-sensitive: "/api/rcs/send/" or
            // "post" ends in 404.
            bool isSend = method == "POST" && path == "/api/rcs/send";
            bool isCheck = method == "GET" && path == "/api/rcs/check";

            string? mobile = request.QueryString["mobile"];
            SendRequest? body = null;
            bool badJson = false;
            if (isSend)
            {
                // The whole body is read before the key check, so a request with a wrong key still
                // has its body consumed.
                using var reader = new StreamReader(request.InputStream, request.ContentEncoding ?? Encoding.UTF8);
                try
                {
                    // A body of just null gives null without an exception; both that case and bad
                    // JSON end in 400 below.
                    body = JsonSerializer.Deserialize<SendRequest>(await reader.ReadToEndAsync());
                }
                catch (JsonException)
                {
                    badJson = true;
                }
                // For a send only the body's mobile counts; a mobile in the query is ignored.
                mobile = body?.Mobile;
            }
            LogMessage?.Invoke($"API request: {method} {path} mobile={mobile}");

            // The key is read on every request, so a changed setting applies at once.
            string? apiKey = _dbService.GetSetting("ApiKey");
            // An empty or unset key turns the check off; otherwise the query value or the header
            // must equal it exactly, case included.
            if (!string.IsNullOrEmpty(apiKey)
                && request.QueryString["apikey"] != apiKey
                && request.Headers["X-API-KEY"] != apiKey)
            {
                return (401, Failed("Invalid API key", mobile));
            }

            if (isSend)
            {
                // These checks come after the key check, so a wrong key gives 401 even when the
                // body is not JSON.
                if (badJson || body == null) return (400, Failed("Request body is not valid JSON", null));
                if (string.IsNullOrEmpty(body.Mobile)) return (400, Failed("Missing mobile", null));
                if (string.IsNullOrEmpty(body.Message)) return (400, Failed("Missing message", body.Mobile));
                // The tick count of current dates has 18 digits, so Substring(10) keeps the last
                // 8: ticks 638400000012345678 give "API_12345678".
                string txnId = string.IsNullOrEmpty(body.TxnId)
                    ? "API_" + DateTime.Now.Ticks.ToString().Substring(10)
                    : body.TxnId;
                // Always 200: the outcome of the send is in the response's Status and Reason. A
                // logId of -1 makes the service log a new row, and the empty path means a
                // text-only send.
                return (200, await _automationService.SendRcsMessageAsync(body.Mobile, body.Message, txnId, "", -1));
            }

            if (isCheck)
            {
                if (string.IsNullOrEmpty(mobile)) return (400, Failed("Missing mobile", null));
                try
                {
                    bool rcs = await _automationService.IsRcsCapableAsync(mobile);
                    return (200, new ApiResponse { Status = "SUCCESS", Mobile = mobile, Message = rcs ? "RCS" : "SMS" });
                }
                catch (InvalidOperationException ex)
                {
                    // AutomationService throws InvalidOperationException when the browser is not
                    // started or the page is not past pairing; any other failure, such as a
                    // timeout, reaches HandleAsync as a 500.
                    return (503, Failed(ex.Message, mobile));
                }
            }

            // A known path with the wrong method also ends here, but only after the key check, so
            // a wrong key gives 401 first.
            return (404, Failed("Not found", null));
        }

        private static ApiResponse Failed(string reason, string? mobile)
        {
            return new ApiResponse { Status = "FAILED", Reason = reason, Mobile = mobile };
        }
    }
}
