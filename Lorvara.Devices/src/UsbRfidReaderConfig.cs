using System;
using System.IO;
using System.Linq;

namespace Lorvara.Devices
{
    public partial class UsbRfidReader
    {
        /// <summary>
        /// Writes an Intel HEX configuration to a reader in its bootloader: asks for the packet
        /// size, sends each record's data in packets of that size at their addresses, then marks
        /// the programming complete. SwitchToNormal makes the reader run it.
        /// </summary>
        public bool ProgramConfig(Stream strm)
        {
            var config = ReadConfig(strm);
            if (config == null || !IsBootLoader)
                return false;

            lock (this)
            {
                if (!InitDevice())
                    return false;

                try
                {
                    WriteDeviceDirect(new byte[] { 0, BOOTMODE_QUERY_DEVICE });
                    var query = ReadDeviceDirect();
                    if (query.Length < 4 || query[1] != BOOTMODE_QUERY_DEVICE || query[3] != DEVICE_FAMILY_PIC24)
                        return false;
                    int bytesPerPacket = System.Math.Min(query[2], mWriteBufferSize - 7);

                    foreach (var record in config.OrderBy(x => x.Key))
                        for (int offset = 0; offset < record.Value.Length; offset += bytesPerPacket)
                            WriteConfigDirect(record.Key + (uint)offset, record.Value, offset, System.Math.Min(bytesPerPacket, record.Value.Length - offset));

                    WriteDeviceDirect(new byte[] { 0, BOOTMODE_PROGRAM_COMPLETE });
                    return true;
                }
                catch (Exception)
                {
                    ResetDevice();
                    return false;
                }
            }
        }
    }
}
