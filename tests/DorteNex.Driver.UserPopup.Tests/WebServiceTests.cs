using System.Net;
using System.Net.Sockets;
using Bunit;
using Lorvara.Stubs;
using Newtonsoft.Json;
using Xunit;

namespace DorteNex.Driver.UserPopup.Tests
{
    public sealed class ServicesFixture : IDisposable
    {
        public readonly Services Services;

        public ServicesFixture()
        {
            // Port 0 lets the system choose a free port; the listener is stopped so that
            // HttpListener can bind that port.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            Services = new Services(port);
            Helper.Init();
            Helper.EnsureSecureString();
        }

        public void Dispose() => Services.Dispose();
    }

    /// <summary>
    /// The tray program's calls to its web services, against the stand-in on loopback.
    /// </summary>
    public class WebServiceTests : IClassFixture<ServicesFixture>
    {
        private readonly Services mServices;

        public WebServiceTests(ServicesFixture fixture)
        {
            mServices = fixture.Services;
            // Set again for every test, because xUnit builds a new instance of the test class for
            // each one.
            Helper.Config = new ConfigFile { dortenexapi = mServices.Url + "/", kuarioapi = mServices.Url, updateapi = mServices.Url, rememberpassword = true, rememberusername = true };
        }

        /// <summary>
        /// The stub's upload request looks up this header to find which user the token belongs to.
        /// </summary>
        private static RequestParam Token(string token) => new RequestParam("SKUARIO-Token-Reference", token);

        [Fact]
        public void PasswordSignIn_GivesAnUploadTargetAndRefusesAWrongPassword()
        {
            mServices.AddUser("bob", "secret");
            var token = TalvetorApi.GetToken("bob", "secret");
            Assert.False(string.IsNullOrEmpty(token));
            Assert.False(string.IsNullOrEmpty(PmdApi.UploadRequest(Token(token)).parentId));
            // A refused password or an unknown token is expected to surface as
            // HttpRequestException, while Authorize and AuthorizeQrSession are expected to throw
            // WebException.
            Assert.ThrowsAny<HttpRequestException>(() => TalvetorApi.GetToken("bob", "wrong"));
            Assert.ThrowsAny<HttpRequestException>(() => PmdApi.UploadRequest(Token("forged")));
        }

        [Fact]
        public void GuestSignIn_KeepsThePrintCode()
        {
            var request = PmdApi.UploadRequest(new RequestParam("Guest-Username", "guest"), null, new RequestParam("Guest-Job-Code", "4711"));
            Assert.Equal("4711", request.jobCode);
        }

        [Fact]
        public void CardSignIn_SendsTheCardNumberEscaped()
        {
            // The card number contains a space, "&" and "=". Unescaped, the query would split at
            // these characters, the stub would read a different value, and the upload request
            // would fail.
            mServices.AddCard("04 A1&B2=", "carol");
            Assert.False(string.IsNullOrEmpty(PmdApi.UploadRequest(Token(TalvetorApi.Authorize("04 A1&B2="))).parentId));
            Assert.ThrowsAny<WebException>(() => TalvetorApi.Authorize("unknown"));
        }

        [Fact]
        public void QrSession_SignsInOnceTheSessionIsAuthorized()
        {
            var session = TalvetorApi.CreateQrSessionAuth();
            Assert.False(string.IsNullOrEmpty(session.qrCodeLink));
            // Until the session is authorized, the stub answers 404, which is expected to throw.
            Assert.ThrowsAny<WebException>(() => TalvetorApi.AuthorizeQrSession(session));
            Assert.True(mServices.AuthorizeSession(session.id, "dave"));
            Assert.False(string.IsNullOrEmpty(TalvetorApi.AuthorizeQrSession(session)));
        }

        private JobUIInfo Uploaded(byte[] pdf, List<int> progress)
        {
            var file = Path.GetTempFileName();
            File.WriteAllBytes(file, pdf);
            // Color false is expected to become "greyscale" covering, and ForceCollate is expected
            // to become collate true in the stored ticket.
            var job = new JobUIInfo
            {
                UniqueId = Guid.NewGuid().ToString(), Name = "report",
                FileStream = new FileStream(file, FileMode.Open, FileAccess.Read),
                Ticket = new PrintTicket { Copies = 2, Color = false, Duplex = true, Staple = "staple-top-left" },
                Settings = new SettingsInfo { ForceCollate = true },
                UpdateSettingsTask = Task.CompletedTask,
            };
            var parent = PmdApi.UploadRequest(new RequestParam("Guest-Username", "guest")).parentId;
            PmdApi.UploadFile(parent, job, CancellationToken.None, progress.Add);
            return job;
        }

        [Fact]
        public void Upload_SendsTheJobAndItsTicketWithProgress()
        {
            // 200000 bytes in a repeating 0–255 pattern, so a lost or shifted byte shows up in the
            // content comparison.
            var pdf = Enumerable.Range(0, 200000).Select(x => (byte)x).ToArray();
            var progress = new List<int>();
            var job = Uploaded(pdf, progress);
            var stored = mServices.Files[Assert.Single(job.ApiIds)];
            // The stored name is expected to be the job name with ".pdf" added.
            Assert.Equal("report.pdf", stored.Name);
            Assert.Equal(pdf, stored.Content);
            Assert.Equal(100, progress.Last());
            Assert.Equal(2, (int)stored.Ticket["copies"]);
            Assert.Equal("greyscale", (string)stored.Ticket["covering"]);
            Assert.True((bool)stored.Ticket["duplex"]);
            Assert.True((bool)stored.Ticket["collate"]);
            Assert.Equal("staple-top-left", (string)stored.Ticket["finishing"]["staple"]);
        }

        [Fact]
        public void SettingsChange_ReplacesTheTicketAndDeleteRemovesTheJob()
        {
            var job = Uploaded(new byte[] { 1, 2, 3 }, new List<int>());
            var stored = mServices.Files[job.ApiIds[0]];
            using (var page = new BunitContext())
            {
                // The job settings form as the user changes it: copies, finishing, Save.
                var form = page.Render<Shared.SettingsItem>(x => x.Add(p => p.Doc, job));
                form.Find("input.job-setting-copies").Change(5);
                form.Find("select.job-setting-punch").Change("punch-dual-left");
                form.Find("button.btn-primary").Click();
                // The save completes after the click, so the assertion is retried for up to 5
                // seconds.
                form.WaitForAssertion(() => Assert.Equal(5, (int)stored.Ticket["copies"]), TimeSpan.FromSeconds(5));
            }
            // Choosing a punch is expected to clear the staple from the ticket.
            Assert.Null(stored.Ticket["finishing"]["staple"]);
            Assert.Equal("punch-dual-left", (string)stored.Ticket["finishing"]["punch"]);
            using (var page = new BunitContext())
            {
                // Finishing back to None.
                var form = page.Render<Shared.SettingsItem>(x => x.Add(p => p.Doc, job));
                // The empty value stands for the None choice.
                form.Find("select.job-setting-punch").Change("");
                form.Find("button.btn-primary").Click();
                form.WaitForAssertion(() => Assert.Null((string)stored.Ticket["finishing"]["punch"]), TimeSpan.FromSeconds(5));
            }

            var local = job.FileStream.Name;
            job.Uploaded = DateTime.Now;
            PrintJobManager.AddOrUpdatePrintJob(job);
            // Called with true and then with false; together the calls are expected to mark the
            // server file deleted, remove the local file and drop the job from the list.
            PrintJobManager.DeleteJob(job, true);
            PrintJobManager.DeleteJob(job, false);
            // Polls for up to 5 seconds, since the deletion is expected to finish in the
            // background.
            Assert.True(SpinWait.SpinUntil(() => stored.Deleted && !File.Exists(local), 5000));
            Assert.DoesNotContain(job, PrintJobManager.GetJobs());
        }

        [Fact]
        public void CheckJobs_MarksAJobTheServerNoLongerHas()
        {
            var kept = Uploaded(new byte[] { 1 }, new List<int>());
            var gone = Uploaded(new byte[] { 2 }, new List<int>());
            kept.Uploaded = gone.Uploaded = DateTime.Now;
            // The stub answers 404 for a deleted file, so only this job is expected to be marked,
            // with the message checked below.
            mServices.Files[gone.ApiIds[0]].Deleted = true;
            PrintJobManager.CheckJobs(new[] { kept, gone });
            Assert.False(kept.MarkedForDeletion);
            Assert.True(gone.MarkedForDeletion);
            Assert.Equal("The print job does not exist anymore.", gone.ErrorMessage);
        }

        [Fact]
        public void StaySignedIn_SurvivesRestarts()
        {
            // Writes the current config to disk, so that CheckConfig reads it as a restart would.
            File.WriteAllText(Helper.ConfigPath, JsonConvert.SerializeObject(Helper.Config));
            Helper.CheckConfig();
            var args = new[] { Token("tok-stay") };
            // The token list is saved as JSON, with an expiry one day ahead in ticks.
            Helper.SavePassword(JsonConvert.SerializeObject(args), DateTime.Now.AddDays(1).Ticks);

            // A restart, then a change of the remembered user, then another restart.
            Helper.CheckConfig();
            // Changing the remembered user must not drop the saved token.
            Helper.SaveUsernameIfNecessary("alice", true);
            Helper.CheckConfig();
            LoginState.InitLoginState();
            LoginState.GetTokenState(out var restored, out var expiry);
            Assert.Equal("tok-stay", Assert.Single(restored).Value);
            Assert.True(expiry > DateTime.Now);
        }

        [Fact]
        public void UpdateCheck_ReportsANewerVersion()
        {
            // An optional update: newer, but not required.
            mServices.RequiredVersion = new Version(0, 0, 1);
            mServices.LatestVersion = new Version(99, 0, 0);
            Assert.True(UpdateApi.CheckForUpdate(out var url));
            Assert.Equal(mServices.LatestVersionUrl, url);
            mServices.LatestVersion = new Version(0, 0, 1);
            Assert.False(UpdateApi.CheckForUpdate(out _));
        }
    }
}
