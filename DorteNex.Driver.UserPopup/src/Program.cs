/*
 * Entry point of a single-instance tray application that receives print job messages from another
 * process. Main sets the invariant culture, takes the single-instance lock, checks the secure
 * string and the config (exiting with a message if either fails), loads the login state, then
 * enters MainApp. MainApp writes this process id and a native callback address into shared memory,
 * shows a tray icon and runs the message loop; on exit it cancels jobs and unmaps the view.
 * Callback copies each length-prefixed buffer it receives and hands it to ServerThread on a new
 * thread, where the first byte selects the PrintJobManager action.
 */
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Lorvara;
using Lorvara.IO;
using Lorvara.Threading;

namespace DorteNex.Driver.UserPopup
{
    public class Program
    {
        public const string READER_VID = "1DA6";
        public const string READER_BOOT = "0000";
        public const string READER_HID_RAW = "0001";
        public const string READER_HID_DEV = "0110";
        public const string READER_CONFIG = "TALVETOR_V0_2RAW";
        public const string READER_CONFIG_CRC = "9C22F153";

        private const string CONSIDER_REINSTALL = "Please logout and login again. If this problem persists, consider reinstalling the program.";

        /// <summary>
        /// Held in a static field so the delegate is never collected and the native address
        /// published in shared memory stays valid while the process runs.
        /// </summary>
        private static FunctionPtr CallbackPtr = new FunctionPtr(new CallbackDelegate(Callback));

        [STAThread]
        static void Main(string[] args)
        {
            /**
             * Set the culture to a neutral culture.
             * Formatting numbers like "29.90" can lead to problems.
             */
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.InvariantCulture;

            using var sia = new SingleInstanceApplication(Helper.GetNotificatorPath(), false);
            // Another running instance holds the lock, so this one exits at once.
            if (!sia.Aquire())
            {
                return;
            }

            Helper.WriteDebugLine("Helper.Init");
            Helper.Init();

            // Outbound connections use TLS 1.2.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

            // The drawing must be done properly.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // CatchException routes UI-thread exceptions to Application_ThreadException instead of
            // ending the process.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            Application.ThreadException += Application_ThreadException;

            Helper.WriteDebugLine("Helper.EnsureSecureString");
            // Failures of the secure string or config checks stop startup, while a failure loading
            // the login state is only logged and startup continues.
            try
            {
                Helper.EnsureSecureString();
            }
            catch (Exception ex)
            {
                Helper.LogFileWriteLine(ex);
                MessageBox.Show("Unable to start the application. The secure file is invalid. " + CONSIDER_REINSTALL, Helper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            Helper.WriteDebugLine("Helper.CheckConfig");
            try
            {
                Helper.CheckConfig();
            }
            catch (Exception ex)
            {
                Helper.LogFileWriteLine(ex);
                MessageBox.Show("Unable to start the application. The config file is invalid. " + CONSIDER_REINSTALL, Helper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            Helper.WriteDebugLine("InitLoginState");
            try
            {
                LoginState.InitLoginState();
            }
            catch (Exception ex)
            {
                Helper.LogFileWriteLine(ex);
            }

            Helper.WriteDebugLine("Enter MainApp");
            try
            {
                MainApp();
                Helper.WriteDebugLine("Exit MainApp");
            }
            catch (Exception ex)
            {
                Helper.WriteDebugLine("Exit MainApp");
                Helper.LogFileWriteLine(ex);
                MessageBox.Show("The application exited unexpectedly.", Helper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// arg points to an 8-byte unsigned length followed by that many bytes; a length of 100
        /// means 108 bytes in all, of which 100 are copied. A null pointer is ignored, and
        /// exceptions are logged rather than passed back to the native caller.
        /// </summary>
        private static unsafe void Callback(IntPtr arg)
        {
            Helper.WriteDebugLine("Callback: {0}", arg);
            try
            {
                if (arg == IntPtr.Zero)
                {
                    return;
                }

                // Let the callback return as fast as possible.
                // The stream must not be disposed here.
                var ms = new MemoryStream();
                try
                {
                    ulong fullLength = *(ulong*)arg;
                    Helper.WriteDebugLine("Data length: {0} ({1})", fullLength + 8, fullLength);
                    IntPtr.Add(arg, 8).CopyTo(ms, (long)fullLength);
                    // The stream is rewound so ServerThread reads the action byte first; that
                    // thread then owns and disposes it. It is disposed here only if the copy or
                    // the thread start fails.
                    ms.Position = 0;
                    new Thread(ServerThread).Start(ms);
                }
                catch (Exception)
                {
                    ms.Dispose();
                    throw;
                }
            }
            catch (Exception ex)
            {
                Helper.LogFileWriteLine(ex);
            }
        }

        private static unsafe void MainApp()
        {
            using MainForm main = new MainForm();
            // Creates the window handle without showing the form.
            main.EnsureHandle();

            Helper.WriteDebugLine("Helper.CreateSharedMemory");
            // The shared memory is sized to exactly one MemPtr, the struct written below.
            using var sharedMem = Helper.CreateSharedMemory((uint)sizeof(MemPtr));

            Helper.WriteDebugLine("MapViewOfFile");
            IntPtr ptr = Win32.MapViewOfFile((IntPtr)sharedMem, 0x2, 0, 0, sizeof(MemPtr));
            MemPtr* ptrStruct = (MemPtr*)ptr;

            // Publishes this process id and the callback address where the other process reads
            // them.
            ptrStruct->ProcessId = Win32.GetCurrentProcessId();
            ptrStruct->Routine = (ulong)CallbackPtr.Pointer;
            Helper.WriteDebugLine("Routine at: {0:X2}", ptrStruct->Routine);

            using NotifyIcon notifyIcon = new NotifyIcon();
            notifyIcon.DoubleClick += (s, e) =>
            {
                main.NotifyWindowsUser();
            };
            notifyIcon.Icon = (Icon)MainForm.ResourceManager.GetObject("$this.Icon")!;
            notifyIcon.Text = Helper.AppName;
            notifyIcon.Visible = true;

            Helper.WriteDebugLine("Enter Message Loop");
            try
            {
                // Runs without a main form until Application.Exit. The finally block then cancels
                // pending uploads, hides the tray icon and unmaps the view; the shared memory
                // handle itself is released afterwards by its using.
                Application.Run();
            }
            finally
            {
                Helper.WriteDebugLine("Exit Message Loop");

                Helper.WriteDebugLine("Cancel Jobs not processed");
                PrintJobManager.CancelJobs();

                Helper.WriteDebugLine("Hide Notify Icon");
                notifyIcon.Visible = false;

                Helper.WriteDebugLine("UnmapViewOfFile");
                Win32.UnmapViewOfFile(ptr);
            }
        }

        /// <summary>
        /// Handles the ThreadException event of the Application control. 
        /// This will catch and log bugs.
        /// </summary>
        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            // An exception whose throwing method, or any of the first three stack frames, belongs
            // to a type whose name contains "WebView2" is only written to debug output. Any other
            // exception is logged, shown, and ends the application.
            if (e.Exception.TargetSite?.DeclaringType.Name.Contains("WebView2") == true)
            {
                // Exceptions raised by WebView2 are logged for debugging and otherwise ignored.
                Helper.WriteDebugLine("Uncaught WebView2 exception: {0}", e.Exception.Message);
                return;
            }
            else
            {
                // Check if one of the first three frames in the stacktrace is WebView2.
                // In this case it is likely that the UI crashed inside the WebView2 page.
                StackTrace st = new StackTrace(e.Exception);
                for (int i = 0; i < 3 && i < st.FrameCount; i++)
                {
                    if (st.GetFrame(i)?.GetMethod()?.DeclaringType.Name.Contains("WebView2") == true)
                    {
                        Helper.WriteDebugLine("Uncaught WebView2 exception: {0}", e.Exception.Message);
                        return;
                    }
                }
            }

            Helper.LogFileWriteLine(e.Exception);
            MessageBox.Show("The application exited unexpectedly.", Helper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            Application.Exit();
        }

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate void CallbackDelegate(IntPtr arg);

        /// <summary>
        /// Takes ownership of the copied buffer and disposes it. ReadByte returns -1 on an empty
        /// buffer, which falls to the unknown branch.
        /// </summary>
        private static void ServerThread(object? strm)
        {
            using var ms = (MemoryStream)strm!;

            try
            {
                int action = ms.ReadByte();
                switch (action)
                {
                    case 1: // new print job
                    case 2: // print job update
                        {
                            if (action == 1)
                            {
                                Helper.WriteDebugLine("Remote Action: [New Print Job]");
                            }
                            Helper.WriteDebugLine("Remote Action: [Update Print Job]");
                            // New and updated jobs merge into the stored job; only the data
                            // message below asks for a full page refresh and a jobs check.
                            PrintJobManager.AddOrUpdatePrintJob(ms.ReadCustomFormatInfo().ReadJobInfo());
                            MainForm.Instance.NotifyWindowsUser();
                            MainForm.Instance.SignalPageRefresh(false);
                            break;
                        }
                    case 3: // print job data
                        {
                            Helper.WriteDebugLine("Remote Action: [Print Job Data]");
                            PrintJobManager.HandlePrintJobData(ms.ReadCustomFormatInfo());
                            MainForm.Instance.NotifyWindowsUser();
                            MainForm.Instance.SignalPageRefresh(true);
                            MainForm.Instance.SignalJobsCheck();
                            break;
                        }
                    case 4: // abort print job
                        {
                            Helper.WriteDebugLine("Remote Action: [Abort Print Job]");
                            PrintJobManager.AbortPrintJob(ms.ReadCustomFormatInfo().ReadJobInfo());
                            MainForm.Instance.NotifyWindowsUser();
                            MainForm.Instance.SignalPageRefresh(false);
                            break;
                        }
                    default:
                        {
                            Helper.WriteDebugLine("Remote Action: [Unknown]");
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                Helper.LogFileWriteLine(ex);
            }
        }
    }
}
