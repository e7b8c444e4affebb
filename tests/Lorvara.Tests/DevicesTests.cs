/*
 * Tests UsbRfidReader against devices set up by files. AddReader writes a .conf file under
 * WinApi.Dir/hid whose key=value lines set what a device reports, and returns the path of the .log
 * file where that device's commands are recorded. Find picks the single reader whose device string
 * contains #id#. Wait polls until a reader comes back in the asked mode. Hex and Crc32 build an
 * Intel HEX image of a configuration and its expected checksum for the programming test.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Lorvara.Devices;
using Xunit;

namespace Lorvara.Tests
{
    public class DevicesTests
    {
        private const string ENUMERATOR = "HID\\VID_1DA6";

        private static string AddReader(string id, string conf)
        {
            // Writing the file again replaces the device's settings, which the long-payload test
            // relies on while a reader is open.
            var dir = Directory.CreateDirectory(Path.Combine(WinApi.Dir, "hid")).FullName;
            File.WriteAllText(Path.Combine(dir, id + ".conf"), conf);
            return Path.Combine(dir, id + ".log");
        }

        /// <summary>
        /// Matches on #id#, the id as one delimited part of the device string; active selects
        /// FindActiveReaders, which leaves out devices that are not present.
        /// </summary>
        private static UsbRfidReader Find(string id, bool active = true)
            => (active ? UsbRfidReader.FindActiveReaders(ENUMERATOR) : UsbRfidReader.FindReaders(ENUMERATOR)).SingleOrDefault(x => x.ToString().Contains("#" + id + "#"));

        [Fact]
        public void UsbRfidReader_FindsPresentReadersOnly()
        {
            Assert.Null(Find("absent"));
            // present=0 hides the device from FindActiveReaders, while FindReaders still lists it.
            AddReader("absent", "present=0\n");
            Assert.Null(Find("absent"));
            Assert.NotNull(Find("absent", false));
            // An enumerator matching no device gives an empty result, not null.
            Assert.Empty(UsbRfidReader.FindActiveReaders("HID\\VID_FFFF"));

            // Each key in this conf shows up in one property checked below.
            AddReader("found", "serial=4711\nmanufacturer=Acme\nproduct=Desk Reader\nconfigname=TALVETOR_V0_2RAW\nconfigcrc=9C22F153\n");
            using (var reader = Find("found"))
            {
                Assert.True(reader.IsPresent);
                Assert.False(reader.IsBootLoader);
                Assert.Equal("0001", reader.ProductId);
                Assert.Equal("Acme", reader.Vendor);
                Assert.Equal("Desk Reader", reader.Name);
                Assert.Equal("4711", reader.SerialNumber);
                Assert.Equal("TALVETOR_V0_2RAW", reader.ConfigName);
                Assert.Equal("9C22F153", reader.ConfigCrc);
            }
        }

        [Fact]
        public void UsbRfidReader_ReadsTheCardAndDrivesLedsAndBeeper()
        {
            // The returned log path collects the commands the reader sends to this device.
            var log = AddReader("Desk-C", "card=0123456789\n");
            using (var reader = Find("Desk-C"))
            {
                Assert.Equal("0123456789", reader.ReadCardDataString());
                Assert.True(reader.LedGreenOn());
                Assert.True(reader.Beep());
                // A long payload spans several reports each way.
                AddReader("Desk-C", "card=" + new string('7', 150) + "\n");
                Assert.Equal(new string('7', 150), reader.ReadCardDataString());
            }
            var lines = File.ReadAllLines(log);
            // The LED and beep calls above are expected to have left these command lines in the
            // log.
            Assert.Contains("cmd 01 03 01", lines);
            Assert.Contains("cmd 03 64 08 32", lines);
        }

        /// <summary>
        /// The reader once it has come back in the mode asked for, as a device re-enumerates.
        /// </summary>
        private static UsbRfidReader Wait(string id, bool bootLoader)
        {
            // Tries 50 times with a 100 ms sleep after each miss, about five seconds in all; a
            // reader found in the other mode is disposed before the next try.
            for (var i = 0; i < 50; i++, System.Threading.Thread.Sleep(100))
            {
                var reader = Find(id);
                if (reader != null && reader.IsBootLoader == bootLoader)
                    return reader;
                reader?.Dispose();
            }
            throw new TimeoutException("The reader did not come back.");
        }

        private static string Hex(byte type, ushort address, byte[] data)
        {
            // An Intel HEX record: byte count, address high then low byte, record type, then the
            // data.
            var bytes = new[] { (byte)data.Length, (byte)(address >> 8), (byte)address, type }.Concat(data).ToArray();
            // The checksum is the two's complement of the byte sum, so every byte of the record,
            // checksum included, adds up to 0 modulo 256.
            var sum = (byte)(-bytes.Sum(x => x));
            return ":" + BitConverter.ToString(bytes.Concat(new[] { sum }).ToArray()).Replace("-", "");
        }

        private static uint Crc32(byte[] data)
        {
            // Bitwise CRC-32 with the reflected polynomial 0xEDB88320, starting from all ones and
            // inverted at the end.
            uint crc = 0xFFFFFFFF;
            foreach (var b in data)
            {
                crc ^= b;
                for (var i = 0; i < 8; i++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return ~crc;
        }

        [Fact]
        public void UsbRfidReader_ProgramsAConfigurationThroughTheBootloader()
        {
            AddReader("prog", "configname=OLD\nconfigcrc=00000000\n");
            // The configuration is its name ending in a zero byte (17 bytes) plus the 100 bytes 0
            // to 99, 117 in all. The 16-byte chunks give 7 full data records and one of 5.
            var config = Encoding.ASCII.GetBytes("TALVETOR_V0_2RAW\0").Concat(Enumerable.Range(0, 100).Select(x => (byte)x)).ToArray();
            // A type 4 record goes first and a type 1 end-of-file record last.
            var hex = new StringBuilder().AppendLine(Hex(4, 0, new byte[] { 0, 1 }));
            for (var i = 0; i < config.Length; i += 16)
                hex.AppendLine(Hex(0, (ushort)(0x2000 + i), config.Skip(i).Take(16).ToArray()));
            hex.AppendLine(Hex(1, 0, new byte[0]));

            using (var reader = Find("prog"))
                Assert.True(reader.SwitchToBootloader());
            using (var boot = Wait("prog", true))
            {
                Assert.True(boot.IsBootLoader);
                // ProgramConfig returns false for this single record, while the full generated
                // image is accepted.
                Assert.False(boot.ProgramConfig(new MemoryStream(Encoding.ASCII.GetBytes(":0400000001020304F1\n"))));
                Assert.True(boot.ProgramConfig(new MemoryStream(Encoding.ASCII.GetBytes(hex.ToString()))));
                Assert.True(boot.SwitchToNormal());
            }
            using (var reader = Wait("prog", false))
            {
                Assert.Equal("TALVETOR_V0_2RAW", reader.ConfigName);
                // The device reports the CRC-32 of the whole 117-byte configuration as 8
                // upper-case hex digits.
                Assert.Equal(Crc32(config).ToString("X8"), reader.ConfigCrc);
            }
        }
    }
}
