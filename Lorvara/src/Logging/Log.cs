/*
 * Static front end for Trace output. Each message is formatted with the invariant culture,
 * prefixed with AppName and " | ", and handed to the Trace class, which passes it to the
 * registered listeners. Level filters four of the methods; WriteLine ignores it. Exceptions from
 * formatting or from a listener are swallowed, so logging calls do not throw.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;

namespace Lorvara.Logging {
    public static class Log {
        public static string AppName {
            get; set;
        }

        /// <summary>
        /// Until it is set, Level holds the enum's default, TraceLevel.Off. In that state only
        /// WriteLine produces output.
        /// </summary>
        public static TraceLevel Level {
            get; set;
        }

        static Log() {
            // GetEntryAssembly can return null in some hosts; AppName then stays null until Init.
            AppName = Assembly.GetEntryAssembly()?.GetName().Name;
        }

        public static void Init(string appName, TraceLevel level) {
            AppName = appName;
            Level = level;
        }

        private static string FormatMessage(string format, params object[] args) {
            // Example: AppName "svc", format "{0} items" and args {3} give "svc | 3 items". A null
            // AppName gives " | 3 items".
            return AppName + " | " + string.Format(CultureInfo.InvariantCulture, format, args);
        }

        public static void Information(string format, params object[] args) {
            // TraceLevel rises from Off through Error, Warning and Info to Verbose, so a Level of
            // Info also lets Warning and Error messages through.
            if (Level >= TraceLevel.Info) {
                try {
                    Trace.TraceInformation(FormatMessage(format, args));
                } catch (Exception) {
                }
            }
        }

        public static void Warning(string format, params object[] args) {
            if (Level >= TraceLevel.Warning) {
                try {
                    Trace.TraceWarning(FormatMessage(format, args));
                } catch (Exception) {
                }
            }
        }

        public static void Error(string format, params object[] args) {
            if (Level >= TraceLevel.Error) {
                try {
                    Trace.TraceError(FormatMessage(format, args));
                } catch(Exception) {
                }
            }
        }

        public static void Verbose(string format, params object[] args) {
            if (Level >= TraceLevel.Verbose) {
                try {
                    Trace.WriteLine(FormatMessage(format, args));
                } catch (Exception) {
                }
            }
        }

        public static void WriteLine(string format, params object[] args) {
            try {
                Trace.WriteLine(FormatMessage(format, args));
            } catch (Exception) {
            }
        }
    }
}
