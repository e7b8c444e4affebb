using System;
using System.Collections.Generic;
using System.Linq;
using static Lorvara.Windows.Win32;

namespace Lorvara.Windows
{
    /// <summary>
    /// HID devices as SetupAPI lists them. The enumerator narrows the list, for example to a
    /// vendor's devices; "Active" lists only the devices that are present.
    /// </summary>
    public static class Device
    {
        public static HidDevice GetHidDevice(string enumerator) => GetHidDevices(enumerator).FirstOrDefault();
        public static HidDevice GetActiveHidDevice(string enumerator) => GetActiveHidDevices(enumerator).FirstOrDefault();
        public static HidDevice[] GetHidDevices(string enumerator) => Paths(enumerator, DIGCF_DEVICEINTERFACE).Select(x => new HidDevice(x)).ToArray();
        public static HidDevice[] GetActiveHidDevices(string enumerator) => Paths(enumerator, DIGCF_DEVICEINTERFACE | DIGCF_PRESENT).Select(x => new HidDevice(x)).ToArray();

        internal static string[] Paths(string enumerator, uint flags)
        {
            HidD_GetHidGuid(out Guid guid);
            var set = SetupDiGetClassDevs(ref guid, enumerator, IntPtr.Zero, flags);
            if (set == IntPtr.Zero || set == new IntPtr(-1))
                return new string[0];
            try
            {
                var paths = new List<string>();
                var data = new SP_DEVICE_INTERFACE_DATA();
                data.cbSize = (uint)System.Runtime.InteropServices.Marshal.SizeOf(data);
                for (uint i = 0; SetupDiEnumDeviceInterfaces(set, IntPtr.Zero, ref guid, i, ref data); i++)
                {
                    var path = SetupDiGetDeviceInterfacePath(set, ref data);
                    if (path != null)
                        paths.Add(path);
                }
                return paths.ToArray();
            }
            finally
            {
                SetupDiDestroyDeviceInfoList(set);
            }
        }
    }
}
