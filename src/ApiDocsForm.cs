/*
 * A read-only window documenting the two endpoints of the local API, written with the port a
 * server start would use (setting "ApiPort", else 1234, as in Form1.UpdateApiEndpointLabel).
 */
using System;
using System.Windows.Forms;
using RCSMessage.Services;
using System.Drawing;

namespace RCSMessage
{
    public class ApiDocsForm : Form
    {
        private TextBox txtDocs;

        public ApiDocsForm()
        {
            InitializeComponent();
            LoadDocs();
        }

        private void InitializeComponent()
        {
            txtDocs = new TextBox();
            SuspendLayout();

            txtDocs.Dock = DockStyle.Fill;
            txtDocs.Font = new Font("Consolas", 10F);
            txtDocs.Multiline = true;
            txtDocs.Name = "txtDocs";
            txtDocs.ReadOnly = true;
            txtDocs.ScrollBars = ScrollBars.Both;
            txtDocs.WordWrap = false;

            ClientSize = new Size(800, 600);
            Controls.Add(txtDocs);
            Name = "ApiDocsForm";
            StartPosition = FormStartPosition.CenterParent;
            Text = "API Documents";
            ResumeLayout(false);
            PerformLayout();
        }

        private void LoadDocs()
        {
            var portStr = new DatabaseService().GetSetting("ApiPort");
            if (!int.TryParse(portStr, out int port) || port < 1 || port > 65535)
            {
                port = 1234;
            }
            string url = $"http://localhost:{port}/api/rcs";

            txtDocs.Text = string.Join(Environment.NewLine, new[]
            {
                "RCS MESSAGE - LOCAL API",
                $"Base address: {url}   (port from Port Setting; the server must be started)",
                "",
                "API KEY",
                "  When a key is set in API Setting, every request must carry it, either as the",
                "  query parameter apikey=KEY or as the header X-API-KEY: KEY.",
                "  A missing or wrong key is answered with HTTP 401 \"Invalid API key\".",
                "  When no key is set, none is needed.",
                "",
                "1. SEND A MESSAGE",
                $"  POST {url}/send",
                "  Content-Type: application/json",
                "  Body fields:",
                "    mobile   number to send to (required)",
                "    message  text to send (required)",
                "    txnid    your reference (optional; API_... is made when missing)",
                "  Sample request:",
                $"    curl -X POST \"{url}/send\" -H \"Content-Type: application/json\" -H \"X-API-KEY: KEY\" -d \"{{\\\"mobile\\\":\\\"919000000001\\\",\\\"message\\\":\\\"Hello\\\",\\\"txnid\\\":\\\"ORDER1001\\\"}}\"",
                "  Sample answer:",
                "    {\"lapuid\":null,\"txnid\":\"ORDER1001\",\"mobile\":\"919000000001\",\"amount\":null,\"opt\":null,\"message\":\"Hello\",\"status\":\"SUCCESS\",\"reason\":\"Message sent\",\"timestamp\":\"2025-01-01 10:00:00\"}",
                "  A send that fails answers HTTP 200 with status FAILED and the reason.",
                "",
                "2. CHECK A NUMBER",
                $"  GET {url}/check?mobile=...",
                "  Answers status SUCCESS and message \"RCS\" when the number can receive RCS, else \"SMS\".",
                "  Sample request:",
                $"    curl \"{url}/check?mobile=919000000001&apikey=KEY\"",
                "  Sample answer:",
                "    {\"lapuid\":null,\"txnid\":null,\"mobile\":\"919000000001\",\"amount\":null,\"opt\":null,\"message\":\"RCS\",\"status\":\"SUCCESS\",\"reason\":null,\"timestamp\":\"2025-01-01 10:00:00\"}",
                "",
                "ANSWER FIELDS (JSON)",
                "  txnid      the transaction reference",
                "  mobile     the number",
                "  message    the message text, or RCS / SMS for check",
                "  status     SUCCESS or FAILED",
                "  reason     why a request failed",
                "  timestamp  time of the answer, yyyy-MM-dd HH:mm:ss",
                "  lapuid, amount, opt  reserved",
                "",
                "ERRORS (status FAILED, the reason says why)",
                "  400  mobile or message missing, or the body is not valid JSON",
                "  401  Invalid API key",
                "  404  unknown path (Not found)",
                "  503  check asked while the browser is not started or the phone is not paired",
            });
        }
    }
}
