/*
 * Tests the PrintQueue API against printers described by files. Each test registers a printer
 * through WinApi.AddPrinter with the CONF text, then opens it by name. CONF sets the port list,
 * monitor, driver name and date, capability flags, bins and paper sizes, and the tests read these
 * back through PrintQueue. Other tests cover dev modes, raw job spooling, printer data and the
 * queue list. All printers go into the one WinApi folder shared by the whole test run, so each
 * test uses its own printer name.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Lorvara.Printing;
using Xunit;

namespace Lorvara.Tests
{
    public class PrintingTests
    {
        /// <summary>
        /// Uses key=value lines. Ports are comma-separated, and bins and papers are
        /// semicolon-separated. Each paper is value:name:width:height, so Letter is value 1 with
        /// 2159 by 2794, which the capabilities test reads back as Width 2159.
        /// </summary>
        private const string CONF = "port=TALV1:,TALV2:\nportmonitor=Talvetor Monitor\nportdescription=Talvetor Port\ndriver=Talvetor Driver\ndriverdate=2024-03-15\ncolor=1\nduplex=1\ncollate=1\nstaple=0\ncopies=99\nbins=Tray 1;Manual Feed\npapers=9:A4:2100:2970;1:Letter:2159:2794";

        /// <summary>
        /// Registers and opens in one step. Asserting IsValid here makes a failed open stop the
        /// test before any later call.
        /// </summary>
        private static PrintQueue Queue(string name)
        {
            WinApi.AddPrinter(name, CONF);
            var pq = new PrintQueue(name);
            Assert.True(pq.IsValid);
            return pq;
        }

        [Fact]
        public void PrintQueue_OpensByNameAndKeepsItsDevModes()
        {
            // An unregistered name still constructs a PrintQueue, but it reports IsValid false
            // instead of throwing.
            Assert.False(new PrintQueue("No Such Printer").IsValid);
            var pq = Queue("Info");
            Assert.Equal("Info", pq.Name);
            Assert.True(pq.IsLocal);
            Assert.False(pq.IsFromTerminalService);
            // A fresh printer has no global dev mode, so Get returns false until one is set below.
            Assert.False(pq.GetGlobalDevMode(out _));

            // Two-call pattern: with no buffers and mode 0 the call returns the size needed. That
            // size then sizes the unmanaged buffer that the mode 2 call must fill while returning
            // 1.
            var size = pq.DocumentProperties(IntPtr.Zero, IntPtr.Zero, 0);
            var buffer = Marshal.AllocHGlobal(size);
            try
            {
                Assert.Equal(1, pq.DocumentProperties(buffer, IntPtr.Zero, 2));
                var devmode = new byte[size];
                Marshal.Copy(buffer, devmode, 0, size);
                // Overwrites two bytes at offset 78 so the stored dev mode differs from what the
                // driver returned. The round trips below then compare byte for byte.
                BitConverter.GetBytes((short)1).CopyTo(devmode, 78);
                Assert.True(pq.SetGlobalDevMode(devmode));
                Assert.True(pq.GetGlobalDevMode(out var global));
                Assert.Equal(devmode, global);
                // The user dev mode is stored apart from the global one, so setting the global
                // copy leaves the user copy unset.
                Assert.False(pq.GetUserDevMode(out _));
                Assert.True(pq.SetUserDevMode(devmode));
                Assert.True(pq.GetUserDevMode(out var user));
                Assert.Equal(devmode, user);
            }
            finally
            {
                // Freed in finally, so the unmanaged buffer is released even when an assertion
                // inside throws.
                Marshal.FreeHGlobal(buffer);
            }

            // The raw status value round-trips and comes back as an unsigned integer.
            Assert.True(pq.SetStatus(0x80));
            Assert.Equal(0x80u, pq.GetStatus());
            Assert.True(pq.SetCommand(1));
        }

        [Fact]
        public void PrintQueue_PrintsRawJobsWithTheirProperties()
        {
            var pq = Queue("Raw");
            var data = new byte[] { 0x1B, 0x45, 1, 2, 3 };
            // The first document is completed and kept, while the second is aborted. So GetJobs
            // must list exactly one job, carrying the id that StartDoc returned.
            Assert.True(pq.StartDoc("report", "RAW", out var id));
            Assert.True(pq.StartPage());
            Assert.True(pq.Write(data));
            Assert.True(pq.EndPage());
            Assert.True(pq.EndDoc());
            Assert.True(pq.StartDoc("dropped"));
            Assert.True(pq.Abort());

            var job = Assert.Single(pq.GetJobs());
            Assert.Equal(id, job.Id);
            Assert.Equal("report", job.Document);
            Assert.Equal("RAW", job.DataType);
            // Properties come back as name and value pairs with typed values: Size as long,
            // FirstByte as byte, Header as the raw bytes. ToDictionary throws on a repeated name,
            // so this also checks that names are unique.
            var props = pq.GetJobs()[0].GetProperties().ToDictionary(x => x.Name);
            Assert.Equal((long)data.Length, props["Size"].Value);
            Assert.Equal((byte)0x1B, props["FirstByte"].Value);
            Assert.Equal(data, props["Header"].Value);
            // ToString formats a property as name, colon, value. An unknown name gives null rather
            // than an exception.
            Assert.Equal("Size: 5", job.GetProperty("Size").ToString());
            Assert.Null(job.GetProperty("Missing"));
        }

        [Fact]
        public void PrintQueue_SetsReadsListsAndDeletesPrinterData()
        {
            var pq = Queue("Data");
            // Each overload stores a different value type under its own name. The matching typed
            // getter reads it back, while reading the uint through the string getter returns
            // false.
            Assert.True(pq.SetPrinterData("Text", "hello"));
            Assert.True(pq.SetPrinterData("List", new[] { "a", "b" }));
            Assert.True(pq.SetPrinterData("Word", 42u));
            Assert.True(pq.SetPrinterData("Long", 1UL << 40));
            // The backslash makes a key path: the key listing below shows a Talvetor key with a
            // Sub subkey.
            Assert.True(pq.SetPrinterDataEx("Talvetor\\Sub", "Ex", "value"));

            Assert.True(pq.GetPrinterData("Text", out string text));
            Assert.Equal("hello", text);
            Assert.True(pq.GetPrinterData("List", out string[] list));
            Assert.Equal(new[] { "a", "b" }, list);
            Assert.True(pq.GetPrinterData("Word", out uint word));
            Assert.Equal(42u, word);
            Assert.True(pq.GetPrinterData("Long", out ulong lng));
            Assert.Equal(1UL << 40, lng);
            Assert.False(pq.GetPrinterData("Word", out string _));
            Assert.True(pq.GetPrinterDataEx("Talvetor\\Sub", "Ex", out string ex));
            Assert.Equal("value", ex);

            // Top-level keys come back in no fixed order, so they are sorted before comparing.
            // PrinterDriverData is listed alongside the key created above.
            Assert.Equal(new[] { "PrinterDriverData", "Talvetor" }, pq.GetPrinterKeys().OrderBy(x => x));
            Assert.Equal(new[] { "Sub" }, pq.GetPrinterKeys("Talvetor"));

            Assert.True(pq.DeletePrinterData("Text"));
            Assert.False(pq.GetPrinterData("Text", out string _));
            // Deleting a value that is already gone returns false.
            Assert.False(pq.DeletePrinterData("Text"));
            Assert.True(pq.DeletePrinterDataEx("Talvetor\\Sub", "Ex"));
        }

        [Fact]
        public void PrintQueue_ListsQueuesAndTheDefault()
        {
            Queue("Listed");
            // Remote gets attributes=0x10. The asserts below expect the 0x02 filter to leave it
            // out, while the unfiltered list includes it.
            WinApi.AddPrinter("Remote", "port=NET:\nattributes=0x10");
            // The default queue name is read from a plain file named default in the shared folder.
            File.WriteAllText(Path.Combine(WinApi.Dir, "default"), "Listed");
            var local = PrintQueue.GetPrintQueueNames(0x02);
            Assert.Contains("Listed", local);
            Assert.DoesNotContain("Remote", local);
            Assert.Contains("Remote", PrintQueue.GetPrintQueueNames());
            Assert.Equal("Listed", PrintQueue.GetDefaultQueueName());
            Assert.Equal("Listed", PrintQueue.GetDefaultPrintQueue().Name);
            // Every listed queue must open, including ones that other tests in the same run added.
            Assert.All(PrintQueue.GetPrintQueues(), x => Assert.True(x.IsValid));
        }

        [Fact]
        public void PrintQueue_ReportsCapabilitiesPortsAndDriverDate()
        {
            var pq = Queue("Caps");
            var caps = pq.Capabilities;
            Assert.True(caps.Color);
            Assert.True(caps.Collate);
            Assert.True(caps.Duplex);
            Assert.False(caps.Stapling);
            Assert.Equal(99, caps.Copies);
            Assert.Equal(new[] { "Tray 1", "Manual Feed" }, caps.BinNames);
            // Paper values keep the CONF order, 9 then 1, unsorted.
            Assert.Equal(new short[] { 9, 1 }, caps.Papers.Select(x => x.Value));
            Assert.Equal(2159, caps.Papers[1].Width);

            var ports = pq.Ports;
            // Ports follow the comma-separated port entry in order. Every port shares the single
            // description and monitor name.
            Assert.Equal(new[] { "TALV1:", "TALV2:" }, ports.Select(x => x.Name));
            Assert.All(ports, x => Assert.Equal("Talvetor Port", x.Description));
            Assert.Equal("Talvetor Monitor", ports[1].MonitorName);

            // Compared after ToUniversalTime, so the driverdate line must come back as midnight
            // UTC of that day.
            Assert.Equal(new DateTime(2024, 3, 15), pq.Driver.Date.ToUniversalTime());
        }

        [Fact]
        public void Paper_FindsExactAndMostMatchingSizes()
        {
            // GetPaper looks a paper up by its value. FindExact takes width and height in inches
            // in either orientation and returns null when nothing matches. FindMostMatching picks
            // the closest portrait entry, so 8.5 by 11.05 lands on Letter rather than A4.
            Assert.Equal("A4", Paper.GetPaper(9).Name);
            Assert.Equal("A4", Paper.FindExact(8.27, 11.69, Paper.StandardPapers).Name);
            Assert.Equal("A4", Paper.FindExact(11.69, 8.27, Paper.StandardPapers).Name);
            Assert.Null(Paper.FindExact(5, 5, Paper.StandardPapers));
            Assert.Equal("A4", Paper.FindMostMatching(8.3, 11.6, Paper.StandardPortraitPapers).Name);
            Assert.Equal("Letter", Paper.FindMostMatching(8.5, 11.05, Paper.StandardPortraitPapers).Name);
        }
    }
}
