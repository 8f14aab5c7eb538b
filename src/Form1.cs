/*
 * Runs the main window of the gateway. On construction it hands one database service to the
 * automation service and the local API server, subscribes to their log and pairing-code events,
 * loads history and settings, and applies the license and trial state. Start/Stop reads the port
 * and refresh interval from stored settings, starts browser automation and then the API, and polls
 * authentication every 5 seconds. The connection button's text doubles as the
 * connected/disconnected state that both the poller and the blink timer read. A 10-second timer
 * reloads the 30 most recent transfer logs into the history grid, and menu items open settings and
 * report windows that share the same database service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;
using RCSMessage.Services;
using RCSMessage.Models;
using System.Diagnostics;
using System.Net.Http;
using System.Text.Json;

namespace RCSMessage
{
    public class Form1 : Form
    {
        /// <summary>
        /// Single database service shared by the automation service, the API server, the license
        /// checks and every settings or report window opened from here.
        /// </summary>
        private readonly DatabaseService _dbService;
        private readonly AutomationService _automationService;
        private readonly ApiServer _apiServer;
        /// <summary>
        /// Set true only after both browser automation and the API server start without throwing,
        /// and set back to false in StopServer. Start/Stop and the session buttons branch on it.
        /// </summary>
        private bool _isServerRunning = false;
        /// <summary>
        /// Created fresh on each server start and disposed and nulled on stop, so a null value
        /// means no polling is active.
        /// </summary>
        private System.Windows.Forms.Timer? _authCheckTimer;
        /// <summary>
        /// Created lazily by StartStatusBlink. A non-null value is what stops a second start from
        /// stacking another timer.
        /// </summary>
        private System.Windows.Forms.Timer? _statusBlinkTimer;
        /// <summary>
        /// Current phase of the blink. It is reset to false when the blink timer is disposed, so
        /// the next connection starts from the same phase.
        /// </summary>
        private bool _blinkState = false;
        /// <summary>
        /// Created once on first need and then hidden and reshown rather than recreated, so its
        /// refresh handler is attached only once.
        /// </summary>
        private QRCodeForm? _qrCodeForm;
        
        // Trial Tracking
        private System.Windows.Forms.Timer? _trialTimer;
        /// <summary>
        /// Created only for unregistered copies, together with the buy button below. Both stay null
        /// when the app starts registered.
        /// </summary>
        private Label? _lblTrialCountdown;
        private Button? _btnBuyCountdown;

        // Designer Controls (Declaration)
        private GroupBox grpAuthentication = null!;
        private Button btnDeviceStatus = null!;
        private Label lblConnection = null!;
        private Button btnConnectionStatus = null!;
        private Label lblDevice = null!;
        private Button btnRefreshSession = null!;
        private Button btnAutoLogin = null!;
        private MenuStrip menuStrip1 = null!;
        private ToolStripMenuItem fileToolStripMenuItem = null!;
        private ToolStripMenuItem editToolStripMenuItem = null!;
        private ToolStripMenuItem softwareModeToolStripMenuItem = null!;
        private ToolStripMenuItem timeoutSettingToolStripMenuItem = null!;
        private ToolStripMenuItem refreshSettingToolStripMenuItem = null!;
        private ToolStripMenuItem proxyToolStripMenuItem = null!;
        private ToolStripMenuItem apiSettingToolStripMenuItem = null!;
        private ToolStripMenuItem portSettingToolStripMenuItem = null!;
        private ToolStripMenuItem proxySettingToolStripMenuItem = null!;
        private ToolStripMenuItem exitToolStripMenuItem = null!;
        private ToolStripMenuItem registerToolStripMenuItem = null!;
        private ToolStripMenuItem registeredToolStripMenuItem = null!;
        private ToolStripMenuItem messageSpeedToolStripMenuItem = null!;
        private ToolStripMenuItem apiDocsToolStripMenuItem = null!;
        private ToolStripMenuItem aboutToolStripMenuItem = null!;
        private ToolStripMenuItem topExitToolStripMenuItem = null!;
        private ToolStripMenuItem rcsReportsToolStripMenuItem = null!;
        private ToolStripMenuItem pendingReportsToolStripMenuItem = null!;
        private ToolStripMenuItem successReportsToolStripMenuItem = null!;
        private ToolStripMenuItem failureReportsToolStripMenuItem = null!;
        private ToolStripMenuItem dataMaintenanceToolStripMenuItem = null!;
        private Button btnStartStop = null!;
        private Label lblStatus = null!;
        private TextBox txtLogs = null!;
        private Label lblTitle = null!;
        private Label lblApiEndpoint = null!;
        private Label lblHelpline = null!;
        private Label lblEmail = null!;
        private Label lblWebsite = null!;
        private Button btnWhatsApp = null!;
        private Button btnCompose = null!;
        private DataGridView dgvHistory = null!;
        private System.Windows.Forms.Timer historyRefreshTimer = null!;

        /// <summary>
        /// Order matters here. The designer controls must exist before services log into txtLogs,
        /// and the license manager is initialized before the license check and the trial countdown
        /// read it.
        /// </summary>
        public Form1()
        {
            InitializeComponent();

            // Set Icon from file
            try
            {
                // icon.png beside the executable supplies both the window icon and the header
                // logo. When the file is absent or unreadable, the default icon is kept and the
                // failure is ignored.
                string iconPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "icon.png");
                if (System.IO.File.Exists(iconPath))
                {
                    using (var bitmap = new Bitmap(iconPath))
                    {
                        this.Icon = Icon.FromHandle(bitmap.GetHicon());
                    }
                }
            }
            catch { }

            // Services are built in dependency order: the automation service needs the database,
            // and the API server needs both.
            _dbService = new DatabaseService();
            _automationService = new AutomationService(_dbService);
            _apiServer = new ApiServer(_automationService, _dbService);

            // Both services report through AddLog, which marshals to the UI thread, so they may
            // raise these events from background work.
            _automationService.LogMessage += AddLog;
            _automationService.QRCodeDetected += OnQRCodeDetected;
            _automationService.QRCodeExpired += OnQRCodeExpired;
            _apiServer.LogMessage += AddLog;

            // The interval is 10 seconds, set in InitializeComponent. The immediate LoadHistory
            // call fills the grid without waiting for the first tick.
            historyRefreshTimer.Start();
            LoadHistory();
            LoadSettings();
            
            // Check License & Trial
            LicenseManager.Initialize(_dbService);
            // Runs after Initialize so the registered/expired decision sees initialized license
            // state. An expired trial adds the blocking overlay here.
            CheckLicenseStatus();
            
            // UI Customizations
            try 
            {
                string localLogo = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "icon.png");
                if (System.IO.File.Exists(localLogo)) 
                { 
                    // The logo sits at x 12, and the title moves from x 12 to x 60 so the
                    // 40-pixel-wide image does not cover it.
                    var logoBox = new PictureBox { Image = Image.FromFile(localLogo), SizeMode = PictureBoxSizeMode.Zoom, Size = new Size(40, 40), Location = new Point(12, 55) }; 
                    this.Controls.Add(logoBox); 
                    logoBox.BringToFront(); 
                    lblTitle.Location = new Point(60, 60); 
                }
                
                // Add company logo
                string npmLogo = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "valnetor-logo.png");
                // Optional second image at x 750. Clicking it opens the vendor website in the
                // default browser, and a launch failure shows a message box instead of throwing.
                if (System.IO.File.Exists(npmLogo))
                {
                    var npmLogoBox = new PictureBox { 
                        Image = Image.FromFile(npmLogo), 
                        SizeMode = PictureBoxSizeMode.Zoom, 
                        Size = new Size(120, 50), 
                        Location = new Point(750, 50),
                        Cursor = Cursors.Hand
                    };
                    npmLogoBox.Click += (s, e) => {
                        try { Process.Start(new ProcessStartInfo { FileName = "https://vendor.example/", UseShellExecute = true }); }
                        catch (Exception ex) { MessageBox.Show("Could not open website: " + ex.Message); }
                    };
                    this.Controls.Add(npmLogoBox);
                    npmLogoBox.BringToFront();
                }
                
                // Replaces the designer text. Any exception in this block is logged as a warning
                // and never stops construction.
                btnWhatsApp.Text = " 📞 WhatsApp Support";
            }
            catch (Exception ex) { AddLog("UI Customization Warning: " + ex.Message); }

            // Runs after the license check and returns at once for registered copies.
            SetupTrialCountdown();

            // The title shows Application.ProductVersion, the same value the update check compares
            // against.
            this.Text = "RCS Message v" + Application.ProductVersion + " | Example Vendor Helpline: +91-9000000001";
            
            // Version Check
            _ = CheckForUpdatesAsync();
        }

        /// <summary>
        /// Adds a countdown label and a buy button for unregistered copies, then updates the label
        /// once per second until registration or expiry.
        /// </summary>
        private void SetupTrialCountdown()
        {
            // Registered copies get no countdown controls, so _lblTrialCountdown and
            // _btnBuyCountdown remain null.
            if (LicenseManager.IsRegistered(_dbService)) return;

            _lblTrialCountdown = new Label
            {
                AutoSize = true,
                Font = new Font("Segoe UI Semibold", 10F, FontStyle.Bold),
                ForeColor = Color.DarkRed,
                BackColor = Color.Transparent,
                Location = new Point(380, 65),
                Text = "Trial Status: Checking..."
            };
            this.Controls.Add(_lblTrialCountdown);
            _lblTrialCountdown.BringToFront();

            _btnBuyCountdown = new Button
            {
                Text = "Buy Licence",
                Font = new Font("Segoe UI", 9F, FontStyle.Bold),
                BackColor = Color.OrangeRed,
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Size = new Size(110, 30),
                Location = new Point(630, 60),
                Cursor = Cursors.Hand
            };
            _btnBuyCountdown.FlatAppearance.BorderSize = 0;
            _btnBuyCountdown.Click += (s, e) => {
                try { Process.Start(new ProcessStartInfo { FileName = "https://rcs.vendor.example/buy", UseShellExecute = true }); }
                catch (Exception ex) { MessageBox.Show("Could not open website: " + ex.Message); }
            };
            this.Controls.Add(_btnBuyCountdown);
            _btnBuyCountdown.BringToFront();

            _trialTimer = new System.Windows.Forms.Timer { Interval = 1000 };
            // Each 1000 ms tick rechecks registration first. Registering through the menu
            // therefore hides the countdown and buy button within a second without a restart.
            _trialTimer.Tick += (s, e) => {
                if (LicenseManager.IsRegistered(_dbService)) {
                    _lblTrialCountdown.Visible = false;
                    if (_btnBuyCountdown != null) _btnBuyCountdown.Visible = false;
                    _trialTimer.Stop();
                    return;
                }
                // The trial end is compared against UTC now, so the end time has to be a UTC value
                // for the remaining time to be right.
                TimeSpan remaining = LicenseManager.GetTrialEndTime(_dbService) - DateTime.UtcNow;
                // Zero or negative remaining time stops the timer and calls CheckLicenseStatus,
                // which disables sending and shows the expired overlay.
                if (remaining.TotalSeconds <= 0) {
                    _lblTrialCountdown.Text = "Trial Expired";
                    _trialTimer.Stop();
                    CheckLicenseStatus(); // Trigger overlay
                } else {
                    // Shows span components, not totals. For example, 1 day 2 hours 3 minutes 4
                    // seconds left reads "1d 2h 3m 4s", and 50 hours left reads "2d 2h 0m 0s".
                    _lblTrialCountdown.Text = $"Trial remaining: {remaining.Days}d {remaining.Hours}h {remaining.Minutes}m {remaining.Seconds}s";
                }
            };
            _trialTimer.Start();

            // Enable double buffering for DataGridView to prevent flickering during history refresh
            try { dgvHistory.GetType().GetProperty("DoubleBuffered", BindingFlags.Instance | BindingFlags.NonPublic)?.SetValue(dgvHistory, true, null); } catch { }
        }

        /// <summary>
        /// Fire-and-forget from the constructor. It fetches a JSON version document and, when the
        /// server version is newer than the product version, adds an update banner on the UI
        /// thread. Every failure, including a timeout, is only logged.
        /// </summary>
        private async Task CheckForUpdatesAsync()
        {
            try
            {
                string url = (_dbService.GetSetting("VendorApiUrl") ?? "https://rcs.vendor.example").TrimEnd('/') + "/api/desktop/version";
                using var client = new HttpClient();
                // Caps the request at 10 seconds, so a slow server ends in the catch below rather
                // than leaving the task pending.
                client.Timeout = TimeSpan.FromSeconds(10);
                var response = await client.GetAsync(url);
                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    using var doc = JsonDocument.Parse(content);
                    var root = doc.RootElement;
                    if (root.TryGetProperty("version", out var vProp))
                    {
                        string serverVersionStr = vProp.GetString() ?? "";
                        // Both strings must parse as System.Version. For example, server "1.2.0"
                        // against product "1.1.5" shows the alert, while a missing, empty or
                        // non-numeric version ends the check silently.
                        if (Version.TryParse(serverVersionStr, out Version? serverVer) && 
                            Version.TryParse(Application.ProductVersion, out Version? currentVer))
                        {
                            // Version compares component by component, so "1.10" counts as newer
                            // than "1.9".
                            if (serverVer > currentVer)
                            {
                                // Default target, used when download_url is missing or empty.
                                string downloadUrl = "https://rcs.vendor.example";
                                if (root.TryGetProperty("download_url", out var uProp) && !string.IsNullOrEmpty(uProp.GetString()))
                                    downloadUrl = uProp.GetString()!;

                                // Show Alert on UI Thread
                                if (this.InvokeRequired)
                                    this.Invoke(new Action(() => ShowUpdateAlert(serverVersionStr, downloadUrl)));
                                else
                                    ShowUpdateAlert(serverVersionStr, downloadUrl);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AddLog("Update check failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Adds a red banner label and a button that opens the given url in the default browser.
        /// Errors from launching the browser are swallowed.
        /// </summary>
        private void ShowUpdateAlert(string version, string url)
        {
            Label lblUpdate = new Label
            {
                Text = $"New Version v{version} Available!",
                Font = new Font("Segoe UI", 12F, FontStyle.Bold),
                ForeColor = Color.Red,
                AutoSize = true,
                Location = new Point(450, 60)
            };
            this.Controls.Add(lblUpdate);
            lblUpdate.BringToFront();

            Button btnUpdate = new Button
            {
                Text = "Click here for update",
                Font = new Font("Segoe UI", 9F, FontStyle.Bold),
                BackColor = Color.OrangeRed,
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                AutoSize = true,
                Location = new Point(450, 90),
                Cursor = Cursors.Hand
            };
            btnUpdate.FlatAppearance.BorderSize = 0;
            btnUpdate.Click += (s, e) => {
                try
                {
                    Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });
                }
                catch { }
            };
            this.Controls.Add(btnUpdate);
            btnUpdate.BringToFront();
        }

        /// <summary>
        /// Reads stored settings at startup and refreshes the endpoint label. Any error is logged
        /// rather than thrown.
        /// </summary>
        private void LoadSettings()
        {
            try
            {
                UpdateApiEndpointLabel();
            }
            catch (Exception ex) { AddLog("Error loading settings: " + ex.Message); }
        }

        /// <summary>
        /// Syncs the Register and Registered menu items with license state. For an unregistered
        /// copy whose trial has expired, it disables starting, composing and the mode menu, and
        /// covers the window with a translucent overlay.
        /// </summary>
        private void CheckLicenseStatus()
        {
            bool isRegistered = LicenseManager.IsRegistered(_dbService);
            this.registerToolStripMenuItem.Visible = !isRegistered;
            this.registeredToolStripMenuItem.Visible = isRegistered;
            
            // Registered copies are never blocked, whatever the trial dates say.
            if (!isRegistered && LicenseManager.IsTrialExpired(_dbService))
            {
                // Disable Start/Stop and Sending
                btnStartStop.Enabled = false;
                btnCompose.Enabled = false;
                softwareModeToolStripMenuItem.Enabled = false;
                
                // Show Overlay
                Panel overlayPanel = new Panel
                {
                    BackColor = Color.FromArgb(200, Color.White),
                    Dock = DockStyle.Fill
                };
                
                Label lblExpired = new Label {
                    Text = "Your Trial Version Expired please Buy Licence",
                    Font = new Font("Segoe UI", 24F, FontStyle.Bold),
                    ForeColor = Color.Red,
                    AutoSize = true,
                    Location = new Point(250, 200)
                };
                
                Button btnBuy = new Button {
                    Text = "Buy Licence",
                    BackColor = Color.Orange,
                    ForeColor = Color.White,
                    Font = new Font("Segoe UI", 16F, FontStyle.Bold),
                    Size = new Size(200, 50),
                    Location = new Point(400, 300)
                };
                btnBuy.Click += (s, e) => {
                    Process.Start(new ProcessStartInfo { FileName = "https://rcs.vendor.example/buy", UseShellExecute = true });
                };
                
                overlayPanel.Controls.Add(lblExpired);
                overlayPanel.Controls.Add(btnBuy);
                // registerToolStripMenuItem_Click finds this overlay by its exact BackColor (white
                // at alpha 200). Changing the color here requires the same change there.
                this.Controls.Add(overlayPanel);
                overlayPanel.BringToFront();
                // The menu is raised above the full-window overlay so Register stays clickable
                // while everything else is covered.
                menuStrip1.BringToFront();
            }
        }

        /// <summary>
        /// Opens a modeless reports window with the "ALL" filter. The report menu items use
        /// PENDING, SUCCESS and FAILED instead.
        /// </summary>
        private void dataMaintenanceToolStripMenuItem_Click(object sender, EventArgs e)
        {
            new ReportsForm(_dbService, "ALL").Show();
        }

        /// <summary>
        /// One button toggles the server, and _isServerRunning decides the direction.
        /// </summary>
        private void btnStartStop_Click(object sender, EventArgs e)
        {
            if (!_isServerRunning) StartServer(); else StopServer();
        }

        /// <summary>
        /// Starts browser automation and then the API server using stored settings. On any
        /// exception the browser is closed again, a message box is shown and _isServerRunning stays
        /// false, so the UI still reads Stopped.
        /// </summary>
        private void StartServer()
        {
            try
            {
                // Get port from database, default to 1234
                var portStr = _dbService.GetSetting("ApiPort");
                // Missing, non-numeric or out-of-range ports fall back to 1234. For example,
                // "abc", "0" and "70000" all become 1234, while "8080" is used as is.
                if (!int.TryParse(portStr, out int port) || port < 1 || port > 65535)
                {
                    port = 1234;
                }

                // Get refresh interval from database, default to 30 seconds
                var refreshStr = _dbService.GetSetting("RefreshInterval");
                // A non-numeric value or anything below 1 becomes 30 seconds. For example, "0"
                // gives 30 and "45" gives 45.
                if (!int.TryParse(refreshStr, out int refreshInterval) || refreshInterval < 1)
                {
                    refreshInterval = 30;
                }

                // Browser automation starts before the API, so requests arriving on the port find
                // an initialized session.
                _automationService.InitializeBrowser(refreshInterval);
                _apiServer.Start(port);

                AddLog($"Server started on port {port}");
                _isServerRunning = true;
                btnStartStop.Text = "Stop Server";
                btnStartStop.BackColor = Color.Red;
                lblStatus.Text = $"Status: Running on Port {port}";
                lblStatus.ForeColor = Color.Green;
                UpdateApiEndpointLabel();
                // Polling begins only after a successful start; StopServer ends it.
                StartAuthenticationChecker();
                
                // Show QR code popup ONLY for Headless mode
                string currentMode = _dbService.GetSetting("AutomationMode");
                // The popup appears only in Headless mode, and a missing or empty AutomationMode
                // setting counts as Headless.
                if (string.IsNullOrEmpty(currentMode) || currentMode == "Headless")
                {
                    ShowQRCodePopup();
                }
                
                AddLog($"System started successfully on port {port}");
            }
            catch (Exception ex)
            {
                // Log to console so it shows up in overall logs
                Console.WriteLine($"SERVER_START_ERROR: {ex}");
                _automationService.Dispose();
                MessageBox.Show("Failed to start server: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Rebuilds the endpoint label with the same port fallback as StartServer, so the label
        /// matches the port a start would use. It is called at load, after start, and after the
        /// port dialog returns OK.
        /// </summary>
        private void UpdateApiEndpointLabel()
        {
            var portStr = _dbService.GetSetting("ApiPort");
            if (!int.TryParse(portStr, out int port) || port < 1 || port > 65535)
            {
                port = 1234;
            }
            
            lblApiEndpoint.Text = $"API: http://localhost:{port}/api/rcs/send (POST) | /api/rcs/check?mobile=XXX (GET)";
        }

        /// <summary>
        /// Tears down in reverse of StartServer. Polling and blinking stop first so no tick runs
        /// against the disposed automation service. Then the popup hides, the API stops, the
        /// automation service is disposed, and the device and connection buttons return to their
        /// not-connected look.
        /// </summary>
        private void StopServer()
        {
            try
            {
                StopAuthenticationChecker();
                StopStatusBlink();

                // Close QR code popup if open
                if (_qrCodeForm != null && _qrCodeForm.Visible)
                {
                    _qrCodeForm.Hide();
                }

                _apiServer.Stop();
                _automationService.Dispose();
                _isServerRunning = false;
                btnStartStop.Text = "Start Server";
                btnStartStop.BackColor = Color.Green;
                lblStatus.Text = "Status: Stopped";
                lblStatus.ForeColor = Color.Red;
                
                btnDeviceStatus.Text = "My Phone";
                btnDeviceStatus.BackColor = SystemColors.Control;
                btnDeviceStatus.ForeColor = Color.Black;
                
                // The text must be exactly "Not Connected", because CheckAuthenticationStatus
                // treats it as the disconnected state after the next start.
                btnConnectionStatus.Text = "Not Connected";
                btnConnectionStatus.ForeColor = Color.White;
                btnConnectionStatus.BackColor = Color.LightCoral;
                btnConnectionStatus.FlatAppearance.BorderColor = Color.Red;
                
                AddLog("System stopped");
            }
            catch (Exception ex) { MessageBox.Show("Failed to stop server: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error); }
        }

        private void AddLog(string message)
        {
            // Calls from other threads re-enter this method through Invoke, so the text box is
            // only touched on the UI thread.
            if (txtLogs.InvokeRequired) { txtLogs.Invoke(new Action(() => AddLog(message))); return; }
            txtLogs.AppendText(message + Environment.NewLine);

            // Automatically clear logs if they exceed 20KB to keep the UI responsive
            if (txtLogs.TextLength > 20000)
            {
                // Once the text passes 20,000 characters, it is cut to its last 10,000. For
                // example, at 20,050 characters the first 10,050 are dropped, so the box stays
                // between about 10,000 and 20,000 characters.
                var fullText = txtLogs.Text;
                txtLogs.Text = fullText.Substring(fullText.Length - 10000); // Keep last 10KB
            }

            // Moves the caret to the end and scrolls, so the newest line stays visible after both
            // appends and trims.
            txtLogs.SelectionStart = txtLogs.Text.Length;
            txtLogs.ScrollToCaret();
        }

        /// <summary>
        /// Requires a running server; otherwise it warns and returns.
        /// </summary>
        private void btnRefreshSession_Click(object sender, EventArgs e)
        {
            try
            {
                if (!_isServerRunning)
                {
                    MessageBox.Show("Please start the server first.", "Server Not Running", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                AddLog("Refreshing Google Messages session...");
                MessageBox.Show("Session refreshed. Check the browser window.", "Refresh", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex) { MessageBox.Show("Error refreshing session: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error); }
        }

        /// <summary>
        /// Requires a running server, then logs and shows scanning instructions. The pairing itself
        /// is picked up by the 5-second poller.
        /// </summary>
        private void btnAutoLogin_Click(object sender, EventArgs e)
        {
            if (!_isServerRunning)
            {
                MessageBox.Show("Please start the server first to initialize the browser.", "Server Not Running", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            AddLog("Opening Google Messages Web for authentication...");
            AddLog("Please scan the QR code with your mobile device to authenticate.");
            
            MessageBox.Show(
                "Please scan the QR code in the browser window with your mobile device.\n\n" +
                "Your session will be saved for future use.",
                "Google Messages Authentication",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information
            );
        }

        /// <summary>
        /// Stops a running server so the API port and browser are released before the window
        /// closes. The extra StopAuthenticationChecker call does nothing when the timer is already
        /// null.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (_isServerRunning) StopServer();
            StopAuthenticationChecker();
            base.OnFormClosing(e);
        }

        private void StartAuthenticationChecker()
        {
            _authCheckTimer = new System.Windows.Forms.Timer();
            // Every 5 seconds the tick awaits CheckAuthenticationStatus, which swallows its own
            // exceptions.
            _authCheckTimer.Interval = 5000; // Check every 5 seconds
            _authCheckTimer.Tick += async (s, e) => await CheckAuthenticationStatus();
            _authCheckTimer.Start();
            AddLog("Authentication status checker started");
        }

        private void StopAuthenticationChecker()
        {
            if (_authCheckTimer != null)
            {
                _authCheckTimer.Stop();
                _authCheckTimer.Dispose();
                _authCheckTimer = null;
            }
        }

        private void StartStatusBlink()
        {
            // This guard keeps repeated connects from creating more than one blink timer.
            if (_statusBlinkTimer == null)
            {
                _statusBlinkTimer = new System.Windows.Forms.Timer();
                _statusBlinkTimer.Interval = 500; // Blink every 500ms
                _statusBlinkTimer.Tick += (s, e) =>
                {
                    // Blinks only while the text reads "Connected". At other times the timer keeps
                    // ticking but leaves the color alone.
                    if (btnConnectionStatus.Text == "Connected")
                    {
                        // Each 500 ms tick flips between LimeGreen and Green, so one full blink
                        // cycle takes one second.
                        _blinkState = !_blinkState;
                        if (_blinkState)
                        {
                            btnConnectionStatus.BackColor = Color.LimeGreen;
                        }
                        else
                        {
                            btnConnectionStatus.BackColor = Color.Green;
                        }
                    }
                };
                _statusBlinkTimer.Start();
            }
        }

        /// <summary>
        /// Resets _blinkState so a later StartStatusBlink begins from the same phase. Does nothing
        /// when no blink is running.
        /// </summary>
        private void StopStatusBlink()
        {
            if (_statusBlinkTimer != null)
            {
                _statusBlinkTimer.Stop();
                _statusBlinkTimer.Dispose();
                _statusBlinkTimer = null;
                _blinkState = false;
            }
        }

        /// <summary>
        /// Polls the automation service and acts only on transitions, using
        /// btnConnectionStatus.Text as the stored state. Going from "Not Connected" to
        /// authenticated fills in the phone number, starts blinking and hides the popup. Going from
        /// any other text to unauthenticated resets the buttons, stops blinking and, in Headless
        /// mode, reopens the popup.
        /// </summary>
        private async Task CheckAuthenticationStatus()
        {
            try
            {
                bool isAuthenticated = await _automationService.CheckAuthenticationStatusAsync();
                
                if (isAuthenticated)
                {
                    // Only update if not already showing connected status
                    if (btnConnectionStatus.Text == "Not Connected")
                    {
                        // Get the authenticated phone number
                        string phoneNumber = await _automationService.GetAuthenticatedPhoneNumberAsync();
                        // The phone number is fetched only on the transition, not on every poll.
                        btnDeviceStatus.Text = phoneNumber;
                        btnDeviceStatus.BackColor = Color.LightGreen;
                        btnDeviceStatus.ForeColor = Color.DarkGreen;
                        
                        btnConnectionStatus.Text = "Connected";
                        btnConnectionStatus.ForeColor = Color.White;
                        btnConnectionStatus.BackColor = Color.Green;
                        btnConnectionStatus.FlatAppearance.BorderColor = Color.DarkGreen;
                        StartStatusBlink();
                        AddLog("Authentication successful! Google Messages is connected.");
                        
                        // Close QR code popup if open
                        if (_qrCodeForm != null && _qrCodeForm.Visible)
                        {
                            _qrCodeForm.Hide();
                            AddLog("QR code popup closed - authentication complete");
                        }
                    }
                }
                else
                {
                    // Only update if status changed from connected to disconnected
                    if (btnConnectionStatus.Text != "Not Connected")
                    {
                        // Runs once per loss of authentication. After the reset the text is "Not
                        // Connected", so later polls skip this branch.
                        btnDeviceStatus.Text = "My Phone";
                        btnDeviceStatus.BackColor = SystemColors.Control;
                        btnDeviceStatus.ForeColor = Color.Black;
                        
                        btnConnectionStatus.Text = "Not Connected";
                        btnConnectionStatus.ForeColor = Color.White;
                        btnConnectionStatus.BackColor = Color.LightCoral;
                        btnConnectionStatus.FlatAppearance.BorderColor = Color.Red;
                        StopStatusBlink();
                        AddLog("Authentication lost. Please scan QR code again.");
                        
                        // Show QR code popup ONLY for Headless mode
                        string currentMode = _dbService.GetSetting("AutomationMode");
                        if (string.IsNullOrEmpty(currentMode) || currentMode == "Headless")
                        {
                            ShowQRCodePopup();
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Silently handle errors - don't spam logs
            }
        }

        /// <summary>
        /// Creates the popup on first use and wires its refresh request to OnQRRefreshRequested. It
        /// shows the popup with a searching status only if hidden, so repeated calls never open
        /// duplicates.
        /// </summary>
        private void ShowQRCodePopup()
        {
            // Initialize form if it doesn't exist
            if (_qrCodeForm == null)
            {
                _qrCodeForm = new QRCodeForm();
                _qrCodeForm.RefreshRequested += async (s, e) => await OnQRRefreshRequested();
            }

            // Show the form if not visible
            if (!_qrCodeForm.Visible)
            {
                _qrCodeForm.SetStatus("Searching for QR code...", true);
                _qrCodeForm.Show();
                AddLog("QR code popup opened");
            }
        }

        /// <summary>
        /// Pairing-code images from the automation service are applied only while the popup is
        /// visible; when it is hidden they are dropped.
        /// </summary>
        private void OnQRCodeDetected(Image qrImage)
        {
            if (_qrCodeForm != null && _qrCodeForm.Visible)
            {
                _qrCodeForm.SetQRCodeImage(qrImage);
            }
        }

        /// <summary>
        /// Expiry notices, like new images, only change the popup while it is visible.
        /// </summary>
        private void OnQRCodeExpired()
        {
            if (_qrCodeForm != null && _qrCodeForm.Visible)
            {
                _qrCodeForm.SetStatus("QR code expired. Refreshing...", true);
            }
        }

        /// <summary>
        /// Triggered by the popup's refresh request. It updates the status text before awaiting the
        /// automation service's refresh.
        /// </summary>
        private async Task OnQRRefreshRequested()
        {
            AddLog("Refreshing QR code...");
            if (_qrCodeForm != null)
            {
                _qrCodeForm.SetStatus("Refreshing QR code...", true);
            }
            await _automationService.RefreshQRCodeAsync();
        }

        /// <summary>
        /// The mode settings dialog opens only after the password prompt returns OK.
        /// </summary>
        private void softwareModeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (var passForm = new PasswordPromptForm())
            {
                if (passForm.ShowDialog() == DialogResult.OK)
                {
                    new SoftwareModeForm(_dbService).ShowDialog();
                }
            }
        }

        /// <summary>
        /// Only an OK result refreshes the endpoint label, so a cancelled dialog leaves the shown
        /// port unchanged.
        /// </summary>
        private void portSettingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (new PortSettingsForm(_dbService).ShowDialog() == DialogResult.OK)
            {
                UpdateApiEndpointLabel();
            }
        }

        private void refreshSettingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            new RefreshSettingsForm(_dbService).ShowDialog();
        }

        private void messageSpeedToolStripMenuItem_Click(object sender, EventArgs e)
        {
            new MessageSpeedForm(_dbService).ShowDialog();
        }

        private void pendingReportsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            new ReportsForm(_dbService, "PENDING").Show();
        }

        private void successReportsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            new ReportsForm(_dbService, "SUCCESS").Show();
        }

        private void failureReportsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            new ReportsForm(_dbService, "FAILED").Show();
        }

        private void topExitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Application.Exit();
        }

        private void timeoutSettingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            new TimeoutSettingsForm(_dbService).ShowDialog();
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Application.Exit();
        }
        
        /// <summary>
        /// On successful registration, removes every overlay panel and re-enables the controls
        /// CheckLicenseStatus disabled. It then reruns CheckLicenseStatus to swap the Register and
        /// Registered menu items.
        /// </summary>
        private void registerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (var registerForm = new RegisterForm(_dbService))
            {
                if (registerForm.ShowDialog() == DialogResult.OK)
                {
                    // Unlock UI
                    foreach (var c in this.Controls.OfType<Panel>().Where(p => p.BackColor == Color.FromArgb(200, Color.White)).ToList())
                    {
                        // Overlays are matched by BackColor. ToList copies the matches first, so
                        // removing them from Controls does not disturb the enumeration.
                        this.Controls.Remove(c);
                        c.Dispose();
                    }
                    btnStartStop.Enabled = true;
                    btnCompose.Enabled = true;
                    softwareModeToolStripMenuItem.Enabled = true;
                    CheckLicenseStatus();
                }
            }
        }

        private void apiDocsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            new ApiDocsForm().Show();
        }

        private void apiSettingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            new ApiSettingsForm().ShowDialog();
        }

        private void proxySettingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            new ProxySettingsForm().ShowDialog();
        }

        /// <summary>
        /// Opens a chat link with a preset, URL-escaped help message in the default handler. Launch
        /// failures show an error box.
        /// </summary>
        private void btnWhatsApp_Click(object sender, EventArgs e)
        {
            try
            {
                var message = "Hello we need Help about RCS Message Software";
                var url = $"https://wa.me/919000000001?text={Uri.EscapeDataString(message)}";
                Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });
            }
            catch (Exception ex) { MessageBox.Show($"Could not open WhatsApp: {ex.Message}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error); }
        }

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            MessageBox.Show("RCS Message System\nVersion 1.0\n\nDeveloped by Example Vendor\nHelpline: +91-9000000001", "About", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void historyRefreshTimer_Tick(object sender, EventArgs e)
        {
            LoadHistory();
        }

        /// <summary>
        /// Loads the 30 most recent logs. Read failures are ignored and the grid keeps its previous
        /// rows.
        /// </summary>
        private void LoadHistory()
        {
            try
            {
                var logs = _dbService.GetRecentLogs(30);
                UpdateHistoryGrid(logs);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Marshals to the UI thread and creates the six columns on the first call. It then either
        /// patches Status cells in place or rebuilds every row.
        /// </summary>
        private void UpdateHistoryGrid(List<TransferLog> logs)
        {
            if (dgvHistory.InvokeRequired)
            {
                dgvHistory.Invoke(new Action(() => UpdateHistoryGrid(logs)));
                return;
            }

            // Columns are added only once. Later calls rely on these names, "Status" in
            // particular, for cell lookup.
            if (dgvHistory.Columns.Count == 0)
            {
                dgvHistory.Columns.Add("Time", "Date/Time");
                dgvHistory.Columns.Add("Mobile", "Mobile");
                dgvHistory.Columns.Add("Message", "Message");
                dgvHistory.Columns.Add("Type", "Type");
                dgvHistory.Columns.Add("Status", "Status");
                dgvHistory.Columns.Add("Response", "Details");

                dgvHistory.Columns["Time"].Width = 140;
                dgvHistory.Columns["Mobile"].Width = 100;
                dgvHistory.Columns["Message"].Width = 200;
                dgvHistory.Columns["Type"].Width = 60;
                dgvHistory.Columns["Status"].Width = 70;
                dgvHistory.Columns["Response"].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            }

            // Optimization: If row count same, just update cells to avoid flicker
            if (dgvHistory.Rows.Count == logs.Count)
            {
                // Same-count path: each row is checked for the log it holds (its Tag) and its
                // Status. For example, with 30 rows before and after, one row going from PENDING
                // to SUCCESS updates that cell's text and color.
                bool changed = false;
                for (int i = 0; i < logs.Count; i++)
                {
                    var row = dgvHistory.Rows[i];
                    // A newer log moves every row down, so a row holding another log forces the
                    // rebuild even when the statuses line up.
                    if (!Equals(row.Tag, logs[i].LogId)) changed = true;
                    if (row.Cells["Status"].Value?.ToString() != logs[i].Status)
                    {
                        changed = true;
                        row.Cells["Status"].Value = logs[i].Status;
                        if (logs[i].Status == "SUCCESS") row.Cells["Status"].Style.ForeColor = Color.Green;
                        else if (logs[i].Status == "FAILED") row.Cells["Status"].Style.ForeColor = Color.Red;
                        else row.Cells["Status"].Style.ForeColor = Color.Orange;
                    }
                }
                // Returns only when no row changed. When one did, control falls through to the
                // full rebuild below.
                if (!changed) return;
            }

            dgvHistory.SuspendLayout();
            // The scroll position is captured before Clear and restored afterward if that row
            // still exists, so a periodic reload does not jump the view to the top.
            int scrollIndex = dgvHistory.FirstDisplayedScrollingRowIndex;
            dgvHistory.Rows.Clear();

            foreach (var log in logs)
            {
                // Rows.Add returns the new row's index, which is used to color its Status cell.
                var rowIdx = dgvHistory.Rows.Add(
                    log.Timestamp.ToString("dd-MM-yyyy HH:mm:ss"),
                    log.Mobile,
                    log.Message,
                    log.Type,
                    log.Status,
                    log.Response
                );
                dgvHistory.Rows[rowIdx].Tag = log.LogId;
                
                // SUCCESS is green, FAILED is red, and any other status, including PENDING or
                // null, is orange. The in-place path above uses the same mapping.
                if (log.Status == "SUCCESS")
                    dgvHistory.Rows[rowIdx].Cells["Status"].Style.ForeColor = Color.Green;
                else if (log.Status == "FAILED")
                    dgvHistory.Rows[rowIdx].Cells["Status"].Style.ForeColor = Color.Red;
                else
                    dgvHistory.Rows[rowIdx].Cells["Status"].Style.ForeColor = Color.Orange;
            }

            if (scrollIndex >= 0 && scrollIndex < dgvHistory.Rows.Count)
            {
                dgvHistory.FirstDisplayedScrollingRowIndex = scrollIndex;
            }
            dgvHistory.ResumeLayout();
        }

        private void btnCompose_Click(object sender, EventArgs e)
        {
            using (var composeForm = new ComposeForm(_automationService, _dbService))
            {
                composeForm.ShowDialog();
            }
        }

        /// <summary>
        /// Builds every control in code: positions, fonts, colors, the menu hierarchy and event
        /// wiring. The data maintenance item is created last and appended to the Edit menu. The
        /// menu strip is added last and brought to front so it draws above the other controls.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnStartStop = new Button();
            this.lblStatus = new Label();
            this.txtLogs = new TextBox();
            this.lblTitle = new Label();
            this.lblApiEndpoint = new Label();
            this.lblHelpline = new Label();
            this.lblEmail = new Label();
            this.lblWebsite = new Label();
            this.btnWhatsApp = new Button();
            this.btnCompose = new Button();
            this.grpAuthentication = new GroupBox();
            this.lblDevice = new Label();
            this.btnDeviceStatus = new Button();
            this.lblConnection = new Label();
            this.btnConnectionStatus = new Button();
            this.btnRefreshSession = new Button();
            this.btnAutoLogin = new Button();
            this.dgvHistory = new DataGridView();
            this.historyRefreshTimer = new System.Windows.Forms.Timer();
            this.menuStrip1 = new MenuStrip();
            this.fileToolStripMenuItem = new ToolStripMenuItem();
            this.editToolStripMenuItem = new ToolStripMenuItem();
            this.proxyToolStripMenuItem = new ToolStripMenuItem();
            this.apiSettingToolStripMenuItem = new ToolStripMenuItem();
            this.portSettingToolStripMenuItem = new ToolStripMenuItem();
            this.messageSpeedToolStripMenuItem = new ToolStripMenuItem();
            this.refreshSettingToolStripMenuItem = new ToolStripMenuItem();
            this.proxySettingToolStripMenuItem = new ToolStripMenuItem();
            this.softwareModeToolStripMenuItem = new ToolStripMenuItem();
            this.timeoutSettingToolStripMenuItem = new ToolStripMenuItem();
            this.exitToolStripMenuItem = new ToolStripMenuItem();
            this.registerToolStripMenuItem = new ToolStripMenuItem();
            this.registeredToolStripMenuItem = new ToolStripMenuItem();
            this.apiDocsToolStripMenuItem = new ToolStripMenuItem();
            this.aboutToolStripMenuItem = new ToolStripMenuItem();
            this.topExitToolStripMenuItem = new ToolStripMenuItem();
            this.rcsReportsToolStripMenuItem = new ToolStripMenuItem();
            this.pendingReportsToolStripMenuItem = new ToolStripMenuItem();
            this.successReportsToolStripMenuItem = new ToolStripMenuItem();
            this.failureReportsToolStripMenuItem = new ToolStripMenuItem();
            this.menuStrip1.SuspendLayout();
            this.grpAuthentication.SuspendLayout();
            this.SuspendLayout();

            // lblTitle
            this.lblTitle.AutoSize = true;
            this.lblTitle.Font = new Font("Segoe UI", 16F, FontStyle.Bold);
            this.lblTitle.Location = new Point(12, 60);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new Size(400, 30);
            this.lblTitle.Text = "RCS Message System";

            // lblStatus
            this.lblStatus.AutoSize = true;
            this.lblStatus.Font = new Font("Segoe UI", 12F);
            this.lblStatus.ForeColor = Color.Red;
            this.lblStatus.Location = new Point(12, 100);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new Size(120, 21);
            this.lblStatus.Text = "Status: Stopped";

            // lblApiEndpoint
            this.lblApiEndpoint.AutoSize = true;
            this.lblApiEndpoint.Font = new Font("Segoe UI", 9F);
            this.lblApiEndpoint.Location = new Point(12, 130);
            this.lblApiEndpoint.Name = "lblApiEndpoint";
            this.lblApiEndpoint.Size = new Size(700, 19);
            this.lblApiEndpoint.Text = "API: http://localhost:1234/api/rcs/send (POST) | /api/rcs/check?mobile=XXX (GET)";

            // btnStartStop
            this.btnStartStop.BackColor = Color.Green;
            this.btnStartStop.Font = new Font("Segoe UI", 12F, FontStyle.Bold);
            this.btnStartStop.ForeColor = Color.White;
            this.btnStartStop.Location = new Point(12, 160);
            this.btnStartStop.Name = "btnStartStop";
            this.btnStartStop.Size = new Size(150, 40);
            this.btnStartStop.Text = "Start Server";
            this.btnStartStop.UseVisualStyleBackColor = false;
            this.btnStartStop.Click += new EventHandler(this.btnStartStop_Click);

            // grpAuthentication
            this.grpAuthentication.Controls.Add(this.btnAutoLogin);
            this.grpAuthentication.Controls.Add(this.btnRefreshSession);
            this.grpAuthentication.Controls.Add(this.btnConnectionStatus);
            this.grpAuthentication.Controls.Add(this.lblConnection);
            this.grpAuthentication.Controls.Add(this.btnDeviceStatus);
            this.grpAuthentication.Controls.Add(this.lblDevice);
            this.grpAuthentication.Font = new Font("Segoe UI", 10F, FontStyle.Bold);
            this.grpAuthentication.Location = new Point(180, 160);
            this.grpAuthentication.Name = "grpAuthentication";
            this.grpAuthentication.Size = new Size(640, 60);
            this.grpAuthentication.TabIndex = 6;
            this.grpAuthentication.TabStop = false;
            this.grpAuthentication.Text = "Google Messages Authentication (Scan QR Code)";

            // lblDevice
            this.lblDevice.AutoSize = true;
            this.lblDevice.Font = new Font("Segoe UI", 9F);
            this.lblDevice.Location = new Point(15, 25);
            this.lblDevice.Name = "lblDevice";
            this.lblDevice.Size = new Size(47, 15);
            this.lblDevice.Text = "Device:";

            // btnDeviceStatus
            this.btnDeviceStatus.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            this.btnDeviceStatus.Location = new Point(90, 20);
            this.btnDeviceStatus.Name = "btnDeviceStatus";
            this.btnDeviceStatus.Size = new Size(150, 27);
            this.btnDeviceStatus.Text = "My Phone";
            this.btnDeviceStatus.BackColor = SystemColors.Control;
            this.btnDeviceStatus.ForeColor = Color.Black;
            this.btnDeviceStatus.FlatStyle = FlatStyle.Flat;
            this.btnDeviceStatus.FlatAppearance.BorderColor = Color.Gray;
            this.btnDeviceStatus.Enabled = false;
            this.btnDeviceStatus.TabStop = false;

            // lblConnection
            this.lblConnection.AutoSize = true;
            this.lblConnection.Font = new Font("Segoe UI", 9F);
            this.lblConnection.Location = new Point(260, 25);
            this.lblConnection.Name = "lblConnection";
            this.lblConnection.Size = new Size(60, 15);
            this.lblConnection.Text = "Status:";

            // btnConnectionStatus
            this.btnConnectionStatus.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            this.btnConnectionStatus.Location = new Point(325, 20);
            this.btnConnectionStatus.Name = "btnConnectionStatus";
            this.btnConnectionStatus.Size = new Size(150, 27);
            this.btnConnectionStatus.Text = "Not Connected";
            this.btnConnectionStatus.BackColor = Color.LightCoral;
            this.btnConnectionStatus.ForeColor = Color.White;
            this.btnConnectionStatus.FlatStyle = FlatStyle.Flat;
            this.btnConnectionStatus.FlatAppearance.BorderColor = Color.Red;
            this.btnConnectionStatus.Enabled = false;
            this.btnConnectionStatus.TabStop = false;

            // btnRefreshSession
            this.btnRefreshSession.BackColor = Color.Gray;
            this.btnRefreshSession.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            this.btnRefreshSession.ForeColor = Color.White;
            this.btnRefreshSession.Location = new Point(490, 20);
            this.btnRefreshSession.Name = "btnRefreshSession";
            this.btnRefreshSession.Size = new Size(70, 27);
            this.btnRefreshSession.Text = "Refresh";
            this.btnRefreshSession.UseVisualStyleBackColor = false;
            this.btnRefreshSession.Click += new EventHandler(btnRefreshSession_Click);

            // btnAutoLogin
            this.btnAutoLogin.BackColor = Color.Blue;
            this.btnAutoLogin.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            this.btnAutoLogin.ForeColor = Color.White;
            this.btnAutoLogin.Location = new Point(570, 20);
            this.btnAutoLogin.Name = "btnAutoLogin";
            this.btnAutoLogin.Size = new Size(60, 27);
            this.btnAutoLogin.Text = "Auth";
            this.btnAutoLogin.UseVisualStyleBackColor = false;
            this.btnAutoLogin.Click += new EventHandler(btnAutoLogin_Click);

            // dgvHistory
            this.dgvHistory.AllowUserToAddRows = false;
            this.dgvHistory.AllowUserToDeleteRows = false;
            this.dgvHistory.BackgroundColor = Color.White;
            this.dgvHistory.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvHistory.Location = new Point(880, 60);
            this.dgvHistory.Name = "dgvHistory";
            this.dgvHistory.ReadOnly = true;
            this.dgvHistory.RowHeadersVisible = false;
            this.dgvHistory.Size = new Size(600, 588);
            this.dgvHistory.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Bottom | AnchorStyles.Right;
            this.dgvHistory.TabIndex = 10;

            // historyRefreshTimer
            this.historyRefreshTimer.Interval = 10000;
            this.historyRefreshTimer.Tick += new EventHandler(this.historyRefreshTimer_Tick);

            // txtLogs
            this.txtLogs.Font = new Font("Consolas", 9F);
            this.txtLogs.Location = new Point(12, 240);
            this.txtLogs.Multiline = true;
            this.txtLogs.Name = "txtLogs";
            this.txtLogs.ReadOnly = true;
            this.txtLogs.ScrollBars = ScrollBars.Vertical;
            this.txtLogs.Size = new Size(850, 408);
            this.txtLogs.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Bottom;
            this.txtLogs.BackColor = Color.Black;
            this.txtLogs.ForeColor = Color.Lime;

            // lblHelpline
            this.lblHelpline.AutoSize = true;
            this.lblHelpline.Font = new Font("Segoe UI", 10F, FontStyle.Bold);
            this.lblHelpline.Location = new Point(12, 670);
            this.lblHelpline.Name = "lblHelpline";
            this.lblHelpline.Size = new Size(300, 20);
            this.lblHelpline.Text = "Helpline: +91-9000000001 && +91-9000000002";
            this.lblHelpline.Anchor = AnchorStyles.Left | AnchorStyles.Bottom;
            this.lblHelpline.ForeColor = Color.Black;

            // lblEmail
            this.lblEmail.AutoSize = true;
            this.lblEmail.Font = new Font("Segoe UI", 10F, FontStyle.Bold);
            this.lblEmail.Location = new Point(350, 670);
            this.lblEmail.Name = "lblEmail";
            this.lblEmail.Size = new Size(200, 20);
            this.lblEmail.Text = "Email: care@vendor.example";
            this.lblEmail.Anchor = AnchorStyles.Left | AnchorStyles.Bottom;
            this.lblEmail.ForeColor = Color.Blue;

            // lblWebsite
            this.lblWebsite.AutoSize = true;
            this.lblWebsite.Font = new Font("Segoe UI", 10F, FontStyle.Bold);
            this.lblWebsite.Location = new Point(580, 670);
            this.lblWebsite.Name = "lblWebsite";
            this.lblWebsite.Size = new Size(200, 20);
            this.lblWebsite.Text = "Website: www.vendor.example";
            this.lblWebsite.Anchor = AnchorStyles.Left | AnchorStyles.Bottom;
            this.lblWebsite.ForeColor = Color.Blue;

            // btnWhatsApp
            this.btnWhatsApp.BackColor = Color.FromArgb(37, 211, 102);
            this.btnWhatsApp.Font = new Font("Segoe UI", 10F, FontStyle.Bold);
            this.btnWhatsApp.ForeColor = Color.White;
            this.btnWhatsApp.Location = new Point(12, 700);
            this.btnWhatsApp.Name = "btnWhatsApp";
            this.btnWhatsApp.Size = new Size(200, 35);
            this.btnWhatsApp.Text = "WhatsApp Support";
            this.btnWhatsApp.Anchor = AnchorStyles.Left | AnchorStyles.Bottom;
            this.btnWhatsApp.UseVisualStyleBackColor = false;
            this.btnWhatsApp.Click += new EventHandler(this.btnWhatsApp_Click);

            // btnCompose
            this.btnCompose.BackColor = Color.Navy;
            this.btnCompose.Font = new Font("Segoe UI", 14F, FontStyle.Bold);
            this.btnCompose.ForeColor = Color.White;
            this.btnCompose.Location = new Point(880, 660);
            this.btnCompose.Name = "btnCompose";
            this.btnCompose.Size = new Size(600, 75);
            this.btnCompose.Text = " ✏️ COMPOSE NEW MESSAGE";
            this.btnCompose.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.btnCompose.UseVisualStyleBackColor = false;
            this.btnCompose.Click += new EventHandler(this.btnCompose_Click);

            // menuStrip1
            this.menuStrip1.Items.AddRange(new ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.editToolStripMenuItem,
            this.proxyToolStripMenuItem,
            this.registerToolStripMenuItem,
            this.registeredToolStripMenuItem,
            this.rcsReportsToolStripMenuItem,
            this.apiDocsToolStripMenuItem,
            this.aboutToolStripMenuItem,
            this.topExitToolStripMenuItem});
            this.menuStrip1.Location = new Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new Size(900, 24);
            this.menuStrip1.TabIndex = 8;
            this.menuStrip1.Text = "menuStrip1";
            this.menuStrip1.Dock = DockStyle.Top;
            this.menuStrip1.Visible = true;
            this.menuStrip1.BackColor = SystemColors.MenuBar;

            // fileToolStripMenuItem
            this.fileToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { this.exitToolStripMenuItem });
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new Size(37, 20);
            this.fileToolStripMenuItem.Text = "File";

            // editToolStripMenuItem
            this.editToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { 
                this.apiSettingToolStripMenuItem, 
                this.portSettingToolStripMenuItem, 
                this.messageSpeedToolStripMenuItem,
                this.refreshSettingToolStripMenuItem,
                this.softwareModeToolStripMenuItem, 
                this.timeoutSettingToolStripMenuItem 
            });
            this.editToolStripMenuItem.Name = "editToolStripMenuItem";
            this.editToolStripMenuItem.Size = new Size(39, 20);
            this.editToolStripMenuItem.Text = "Edit";

            // proxyToolStripMenuItem
            this.proxyToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { this.proxySettingToolStripMenuItem });
            this.proxyToolStripMenuItem.Name = "proxyToolStripMenuItem";
            this.proxyToolStripMenuItem.Size = new Size(50, 20);
            this.proxyToolStripMenuItem.Text = "Proxy";

            // apiSettingToolStripMenuItem
            this.apiSettingToolStripMenuItem.Name = "apiSettingToolStripMenuItem";
            this.apiSettingToolStripMenuItem.Size = new Size(180, 22);
            this.apiSettingToolStripMenuItem.Text = "API Setting";
            this.apiSettingToolStripMenuItem.Click += new EventHandler(this.apiSettingToolStripMenuItem_Click);

            // portSettingToolStripMenuItem
            this.portSettingToolStripMenuItem.Name = "portSettingToolStripMenuItem";
            this.portSettingToolStripMenuItem.Size = new Size(180, 22);
            this.portSettingToolStripMenuItem.Text = "Port Setting";
            this.portSettingToolStripMenuItem.Click += new EventHandler(this.portSettingToolStripMenuItem_Click);

            // messageSpeedToolStripMenuItem
            this.messageSpeedToolStripMenuItem.Name = "messageSpeedToolStripMenuItem";
            this.messageSpeedToolStripMenuItem.Size = new Size(180, 22);
            this.messageSpeedToolStripMenuItem.Text = "Message Speed (Delay)";
            this.messageSpeedToolStripMenuItem.Click += new EventHandler(this.messageSpeedToolStripMenuItem_Click);

            // refreshSettingToolStripMenuItem
            this.refreshSettingToolStripMenuItem.Name = "refreshSettingToolStripMenuItem";
            this.refreshSettingToolStripMenuItem.Size = new Size(180, 22);
            this.refreshSettingToolStripMenuItem.Text = "Refresh Setting";
            this.refreshSettingToolStripMenuItem.Click += new EventHandler(this.refreshSettingToolStripMenuItem_Click);

            // proxySettingToolStripMenuItem
            this.proxySettingToolStripMenuItem.Name = "proxySettingToolStripMenuItem";
            this.proxySettingToolStripMenuItem.Size = new Size(180, 22);
            this.proxySettingToolStripMenuItem.Text = "Proxy Setting";
            this.proxySettingToolStripMenuItem.Click += new EventHandler(this.proxySettingToolStripMenuItem_Click);

            // softwareModeToolStripMenuItem
            this.softwareModeToolStripMenuItem.Name = "softwareModeToolStripMenuItem";
            this.softwareModeToolStripMenuItem.Size = new Size(180, 22);
            this.softwareModeToolStripMenuItem.Text = "Software Mode";
            this.softwareModeToolStripMenuItem.Click += new EventHandler(this.softwareModeToolStripMenuItem_Click);

            // timeoutSettingToolStripMenuItem
            this.timeoutSettingToolStripMenuItem.Name = "timeoutSettingToolStripMenuItem";
            this.timeoutSettingToolStripMenuItem.Size = new Size(180, 22);
            this.timeoutSettingToolStripMenuItem.Text = "Timeout Setting";
            this.timeoutSettingToolStripMenuItem.Click += new EventHandler(this.timeoutSettingToolStripMenuItem_Click);

            // exitToolStripMenuItem
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new Size(180, 22);
            this.exitToolStripMenuItem.Text = "Exit";
            this.exitToolStripMenuItem.Click += new EventHandler(this.exitToolStripMenuItem_Click);

            // registerToolStripMenuItem
            this.registerToolStripMenuItem.Name = "registerToolStripMenuItem";
            this.registerToolStripMenuItem.Size = new Size(61, 20);
            this.registerToolStripMenuItem.Text = "Register";
            this.registerToolStripMenuItem.Click += new EventHandler(this.registerToolStripMenuItem_Click);

            // registeredToolStripMenuItem
            this.registeredToolStripMenuItem.Name = "registeredToolStripMenuItem";
            this.registeredToolStripMenuItem.Size = new Size(80, 20);
            this.registeredToolStripMenuItem.Text = "Registered ✅";
            this.registeredToolStripMenuItem.Visible = false;
            this.registeredToolStripMenuItem.ForeColor = Color.Green;
            this.registeredToolStripMenuItem.Enabled = false;

            // apiDocsToolStripMenuItem
            this.apiDocsToolStripMenuItem.Name = "apiDocsToolStripMenuItem";
            this.apiDocsToolStripMenuItem.Size = new Size(101, 20);
            this.apiDocsToolStripMenuItem.Text = "API Documents";
            this.apiDocsToolStripMenuItem.Click += new EventHandler(this.apiDocsToolStripMenuItem_Click);

            // aboutToolStripMenuItem
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Size = new Size(52, 20);
            this.aboutToolStripMenuItem.Text = "About";
            this.aboutToolStripMenuItem.Click += new EventHandler(this.aboutToolStripMenuItem_Click);

            // topExitToolStripMenuItem
            this.topExitToolStripMenuItem.Size = new Size(38, 20);
            this.topExitToolStripMenuItem.Text = "Exit";
            this.topExitToolStripMenuItem.Click += new EventHandler(this.topExitToolStripMenuItem_Click);

            // rcsReportsToolStripMenuItem
            this.rcsReportsToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            this.pendingReportsToolStripMenuItem,
            this.successReportsToolStripMenuItem,
            this.failureReportsToolStripMenuItem});
            this.rcsReportsToolStripMenuItem.Name = "rcsReportsToolStripMenuItem";
            this.rcsReportsToolStripMenuItem.Size = new Size(82, 20);
            this.rcsReportsToolStripMenuItem.Text = "RCS Reports";

            // pendingReportsToolStripMenuItem
            this.pendingReportsToolStripMenuItem.Name = "pendingReportsToolStripMenuItem";
            this.pendingReportsToolStripMenuItem.Size = new Size(180, 22);
            this.pendingReportsToolStripMenuItem.Text = "Pending Reports";
            this.pendingReportsToolStripMenuItem.Click += new EventHandler(this.pendingReportsToolStripMenuItem_Click);

            // successReportsToolStripMenuItem
            this.successReportsToolStripMenuItem.Name = "successReportsToolStripMenuItem";
            this.successReportsToolStripMenuItem.Size = new Size(180, 22);
            this.successReportsToolStripMenuItem.Text = "Success Reports";
            this.successReportsToolStripMenuItem.Click += new EventHandler(this.successReportsToolStripMenuItem_Click);

            // failureReportsToolStripMenuItem
            this.failureReportsToolStripMenuItem.Name = "failureReportsToolStripMenuItem";
            this.failureReportsToolStripMenuItem.Size = new Size(180, 22);
            this.failureReportsToolStripMenuItem.Text = "Failure Reports";
            this.failureReportsToolStripMenuItem.Click += new EventHandler(this.failureReportsToolStripMenuItem_Click);

            // Data Maintenance
            this.dataMaintenanceToolStripMenuItem = new ToolStripMenuItem();
            this.dataMaintenanceToolStripMenuItem.Name = "dataMaintenanceToolStripMenuItem";
            this.dataMaintenanceToolStripMenuItem.Size = new Size(180, 22);
            this.dataMaintenanceToolStripMenuItem.Text = "Data Maintenance (Backup/Clear)";
            this.dataMaintenanceToolStripMenuItem.Click += new EventHandler(this.dataMaintenanceToolStripMenuItem_Click);
            this.editToolStripMenuItem.DropDownItems.Add(this.dataMaintenanceToolStripMenuItem);

            this.AutoScaleDimensions = new SizeF(7F, 15F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(1500, 750);
            this.Controls.Add(this.grpAuthentication);
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.lblApiEndpoint);
            this.Controls.Add(this.btnStartStop);
            this.Controls.Add(this.txtLogs);
            this.Controls.Add(this.btnWhatsApp);
            this.Controls.Add(this.lblWebsite);
            this.Controls.Add(this.lblEmail);
            this.Controls.Add(this.lblHelpline);
            this.Controls.Add(this.dgvHistory);
            this.Controls.Add(this.btnCompose);
            this.Controls.Add(this.menuStrip1);
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "Form1";
            this.Text = "RCS Message | Example Vendor Helpline: +91-9000000001";
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.grpAuthentication.ResumeLayout(false);
            this.grpAuthentication.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
            this.menuStrip1.BringToFront();
        }
    }
}
