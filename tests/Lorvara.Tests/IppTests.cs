/*
 * Runs the Lorvara IPP code against the ipptool command-line client over loopback HTTP, and also
 * checks the Ipp encoding on its own. RunIpptool starts an HttpListener on a free port, runs Serve
 * on a pool thread, then launches ipptool with a test file. Serve decodes each request, records it
 * with its document bytes in mRequests and answers it. The tests then take the recorded requests
 * in arrival order and check their parsed fields. The remaining tests write an Ipp to a stream and
 * read it back, or call Validate and GeneratePrinterAttributes without any network.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Lorvara.Net;
using Xunit;

namespace Lorvara.Tests
{
    public class IppTests
    {
        /// <summary>
        /// Group tag for the job-id attribute, which is added to the answer for every operation
        /// other than Get-Printer-Attributes.
        /// </summary>
        private static readonly IppTag JOB_GROUP = (IppTag)0x02;

        /// <summary>
        /// The Serve thread fills this queue and the test thread drains it, so it must be a
        /// concurrent queue; xUnit builds a new IppTests for each test, so every test starts with
        /// it empty.
        /// </summary>
        private readonly ConcurrentQueue<(Ipp Request, byte[] Document)> mRequests = new ConcurrentQueue<(Ipp, byte[])>();

        /// <summary>
        /// A loopback printer endpoint: reads each request with Ipp.ReadFrom and answers it the way
        /// a printer built on Lorvara.Net does.
        /// </summary>
        private void Serve(HttpListener listener, IppPrinterConfiguration printer)
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                // Stopping the listener makes GetContext throw, and that is how RunIpptool ends
                // this loop.
                try { ctx = listener.GetContext(); } catch (Exception) { return; }
                var request = Ipp.ReadFrom(ctx.Request.InputStream);
                var document = new MemoryStream();
                // Whatever follows the IPP attributes in the body is the document; it is copied
                // out so the print-job test can compare it byte for byte.
                request.EnsureInputStream(ctx.Request.InputStream).CopyTo(document);
                mRequests.Enqueue((request, document.ToArray()));

                // A request that fails Validate still gets a response, carrying the status
                // Validate reported instead of OK.
                var response = request.CreateResponse(request.Validate(out var status) ? (short)IppStatus.IPP_STATUS_OK : status);
                response.AddCharset(IppAttribute.ATTRIBUTES_CHARSET, IppTag.IPP_TAG_OPERATION, "utf-8");
                response.AddLanguage(IppAttribute.ATTRIBUTES_NATURAL_LANGUAGE, IppTag.IPP_TAG_OPERATION, "en");
                // OpStatus holds the operation code on a request and the status code on a
                // response.
                if (request.OpStatus == (short)IppOperation.IPP_OP_GET_PRINTER_ATTRIBUTES)
                {
                    response.GeneratePrinterAttributes(request.RequestedAttributes, printer);
                    // Requested attributes that GeneratePrinterAttributes could not supply are
                    // returned as unsupported.
                    response.EnsureUnsupportedAttributes(request.RequestedAttributes);
                }
                else
                    response.AddInteger("job-id", JOB_GROUP, 1);

                // The response is encoded into memory first so it can be written to the HTTP
                // output in one call.
                var body = new MemoryStream();
                response.WriteTo(body);
                ctx.Response.ContentType = "application/ipp";
                ctx.Response.OutputStream.Write(body.ToArray(), 0, (int)body.Length);
                ctx.Response.Close();
            }
        }

        private string RunIpptool(params string[] args)
        {
            // Binding to port 0 lets the system pick a free port; the lambda reads that port and
            // stops the listener so HttpListener can bind the same number.
            var port = new TcpListener(IPAddress.Loopback, 0).Cast(l => { l.Start(); var p = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop(); return p; });
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add($"http://*:{port}/");
                listener.Start();
                var printer = new IppPrinterConfiguration
                {
                    Name = "TALVETOR Print", Info = "Tests", Location = "Here", MakeAndModel = "Lorvara",
                    PrinterUri = new Uri($"ipp://127.0.0.1:{port}/ipp/print"), IconUri = new Uri($"http://127.0.0.1:{port}/icon.png"),
                    PrinterMoreInfo = new Uri($"http://127.0.0.1:{port}/"), MaxCopies = 99,
                };
                // Serve blocks in GetContext, so it runs on its own task while this thread waits
                // for ipptool.
                var server = Task.Run(() => Serve(listener, printer));

                var psi = new ProcessStartInfo("ipptool") { RedirectStandardOutput = true, RedirectStandardError = true };
                // -t asks ipptool for a test report and -v adds detail; -T 10 sets a ten-second
                // timeout, which keeps a stuck exchange from hanging the test.
                psi.ArgumentList.Add("-tv");
                psi.ArgumentList.Add("-T");
                psi.ArgumentList.Add("10");
                // Every argument but the last is passed as an ipptool option, and the last names
                // the .test file under Data/ipp that follows the printer URI; for example ("-f",
                // file, "print-job.test") becomes -f file, then the URI, then the test path.
                foreach (var a in args.Take(args.Length - 1))
                    psi.ArgumentList.Add(a);
                psi.ArgumentList.Add($"ipp://127.0.0.1:{port}/ipp/print");
                psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Data", "ipp", args.Last()));
                using (var p = Process.Start(psi))
                {
                    // Both output streams are collected so that a failing exit code shows
                    // ipptool's full output as the assertion message.
                    var output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
                    p.WaitForExit();
                    // Stopping the listener ends the Serve loop before the listener is disposed.
                    listener.Stop();
                    Assert.True(p.ExitCode == 0, output);
                    return output;
                }
            }
        }

        [Fact]
        public void GetPrinterAttributes_FromIpptoolIsReadAndAnswered()
        {
            // The file's second request asks for "all".
            RunIpptool("get-printer-attributes.test");
            // Requests are queued in the order ipptool sent them, so the first one taken is the
            // file's first request.
            Assert.True(mRequests.TryDequeue(out var r));
            Assert.Equal(new Version(2, 0), r.Request.Version);
            Assert.Contains("printer-name", r.Request.RequestedAttributes);
            Assert.True(mRequests.TryDequeue(out r));
            Assert.Equal(new[] { "all" }, r.Request.RequestedAttributes);
        }

        [Fact]
        public void PrintJob_FromIpptoolCarriesItsAttributesAndDocument()
        {
            var file = Path.Combine(AppContext.BaseDirectory, "Data", "ipp", "job.pdf");
            RunIpptool("-f", file, "print-job.test");
            Assert.True(mRequests.TryDequeue(out var r));
            Assert.Equal((short)IppOperation.IPP_OP_PRINT_JOB, r.Request.OpStatus);
            Assert.Equal("report", r.Request.JobName);
            Assert.Equal("tester", r.Request.RequestingUsername);
            Assert.Equal(2, r.Request.Copies);
            Assert.True(r.Request.Duplex);
            Assert.True(r.Request.IsPdfDocument);
            // A Print-Job request carries no job-id, so JobIds stays null.
            Assert.Null(r.Request.JobIds);
            // The stored document must equal the file passed to ipptool with -f, which shows that
            // Serve read the whole body after the attributes.
            Assert.Equal(File.ReadAllBytes(file), r.Document);
        }

        [Fact]
        public void WriteTo_KeepsGroupsAndValueTypesForASecondRead()
        {
            var ipp = Ipp.CreateWithLanguage(new Version(1, 1), IppOperation.IPP_OP_GET_JOBS, 7);
            ipp.AddKeyword("sides", IppTag.IPP_TAG_PRINTER, "one-sided");
            ipp.WithValues(v => v.AddKeyword("sides-supported", "one-sided", "two-sided-long-edge"));
            ipp.Add("reserved", IppTag.IPP_TAG_PRINTER, IppTag.IPP_TAG_RESERVED_STRING, "kept");
            // Of the two names, only "nothing" has no attribute in the message, so only it should
            // appear in the unsupported group checked below.
            ipp.EnsureUnsupportedAttributes(new[] { "sides", "nothing" });

            var ms = new MemoryStream();
            ipp.WriteTo(ms);
            ms.Position = 0;
            // Reading back what WriteTo produced checks that groups, value tags and the request id
            // survive the round trip.
            var back = Ipp.ReadFrom(ms);

            Assert.Equal(7, back.RequestId);
            var supported = back.First(x => x.Name == "sides-supported");
            Assert.Equal(IppTag.IPP_TAG_PRINTER, supported.GroupTag);
            Assert.Equal(new object[] { "one-sided", "two-sided-long-edge" }, supported.ToArray());
            // The reserved-string value tag must be written and read back unchanged together with
            // its value.
            Assert.Equal("kept", back.First(x => x.Name == "reserved")[0]);
            var unsupported = back.Single(x => x.GroupTag == IppTag.IPP_TAG_UNSUPPORTED_GROUP);
            Assert.Equal(new object[] { "nothing" }, unsupported.ToArray());

            // A range 1-9, then the integer 5 as a further value of the same attribute.
            var raw = new byte[] { 2, 0, 0, 0x0B, 0, 0, 0, 1, 0x04, 0x33, 0, 1, (byte)'r', 0, 8, 0, 0, 0, 1, 0, 0, 0, 9, 0x21, 0, 0, 0, 4, 0, 0, 0, 5, 0x03 };
            ms = new MemoryStream();
            // The hand-built bytes are read, written and read again, so the assertion tests what
            // WriteTo emits for an attribute whose values had different types.
            Ipp.ReadFrom(new MemoryStream(raw)).WriteTo(ms);
            ms.Position = 0;
            var point = (IppRange)Ipp.ReadFrom(ms).Single()[1];
            // The integer that followed the range comes back as a range from 5 to 5, which shows
            // that WriteTo writes it under the attribute's range value type.
            Assert.Equal((5, 5), (point.Lower, point.Upper));
        }

        [Fact]
        public void Validate_RejectsMissingVersionAndHeaders()
        {
            // A null version must fail Validate with version-not-supported.
            var ipp = Ipp.CreateWithLanguage(null, IppOperation.IPP_OP_PRINT_JOB);
            Assert.False(ipp.Validate(out var status));
            Assert.Equal((short)IppStatus.IPP_STATUS_ERROR_VERSION_NOT_SUPPORTED, status);

            // A request made with Create, unlike one made with CreateWithLanguage, is expected to
            // fail Validate with bad request.
            ipp = Ipp.Create(new Version(2, 0), IppOperation.IPP_OP_PRINT_JOB);
            Assert.False(ipp.Validate(out status));
            Assert.Equal((short)IppStatus.IPP_STATUS_ERROR_BAD_REQUEST, status);

            var printer = new IppPrinterConfiguration();
            var response = ipp.CreateResponse(IppStatus.IPP_STATUS_OK);
            // An empty IppPrinterConfiguration still answers printer-up-time, and the test expects
            // that value to be 1.
            response.GeneratePrinterAttributes(new[] { "printer-up-time" }, printer);
            Assert.Equal(1, response.Single()[0]);
        }
    }
}
