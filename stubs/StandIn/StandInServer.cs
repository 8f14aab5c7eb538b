/*
 * Stand-in for tries and tests on this machine: it replaces Google Messages for Web and the paired
 * phone, and the vendor's licence/version service. An HttpListener on 127.0.0.1 keeps one state per
 * browser session (cookie "sid"): pairing code, time issued, paired number and conversations.
 * The /control calls play the phone; /api/desktop answers as the vendor and refuses every activation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using QRCoder;

namespace StandIn
{
    public sealed class StandInServer : IDisposable
    {
        private sealed class Message { public string Text; public string? Attachment; public bool Sent; }
        private sealed class Conversation { public int Id; public string Number; public List<Message> Messages = new List<Message>(); }
        private sealed class Session { public string? Code; public DateTime Issued; public string? Number; public List<Conversation> Conversations = new List<Conversation>(); }
        private sealed class Answer { public int Status = 200; public string Type = "text/html; charset=utf-8"; public byte[] Body = new byte[0]; public string? Location; }

        private static readonly Regex PhoneNumber = new Regex(@"^\+?[0-9]{7,15}$");
        private static readonly Regex ConversationPath = new Regex(@"^/web/conversations/([0-9]{1,9})(/send)?$");

        private readonly object _lock = new object();
        private readonly Dictionary<string, Session> _sessions = new Dictionary<string, Session>();
        private readonly HashSet<string> _rcsNumbers = new HashSet<string>();
        private readonly List<(string To, string Text, string? Attachment)> _delivered = new List<(string, string, string?)>();
        private readonly HttpListener _listener = new HttpListener();
        private readonly int _port;
        private readonly string _version;
        private readonly int _qrLifetimeSeconds;
        private int _nextConversationId = 1;

        public StandInServer(int port, string version, int qrLifetimeSeconds = 60)
        {
            _port = port;
            _version = version;
            _qrLifetimeSeconds = qrLifetimeSeconds;
        }

        public string BaseUrl => $"http://127.0.0.1:{_port}";

        public void Start()
        {
            _listener.Prefixes.Add(BaseUrl + "/");
            _listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    HttpListenerContext context;
                    try { context = await _listener.GetContextAsync(); }
                    catch (Exception) { return; }
                    _ = Task.Run(() => Handle(context));
                }
            });
        }

        public void Dispose()
        {
            try { _listener.Stop(); _listener.Close(); }
            catch (ObjectDisposedException) { }
        }

        private void Handle(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                Answer answer;
                try { answer = Route(context.Request, response); }
                catch (Exception ex) { answer = Text(500, ex.Message); }
                response.StatusCode = answer.Status;
                response.ContentType = answer.Type;
                if (answer.Location != null) response.RedirectLocation = answer.Location;
                response.ContentLength64 = answer.Body.Length;
                response.OutputStream.Write(answer.Body, 0, answer.Body.Length);
                response.Close();
            }
            catch (Exception) { response.Abort(); }
        }

        private Answer Route(HttpListenerRequest request, HttpListenerResponse response)
        {
            string path = request.Url.AbsolutePath, method = request.HttpMethod;

            if (method == "GET" && path == "/api/desktop/version")
                return Json(200, $"{{\"version\":{J(_version)},\"download_url\":{J(BaseUrl + "/download")}}}");
            if (method == "POST" && path == "/api/desktop/activate")
                return Json(403, "{\"success\":false,\"message\":\"This licence key is not valid.\"}");
            if (method == "GET" && path.StartsWith("/qr/") && path.EndsWith(".png") && path.Length > 8)
            {
                using (QRCodeData data = new QRCodeGenerator().CreateQrCode(path.Substring(4, path.Length - 8), QRCodeGenerator.ECCLevel.M))
                    return new Answer { Type = "image/png", Body = new PngByteQRCode(data).GetGraphic(8) };
            }
            if (path.StartsWith("/control/"))
                return Control(method + " " + path, request);

            Match conversationPath = ConversationPath.Match(path);
            bool send = conversationPath.Success && conversationPath.Groups[2].Success;
            (string Text, string? File)? form = send && method == "POST" ? ReadMultipart(request) : null;

            lock (_lock)
            {
                Session session = SessionOf(request, response);
                if (method == "GET" && path == "/api/session")
                    return Json(200, $"{{\"paired\":{B(session.Number != null)},\"number\":{J(session.Number)},\"code\":{J(session.Code)},\"expired\":{B(Expired(session))}}}");
                if (method == "POST" && path == "/api/qr/refresh")
                {
                    NewCode(session);
                    return Json(200, "{}");
                }
                if (method == "GET" && path == "/web/authentication")
                {
                    if (session.Number != null) return Redirect(302, "/web/conversations");
                    if (session.Code == null) NewCode(session);
                    return Html(Page(
                        $"<img id=\"qr-code\" data-code=\"{H(session.Code)}\" src=\"/qr/{H(session.Code)}.png\">" +
                        "<div id=\"qr-expired\" style=\"display:none\">This QR code has expired.</div>" +
                        "<button id=\"qr-refresh\">Get a new code</button>",
                        "poll(function(s){if(s.paired)location='/web/conversations';" +
                        "else if(s.expired)document.getElementById('qr-expired').style.display='block';});" +
                        "document.getElementById('qr-refresh').onclick=function(){" +
                        "fetch('/api/qr/refresh',{method:'POST'}).then(function(){location.reload();});};"));
                }

                if (path != "/web/conversations" && !path.StartsWith("/web/conversations/")) return Text(404, "Not found");
                if (session.Number == null) return Redirect(302, "/web/authentication");

                if (method == "GET" && path == "/web/conversations")
                    return Html(PairedPage(session,
                        "<a id=\"start-chat\" href=\"/web/conversations/new\">Start chat</a>" +
                        string.Concat(session.Conversations.Select(c =>
                            $"<div><a class=\"conversation\" href=\"/web/conversations/{c.Id}\">{H(c.Number)}</a></div>"))));
                if (method == "GET" && path == "/web/conversations/new")
                    return Html(PairedPage(session,
                        "<form method=\"get\" action=\"/web/conversations/open\"><input id=\"recipient\" name=\"number\">" +
                        "<button id=\"recipient-go\" type=\"submit\">Next</button></form>"));
                if (method == "GET" && path == "/web/conversations/open")
                {
                    string number = (Query(request, "number") ?? "").Trim();
                    Conversation? found = session.Conversations.FirstOrDefault(c => c.Number == number);
                    if (found == null)
                        session.Conversations.Add(found = new Conversation { Id = _nextConversationId++, Number = number });
                    return Redirect(302, "/web/conversations/" + found.Id);
                }

                Conversation? conversation = conversationPath.Success
                    ? session.Conversations.FirstOrDefault(c => c.Id == int.Parse(conversationPath.Groups[1].Value))
                    : null;
                if (conversation == null) return Text(404, "Not found");

                if (send)
                {
                    if (form == null) return Text(400, "A multipart/form-data POST is expected.");
                    // A message counts as sent here only when the number matches an optional plus
                    // and 7 to 15 digits, and it is only kept in the list that GET
                    // /control/delivered returns; nothing leaves the machine, whereas Google
                    // Messages for Web hands the message to the paired phone to send.
                    bool sent = PhoneNumber.IsMatch(conversation.Number);
                    conversation.Messages.Add(new Message { Text = form.Value.Text, Attachment = form.Value.File, Sent = sent });
                    if (sent) _delivered.Add((conversation.Number, form.Value.Text, form.Value.File));
                    return Redirect(303, "/web/conversations/" + conversation.Id);
                }
                if (method != "GET") return Text(404, "Not found");

                bool rcs = _rcsNumbers.Contains(conversation.Number);
                return Html(PairedPage(session,
                    $"<div id=\"recipient-name\">{H(conversation.Number)}</div>" +
                    string.Concat(conversation.Messages.Select(m =>
                        $"<div class=\"message\" data-status=\"{(m.Sent ? "sent" : "not-sent")}\"><span class=\"text\">{H(m.Text)}</span>" +
                        (m.Attachment != null ? $"<span class=\"attachment\">{H(m.Attachment)}</span>" : "") +
                        $"<span class=\"status\">{(m.Sent ? "Sent" : "Not sent")}</span></div>")) +
                    $"<form method=\"post\" enctype=\"multipart/form-data\" action=\"/web/conversations/{conversation.Id}/send\">" +
                    $"<textarea id=\"compose\" name=\"text\" data-kind=\"{(rcs ? "RCS" : "SMS")}\" placeholder=\"{(rcs ? "RCS message" : "Text message")}\"></textarea>" +
                    "<input type=\"file\" id=\"attach\" name=\"file\"><button id=\"send\" type=\"submit\">Send</button></form>"));
            }
        }

        private Answer Control(string call, HttpListenerRequest request)
        {
            lock (_lock)
            {
                switch (call)
                {
                    case "POST /control/scan":
                        string? number = Query(request, "number");
                        if (string.IsNullOrWhiteSpace(number)) return Json(400, "{\"error\":\"A number is required.\"}");
                        Session? shown = _sessions.Values.Where(s => s.Number == null && s.Code != null && !Expired(s))
                            .OrderByDescending(s => s.Issued).FirstOrDefault();
                        if (shown == null) return Json(409, "{\"error\":\"No unexpired QR code is on show.\"}");
                        shown.Number = number;
                        shown.Code = null;
                        return Json(200, $"{{\"paired\":true,\"number\":{J(number)}}}");
                    case "POST /control/unpair":
                        foreach (Session s in _sessions.Values) s.Number = null;
                        return Json(200, "{}");
                    case "POST /control/rcs":
                        _rcsNumbers.Add(Query(request, "number") ?? "");
                        return Json(200, "{}");
                    case "GET /control/delivered":
                        return Json(200, "[" + string.Join(",", _delivered.Select(d =>
                            $"{{\"to\":{J(d.To)},\"text\":{J(d.Text)},\"attachment\":{J(d.Attachment)}}}")) + "]");
                    default:
                        return Text(404, "Not found");
                }
            }
        }

        private Session SessionOf(HttpListenerRequest request, HttpListenerResponse response)
        {
            string? sid = request.Cookies["sid"]?.Value;
            if (string.IsNullOrEmpty(sid))
            {
                sid = RandomText(24);
                response.AppendHeader("Set-Cookie", $"sid={sid}; Max-Age=31536000; Path=/");
            }
            if (!_sessions.TryGetValue(sid, out Session? session)) _sessions[sid] = session = new Session();
            return session;
        }

        private bool Expired(Session session) =>
            session.Code != null && (DateTime.UtcNow - session.Issued).TotalSeconds >= _qrLifetimeSeconds;

        private static void NewCode(Session session)
        {
            session.Code = RandomText(12);
            session.Issued = DateTime.UtcNow;
        }

        private static string RandomText(int length)
        {
            const string letters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
            var bytes = new byte[length];
            using (var random = RandomNumberGenerator.Create()) random.GetBytes(bytes);
            return new string(bytes.Select(b => letters[b % letters.Length]).ToArray());
        }

        // Query values keep a literal '+' (callers write ?number=+91...); only %XX escapes are decoded.
        private static string? Query(HttpListenerRequest request, string name)
        {
            int start = request.RawUrl.IndexOf('?');
            if (start < 0) return null;
            foreach (string pair in request.RawUrl.Substring(start + 1).Split('&'))
            {
                int equals = pair.IndexOf('=');
                if (equals > 0 && Uri.UnescapeDataString(pair.Substring(0, equals)) == name)
                    return Uri.UnescapeDataString(pair.Substring(equals + 1));
            }
            return null;
        }

        // Reads the send form: the "text" field and, from the optional "file" part, only its file name.
        private static (string Text, string? File)? ReadMultipart(HttpListenerRequest request)
        {
            Match boundary = Regex.Match(request.ContentType ?? "", "multipart/form-data;.*boundary=\"?([^\";]+)\"?");
            if (!boundary.Success) return null;
            byte[] body;
            using (var buffer = new MemoryStream()) { request.InputStream.CopyTo(buffer); body = buffer.ToArray(); }
            Encoding bytes = Encoding.GetEncoding(28591); // one char per byte, so offsets match the raw body
            string text = "";
            string? file = null;
            foreach (string part in bytes.GetString(body).Split(new[] { "--" + boundary.Groups[1].Value }, StringSplitOptions.None))
            {
                int headerEnd = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (headerEnd < 0) continue;
                string headers = Encoding.UTF8.GetString(bytes.GetBytes(part.Substring(0, headerEnd)));
                string content = part.Substring(headerEnd + 4);
                if (content.EndsWith("\r\n")) content = content.Substring(0, content.Length - 2);
                string name = Regex.Match(headers, "\\bname=\"([^\"]*)\"").Groups[1].Value;
                string fileName = Regex.Match(headers, "\\bfilename=\"([^\"]*)\"").Groups[1].Value;
                if (name == "text") text = Encoding.UTF8.GetString(bytes.GetBytes(content));
                else if (name == "file" && fileName != "") file = fileName.Split('/', '\\').Last();
            }
            return (text, file);
        }

        private static string Page(string body, string script) =>
            "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>Messages</title></head><body>" + body +
            "<script>function poll(f){function go(){fetch('/api/session').then(function(r){return r.json();}).then(f)" +
            ".catch(function(){});}go();setInterval(go,1000);}" + script + "</script></body></html>";

        private static string PairedPage(Session session, string body) =>
            Page($"<div id=\"account-number\">{H(session.Number)}</div>" + body,
                "poll(function(s){if(!s.paired)location='/web/authentication';});");

        private static Answer Html(string html) => new Answer { Body = Encoding.UTF8.GetBytes(html) };
        private static Answer Json(int status, string json) =>
            new Answer { Status = status, Type = "application/json; charset=utf-8", Body = Encoding.UTF8.GetBytes(json) };
        private static Answer Text(int status, string text) =>
            new Answer { Status = status, Type = "text/plain; charset=utf-8", Body = Encoding.UTF8.GetBytes(text) };
        private static Answer Redirect(int status, string location) => new Answer { Status = status, Location = location };

        private static string H(string? text) => WebUtility.HtmlEncode(text ?? "");
        private static string B(bool value) => value ? "true" : "false";

        private static string J(string? text)
        {
            if (text == null) return "null";
            var json = new StringBuilder("\"");
            foreach (char c in text)
            {
                if (c == '"' || c == '\\') json.Append('\\').Append(c);
                else if (c < ' ') json.Append("\\u").Append(((int)c).ToString("x4"));
                else json.Append(c);
            }
            return json.Append('"').ToString();
        }
    }
}
