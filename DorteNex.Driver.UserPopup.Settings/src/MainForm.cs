/*
 * Edits two stores of settings from one window: the printer defaults kept in the print queue, and
 * the JSON config file beside the program. The constructor builds one labelled control for each
 * public field, found by reflection, and records each field with its control in mFields.
 * ShowValues copies field values into the controls, and ReadValues copies them back through Parse.
 * LoadSettings must run before LoadArgs or SaveSettings, since both work on the objects it loads;
 * OnLoad calls it when the window is shown. With IsUnattended set, the controls are neither filled
 * nor read, so the values set by LoadArgs are saved unchanged.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Lorvara;
using Lorvara.Printing;
using Newtonsoft.Json;

namespace DorteNex.Driver.UserPopup
{
    /// <summary>
    /// The settings window: the printer defaults stored in the queue and the tray program's
    /// config.json, each field in a control named after it. Unattended, nothing is shown.
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// SaveSettings writes this into Version on every save, together with the save time in
        /// Ticks.
        /// </summary>
        private const int SETTINGS_VERSION = 1;

        /// <summary>
        /// Null until LoadSettings runs; FieldOwner, ReadValues and LoadArgs reach its fields
        /// through reflection.
        /// </summary>
        private TalvetorSettings mSettings;
        private ConfigFile mConfig = new ConfigFile();
        /// <summary>
        /// Group fills this once in the constructor, in display order. ShowValues and ReadValues
        /// walk it, so the form shows and saves only the fields listed here.
        /// </summary>
        private readonly List<(FieldInfo Field, Control Control)> mFields = new List<(FieldInfo, Control)>();

        public bool IsUnattended { get; set; }

        /// <summary>
        /// config.json beside the program, shared with the tray program.
        /// </summary>
        public static string ConfigPath => Path.Combine(Path.GetDirectoryName(typeof(Program).Assembly.Location), "config.json");

        /// <summary>
        /// Version and Ticks get no control because SaveSettings stamps them itself.
        /// </summary>
        private static IEnumerable<FieldInfo> SettingsFields => typeof(TalvetorSettings).GetFields().Where(x => x.Name != nameof(TalvetorSettings.Version) && x.Name != nameof(TalvetorSettings.Ticks));
        private static IEnumerable<FieldInfo> ConfigFields => typeof(ConfigFile).GetFields();

        public MainForm()
        {
            Text = Shared.PRINTERNAME;
            ClientSize = new Size(560, 640);
            StartPosition = FormStartPosition.CenterScreen;

            var buttons = new DrawPanel { Dock = DockStyle.Bottom, Height = 44 };
            var save = new Button { Name = "Save", Text = "Save", Width = 90, Top = 9, Left = 350 };
            var cancel = new Button { Name = "Cancel", Text = "Cancel", Width = 90, Top = 9, Left = 450 };
            save.Click += (s, e) => { SaveSettings(); Close(); };
            cancel.Click += (s, e) => Close();
            buttons.Controls.AddRange(new Control[] { save, cancel });
            AcceptButton = save;
            CancelButton = cancel;

            // The fields scroll, the buttons stay below them.
            var fields = new Panel { Dock = DockStyle.Fill, AutoScroll = true };
            // Docking lays out later-added controls first, so the printer defaults group ends up
            // above the config.json group.
            fields.Controls.Add(Group("config.json", ConfigFields));
            fields.Controls.Add(Group("Printer defaults", SettingsFields));
            // The field panel is added before the button panel, so the buttons dock to the bottom
            // first and the fields fill what is left.
            Controls.Add(fields);
            Controls.Add(buttons);
        }

        private MyGroupBox Group(string title, IEnumerable<FieldInfo> fields)
        {
            var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoSize = true };
            foreach (var field in fields)
            {
                var control = CreateControl(field);
                control.Name = field.Name;
                mFields.Add((field, control));
                table.Controls.Add(new Label { Text = field.Name, AutoSize = true, Anchor = AnchorStyles.Left });
                table.Controls.Add(control);
            }
            // The padding keeps the table below the title that the group paints.
            var group = new MyGroupBox { Title = title, Dock = DockStyle.Top, AutoSize = true, Padding = new Padding(12, 26, 12, 8) };
            group.Controls.Add(table);
            return group;
        }

        private static Control CreateControl(FieldInfo field)
        {
            switch (field.Name)
            {
                // The drop-down items follow the order of PrinterMediaSizes.All, so ShowValues and
                // ReadValues translate between list index and paper code by position.
                case nameof(TalvetorSettings.DefaultPaper):
                    var papers = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 260, DisplayMember = "Name" };
                    papers.Items.AddRange(PrinterMediaSizes.All.Select(x => (object)x.Name).ToArray());
                    return papers;
                case nameof(TalvetorSettings.DefaultResolution):
                    var resolutions = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 120 };
                    resolutions.Items.AddRange(PrinterImageResolution.RESOLUTIONS.Select(x => (object)x).ToArray());
                    return resolutions;
            }
            // A byte field is treated as a flag: it shows as a check box and Parse stores it as 0
            // or 1.
            if (field.FieldType == typeof(bool) || field.FieldType == typeof(byte))
                return new CheckBox { AutoSize = true };
            return new TextBox { Width = 260 };
        }

        /// <summary>
        /// Fields declared by ConfigFile live in mConfig, all others in mSettings; this is used
        /// only for reading.
        /// </summary>
        private object FieldOwner(FieldInfo field) => field.DeclaringType == typeof(ConfigFile) ? (object)mConfig : mSettings;

        private void ShowValues()
        {
            foreach (var (field, control) in mFields)
            {
                var value = field.GetValue(FieldOwner(field));
                // Convert.ToBoolean ticks the box for any nonzero byte. A paper code or resolution
                // missing from its list gives index -1, which leaves the drop-down with no
                // selection.
                if (control is CheckBox check)
                    check.Checked = Convert.ToBoolean(value, CultureInfo.InvariantCulture);
                else if (field.Name == nameof(TalvetorSettings.DefaultPaper))
                    ((ComboBox)control).SelectedIndex = PrinterMediaSizes.All.IndexOf(x => x.dmPaperSize == mSettings.DefaultPaper);
                else if (field.Name == nameof(TalvetorSettings.DefaultResolution))
                    ((ComboBox)control).SelectedIndex = Array.IndexOf(PrinterImageResolution.RESOLUTIONS, (int)mSettings.DefaultResolution);
                else
                    control.Text = Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
            }
        }

        private void ReadValues()
        {
            // Every write goes into this one object, which is cast back at the end, so the changes
            // reach mSettings whether TalvetorSettings is a class or a struct.
            object settings = mSettings;
            foreach (var (field, control) in mFields)
            {
                var owner = field.DeclaringType == typeof(ConfigFile) ? mConfig : settings;
                if (field.Name == nameof(TalvetorSettings.DefaultPaper))
                {
                    var index = ((ComboBox)control).SelectedIndex;
                    // With no selection, the stored value is kept rather than overwritten.
                    if (index >= 0)
                        field.SetValue(owner, PrinterMediaSizes.All[index].dmPaperSize);
                }
                else if (field.Name == nameof(TalvetorSettings.DefaultResolution))
                {
                    var index = ((ComboBox)control).SelectedIndex;
                    if (index >= 0)
                        field.SetValue(owner, (uint)PrinterImageResolution.RESOLUTIONS[index]);
                }
                else
                    field.SetValue(owner, Parse(control is CheckBox check ? (check.Checked ? "1" : "0") : control.Text, field.FieldType));
            }
            mSettings = (TalvetorSettings)settings;
        }

        /// <summary>
        /// A field's value from text: "1" or "true" for flags, and empty text for a nullable
        /// field that is not set.
        /// </summary>
        private static object Parse(string text, Type type)
        {
            // Examples: ("", int) gives 0, ("", int?) gives null, ("TRUE", byte) gives 1, ("yes",
            // bool) gives false, and ("12", int?) converts through the underlying int to 12.
            var nullable = Nullable.GetUnderlyingType(type);
            if (string.IsNullOrEmpty(text))
                return type == typeof(string) || nullable != null ? null : Activator.CreateInstance(type);
            type = nullable ?? type;
            if (type == typeof(bool) || type == typeof(byte))
            {
                var on = text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
                return type == typeof(bool) ? (object)on : (byte)(on ? 1 : 0);
            }
            // Text that does not fit the type, such as "abc" for an int, makes ChangeType throw,
            // and the exception propagates out of ReadValues or LoadArgs.
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The queue's stored defaults and config.json; missing ones give the defaults.
        /// </summary>
        public void LoadSettings()
        {
            var pq = new PrintQueue(Shared.PRINTERNAME);
            // When the queue cannot be opened, the form starts from a new TalvetorSettings.
            mSettings = pq.IsValid ? pq.GetPrinterSettings() : new TalvetorSettings();
            // A file holding only the JSON null also deserializes to null, and it falls back to a
            // new ConfigFile too.
            mConfig = (File.Exists(ConfigPath) ? JsonConvert.DeserializeObject<ConfigFile>(File.ReadAllText(ConfigPath)) : null) ?? new ConfigFile();
            if (!IsUnattended)
                ShowValues();
        }

        /// <summary>
        /// Each field named by a switch takes the switch's value; a switch without one sets a flag.
        /// </summary>
        public void LoadArgs()
        {
            object settings = mSettings;
            foreach (var field in SettingsFields.Concat(ConfigFields))
            {
                // Only fields named by a switch change; all others keep the values LoadSettings
                // read, which is why that call must come first.
                if (!TalvetorArgs.ArgExists(field.Name))
                    continue;
                var value = TalvetorArgs.Param[field.Name];
                var type = Nullable.GetUnderlyingType(field.FieldType) ?? field.FieldType;
                // A bare switch on a bool or byte field passes "1" and sets the flag. A bare
                // switch on any other field passes null, which Parse turns into null or the type's
                // default, such as 0 for an int.
                field.SetValue(field.DeclaringType == typeof(ConfigFile) ? mConfig : settings, Parse(value ?? (type == typeof(bool) || type == typeof(byte) ? "1" : null), field.FieldType));
            }
            mSettings = (TalvetorSettings)settings;
            if (!IsUnattended)
                ShowValues();
        }

        /// <summary>
        /// Stores the defaults in the queue, stamped with version and time, and writes
        /// config.json.
        /// </summary>
        public void SaveSettings()
        {
            // Unattended, the controls were never filled, so reading them would overwrite the
            // loaded and switched values.
            if (!IsUnattended)
                ReadValues();
            mSettings.Version = SETTINGS_VERSION;
            // Local time, taken as DateTime.Now ticks.
            mSettings.Ticks = (ulong)DateTime.Now.Ticks;
            // The queue is opened for full access because this handle writes settings. If the
            // handle is invalid, nothing reaches the queue, but config.json below is still
            // written.
            var pq = new PrintQueue(Shared.PRINTERNAME, Shared.PRINTER_ALL_ACCESS);
            if (pq.IsValid)
                pq.SetPrinterSettings(mSettings);
            File.WriteAllText(ConfigPath, JsonConvert.SerializeObject(mConfig, Formatting.Indented));
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Runs before the window first appears, so the controls show the stored values at
            // once.
            LoadSettings();
        }
    }
}
