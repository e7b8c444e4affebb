// Stand-in for the web services the tray program calls: dortenexapi (upload requests, uploads,
// job tickets, file checks and deletions), kuarioapi (sign-in by password, RFID card and QR
// session) and updateapi (the version check), all on one loopback HTTP server. It keeps what it
// is sent. Sign-in is a plain stand-in: the users and cards it is started with or given, QR
// sessions that a test or the command line authorizes.
using System.Collections.Concurrent;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Lorvara.Stubs
{
    public class Services : IDisposable
    {
        public class StoredFile
        {
            public string Id, Parent, Name;
            public byte[] Content;
            public JObject Ticket;
            public bool Deleted;
        }

        private class Session
        {
            public string Id, Secret, Topic, User;
        }

        private readonly HttpListener mListener = new HttpListener();
        private readonly ConcurrentDictionary<string, string> mPasswords = new ConcurrentDictionary<string, string>();
        private readonly ConcurrentDictionary<string, string> mCards = new ConcurrentDictionary<string, string>();
        private readonly ConcurrentDictionary<string, string> mTokens = new ConcurrentDictionary<string, string>();
        private readonly ConcurrentDictionary<string, string> mParents = new ConcurrentDictionary<string, string>();
        private readonly ConcurrentDictionary<string, Session> mSessions = new ConcurrentDictionary<string, Session>();

        public ConcurrentDictionary<string, StoredFile> Files { get; } = new ConcurrentDictionary<string, StoredFile>();
        public Version LatestVersion { get; set; } = new Version(1, 0, 0);
        // Versions below it must update; without it, every version below the latest must.
        public Version RequiredVersion { get; set; }
        public string LatestVersionUrl { get; set; } = "http://127.0.0.1/download";
        public string Url { get; }

        public Services(int port)
        {
            Url = $"http://127.0.0.1:{port}";
            mListener.Prefixes.Add(Url + "/");
            mListener.Start();
            Task.Run(Serve);
        }

        public void AddUser(string name, string password) => mPasswords[name] = password;
        public void AddCard(string card, string user) => mCards[card] = user;

        /// <summary>
        /// Marks a QR session as signed in by the user, as the phone that scanned it would.
        /// </summary>
        public bool AuthorizeSession(string id, string user)
        {
            if (!mSessions.TryGetValue(id, out var session))
                return false;
            session.User = user;
            return true;
        }

        private string NewToken(string user)
        {
            var token = "tok-" + Guid.NewGuid().ToString("N");
            mTokens[token] = user;
            return token;
        }

        private async Task Serve()
        {
            while (mListener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await mListener.GetContextAsync(); } catch (Exception) { return; }
                _ = Task.Run(() =>
                {
                    try { Handle(ctx); }
                    catch (Exception ex) { Reply(ctx, 500, new { error = ex.Message }); }
                });
            }
        }

        private static void Reply(HttpListenerContext ctx, int status, object body = null)
        {
            ctx.Response.StatusCode = status;
            if (body != null)
            {
                var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body));
                ctx.Response.ContentType = "application/json";
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            ctx.Response.Close();
        }

        private static string Body(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                return reader.ReadToEnd();
        }

        private void Handle(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            var path = req.Url.AbsolutePath.TrimEnd('/').Split('/', StringSplitOptions.RemoveEmptyEntries);
            var route = req.HttpMethod + " /" + string.Join("/", path.Select((x, i) => i == 2 && path[1] == "files" && x != "uploadrequest" ? "{id}" : x));
            if (path.Length > 1 && path[1] == "personidentifications" || route == "POST /v1/personauthorizations")
            {
                if (string.IsNullOrEmpty(req.Headers["APIKEY"]))
                {
                    Reply(ctx, 401);
                    return;
                }
            }
            switch (route)
            {
                case "POST /v1/personauthorizations":
                {
                    var login = JObject.Parse(Body(req));
                    var user = (string)login["username"];
                    if (user != null && mPasswords.TryGetValue(user, out var password) && password == (string)login["password"])
                        Reply(ctx, 200, new { skuarioTokenReference = NewToken(user) });
                    else
                        Reply(ctx, 401);
                    return;
                }
                case "GET /v1/personidentifications":
                {
                    var card = req.QueryString["value"];
                    if (req.QueryString["type"] == "rfid" && card != null && mCards.TryGetValue(card, out var user))
                        Reply(ctx, 200, new { tokenReference = NewToken(user) });
                    else
                        Reply(ctx, 404, new { tokenReference = (string)null });
                    return;
                }
                case "POST /v1/personidentifications/session":
                {
                    var session = new Session { Id = Guid.NewGuid().ToString("N"), Secret = Guid.NewGuid().ToString("N") };
                    session.Topic = "sessions/" + session.Id;
                    mSessions[session.Id] = session;
                    Reply(ctx, 200, new { qrCodeLink = Url + "/qr/" + session.Id, id = session.Id, topic = session.Topic, secret = session.Secret });
                    return;
                }
                case "GET /v1/personidentifications/session":
                {
                    var id = req.QueryString["id"];
                    if (id != null && mSessions.TryGetValue(id, out var session) && session.Secret == req.QueryString["secret"] && session.User != null)
                        Reply(ctx, 200, new { tokenReference = NewToken(session.User) });
                    else
                        Reply(ctx, 404, new { tokenReference = (string)null });
                    return;
                }
                case "POST /v1/files/uploadrequest":
                {
                    var token = req.Headers["SKUARIO-Token-Reference"];
                    var user = token != null && mTokens.TryGetValue(token, out var owner) ? owner : req.Headers["Guest-Username"];
                    if (string.IsNullOrEmpty(user))
                    {
                        Reply(ctx, 401);
                        return;
                    }
                    var parent = Guid.NewGuid().ToString("N");
                    mParents[parent] = user;
                    Reply(ctx, 200, new { parentId = parent, qrCodeLink = Url + "/jobs/" + parent, jobCode = req.Headers["Guest-Job-Code"] ?? parent.Substring(0, 6) });
                    return;
                }
                case "POST /v1/files/{id}/upload":
                {
                    if (!mParents.ContainsKey(path[2]))
                    {
                        Reply(ctx, 404);
                        return;
                    }
                    var stored = new List<object>();
                    // The form is read with Lorvara's own parser, headers first.
                    var body = new MemoryStream();
                    var head = Encoding.ASCII.GetBytes("Content-Type: " + req.ContentType + "\r\n\r\n");
                    body.Write(head, 0, head.Length);
                    req.InputStream.CopyTo(body);
                    body.Position = 0;
                    using var form = new Lorvara.Net.Web.MultipartFormData(body, false);
                    foreach (var part in form.FormData)
                    {
                        var file = new StoredFile { Id = Guid.NewGuid().ToString("N"), Parent = path[2], Name = part.Filename ?? part.Name, Content = part.GetContentBytes() };
                        Files[file.Id] = file;
                        stored.Add(new { id = file.Id, kind = "file", name = file.Name });
                    }
                    Reply(ctx, 200, stored);
                    return;
                }
            }
            var found = path.Length > 2 && Files.TryGetValue(path[2], out var f) && !f.Deleted ? f : null;
            switch (route)
            {
                case "GET /v1/files/{id}":
                    Reply(ctx, found != null ? 200 : 404, found != null ? new { id = found.Id, kind = "file", name = found.Name } : null);
                    return;
                case "DELETE /v1/files/{id}":
                    if (found != null)
                        found.Deleted = true;
                    Reply(ctx, found != null ? 204 : 404);
                    return;
                case "DELETE /v1/files/{id}/jobticket":
                    if (found?.Ticket != null)
                        found.Ticket = null;
                    Reply(ctx, found == null ? 404 : 204);
                    return;
                case "PUT /v1/files/{id}/jobticket":
                    if (found != null)
                        found.Ticket = JObject.Parse(Body(req));
                    Reply(ctx, found == null ? 404 : 204);
                    return;
                case "PUT /v1/drivers/version":
                {
                    var asked = JObject.Parse(Body(req));
                    var version = new Version((int)asked["majorVersion"], (int)asked["minorVersion"], Math.Max(0, (int)asked["releaseVersion"]));
                    Reply(ctx, 200, new
                    {
                        majorVersion = LatestVersion.Major,
                        minorVersion = LatestVersion.Minor,
                        releaseVersion = Math.Max(0, LatestVersion.Build),
                        updateRequired = version < (RequiredVersion ?? LatestVersion),
                        updateAvailable = version < LatestVersion,
                        latestVersionURL = LatestVersionUrl,
                    });
                    return;
                }
            }
            Reply(ctx, 404);
        }

        public void Dispose()
        {
            mListener.Stop();
            mListener.Close();
        }

        /// <summary>
        /// Starts the services on a port: --port N, --user name:password, --card number:user,
        /// --latest 1.2.3. "authorize ID USER" on standard input signs a QR session in.
        /// </summary>
        public static void Main(string[] args)
        {
            var port = 5000;
            var users = new List<string[]>();
            var cards = new List<string[]>();
            Version latest = null;
            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--user": users.Add(args[i + 1].Split(':', 2)); break;
                    case "--card": cards.Add(args[i + 1].Split(':', 2)); break;
                    case "--latest": latest = Version.Parse(args[i + 1]); break;
                }
            }
            using (var services = new Services(port))
            {
                users.ForEach(x => services.AddUser(x[0], x[1]));
                cards.ForEach(x => services.AddCard(x[0], x[1]));
                if (latest != null)
                    services.LatestVersion = latest;
                Console.WriteLine("Listening on " + services.Url);
                for (string line; (line = Console.ReadLine()) != null;)
                {
                    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    if (words.Length == 3 && words[0] == "authorize")
                        Console.WriteLine(services.AuthorizeSession(words[1], words[2]) ? "authorized" : "no such session");
                }
                // Without standard input it serves until it is stopped.
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
