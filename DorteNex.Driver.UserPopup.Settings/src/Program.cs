/*
 * Chooses one run mode from the command-line arguments, tested in order so the first match wins:
 * unattended, backup, restore, or else the normal window. Unattended mode builds MainForm without
 * running a message loop and only loads, applies arguments and saves settings. The backup and
 * restore modes catch every exception, so a failure ends the process without any message.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Lorvara;

namespace DorteNex.Driver.UserPopup
{
    static class Program
    {
        /// <summary>
        ///  The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            if (TalvetorArgs.ArgExists("unattended"))
            {
                var form = new MainForm() { IsUnattended = true };
                form.LoadSettings();
                // Because SaveSettings runs last, whatever LoadArgs changes on top of the loaded
                // settings is what gets written.
                form.LoadArgs();
                form.SaveSettings();
                return;
            }
            else if (TalvetorArgs.ArgExists("backup"))
            {
                try
                {
                    var backupfile = TalvetorArgs.Param["backup"];
                    var backuppath = Path.GetDirectoryName(backupfile);
                    // A bare file name has no folder to make.
                    if (!string.IsNullOrEmpty(backuppath) && !Directory.Exists(backuppath))
                        Directory.CreateDirectory(backuppath);
                    // The backup takes both the target file and the value of the separate config
                    // argument.
                    BackupRestore.Backup(backupfile, TalvetorArgs.Param["config"]);
                }
                catch(Exception) { }
                
            }
            else if (TalvetorArgs.ArgExists("restore"))
            {
                try
                {
                    var backupfile = TalvetorArgs.Param["restore"];
                    // A restore file that does not exist is skipped silently rather than reported.
                    if(File.Exists(backupfile))
                    {
                        BackupRestore.Restore(backupfile);
                    }
                }
                catch (Exception)
                { }
            }
            else
            {

                // To customize application configuration such as set high DPI settings or default font,
                // see https://aka.ms/applicationconfiguration.
                ApplicationConfiguration.Initialize();
                // Initialize runs just before this because visual styles and the text rendering
                // default must be set before the first window is created.
                Application.Run(new MainForm());
            }
        }
    }
}
