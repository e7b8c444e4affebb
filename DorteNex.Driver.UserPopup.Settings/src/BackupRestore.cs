/*
 * Saves and restores the printer's stored settings together with config.json, as one indented JSON
 * file. Backup reads the given config file, or else config.json beside the program assembly, then
 * reads the settings from the print queue and writes both. Restore reads that file, applies the
 * settings to the queue and rewrites config.json beside the assembly. Both open the queue with
 * full access and throw if it cannot be opened.
 */
using System;
using System.IO;
using Lorvara.Printing;
using Newtonsoft.Json;

namespace DorteNex.Driver.UserPopup {
    internal static class BackupRestore {
		/// <summary>
		/// Configuration is null in a backup taken when no config file was found.
		/// </summary>
		private class FileFormat {
			public TalvetorSettings PrinterSettings;
			public ConfigFile Configuration;
		}

		public static void Backup(string targetFilename, string existingConfig) {
			ConfigFile configFile = null;
			if (!File.Exists(existingConfig)) {
				existingConfig = Path.Combine(Path.GetDirectoryName(typeof(Program).Assembly.Location), "config.json");
			}

			if (File.Exists(existingConfig)) {
				configFile = JsonConvert.DeserializeObject<ConfigFile>(File.ReadAllText(existingConfig));
			}

			PrintQueue pq = new PrintQueue(Shared.PRINTERNAME, Shared.PRINTER_ALL_ACCESS);
			if (!pq.IsValid) {
				throw new Exception("Failed to open TALVETOR Print printer queue.");
			}

			TalvetorSettings setting = pq.GetPrinterSettings();

			FileFormat ff = new FileFormat(){ PrinterSettings=setting, Configuration = configFile };
			File.WriteAllText(targetFilename, JsonConvert.SerializeObject(ff, Formatting.Indented));
		}

		public static void Restore(string sourceFilename) {
			PrintQueue pq = new PrintQueue(Shared.PRINTERNAME, Shared.PRINTER_ALL_ACCESS);
			if (!pq.IsValid) {
				throw new Exception("Failed to open TALVETOR Print printer queue.");
			}

			// The printer settings are applied before config.json is rewritten, so a failure
			// writing the file leaves the settings already changed. A backup without a
			// configuration leaves config.json as it is.
			FileFormat ff = JsonConvert.DeserializeObject<FileFormat>(File.ReadAllText(sourceFilename));
			pq.SetPrinterSettings(ff.PrinterSettings);
			if (ff.Configuration != null)
				File.WriteAllText(Path.Combine(Path.GetDirectoryName(typeof(Program).Assembly.Location), "config.json"), JsonConvert.SerializeObject(ff.Configuration, Formatting.Indented));
		}
	}
}
