/*
 * Tests HttpServer, HttpServerWithFormData and the WebSocket classes with the .NET HttpClient and
 * ClientWebSocket on loopback. Server echoes the method, decoded path, query values and body
 * length, repeated 100 times. It also records each request's remote endpoint so keep-alive can be
 * checked, and for /ws performs the upgrade by hand and echoes frames with every byte inverted.
 * FormServer answers with the name field, the SHA-1 of the uploaded file and whether a field named
 * none exists.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Lorvara.IO;
using Lorvara.Net;
using Xunit;

namespace Lorvara.Tests
{
    public class HttpTests
    {
        private class Server : HttpServer
        {
            public readonly ConcurrentBag<EndPoint> Clients = new ConcurrentBag<EndPoint>();

            protected override void ProcessAsync(Socket sock, Http http)
            {
                // One entry per request, so two requests over one connection give two equal
                // endpoints.
                Clients.Add(sock.RemoteEndPoint);
                if (http.Path == "/ws")
                {
                    AcceptWebSocket(http);
                    return;
                }
                var body = new MemoryStream();
                // Reads the whole request body first, chunked or not, to report its length.
                http.CopyTo(body);
                http.Status = 200;
                http.StatusDescription = "OK";
                http.SetResponseContentType("text/plain", Encoding.UTF8);
                // A session cookie in the request earns a seen cookie in the reply.
                if (http.Cookies["session"] != null)
                    http.Cookies.Add(new Cookie("seen", "yes"));
                var text = $"{http.Method} {http.Path} a={http.QueryString["a"]} b={http.QueryString["b"]} body={body.Length}\n";
                // Answers far more than one chunk, so a chunked reply has several.
                var bytes = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat(text, 100)));
                // No content length is set, and the test below expects this reply to arrive
                // chunked.
                http.Write(bytes, 0, bytes.Length);
            }

            private static void AcceptWebSocket(Http http)
            {
                // Builds the handshake answer: SHA-1 of the client key joined with the fixed
                // WebSocket GUID, in Base64.
                var key = (string)http.RequestHeaders["Sec-WebSocket-Key"];
                var accept = Convert.ToBase64String(SHA1.HashData(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
                // The 101 reply is written as raw bytes through InterBuffer over the Http object,
                // not through Status and the header properties.
                var raw = new InterBuffer(http);
                raw.WriteBytes(Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n"));
                using (var ws = new Lorvara.Net.WebSocketStream(new Lorvara.Net.WebSocket(raw, false), true))
                {
                    var buffer = new byte[100];
                    // Reads up to 100 bytes at a time until Read returns 0, inverts each byte and
                    // writes back the same count, so a 300-byte message comes back in pieces.
                    for (int n; (n = ws.Read(buffer, 0, buffer.Length)) > 0;)
                    {
                        for (var i = 0; i < n; i++)
                            buffer[i] ^= 0xFF;
                        ws.Write(buffer, 0, n);
                    }
                }
            }
        }

        private class FormServer : HttpServerWithFormData
        {
            protected override void ProcessAsync(Socket sock, HttpWithFormData http)
            {
                // Takes the first form part named file, or an empty array when there is none.
                var file = http.Content.FormData.FirstOrDefault(x => x.Name == "file")?.GetContentBytes() ?? new byte[0];
                http.Status = 200;
                http.StatusDescription = "OK";
                // Three fields joined by bars: the name value, the SHA-1 of the file in hex, and
                // whether a field named none was sent.
                var text = $"{http.FormData["name"]}|{Convert.ToHexString(SHA1.HashData(file))}|{http.FormData.ContainsKey("none")}";
                var bytes = Encoding.UTF8.GetBytes(text);
                http.ResponseContentLength = bytes.Length;
                http.Write(bytes, 0, bytes.Length);
            }
        }

        private static T Started<T>(T server) where T : TcpServer
        {
            // Port 0 picks a free port; tests read it back from LocalEndPoint.
            server.Start(IPAddress.Loopback, 0);
            return server;
        }

        [Fact]
        public async Task HttpServer_DecodesTheQueryOnceAndKeepsTheConnection()
        {
            using (var server = Started(new Server()))
            using (var client = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:" + server.LocalEndPoint.Port) })
            {
                // Each escape is decoded once. %26x%3D1 stays one value, &x=1, instead of
                // splitting into more parameters. %C3%A9 becomes é as UTF-8, %2B gives a plus sign
                // rather than a space, and %20 in the path becomes a space.
                var first = await client.GetStringAsync("/echo%20path?a=%26x%3D1&b=%C3%A9%2B");
                Assert.StartsWith("GET /echo path a=&x=1 b=é+ body=0\n", first);
                var second = await client.GetAsync("/again");
                // The long reply with no length comes back chunked.
                Assert.Equal("chunked", second.Headers.TransferEncoding.Single().Value);
                Assert.Equal(2, server.Clients.Count);
                // Two requests but one distinct endpoint: HttpClient reused the same connection.
                Assert.Single(server.Clients.Distinct());
            }
        }

        [Fact]
        public async Task HttpServer_ReadsAChunkedBodyAndAnswersCookies()
        {
            using (var server = Started(new Server()))
            using (var client = new HttpClient(new HttpClientHandler { UseCookies = false }))
            {
                var request = new HttpRequestMessage(HttpMethod.Post, "http://127.0.0.1:" + server.LocalEndPoint.Port + "/up");
                request.Headers.Add("Cookie", "session=1; other=2");
                // The body is sent chunked with Expect: 100-continue set, and the server must
                // still read all 5000 bytes.
                request.Headers.TransferEncodingChunked = true;
                request.Headers.ExpectContinue = true;
                request.Content = new StreamContent(new MemoryStream(new byte[5000]));
                var response = await client.SendAsync(request);
                Assert.StartsWith("POST /up a= b= body=5000\n", await response.Content.ReadAsStringAsync());
                // Exactly one Set-Cookie header, for the seen cookie.
                Assert.StartsWith("seen=yes;", Assert.Single(response.Headers.GetValues("Set-Cookie")));
            }
        }

        [Fact]
        public async Task HttpServerWithFormData_ReadsFieldsAndBinaryFiles()
        {
            // The file holds mail terminators and dots after line breaks that must stay as sent.
            var file = Encoding.ASCII.GetBytes("line\r\n.\r\n..two\r\n").Concat(Enumerable.Range(0, 256).Select(x => (byte)x)).ToArray();
            using (var server = Started(new FormServer()))
            using (var client = new HttpClient())
            {
                var form = new MultipartFormDataContent();
                var name = new ByteArrayContent(Encoding.UTF8.GetBytes("Jürgen"));
                // Set by hand so the part has a name but no file name, making it a plain field.
                name.Headers.Add("Content-Disposition", "form-data; name=\"name\"");
                form.Add(name);
                form.Add(new ByteArrayContent(file), "file", "data.bin");
                var response = await client.PostAsync("http://127.0.0.1:" + server.LocalEndPoint.Port + "/form", form);
                // A matching hash shows the binary part arrived byte for byte, and the name
                // arrives decoded from UTF-8.
                Assert.Equal($"Jürgen|{Convert.ToHexString(SHA1.HashData(file))}|False", await response.Content.ReadAsStringAsync());

                // A body that is not multipart gives an empty name, the hash of an empty file and
                // no none field.
                response = await client.PostAsync("http://127.0.0.1:" + server.LocalEndPoint.Port + "/form", new ByteArrayContent(new byte[0]));
                Assert.Equal($"|{Convert.ToHexString(SHA1.HashData(new byte[0]))}|False", await response.Content.ReadAsStringAsync());
            }
        }

        [Fact]
        public async Task WebSocketStream_ExchangesBinaryFramesWithClientWebSocket()
        {
            using (var server = Started(new Server()))
            using (var ws = new ClientWebSocket())
            {
                await ws.ConnectAsync(new Uri("ws://127.0.0.1:" + server.LocalEndPoint.Port + "/ws"), CancellationToken.None);
                // 300 bytes exceed the server's 100-byte read buffer, so the reply may come in
                // several frames and is collected until all bytes are in.
                var payload = Enumerable.Range(0, 300).Select(x => (byte)x).ToArray();
                await ws.SendAsync(payload, WebSocketMessageType.Binary, true, CancellationToken.None);
                var received = new MemoryStream();
                var buffer = new byte[1024];
                while (received.Length < payload.Length)
                {
                    var r = await ws.ReceiveAsync(buffer, CancellationToken.None);
                    Assert.Equal(WebSocketMessageType.Binary, r.MessageType);
                    received.Write(buffer, 0, r.Count);
                }
                // Each byte comes back inverted by the server.
                Assert.Equal(payload.Select(x => (byte)(x ^ 0xFF)), received.ToArray());
                await ws.CloseAsync(WebSocketCloseStatus.NormalClosure, "done", CancellationToken.None);
                // A normal close completes the closing exchange, leaving the socket Closed.
                Assert.Equal(WebSocketState.Closed, ws.State);
            }
        }
    }
}
