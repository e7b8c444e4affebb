/*
 * Builds driver callback payloads in memory and passes them through ReadCustomFormatInfo,
 * ReadJobInfo and PrintJobManager. The tests check that events are merged into one job by
 * UniqueId, and that job data brings page files, settings and a ticket. They also check that bad
 * payloads give null, throw, or leave the job list alone. Payload lays out the key/value pairs and
 * the trailing total, and Bytes copies structs raw so Settings and Devmode arrive as memory
 * images. The static constructor runs Helper.Init once, before any test.
 */
using System.Runtime.InteropServices;
using System.Text;
using Lorvara;
using Xunit;

namespace DorteNex.Driver.UserPopup.Tests
{
    /// <summary>
    /// The data the printer driver hands the tray program through its callback.
    /// </summary>
    public class DriverPayloadTests
    {
        static DriverPayloadTests()
        {
            Helper.Init();
        }

        private static void Part(MemoryStream ms, byte[] data)
        {
            // Each length is a 4-byte uint in this machine's byte order.
            ms.Write(BitConverter.GetBytes((uint)data.Length));
            ms.Write(data);
        }

        /// <summary>
        /// Pairs of a UTF-16 key and a value, each with its 32-bit length, then the total size.
        /// </summary>
        private static MemoryStream Payload(params (string Key, byte[] Value)[] pairs)
        {
            var ms = new MemoryStream();
            uint total = 0;
            foreach (var (key, value) in pairs)
            {
                var name = Encoding.Unicode.GetBytes(key);
                Part(ms, name);
                Part(ms, value);
                // Each pair adds its two 4-byte length prefixes to the total. For example,
                // "UniqueId" is 16 UTF-16 bytes and a 36-character GUID is 72, so that pair counts
                // 8 + 16 + 72 = 96. The trailer itself is not counted.
                total += (uint)(8 + name.Length + value.Length);
            }
            ms.Write(BitConverter.GetBytes(total));
            ms.Position = 0;
            return ms;
        }

        private static byte[] Text(string s) => Encoding.Unicode.GetBytes(s);

        private static unsafe byte[] Bytes<T>(T value) where T : unmanaged
        {
            // Copies the value bit for bit, with no marshalling, so the bytes match the struct's
            // in-memory layout.
            var bytes = new byte[sizeof(T)];
            fixed (byte* p = bytes)
                *(T*)p = value;
            return bytes;
        }

        [Fact]
        public void NewUpdateAndAbortEvents_KeepOneJobByItsId()
        {
            var id = Guid.NewGuid().ToString();
            // Page goes in as a 4-byte int and is expected to come back as 3.
            var job = Payload(("UniqueId", Text(id)), ("Name", Text("report.docx")), ("Product", Text("Writer")), ("Page", BitConverter.GetBytes(3))).ReadCustomFormatInfo().ReadJobInfo();
            Assert.Equal(("report.docx", "Writer", 3), (job.Name, job.Product, job.Page));
            PrintJobManager.AddOrUpdatePrintJob(job);
            // This payload carries only the id and a new name; it is expected to update the same
            // job, not add a second one.
            PrintJobManager.AddOrUpdatePrintJob(Payload(("UniqueId", Text(id)), ("Name", Text("report v2.docx"))).ReadCustomFormatInfo().ReadJobInfo());
            var stored = Assert.Single(PrintJobManager.GetJobs(), x => x.UniqueId == id);
            Assert.Equal("report v2.docx", stored.Name);

            PrintJobManager.AbortPrintJob(Payload(("UniqueId", Text(id))).ReadCustomFormatInfo().ReadJobInfo());
            // An abort keeps the job in the list and sets its Error.
            Assert.NotNull(Assert.Single(PrintJobManager.GetJobs(), x => x.UniqueId == id).Error);
        }

        [Fact]
        public void JobData_BringsPagesSettingsAndTicket()
        {
            var id = Guid.NewGuid().ToString();
            var devmode = new Win32.DEVMODEANDEXTRA();
            devmode.dm.dmSize = (ushort)sizeof_DEVMODE();
            devmode.dm.dmPaperFlagsDisplayFlags.dmPaperFlags.dmCopies = 2;
            devmode.dm.dmPaperFlagsDisplayFlags.dmPaperFlags.dmPrintQuality = 50;
            devmode.dm.dmYResolution = 300;
            devmode.dm.dmDuplex = 2;
            devmode.extra.Color = 2;
            devmode.extra.Staple = 20;
            var settings = new TalvetorSettings { ForceBlack = 1, HidePunch = 1 };

            // Page 2 is sent before page 1, yet PageFiles is expected in page order, with
            // resolutions 300 then 200.
            var dict = Payload(("UniqueId", Text(id)), ("Page2", new byte[] { 2 }), ("PageRes2", BitConverter.GetBytes(200u)), ("Page1", new byte[] { 1, 1 }),
                ("PageRes1", BitConverter.GetBytes(300u)), ("Settings", Bytes(settings)), ("Devmode", Bytes(devmode))).ReadCustomFormatInfo();
            PrintJobManager.HandlePrintJobData(dict);

            var job = Assert.Single(PrintJobManager.GetJobs(), x => x.UniqueId == id);
            Assert.NotNull(job.Finished);
            Assert.Equal(new[] { 300, 200 }, job.PageFiles.Select(x => x.Resolution));
            Assert.Equal(new byte[] { 1, 1 }, File.ReadAllBytes(job.PageFiles[0].Filename));
            Assert.True(job.Settings.ForceBlack);
            Assert.True(job.Settings.HidePunch);
            Assert.False(job.Settings.ForceDuplex);
            Assert.Equal(2, job.Ticket.Copies);
            Assert.True(job.Ticket.Color);
            Assert.True(job.Ticket.Duplex);
            // DPI is expected to follow dmYResolution (300), not the dmPrintQuality of 50.
            Assert.Equal(300, job.Ticket.DPI);
            // The extra Staple value 20 is expected to come out as "staple-top-left", and Color 2
            // as colour on.
            Assert.Equal("staple-top-left", job.Ticket.Staple);
            Assert.Null(job.Ticket.Punch);

            // An abort message keeps what the job data brought.
            PrintJobManager.AbortPrintJob(Payload(("UniqueId", Text(id))).ReadCustomFormatInfo().ReadJobInfo());
            Assert.Equal(2, job.PageFiles.Length);
            Assert.NotNull(job.Finished);
            Assert.Equal(2, job.Ticket.Copies);
        }

        private static int sizeof_DEVMODE() => Marshal.SizeOf<Win32.DEVMODE>();

        [Fact]
        public void MalformedPayloads_AreRefused()
        {
            var bad = Payload(("UniqueId", Text("x")));
            // Swaps the trailing total for 999, which disagrees with the real size, so the reader
            // is expected to give null.
            bad.SetLength(bad.Length - 4);
            bad.Position = bad.Length;
            bad.Write(BitConverter.GetBytes(999u));
            bad.Position = 0;
            Assert.Null(bad.ReadCustomFormatInfo());
            Assert.Null(((Dictionary<string, object>)null).ReadJobInfo());

            // Ten bytes hold the 4-byte key length and only 6 of the key's 16 bytes, so reading
            // runs past the end of the stream.
            var cut = new MemoryStream(Payload(("UniqueId", Text("x"))).ToArray()[..10]);
            Assert.Throws<EndOfStreamException>(() => cut.ReadCustomFormatInfo());
            var count = PrintJobManager.GetJobs().Length;
            // A null dictionary must leave the job count unchanged.
            PrintJobManager.HandlePrintJobData(null);
            Assert.Equal(count, PrintJobManager.GetJobs().Length);
        }
    }
}
