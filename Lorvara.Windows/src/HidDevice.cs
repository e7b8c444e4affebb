using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using static Lorvara.Windows.Win32;

namespace Lorvara.Windows
{
    /// <summary>
    /// A HID device by its device path, such as \\?\hid#vid_1da6&amp;pid_0001#...; the path
    /// changes when the device comes back as another product.
    /// </summary>
    public class HidDevice
    {
        internal HidDevice(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }

        public string Name => Path;

        /// <summary>
        /// The four hex digits of the product id in the path, upper case.
        /// </summary>
        public string ProductId => Regex.Match(Path, "pid_([0-9a-f]{4})", RegexOptions.IgnoreCase).Groups[1].Value.ToUpperInvariant();

        /// <summary>
        /// Whether a present device still has this path.
        /// </summary>
        public bool IsPresent => Device.Paths(null, DIGCF_DEVICEINTERFACE | DIGCF_PRESENT).Contains(Path, StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Opens the device for reports, one read or write a report, unbuffered.
        /// </summary>
        public FileStream Open(FileAccess access, FileShare share, bool async)
        {
            var handle = CreateFile(Path, ((access & FileAccess.Read) != 0 ? GENERIC_READ : 0) | ((access & FileAccess.Write) != 0 ? GENERIC_WRITE : 0),
                (uint)share, IntPtr.Zero, OPEN_EXISTING, async ? FILE_FLAG_OVERLAPPED : 0, IntPtr.Zero);
            if (handle.IsInvalid)
                throw new Win32Exception();
            return new FileStream(handle, access, 1, async);
        }

        public override string ToString() => Path;
    }
}
