using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using Lorvara.Devices;
using Microsoft.AspNetCore.Components.WebView.WindowsForms;
using Microsoft.Extensions.DependencyInjection;
using Timer = System.Windows.Forms.Timer;

namespace DorteNex.Driver.UserPopup
{
    /// <summary>
    /// The tray program's window: hosts the pages, keeps the logout and hide timers, watches the
    /// card reader and reports cards read. Every member may be called from any thread.
    /// </summary>
    public class MainForm : Form
    {
        private const int WM_DEVICECHANGE = 0x0219;
        private const int READER_POLL_MS = 300;
        private static readonly string READER_ENUMERATOR = @"HID\VID_" + Program.READER_VID;

        public static MainForm Instance { get; private set; }

        /// <summary>
        /// The form's resources, among them the icon "$this.Icon" that the tray icon shows too.
        /// </summary>
        public static ResourceManager ResourceManager { get; } = new ResourceManager(typeof(MainForm));

        /// <summary>
        /// Raised after a HID device came or went, once the reader state is updated.
        /// </summary>
        public static event Action DeviceArriveRemove;

        /// <summary>
        /// Raised with the data of each card the configured reader reads.
        /// </summary>
        public static event Action<string> ReadCard;

        private readonly Timer mLogoutTimer = new Timer { Interval = 1000 };
        private readonly Timer mHideTimer = new Timer { Interval = 1000 };
        private readonly object mReaderLock = new object();
        private readonly CancellationTokenSource mStop = new CancellationTokenSource();
        private UsbRfidReader mReader;
        private UsbRfidReader mLastDevice;
        private int mNumReaders;
        private bool mShutdownPending;
        private bool mExit;

        public MainForm()
        {
            Instance = this;
            Text = Helper.AppName;
            Icon = (Icon)ResourceManager.GetObject("$this.Icon");
            ClientSize = new Size(420, 640);
            StartPosition = FormStartPosition.CenterScreen;
            TopMost = Helper.Config?.topmost ?? false;

            var services = new ServiceCollection();
            services.AddWindowsFormsBlazorWebView();
            var webView = new BlazorWebView { Dock = DockStyle.Fill, HostPage = @"wwwroot\index.html", Services = services.BuildServiceProvider() };
            webView.BlazorWebViewInitializing += (s, e) => e.UserDataFolder = Helper.BlazorUserPath;
            webView.RootComponents.Add<App>("#app");
            Controls.Add(webView);

            var menu = new MenuStrip { Dock = DockStyle.Top };
            menu.Items.Add(new ToolStripMenuItem("Exit", null, (s, e) => ExitApplication()));
            Controls.Add(menu);
            MainMenuStrip = menu;

            Activated += (s, e) => IsActivated = true;
            Deactivate += (s, e) => IsActivated = false;
            mLogoutTimer.Tick += LogoutTimerTick;
            mHideTimer.Tick += HideTimerTick;

            EnsureReaderState();
            new Thread(PollReader) { IsBackground = true, Name = "Card reader" }.Start();
            Task.Run(CheckForUpdate);
        }

        public bool IsActivated { get; private set; }

        public bool ReaderExists { get { lock (mReaderLock) return mReader != null; } }

        public int NumReaders { get { lock (mReaderLock) return mNumReaders; } }

        public bool HasLastDevice { get { lock (mReaderLock) return mLastDevice != null; } }

        private void OnUi(Action action)
        {
            if (IsDisposed)
                return;
            if (InvokeRequired)
                BeginInvoke(action);
            else
                action();
        }

        /// <summary>
        /// Creates the window handle, so that calls from other threads can be marshalled before
        /// the window is first shown.
        /// </summary>
        public void EnsureHandle()
        {
            _ = Handle;
        }

        /// <summary>
        /// Brings the window to the user, restarts the hide timer and leaves the empty page.
        /// </summary>
        public void NotifyWindowsUser()
        {
            OnUi(() =>
            {
                Show();
                if (WindowState == FormWindowState.Minimized)
                    WindowState = FormWindowState.Normal;
                Activate();
                BringToFront();
                SetHideTimer(false);
                LoginState.EnsureHideTimer();
                if (App.Navigation?.Uri.EndsWith("/none", StringComparison.OrdinalIgnoreCase) == true)
                    App.Navigation.NavigateTo("/");
            });
        }

        public void SignalPageRefresh(bool newItem)
        {
            if (newItem)
                Pages.Index.NewItem = true;
            Pages.Index.OnUpdateState();
        }

        /// <summary>
        /// Checks off the UI thread whether the uploaded jobs still exist on the server.
        /// </summary>
        public void SignalJobsCheck()
        {
            Task.Run(() => PrintJobManager.CheckJobs(PrintJobManager.GetJobs()));
        }

        /// <summary>
        /// Ends the program once a shutdown that waited for the uploads may go on.
        /// </summary>
        public void CheckShutdownState()
        {
            if (mShutdownPending && PrintJobManager.CanShutdown())
                OnUi(ExitApplication);
        }

        public void SetTimoutTimer(bool on)
        {
            OnUi(() => mLogoutTimer.Enabled = on);
        }

        public void SetHideTimer(bool on)
        {
            OnUi(() => mHideTimer.Enabled = on);
        }

        public void EnsureTimerOff()
        {
            SetTimoutTimer(false);
        }

        private void LogoutTimerTick(object sender, EventArgs e)
        {
            Shared.TimerInfo.OnUpdateState();
            if (DateTime.Now >= LoginState.GetTimerExpiry())
                LoginState.Logout(false);
        }

        private void HideTimerTick(object sender, EventArgs e)
        {
            if (IsActivated || DateTime.Now < LoginState.GetHideTiming())
                return;
            mHideTimer.Enabled = false;
            Hide();
            App.Navigation?.NavigateTo("/none");
        }

        /// <summary>
        /// Finds the readers: one of product 0001 with the configuration name and CRC set up is
        /// the reader in use; another of product 0110, or one in its bootloader (0000), or an
        /// unconfigured 0001 is one to set up.
        /// </summary>
        public void EnsureReaderState()
        {
            var readers = UsbRfidReader.FindActiveReaders(READER_ENUMERATOR);
            var configured = readers.FirstOrDefault(x => x.ProductId == Program.READER_HID_RAW && x.ConfigName == Program.READER_CONFIG && x.ConfigCrc == Program.READER_CONFIG_CRC);
            var setup = readers.FirstOrDefault(x => x != configured && (x.ProductId == Program.READER_HID_RAW || x.ProductId == Program.READER_HID_DEV || x.ProductId == Program.READER_BOOT));
            lock (mReaderLock)
            {
                mReader?.Dispose();
                mLastDevice?.Dispose();
                mReader = configured;
                mLastDevice = setup;
                mNumReaders = readers.Length;
            }
            foreach (var other in readers.Where(x => x != configured && x != setup))
                other.Dispose();
        }

        /// <summary>
        /// One step of setting up the reader: a reader in normal mode is sent to its bootloader
        /// (true, true: wait for it to come back); a bootloader gets the configuration and is
        /// restarted (true, true on success, true, false when writing failed). False, false: the
        /// bootloader could not be entered.
        /// </summary>
        public (bool, bool) EnsureBootLoader()
        {
            lock (mReaderLock)
            {
                var device = mLastDevice;
                if (device == null)
                    return (false, false);
                if (!device.IsBootLoader)
                    return device.SwitchToBootloader() ? (true, true) : (false, false);
                using (var config = typeof(MainForm).Assembly.GetManifestResourceStream("DorteNex.Driver.UserPopup.ReaderConfig.hex"))
                    return (true, config != null && device.ProgramConfig(config) && device.SwitchToNormal());
            }
        }

        private void PollReader()
        {
            while (!mStop.IsCancellationRequested)
            {
                string data = null;
                lock (mReaderLock)
                {
                    if (mReader != null)
                    {
                        data = mReader.ReadCardDataString();
                        if (data != null)
                            mReader.BeepCard();
                    }
                }
                if (data != null)
                    ReadCard?.Invoke(data);
                mStop.Token.WaitHandle.WaitOne(READER_POLL_MS);
            }
        }

        private void CheckForUpdate()
        {
            try
            {
                if (!UpdateApi.CheckForUpdate(out var url) || string.IsNullOrEmpty(url))
                    return;
                OnUi(() =>
                {
                    if (MessageBox.Show(this, "A new version of " + Helper.AppName + " is available. Open the download page?", Helper.AppName, MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url) { UseShellExecute = true });
                });
            }
            catch (Exception ex)
            {
                Helper.LogFileWriteLine(ex);
            }
        }

        public void ExitApplication()
        {
            mExit = true;
            mStop.Cancel();
            Application.Exit();
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            if (m.Msg == WM_DEVICECHANGE)
                Task.Run(() =>
                {
                    EnsureReaderState();
                    DeviceArriveRemove?.Invoke();
                });
        }

        /// <summary>
        /// Closing hides the window; a shutdown waits while jobs are still being uploaded.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (!mExit && e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
                return;
            }
            if (!mExit && e.CloseReason == CloseReason.WindowsShutDown && !PrintJobManager.CanShutdown())
            {
                e.Cancel = true;
                mShutdownPending = true;
                return;
            }
            mStop.Cancel();
            base.OnFormClosing(e);
        }
    }
}
