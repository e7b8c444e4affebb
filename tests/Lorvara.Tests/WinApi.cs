using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Lorvara.Tests
{
    /// <summary>
    /// The state folder of the Windows API stand-in (stubs/winapi) for this test run.
    /// </summary>
    public static class WinApi
    {
        [DllImport("libc")]
        private static extern int setenv(string name, string value, int overwrite);

        public static readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "winapi-" + Guid.NewGuid().ToString("N"))).FullName;

        static WinApi()
        {
            // The stand-in reads the native environment, which Environment.SetEnvironmentVariable
            // does not change on Linux.
            setenv("LORVARA_WINAPI_DIR", Dir, 1);
        }

        public static void AddPrinter(string name, string conf = "port=LPT1:")
        {
            var dir = Directory.CreateDirectory(Path.Combine(Dir, "printers", name)).FullName;
            File.WriteAllText(Path.Combine(dir, "printer.conf"), conf.Replace(";\n", "\n"));
        }
    }
}
