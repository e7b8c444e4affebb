using Lorvara.Printing;
using System;

namespace DorteNex.Driver.UserPopup {
	static class Extension {
		public const string REG_KUARIOSETTINGS = "TalvetorSettings";

		/// <summary>
		/// Reads the settings struct stored under REG_KUARIOSETTINGS. Any nonzero result, including
		/// a missing value or a buffer of the wrong size, yields a default TalvetorSettings instead
		/// of an exception.
		/// </summary>
		public static TalvetorSettings GetPrinterSettings(this PrintQueue pq) {
			TalvetorSettings settings;
			uint pcbType, pcbNeeded;
			unsafe {
				if (Lorvara.Win32.GetPrinterData((nint)pq.Handle, REG_KUARIOSETTINGS, out pcbType, (nint)(&settings), (uint)sizeof(TalvetorSettings), out pcbNeeded) != 0) {
					return new TalvetorSettings();
				}
			}

            return settings;
		}

		public static void SetPrinterSettings(this PrintQueue pq, TalvetorSettings settings) {
			unsafe {
				// The struct is stored as its raw bytes, so its layout must stay unchanged for
				// existing stored data to read back.
				pq.SetPrinterData(REG_KUARIOSETTINGS, Lorvara.Printing.Win32.Win32.REG_BINARY, (nint)(&settings), sizeof(TalvetorSettings));
			}
		}

		/// <summary>
		/// Returns the index of the first match, or -1 if nothing matches or the array is empty.
		/// </summary>
		public static int IndexOf<T>(this T[] array, Func<T, bool> predicate) {
			for (int i = 0; i < array.Length; ++i) {
				if (predicate(array[i])) {
					return i;
				}
			}
			return -1;
		}

	}
}
