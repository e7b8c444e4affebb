/*
 * Unit tests for the Lorvara core helpers. Each fact drives one helper through its public calls
 * and asserts what comes back. Some tests touch shared process state: AutoConfig writes a JSON
 * file in the current folder and watches it, and Configuration and Translation write global keys
 * under a tests. prefix. The Finalization test starts this assembly again as a separate dotnet
 * process whose Main is Program below. AutoConfigTarget, Program and CallerProbe exist only as
 * targets for those tests.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Lorvara.IO;
using Lorvara.Security;
using Lorvara.Threading;
using Xunit;

namespace Lorvara.Tests
{
    /// <summary>
    /// Filled by AutoConfig from the section keyed by this type's full name; its fields are static
    /// so the test can read them with no instance.
    /// </summary>
    public static class AutoConfigTarget
    {
        public static int Number;
        /// <summary>
        /// No code here assigns it, so the nested check passes only if AutoConfig creates the Inner
        /// object itself.
        /// </summary>
        public static Inner Child;

        public class Inner
        {
            public string Name;
        }
    }

    /// <summary>
    /// The test assembly run as a program: subscribes to Finalization.Run and ends.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// args[0] is the temp file path passed by the Finalization test. Main returns right after
        /// subscribing, so the file is written only if the handler fires as the process ends.
        /// </summary>
        public static void Main(string[] args) => Finalization.Run += () => File.WriteAllText(args[0], "ran");
    }

    public class CallerProbe
    {
        /// <summary>
        /// Passing its own type asks GetCallingType to skip this frame, so the result is the type
        /// of whoever called Who.
        /// </summary>
        public static Type Who() => Diagnostics.GetCallingType(typeof(CallerProbe));
    }

    public class CoreTests
    {
        [Fact]
        public void Args_ReadsSwitchesValuesAndAlternatives()
        {
            // Covers the accepted forms. -a:1 and -d:"..." join name and value with a colon, -b 2
            // takes the next token, and /c also marks a switch. Quotes keep spaces inside one
            // value and are stripped. free stands alone as a positional value, and -flag has no
            // value because the next token is another switch.
            var args = new Args("-a:1 -b 2 /c \"x y\" free -flag -d:\"my file.json\"");
            Assert.Equal("1", args["a"]);
            Assert.Equal("my file.json", args["d"]);
            // The switch was written as -b, so lookup ignores case.
            Assert.Equal("2", args["B"]);
            Assert.Equal("x y", args["c"]);
            Assert.True(args.Exists("flag"));
            Assert.Null(args["flag"]);
            Assert.Contains("free", args.Values);
            // Registers config as another name for c, after which both names read the same value.
            args.Alternatives("c", "config");
            Assert.Equal("x y", args["config"]);
        }

        [Fact]
        public void Async_AwaitRunsTheTaskToItsResult()
        {
            // The delegate's arguments follow it, so 3 and 4 yield a task of 7 that Await blocks
            // on.
            Assert.Equal(7, Async.Await((int a, int b) => Task.FromResult(a + b), 3, 4));
        }

        [Fact]
        public void AutoConfig_SetsStaticAndNestedMembersFromTheFile()
        {
            // A bare file name, in the current folder.
            var file = Path.GetRandomFileName() + ".json";
            // The top-level key is the full name of the target type; member names below it map to
            // its static fields, and Child's object maps onto an Inner instance.
            File.WriteAllText(file, "{ \"Lorvara.Tests.AutoConfigTarget\": { \"Number\": 5, \"Child\": { \"Name\": \"deep\" } } }");
            AutoConfig.Init(file);
            Assert.Equal(5, AutoConfigTarget.Number);
            Assert.Equal("deep", AutoConfigTarget.Child.Name);

            // A change to the file is loaded again.
            File.WriteAllText(file, "{ \"Lorvara.Tests.AutoConfigTarget\": { \"Number\": 6 } }");
            // The reload happens in the background, so the test polls for up to ten seconds rather
            // than checking once.
            Assert.True(SpinWait.SpinUntil(() => AutoConfigTarget.Number == 6, 10000));
            File.Delete(file);
        }

        [Fact]
        public void Base32_WritesFiveBitsPerCharacterWithoutLeadingZeros()
        {
            // Digits run from A for zero: 1 is the single digit B, and 32 is 1×32 + 0, written BA
            // with no leading A digits.
            Assert.Equal("B", 1.ToBase32());
            Assert.Equal("BA", 32.ToBase32());
        }

        [Fact]
        public void Configuration_GivesTheStoredValueOfTheAskedType()
        {
            Configuration.Update("tests.port", 5000);
            Assert.Equal(5000, Configuration.GetInt32("tests.port"));
            // Values keep their stored type: an int stored under the key is not turned into text,
            // so GetString returns null.
            Assert.Null(Configuration.GetString("tests.port"));
        }

        [Fact]
        public void Cuid_TextFormParsesBackAndOrders()
        {
            var a = Cuid.NewCuid();
            var text = a.ToString();
            // Thirty-two characters drawn from the upper-case letters and the digits 2 to 7.
            Assert.Matches("^[A-Z2-7]{32}$", text);
            Assert.Equal(a, Cuid.Parse(text));
            Assert.NotEqual(a, Cuid.NewCuid());

            // Two values that differ only in the first character order by that character, A before
            // B.
            var low = Cuid.Parse("A" + new string('A', 31));
            var high = Cuid.Parse("B" + new string('A', 31));
            Assert.True(((IComparable<Cuid>)low).CompareTo(high) < 0);
            // Lower-case input is refused rather than folded to upper case.
            Assert.Throws<ArgumentException>(() => Cuid.Parse(new string('a', 32)));
        }

        [Fact]
        public void Diagnostics_GetCallingTypeSkipsTheGivenType()
        {
            // The probe's own frame is skipped, leaving this test class as the caller.
            Assert.Equal(typeof(CoreTests), CallerProbe.Who());
        }

        [Fact]
        public void Finalization_RunsItsEventWhenTheProcessEnds()
        {
            var file = Path.GetTempFileName();
            // Runs this test assembly as a program with the temp file as its argument. The file
            // holds ran only if the Finalization.Run handler fired while that process ended.
            using (var p = System.Diagnostics.Process.Start("dotnet", $"\"{typeof(Program).Assembly.Location}\" \"{file}\""))
                p.WaitForExit();
            Assert.Equal("ran", File.ReadAllText(file));
        }

        [Fact]
        public void HGLOBAL_FreesTheMemoryItOwns()
        {
            // A non-zero pointer makes a valid handle, and disposing it closes the handle. A zero
            // pointer is reported invalid from the start.
            var h = new HGLOBAL(Marshal.AllocHGlobal(16));
            Assert.False(h.IsInvalid);
            h.Dispose();
            Assert.True(h.IsClosed);
            Assert.True(new HGLOBAL(IntPtr.Zero).IsInvalid);
        }

        [Fact]
        public void CrcStream_RoundTripsWithTheSameKeys()
        {
            var key = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 };
            var data = Enumerable.Range(0, 1001).Select(i => (byte)i).ToArray();
            var ms = new MemoryStream();
            // Disposing the writer must leave ms open, as the reads below set its position and
            // reuse it.
            using (var w = new CrcStream(ms, key))
                w.Write(data, 0, data.Length);
            Assert.Equal(8, key.Length);
            Assert.NotEqual(data, ms.ToArray());

            ms.Position = 0;
            var back = new byte[data.Length];
            using (var r = new CrcStream(ms, key))
            {
                // The 1001 bytes are read in two calls of 100 and 901, and each call must return
                // its full count. Reading with the same key yields the original bytes.
                Assert.Equal(100, r.Read(back, 0, 100));
                Assert.Equal(901, r.Read(back, 100, 901));
            }
            Assert.Equal(data, back);
        }

        [Fact]
        public void LoadBalance_LendsTheLeastUsedItem()
        {
            var disposed = 0;
            using (var lb = new LoadBalance<string>())
            {
                // Called once for each added item when the balancer is disposed, which gives 2
                // below.
                lb.DisposeInstance = x => disposed++;
                lb.Add("a");
                lb.Add("b");
                // Both items start unused, so the first loan takes a in order of addition and the
                // second takes b, then the least used.
                var l1 = lb.Get();
                var l2 = lb.Get();
                Assert.Equal("a", l1.Value);
                Assert.Equal("b", l2.Value);
                l1.Dispose();
                // Disposing l1 returns its loan, so a again has fewer loans than b.
                Assert.Equal("a", lb.Get().Value);
            }
            Assert.Equal(2, disposed);
            // A balancer with no items cannot lend and throws.
            Assert.Throws<InvalidOperationException>(() => new LoadBalance<int>().Get());
        }

        [Fact]
        public void LoadOnceProperty_GivesItsValueOrDefault()
        {
            int value = new LoadOnceProperty<int>(3);
            // A null property converts to the type's default, 0 for int.
            int none = (LoadOnceProperty<int>)null;
            Assert.Equal(3, value);
            Assert.Equal(0, none);
        }

        [Theory]
        [InlineData("8/2*2", 8)]
        [InlineData("(2)(3)", 6)]
        [InlineData("2a(3)", 24)]
        [InlineData("10 -5", 5)]
        [InlineData("5*-3", -15)]
        public void Math_CalculateFollowsOperatorPrecedence(string expression, int expected)
        {
            // The second argument is the value of a, so in 2a(3) the adjacent factors multiply as
            // 2 × 4 × 3 = 24. 8/2*2 goes left to right to 8, and (2)(3) multiplies to 6. 10 -5
            // subtracts to 5, and 5*-3 takes -3 as a negative operand.
            Assert.Equal(expected, Math.Calculate(expression, 4m));
        }

        [Fact]
        public void Math_MinMaxSumAndErrors()
        {
            Assert.Equal(1, Math.Min(3, 1, 2));
            Assert.Equal(3, Math.Max(3, 1, 2));
            // The byte sum wraps: 200 + 100 = 300, and 300 − 256 = 44.
            Assert.Equal((byte)44, Math.Sum((byte)200, (byte)100));
            // Unbalanced parentheses on either side raise ArithmeticException.
            Assert.Throws<ArithmeticException>(() => Math.Calculate("(1+2"));
            Assert.Throws<ArithmeticException>(() => Math.Calculate("1+2)"));
        }

        [Fact]
        public void Memory_SwapExchangesValues()
        {
            int a = 1, b = 2;
            Memory.Swap(ref a, ref b);
            Assert.Equal((2, 1), (a, b));
        }

        [Fact]
        public void POCatalog_KeepsMsgidsThatDifferInCaseAndTheLastEntry()
        {
            var file = Path.GetTempFileName();
            // Two msgids differ only in case. The second msgstr starts empty and continues on the
            // next quoted line, whose \n escape becomes a newline. The last entry ends the file
            // with no blank line after it.
            File.WriteAllText(file, "msgid \"Save\"\nmsgstr \"Speichern\"\n\nmsgid \"save\"\nmsgstr \"\"\n\"sichern\\n\"\n\nmsgid \"Last\"\nmsgstr \"Letzte\"\n", Encoding.UTF8);
            var catalog = POCatalog.FromFile(file);
            Assert.Equal("Speichern", catalog.GetString("Save"));
            Assert.Equal("sichern\n", catalog.GetString("save"));
            Assert.Equal("Letzte", catalog.GetString("Last"));
            // An msgid with no entry returns itself.
            Assert.Equal("Other", catalog.GetString("Other"));
        }

        [Fact]
        public void Resources_ReadsEmbeddedResources()
        {
            Assert.Equal("Hällo resource\n", Resources.GetString(typeof(CoreTests), "Lorvara.Tests.Data.hello.txt"));
            // The 16 bytes are the UTF-8 form of the text: H 1, ä 2, llo 3, space 1, resource 8
            // and the newline 1, so the resource holds no byte order mark.
            Assert.Equal(16, Resources.GetBytes(typeof(CoreTests), "Lorvara.Tests.Data.hello.txt").Length);
        }

        [Fact]
        public void SingleInstanceApplication_OnlyOneInstanceAquires()
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                // Mutex ACLs are Windows only: the type cannot start here.
                var e = Assert.ThrowsAny<Exception>(() => new SingleInstanceApplication("tests"));
                // The platform error may arrive as the thrown exception or as its inner exception;
                // both forms pass.
                Assert.IsType<PlatformNotSupportedException>(e.InnerException ?? e);
                return;
            }
            using (var first = new SingleInstanceApplication("tests"))
            using (var second = new SingleInstanceApplication("tests"))
            {
                Assert.True(first.Aquire());
                // The second attempt runs on a pool thread, as a mutex already held by this thread
                // could be entered by it again.
                Assert.False(Task.Run(() => second.Aquire()).Result);
            }
        }

        [Fact]
        public void ThreadCulture_EnsureRestoresTheCulture()
        {
            var before = Thread.CurrentThread.CurrentCulture;
            // 1031 selects de-DE; disposing the returned scope puts back the culture seen before.
            using (ThreadCulture.Ensure(1031))
                Assert.Equal("de-DE", Thread.CurrentThread.CurrentCulture.Name);
            Assert.Equal(before, Thread.CurrentThread.CurrentCulture);
        }

        [Fact]
        public void ThreadWait_WaitsOnlyTheRestOfTheTime()
        {
            var sw = System.Diagnostics.Stopwatch.StartNew();
            var wait = ThreadWait.FromNow();
            wait.Wait(60);
            // FromNow marks the start, and Wait(60) sleeps until 60 ms after it; the lower bound
            // of 55 allows for timer granularity.
            Assert.InRange(sw.ElapsedMilliseconds, 55, 2000);
            sw.Restart();
            // The same 60 ms since the start have already passed, so this wait returns at once.
            wait.Wait(60);
            Assert.InRange(sw.ElapsedMilliseconds, 0, 20);
        }

        [Fact]
        public void Tools_DistinctAndIntersect()
        {
            var cmp = StringComparer.OrdinalIgnoreCase;
            // Union in order of first appearance: B matches b under the case-insensitive comparer
            // and is dropped, while c is added.
            Assert.Equal(new[] { "a", "b", "c" }, Tools.GetDistinctArray(cmp, new[] { "a", "b" }, new[] { "B", "c" }));
            // Only b occurs in both; the copy from the first array is kept.
            Assert.Equal(new[] { "b" }, Tools.GetIntersectArray(cmp, new[] { "a", "b" }, new[] { "B", "c" }));
        }

        [Fact]
        public void Translation_UpdateReplacesAndFallsBackTo1033()
        {
            Translation.Update(1033, "tests.only-en", "english");
            Translation.Update(1031, "tests.key", "alt");
            // A second update of the same key replaces its value.
            Translation.Update(1031, "tests.key", "neu");
            Assert.Equal("neu", Translation.GetString(1031, "tests.key"));
            // The key exists only under 1033, which serves as the fallback for 1031; a key found
            // in neither gives null.
            Assert.Equal("english", Translation.GetString(1031, "tests.only-en"));
            Assert.Null(Translation.GetString(1031, "tests.none"));
        }

        [Fact]
        public void EnterLeaveLock_RunsOneAtATimeAndDropsCallersBeyondItsLimit()
        {
            // A limit of 2 admits one caller running and one waiting; a third caller is turned
            // away.
            var lck = new EnterLeaveLock(2);
            var busy = new ManualResetEventSlim();
            var release = new ManualResetEventSlim();
            var runs = 0;
            var first = new Thread(() => lck.Run(() => { busy.Set(); release.Wait(); Interlocked.Increment(ref runs); }));
            first.Start();
            // Waits until the first thread is inside the lock before the second one starts.
            busy.Wait();
            var second = new Thread(() => lck.Run(() => Interlocked.Increment(ref runs)));
            second.Start();
            // Allows up to five seconds for the second thread to block, which shows it is queued
            // behind the first.
            Assert.True(SpinWait.SpinUntil(() => (second.ThreadState & ThreadState.WaitSleepJoin) != 0, 5000));
            var dropped = true;
            // This third caller exceeds the limit, so Run returns without calling the action.
            lck.Run(() => dropped = false);
            Assert.True(dropped);
            release.Set();
            first.Join();
            second.Join();
            // Both admitted actions ran once each after the release.
            Assert.Equal(2, runs);
        }
    }
}
