/*
 * Drives Google Messages for Web in Chrome through Selenium. InitializeBrowser starts the browser
 * with its profile folder beside data.db, so a pairing survives a restart, opens the pairing page
 * and starts the background work: while not paired it reports each new QR code picture and asks
 * for a new code when the page says the old one expired; while paired it sends the PENDING rows
 * every refresh interval. There is one browser, so every browser call goes through one lock, and
 * the async methods run them off the UI thread. Events are raised outside the lock, because their
 * handlers marshal to the UI thread.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;
using OpenQA.Selenium.Support.UI;
using RCSMessage.Models;

namespace RCSMessage.Services
{
    public class AutomationService : IDisposable
    {
        private const string DefaultMessagesWebUrl = "https://messages.google.com";
        private const string NotPairedReason = "Phone is not paired. Scan the QR code first.";

        private readonly DatabaseService _dbService;
        private readonly SemaphoreSlim _browserLock = new SemaphoreSlim(1, 1);
        private IWebDriver? _driver;
        private CancellationTokenSource? _cts;
        private string _baseUrl = DefaultMessagesWebUrl;
        /// <summary>
        /// The pairing code last reported through QRCodeDetected; null makes the next code count
        /// as new.
        /// </summary>
        private string? _lastQrCode;

        public event Action<string>? LogMessage;
        public event Action<Image>? QRCodeDetected;
        public event Action? QRCodeExpired;

        public AutomationService(DatabaseService dbService)
        {
            _dbService = dbService;
        }

        /// <summary>
        /// Starts Chrome as the settings say and opens the pairing page. A browser left from an
        /// earlier start is closed first, since both would use the same profile folder.
        /// </summary>
        public void InitializeBrowser(int refreshInterval)
        {
            Dispose();
            _baseUrl = (_dbService.GetSetting("MessagesWebUrl") is string url && url.Trim() != "" ? url.Trim() : DefaultMessagesWebUrl).TrimEnd('/');

            var options = new ChromeOptions();
            string profilePath = Path.Combine(Path.GetDirectoryName(_dbService.GetDatabasePath())!, "ChromeProfile");
            options.AddArgument("--user-data-dir=" + profilePath);
            options.AddArguments("--no-first-run", "--disable-background-networking", "--disable-component-update", "--disable-sync");
            // Chrome refuses to start as root unless its sandbox is off.
            if (Environment.OSVersion.Platform == PlatformID.Unix && Environment.UserName == "root") options.AddArgument("--no-sandbox");

            string mode = _dbService.GetSetting("AutomationMode");
            bool headless = string.IsNullOrEmpty(mode) || mode == "Headless";
            if (headless) options.AddArgument("--headless=new");

            string proxy = _dbService.GetSetting("ProxyServer");
            if (!string.IsNullOrWhiteSpace(proxy)) options.AddArgument("--proxy-server=" + proxy.Trim());

            string chromePath = _dbService.GetSetting("ChromePath");
            if (!string.IsNullOrWhiteSpace(chromePath)) options.BinaryLocation = chromePath;

            string driverPath = _dbService.GetSetting("ChromeDriverPath");
            if (!string.IsNullOrWhiteSpace(driverPath))
            {
                var service = ChromeDriverService.CreateDefaultService(Path.GetDirectoryName(driverPath), Path.GetFileName(driverPath));
                service.HideCommandPromptWindow = true;
                _driver = new ChromeDriver(service, options);
            }
            else
            {
                _driver = new ChromeDriver(options);
            }

            try
            {
                _driver.Navigate().GoToUrl(_baseUrl + "/web/authentication");
            }
            catch
            {
                Dispose();
                throw;
            }
            LogMessage?.Invoke($"Browser started ({(headless ? "Headless" : "Browser")} mode), opened {_baseUrl}");

            _cts = new CancellationTokenSource();
            var token = _cts.Token;
            Task.Run(() => BackgroundLoopAsync(refreshInterval, token));
        }

        /// <summary>
        /// Once a second: watches the QR code while not paired, and sends the queue when paired
        /// and the refresh interval has passed since the last run.
        /// </summary>
        private async Task BackgroundLoopAsync(int refreshInterval, CancellationToken token)
        {
            DateTime nextQueueRun = DateTime.MinValue;
            while (!token.IsCancellationRequested)
            {
                try
                {
                    if (await CheckAuthenticationStatusAsync())
                    {
                        if (DateTime.UtcNow >= nextQueueRun)
                        {
                            await SendPendingMessagesAsync(token);
                            nextQueueRun = DateTime.UtcNow.AddSeconds(refreshInterval);
                        }
                    }
                    else
                    {
                        await WatchQRCodeAsync();
                    }
                }
                catch (Exception ex)
                {
                    if (!token.IsCancellationRequested) LogMessage?.Invoke("Automation error: " + ex.Message);
                }
                try { await Task.Delay(1000, token); } catch (TaskCanceledException) { }
            }
        }

        private async Task SendPendingMessagesAsync(CancellationToken token)
        {
            var pending = _dbService.GetPendingMessages();
            if (pending.Count == 0) return;
            LogMessage?.Invoke($"Sending {pending.Count} queued message(s)...");
            foreach (var log in pending)
            {
                if (token.IsCancellationRequested) return;
                await SendRcsMessageAsync(log.Mobile, log.Message, log.TxnId, "", log.LogId);
            }
        }

        /// <summary>
        /// Reports the QR code picture when the code on show differs from the last one reported,
        /// and asks for a new code when the page says this one expired.
        /// </summary>
        private async Task WatchQRCodeAsync()
        {
            bool expired = false;
            Image? image = await RunBrowserAsync<Image?>(driver =>
            {
                var qr = driver.FindElements(By.Id("qr-code"));
                if (qr.Count == 0)
                {
                    driver.Navigate().GoToUrl(_baseUrl + "/web/authentication");
                    return null;
                }
                var expiredNote = driver.FindElements(By.Id("qr-expired"));
                if (expiredNote.Count > 0 && expiredNote[0].Displayed)
                {
                    expired = true;
                    _lastQrCode = null;
                    driver.FindElement(By.Id("qr-refresh")).Click();
                    return null;
                }
                string code = qr[0].GetDomAttribute("data-code");
                bool loaded = (bool)((IJavaScriptExecutor)driver).ExecuteScript("return arguments[0].complete && arguments[0].naturalWidth > 0;", qr[0]);
                if (!loaded || code == _lastQrCode) return null;
                _lastQrCode = code;
                return Image.FromStream(new MemoryStream(((ITakesScreenshot)qr[0]).GetScreenshot().AsByteArray));
            });
            if (expired)
            {
                LogMessage?.Invoke("QR code expired, asked for a new one");
                QRCodeExpired?.Invoke();
            }
            if (image != null)
            {
                LogMessage?.Invoke("QR code ready to scan");
                QRCodeDetected?.Invoke(image);
            }
        }

        /// <summary>
        /// True when the page shown is past pairing: the paired pages show the phone's number.
        /// </summary>
        public async Task<bool> CheckAuthenticationStatusAsync()
        {
            if (_driver == null) return false;
            return await RunBrowserAsync(driver => driver.FindElements(By.Id("account-number")).Count > 0);
        }

        public async Task<string> GetAuthenticatedPhoneNumberAsync()
        {
            return await RunBrowserAsync(driver => driver.FindElements(By.Id("account-number")).FirstOrDefault()?.Text.Trim() ?? "");
        }

        /// <summary>
        /// The popup's Refresh: asks the pairing page for a new code. Failures are only logged,
        /// since the popup's handler has no one to hand them to.
        /// </summary>
        public async Task RefreshQRCodeAsync()
        {
            try
            {
                await RunBrowserAsync(driver =>
                {
                    _lastQrCode = null;
                    var refresh = driver.FindElements(By.Id("qr-refresh"));
                    if (refresh.Count > 0) refresh[0].Click();
                    else driver.Navigate().GoToUrl(_baseUrl + "/web/authentication");
                    return true;
                });
                LogMessage?.Invoke("New QR code requested");
            }
            catch (Exception ex) { LogMessage?.Invoke("QR code refresh failed: " + ex.Message); }
        }

        /// <summary>
        /// Sends one message through the page and records it: logId -1 logs a new row, any other
        /// logId updates that queued row. Every failure ends as FAILED with a reason.
        /// </summary>
        public async Task<ApiResponse> SendRcsMessageAsync(string mobile, string message, string txnId, string filePath, int logId)
        {
            var response = new ApiResponse { TxnId = txnId, Mobile = mobile, Message = message, Status = "FAILED" };
            bool hasFile = !string.IsNullOrEmpty(filePath);
            try
            {
                if (hasFile && !File.Exists(filePath)) throw new FileNotFoundException("File not found: " + filePath);
                int timeout = ReadSetting("AutomationTimeout", 60, 1);
                string? fullPath = hasFile ? Path.GetFullPath(filePath) : null;
                bool sent = await RunBrowserAsync(driver => SendThroughPage(driver, mobile, message, fullPath, timeout));
                response.Status = sent ? "SUCCESS" : "FAILED";
                response.Reason = sent ? "Message sent" : "Message not sent";
            }
            catch (WebDriverTimeoutException)
            {
                response.Reason = "No delivery status within the timeout";
            }
            catch (Exception ex)
            {
                response.Reason = ex.Message;
            }

            if (logId == -1)
            {
                _dbService.LogTransfer(new TransferLog
                {
                    TxnId = txnId,
                    Mobile = mobile,
                    Message = message,
                    Type = hasFile ? "MEDIA" : "TEXT",
                    Amount = 0,
                    Status = response.Status,
                    Response = response.Reason,
                    Timestamp = DateTime.UtcNow
                });
            }
            else
            {
                _dbService.UpdateMessageStatus(logId, response.Status, response.Reason);
            }
            LogMessage?.Invoke($"Send {txnId} to {mobile}: {response.Status} ({response.Reason})");

            int delay = ReadSetting("MessageDelay", 0, 0);
            if (delay > 0) await Task.Delay(delay * 1000);
            return response;
        }

        /// <summary>
        /// True when a new conversation with the number offers RCS rather than SMS.
        /// </summary>
        public async Task<bool> IsRcsCapableAsync(string mobile)
        {
            int timeout = ReadSetting("AutomationTimeout", 60, 1);
            return await RunBrowserAsync(driver =>
                OpenConversation(driver, mobile, timeout).GetDomAttribute("data-kind") == "RCS");
        }

        /// <summary>
        /// Starts a conversation with the number and returns its compose box. Throws when the page
        /// is not past pairing.
        /// </summary>
        private IWebElement OpenConversation(IWebDriver driver, string mobile, int timeout)
        {
            driver.Navigate().GoToUrl(_baseUrl + "/web/conversations/new");
            var recipient = driver.FindElements(By.Id("recipient"));
            if (recipient.Count == 0) throw new InvalidOperationException(NotPairedReason);
            recipient[0].SendKeys(mobile);
            driver.FindElement(By.Id("recipient-go")).Click();
            return new WebDriverWait(driver, TimeSpan.FromSeconds(timeout)).Until(d => d.FindElements(By.Id("compose")).FirstOrDefault());
        }

        /// <summary>
        /// Attaches the file, types the text, sends, and waits for the page to mark the new
        /// message sent or not sent.
        /// </summary>
        private bool SendThroughPage(IWebDriver driver, string mobile, string message, string? filePath, int timeout)
        {
            var compose = OpenConversation(driver, mobile, timeout);
            int before = driver.FindElements(By.CssSelector(".message")).Count;
            if (filePath != null) driver.FindElement(By.Id("attach")).SendKeys(filePath);
            // Set through script, since typed keys cannot carry characters such as emoji.
            if (!string.IsNullOrEmpty(message)) ((IJavaScriptExecutor)driver).ExecuteScript("arguments[0].value = arguments[1];", compose, message);
            driver.FindElement(By.Id("send")).Click();

            var wait = new WebDriverWait(driver, TimeSpan.FromSeconds(timeout));
            wait.IgnoreExceptionTypes(typeof(StaleElementReferenceException));
            string status = wait.Until(d =>
            {
                var messages = d.FindElements(By.CssSelector(".message"));
                if (messages.Count <= before) return null;
                string s = messages[messages.Count - 1].GetDomAttribute("data-status");
                return s == "sent" || s == "not-sent" ? s : null;
            });
            return status == "sent";
        }

        private async Task<T> RunBrowserAsync<T>(Func<IWebDriver, T> action)
        {
            await _browserLock.WaitAsync();
            try
            {
                var driver = _driver ?? throw new InvalidOperationException("Browser is not started. Start the server first.");
                return await Task.Run(() => action(driver));
            }
            finally { _browserLock.Release(); }
        }

        private int ReadSetting(string key, int fallback, int minimum)
        {
            return int.TryParse(_dbService.GetSetting(key), out int value) && value >= minimum ? value : fallback;
        }

        /// <summary>
        /// Stops the background work and closes the browser. InitializeBrowser may start the same
        /// instance again afterwards.
        /// </summary>
        public void Dispose()
        {
            _cts?.Cancel();
            _cts = null;
            IWebDriver? driver;
            _browserLock.Wait();
            try
            {
                driver = _driver;
                _driver = null;
                try { driver?.Quit(); } catch { }
                driver?.Dispose();
            }
            finally { _browserLock.Release(); }
            _lastQrCode = null;
            if (driver != null) LogMessage?.Invoke("Browser closed");
        }
    }
}
