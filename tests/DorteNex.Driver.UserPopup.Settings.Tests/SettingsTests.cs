using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Lorvara;
using Lorvara.Printing;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DorteNex.Driver.UserPopup.Tests
{
    /// <summary>
    /// The settings program's four jobs on the spooler stand-in, under Mono and Xvfb.
    /// </summary>
    public class SettingsTests
    {
        /// <summary>
        /// Sets the variable in the C library environment of this process, so native code that
        /// reads it with getenv sees it as well.
        /// </summary>
        [DllImport("libc")]
        private static extern int setenv(string name, string value, int overwrite);

        /// <summary>
        /// Static, so all tests in the class share one folder; the GUID keeps separate runs apart.
        /// </summary>
        private static readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "settings-" + Guid.NewGuid().ToString("N"))).FullName;
        private static readonly string Printer = Path.Combine(Dir, "printers", Shared.PRINTERNAME);
        private static readonly string Exe = Path.Combine(Path.GetDirectoryName(typeof(SettingsTests).Assembly.Location), "DorteNex.Driver.UserPopup.Settings.exe");

        static SettingsTests()
        {
            Directory.CreateDirectory(Printer);
            // Gives the printer folder its printer.conf; the folder in the last test has none and
            // counts as having no printer.
            File.WriteAllText(Path.Combine(Printer, "printer.conf"), "port=TALV:\n");
            // The third argument, 1, replaces any value already set.
            setenv("LORVARA_WINAPI_DIR", Dir, 1);
        }

        /// <summary>
        /// A new PrintQueue on every read, so the result includes what a child process has just
        /// written.
        /// </summary>
        private static TalvetorSettings Stored => new PrintQueue(Shared.PRINTERNAME).GetPrinterSettings();

        private static void Store(TalvetorSettings settings, string config)
        {
            new PrintQueue(Shared.PRINTERNAME).SetPrinterSettings(settings);
            File.WriteAllText(MainForm.ConfigPath, config);
        }

        /// <summary>
        /// The working folder matters because relative names such as bare.json resolve against it,
        /// and stateDir reaches the child only through its environment. Each run must end within 60
        /// seconds with exit code 0, even when it is expected to do nothing.
        /// </summary>
        private static void Run(string workDir, string stateDir, params string[] args)
        {
            // Arguments are joined with spaces and not quoted here, so callers quote any path that
            // contains a space themselves, as in -backup:"…full backup.json".
            var psi = new ProcessStartInfo("mono", "\"" + Exe + "\" " + string.Join(" ", args)) { UseShellExecute = false, WorkingDirectory = workDir };
            psi.EnvironmentVariables["LORVARA_WINAPI_DIR"] = stateDir;
            using (var p = Process.Start(psi))
            {
                Assert.True(p.WaitForExit(60000));
                Assert.Equal(0, p.ExitCode);
            }
        }

        /// <summary>
        /// Searches nested containers too; Single throws if the name matches no control or more
        /// than one.
        /// </summary>
        private static T Find<T>(Form form, string name) where T : Control => (T)form.Controls.Find(name, true).Single();

        [Fact]
        public void Window_ShowsTheStoredValuesAndSavesChanges()
        {
            // Worked values: paper code 9 is expected to show as "A4", and after "Letter" is
            // chosen it is expected to be stored as 1.
            Store(new TalvetorSettings { ForceDuplex = 1, DefaultPaper = 9, DefaultResolution = 300 }, "{ \"mqtt\": \"broker\", \"logouttimer\": 30 }");
            using (var form = new MainForm())
            {
                form.Show();
                Assert.True(Find<CheckBox>(form, "ForceDuplex").Checked);
                Assert.False(Find<CheckBox>(form, "ForceBlack").Checked);
                Assert.Equal("A4", Find<ComboBox>(form, "DefaultPaper").SelectedItem);
                Assert.Equal(300, Find<ComboBox>(form, "DefaultResolution").SelectedItem);
                Assert.Equal("broker", Find<TextBox>(form, "mqtt").Text);
                Assert.Equal("30", Find<TextBox>(form, "logouttimer").Text);

                Find<CheckBox>(form, "ForceBlack").Checked = true;
                Find<ComboBox>(form, "DefaultPaper").SelectedItem = "Letter";
                Find<TextBox>(form, "mqtt").Text = "other";
                // An empty logout timer is expected to be saved as JSON null, not as an empty
                // string.
                Find<TextBox>(form, "logouttimer").Text = "";
                Find<Button>(form, "Save").PerformClick();
            }
            var stored = Stored;
            Assert.Equal(1, stored.ForceBlack);
            Assert.Equal(1, stored.ForceDuplex);
            Assert.Equal(1, stored.DefaultPaper);
            // Saving is also expected to stamp Version 1 and a positive Ticks on the stored
            // settings.
            Assert.Equal(1, stored.Version);
            Assert.True(stored.Ticks > 0);
            var config = JObject.Parse(File.ReadAllText(MainForm.ConfigPath));
            Assert.Equal("other", (string)config["mqtt"]);
            Assert.Equal(JTokenType.Null, config["logouttimer"].Type);
        }

        [Fact]
        public void Unattended_AppliesTheSwitchesAndKeepsTheRest()
        {
            Store(new TalvetorSettings { ForceDuplex = 1, DefaultResolution = 600 }, "{ \"mqtt\": \"broker\" }");
            // Only -forceblack and -dortenexapi are passed, so ForceDuplex, the resolution 600 and
            // mqtt must come through unchanged.
            Run(Dir, Dir, "-unattended", "-forceblack", "1", "-dortenexapi", "http://127.0.0.1:5000");
            var stored = Stored;
            Assert.Equal(1, stored.ForceBlack);
            Assert.Equal(1, stored.ForceDuplex);
            Assert.Equal(600u, stored.DefaultResolution);
            var config = JObject.Parse(File.ReadAllText(MainForm.ConfigPath));
            Assert.Equal("http://127.0.0.1:5000", (string)config["dortenexapi"]);
            Assert.Equal("broker", (string)config["mqtt"]);
        }

        [Fact]
        public void BackupAndRestore_PutTheSettingsBack()
        {
            Store(new TalvetorSettings { HideStaple = 1, DefaultPaper = 8 }, "{ \"kuarioapi\": \"http://127.0.0.1:5001\" }");
            var folder = Directory.CreateDirectory(Path.Combine(Dir, "backups")).FullName;
            // Both argument forms are covered: the path joined to the switch after a colon, and
            // the switch followed by a name relative to the working folder.
            Run(folder, Dir, "-backup:\"" + Path.Combine(folder, "full backup.json") + "\"");
            Run(folder, Dir, "-backup", "bare.json");
            var backup = JObject.Parse(File.ReadAllText(Path.Combine(folder, "full backup.json")));
            Assert.Equal(8, (int)backup["PrinterSettings"]["DefaultPaper"]);
            Assert.Equal("http://127.0.0.1:5001", (string)backup["Configuration"]["kuarioapi"]);
            Assert.True(File.Exists(Path.Combine(folder, "bare.json")));

            // Blanks the printer settings and changes the config, so the restore has to bring both
            // back.
            Store(new TalvetorSettings(), "{ \"kuarioapi\": \"changed\" }");
            Run(folder, Dir, "-restore:\"" + Path.Combine(folder, "full backup.json") + "\"");
            Assert.Equal(1, Stored.HideStaple);
            Assert.Equal(8, Stored.DefaultPaper);
            Assert.Equal("http://127.0.0.1:5001", (string)JObject.Parse(File.ReadAllText(MainForm.ConfigPath))["kuarioapi"]);

            // A backup without a configuration leaves config.json as it is.
            File.WriteAllText(Path.Combine(folder, "noconfig.json"), "{ \"PrinterSettings\": { \"HidePunch\": 1 } }");
            Run(folder, Dir, "-restore", "noconfig.json");
            Assert.Equal(1, Stored.HidePunch);
            Assert.Equal("http://127.0.0.1:5001", (string)JObject.Parse(File.ReadAllText(MainForm.ConfigPath))["kuarioapi"]);
        }

        [Fact]
        public void BackupAndRestore_DoNothingWithoutThePrinter()
        {
            // The same empty folder serves as working folder and state folder, so the child sees
            // no printer. The check then compares config.json as this process sees it before and
            // after the runs.
            var empty = Directory.CreateDirectory(Path.Combine(Dir, "empty")).FullName;
            var before = File.Exists(MainForm.ConfigPath) ? File.ReadAllText(MainForm.ConfigPath) : null;
            Run(empty, empty, "-backup", "none.json");
            Assert.False(File.Exists(Path.Combine(empty, "none.json")));
            File.WriteAllText(Path.Combine(empty, "some.json"), "{ \"Configuration\": { \"mqtt\": \"x\" } }");
            Run(empty, empty, "-restore", "some.json");
            Assert.Equal(before, File.Exists(MainForm.ConfigPath) ? File.ReadAllText(MainForm.ConfigPath) : null);
        }
    }
}
