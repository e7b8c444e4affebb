/*
 * Wraps the service's /v1/files HTTP calls: getting an upload target, uploading a job's PDF with
 * progress and cancellation, replacing its job ticket, checking that the file still exists, and
 * deleting it. Every call creates its own HttpClient. All calls except deletion block on their
 * async work through Async.Await; deletion is started on the thread pool and not waited for.
 * UploadFile stores the returned file ids in JobUIInfo.ApiIds, and SetJobTicket, CheckFile and
 * DeleteJob act on those ids, so they only have work after an upload. Ticket writes for one job
 * are chained on its UpdateSettingsTask so they run one after another.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Lorvara;
using Lorvara.IO;
using Newtonsoft.Json;

namespace DorteNex.Driver.UserPopup;

public static class PmdApi
{
    /// <summary>
    /// Trailing slashes are removed so that appending a path that starts with "/" gives a single
    /// separator; a base ending in "/api/" becomes "/api".
    /// </summary>
    private static string GetApiPath() => Helper.Config.dortenexapi.TrimEnd('/');

    /// <summary>
    /// Sends an empty POST carrying the given headers, skipping null entries. A non-success status
    /// throws from EnsureSuccessStatusCode, while a null body or an empty parentId throws a plain
    /// Exception, so callers such as the retry loop in RunFileUploadInner see every failure as an
    /// exception.
    /// </summary>
    public static PmdApiV1UploadRequest UploadRequest(params RequestParam[] headers)
    {
        using var httpClient = new HttpClient();
        foreach (RequestParam header in headers)
        {
            if (header is null) continue;
            httpClient.DefaultRequestHeaders.Add(header.Name, header.Value);
        }

        HttpResponseMessage result = Async.Await(() => httpClient.PostAsync(GetApiPath() + "/v1/files/uploadrequest", new StringContent("")));
        result.EnsureSuccessStatusCode();

        var ret = JsonConvert.DeserializeObject<PmdApiV1UploadRequest>(
            Async.Await(() => result.Content.ReadAsStringAsync())
        );
        if (ret is null)
            throw new Exception("UploadRequest is null");

        if (string.IsNullOrEmpty(ret.parentId))
            throw new Exception("ParentId is null");
        return ret;
    }

    public static void DeleteJob(JobUIInfo info)
    {
        if (info.ApiIds is not null)
        {
            // Each file id gets its own DELETE on the thread pool; the method returns before any
            // request finishes and the responses are not read.
            foreach (string apiId in info.ApiIds)
            {
                Task.Run(async () =>
                {
                    using var httpClient = new HttpClient();
                    await httpClient.DeleteAsync(GetApiPath() + "/v1/files/" + apiId);
                });
            }
        }
    }

    public static void UploadFile(string parent, JobUIInfo doc, CancellationToken cancel, Action<int> progress)
    {
        string docName = doc.Name ?? "";
        // An empty or missing name becomes "Document.pdf". Any other name gets ".pdf" appended
        // unless it already ends with it in any letter case. The characters \ / : * ? " < > | are
        // then replaced by "_", so "a/b" becomes "a_b.pdf".
        if (string.IsNullOrEmpty(docName))
        {
            docName = "Document.pdf";
        }
        else if (!docName.EndsWith(".pdf", StringComparison.InvariantCultureIgnoreCase))
        {
            docName += ".pdf";
        }
        docName = Regex.Replace(docName, "[\\\\/:*?\"<>|]", "_");

        V1FolderInfo[] infos;
        using (var httpClient = new HttpClient())
        {
            // No client timeout, so a long upload is limited only by the cancellation token
            // checked in the polling loop below.
            httpClient.Timeout = Timeout.InfiniteTimeSpan;
            using var formdata = new MultipartFormDataContent();
            // The synchronized wrapper lets the polling loop read Position and Length while
            // HttpClient reads the same stream on another thread.
            using var ms = Stream.Synchronized(doc.FileStream);
            formdata.Add(new StreamContent(new WrapperStream(ms)), docName, docName);
            // The POST is started once and polled every 100 ms. Each pass checks the token and
            // reports progress from how far the stream has been read, and one last report follows
            // completion. A cancelled token throws OperationCanceledException out of the loop.
            HttpResponseMessage message = Async.Await(() =>
            {
                cancel.ThrowIfCancellationRequested();
                Task<HttpResponseMessage> response = httpClient.PostAsync(GetApiPath() + "/v1/files/" + parent + "/upload", formdata);
                while (!response.IsCompleted)
                {
                    cancel.ThrowIfCancellationRequested();
                    progress(Helper.CalculateProgress(ms.Position, ms.Length));
                    Thread.Sleep(100);
                }
                cancel.ThrowIfCancellationRequested();
                progress(Helper.CalculateProgress(ms.Position, ms.Length));
                return response;
            });
            // A 404 is raised as LoginAgainException, apart from every other failure, which
            // carries the numeric status, for example "Unexpected upload response (500).".
            if (!message.IsSuccessStatusCode)
            {
                if (message.StatusCode == HttpStatusCode.NotFound)
                {
                    throw new LoginAgainException();
                }
                throw new Exception(string.Format(CultureInfo.InvariantCulture, "Unexpected upload response ({0}).", (int)message.StatusCode));
            }

            infos = JsonConvert.DeserializeObject<V1FolderInfo[]>(
                Async.Await(() => message.Content.ReadAsStringAsync())
            );
        }
        // The ids returned for the uploaded files replace ApiIds. The ticket is then written and
        // waited for, so the upload only returns once the ticket request has succeeded.
        doc.ApiIds = infos.Select(x => x.id).ToArray();
        Async.Await<JobUIInfo>(SetJobTicket, doc);
    }

    /// <summary>
    /// Chains SetJobTicketInternal onto the job's UpdateSettingsTask under a lock on the job, so
    /// concurrent callers queue up. ContinueWith starts each write after the previous one ends,
    /// whether or not it failed. Unwrap makes the returned task finish when the inner async work
    /// finishes. UpdateSettingsTask must be non-null; AddOrUpdatePrintJob sets it to a completed
    /// task for new jobs.
    /// </summary>
    public static Task SetJobTicket(JobUIInfo doc)
    {
        lock (doc)
        {
            return doc.UpdateSettingsTask = doc.UpdateSettingsTask.ContinueWith(x => SetJobTicketInternal(doc)).Unwrap();
        }
    }

    /// <summary>
    /// For each file id, builds a ticket holding only values that differ from the defaults. If
    /// nothing is set, no request is sent and any ticket already on the server stays as it is.
    /// </summary>
    private static async Task SetJobTicketInternal(JobUIInfo doc)
    {
        if (doc.ApiIds is null) return;
        foreach (string apiId in doc.ApiIds)
        {
            var ticket = new V1FileMetaJobTicket
            {
                finishing = new V1FileMetaJobTicketFinish()
            };
            bool set = false;

            // Copies are clamped to 1..999, so 0 becomes 1 and 1500 becomes 999. They are sent
            // only when the result is not 1.
            int copies = doc.Ticket.Copies;
            if (copies > 999)
                copies = 999; // Maximum print job ticket copies: 999
            else if (copies < 1)
                copies = 1; // Minimum print job ticket copies: 1
            if (copies != 1)
            {
                ticket.copies = copies;
                set = true;
            }

            // The Force settings override the job's own ticket: greyscale is chosen when
            // ForceBlack is on or colour is off.
            if (doc.Settings.ForceBlack || !doc.Ticket.Color)
            {
                ticket.covering = "greyscale";
                set = true;
            }

            if (doc.Settings.ForceCollate || doc.Ticket.Collate)
            {
                ticket.collate = true;
                set = true;
            }

            if (doc.Settings.ForceDuplex || doc.Ticket.Duplex)
            {
                ticket.duplex = true;
                set = true;
            }

            if (!string.IsNullOrEmpty(doc.Ticket.Staple))
            {
                ticket.finishing.staple = doc.Ticket.Staple;
                set = true;
            }

            if (!string.IsNullOrEmpty(doc.Ticket.Punch))
            {
                ticket.finishing.punch = doc.Ticket.Punch;
                set = true;
            }

            if (set)
            {
                using var httpClient = new HttpClient();
                // The old ticket is deleted first, and a 404 means there was none, so the PUT
                // still follows. Any other failed delete skips the PUT and throws from
                // EnsureSuccessStatusCode on the delete response.
                HttpResponseMessage response = await httpClient.DeleteAsync(GetApiPath() + "/v1/files/" + apiId + "/jobticket");
                if (response.IsSuccessStatusCode || response.StatusCode == HttpStatusCode.NotFound)
                {
                    response = await httpClient.PutAsync(GetApiPath() + "/v1/files/" + apiId + "/jobticket",
                        new StringContent(JsonConvert.SerializeObject(ticket), Encoding.UTF8, "application/json"));
                }
                response.EnsureSuccessStatusCode();
            }
        }
    }

    /// <summary>
    /// Requests only the first file id. A non-success status throws HttpRequestException carrying
    /// its StatusCode, which CheckJobs uses to spot files that were removed on the server.
    /// </summary>
    public static void CheckFile(JobUIInfo doc)
    {
        if (doc.ApiIds.Length > 0)
        {
            using var httpClient = new HttpClient();
            Async.Await(() => httpClient.GetAsync(GetApiPath() + "/v1/files/" + doc.ApiIds[0])).EnsureSuccessStatusCode();
        }
    }
}
