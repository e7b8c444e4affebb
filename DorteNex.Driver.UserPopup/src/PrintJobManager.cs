/*
 * Keeps the print jobs reported by the driver, turns finished ones into uploads, and removes jobs
 * together with their temporary files. Jobs are held twice: in a dictionary keyed by UniqueId for
 * lookup and in a list for ordered enumeration, and both change only under a lock on PrintJobList.
 * HandlePrintJobData fills in pages, settings and ticket, marks the job finished and calls
 * RunFileUpload. RunFileUpload runs RunFileUploadInner on the thread pool through
 * WaitEnterLeaveLock; each pass walks a snapshot of all jobs, uploads finished ones to the parent
 * taken from the login state, and deletes jobs that are marked, failed or stale. Local files are
 * deleted by one background thread fed from a queue.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Lorvara;
using Lorvara.Threading;

namespace DorteNex.Driver.UserPopup;

internal static class PrintJobManager
{
    /// <summary>
    /// Maps UniqueId to the single stored instance, so later messages for the same job update that
    /// object instead of adding another.
    /// </summary>
    private static ConcurrentDictionary<string, JobUIInfo> PrintJobPairs = new ConcurrentDictionary<string, JobUIInfo>();
    private static SyncList<JobUIInfo> PrintJobList = new SyncList<JobUIInfo>();

    /// <summary>
    /// Every upload pass started by RunFileUpload goes through this lock.
    /// </summary>
    private static EnterLeaveLock WaitEnterLeaveLock = new EnterLeaveLock(2);

    /// <summary>
    /// Cancelled at shutdown through CancelJobs. During an upload it is linked with the job's own
    /// token, so either one stops the upload.
    /// </summary>
    private static CancellationTokenSource JobsCts = new CancellationTokenSource();

    /// <summary>
    /// Paths waiting to be deleted. DeleterThread is non-null while a deleter drains the queue, and
    /// it is read and set only under a lock on DeleteJobsList, so at most one deleter runs.
    /// </summary>
    private static ConcurrentQueue<string> DeleteJobsList = new ConcurrentQueue<string>();
    private static Thread? DeleterThread;

    public static void CancelJobs() => JobsCts.Cancel();

    public static bool CanShutdown()
    {
        // True when every job that is neither uploaded nor marked for deletion has no parent and
        // no login data is available at shutdown. With no such jobs, All returns true. A finished
        // job with a parent still waiting to upload makes the result false.
        return GetJobs()
            .Where(x => !x.Uploaded.HasValue && !x.MarkedForDeletion)
            .All(x =>
            {
                if (x.Parent is null && !LoginState.HasLoginDataAtShutdown())
                {
                    return true;
                }

                return false;
            });
    }

    public static JobUIInfo[] GetJobsNotMarkedForDeletion()
        => GetJobs()
            .Where(x => !x.MarkedForDeletion)
            .ToArray();

    public static JobUIInfo[] GetJobs()
        => PrintJobList.ToArray();

    public static void DeleteJobsNotStarted(string parent)
    {
        // Marks every remaining job for deletion and gives parentless jobs the passed parent. The
        // pass started next deletes them by the rules in RunFileUploadInner; unstarted jobs that
        // finished within two minutes are uploaded first.
        foreach (JobUIInfo job in GetJobsNotMarkedForDeletion())
        {
            job.Parent ??= parent;
            job.MarkedForDeletion = true;
        }

        RunFileUpload();
    }

    /// <summary>
    /// Removes the job from both collections, cancels its token, and queues its page files and
    /// document file for local deletion. It starts a deleter if none is running, and when
    /// remoteDeletion is set and the job was uploaded, it also deletes the server copies.
    /// </summary>
    public static void DeleteJob(JobUIInfo info, bool remoteDeletion)
    {
        if (info is null) return;

        lock (PrintJobList)
        {
            // info is replaced by the instance stored in the dictionary, so the list removal and
            // the cleanup act on the stored object.
            // A job removed before keeps the instance given.
            if (PrintJobPairs.TryRemove(info.UniqueId, out var stored))
                info = stored;
            PrintJobList.Remove(info);

            info.TokenSource?.Cancel();

            if (info.PageFiles is not null)
            {
                foreach (var x in info.PageFiles) if (x != null && x.Filename != null) DeleteJobsList.Enqueue(x.Filename);
            }
            if (info.FileStream is not null)
            {
                string filename = info.FileStream.Name;
                // The stream is closed before its path is queued, so the deleter can remove the
                // file.
                info.FileStream.Dispose();
                DeleteJobsList.Enqueue(filename);
            }
        }

        lock (DeleteJobsList)
        {
            // Checked under the same lock that EnsureFileDeletion takes when it clears
            // DeleterThread, so a new thread starts only when none is running.
            if (DeleteJobsList.Count > 0 && DeleterThread is null)
            {
                (DeleterThread = new Thread(EnsureFileDeletion)).Start();
            }
        }

        if (info.Uploaded is not null && remoteDeletion)
        {
            PmdApi.DeleteJob(info);
        }
    }

    /// <summary>
    /// Drains the queue one path at a time. A file that cannot be deleted is handed to
    /// Win32.DeleteAfterReboot and logged, and the loop goes on with the next path.
    /// </summary>
    private static void EnsureFileDeletion()
    {
        Helper.WriteDebugLine("EnsureFileDeletion: {0}", DeleteJobsList.Count);
        try
        {
            while (DeleteJobsList.TryDequeue(out string? filename))
            {
                Helper.WriteDebugLine("Deleting file (Remaining {0}): {1}", DeleteJobsList.Count, filename);
                try
                {
                    File.Delete(filename!);
                }
                catch (Exception ex)
                {
                    Win32.DeleteAfterReboot(filename);
                    Helper.WriteDebugLine("Deleter failed to delete {0}: {1}", filename, ex.Message);
                    Helper.LogFileWriteLine("Deleter failed to delete " + filename);
                }
            }
        }
        catch (Exception ex)
        {
            Helper.WriteDebugLine("Deleter encountered a problem: {0}", ex.Message);
            Helper.LogFileWriteLine("Deleter encountered a problem: " + ex);
        }
        finally
        {
            Helper.WriteDebugLine("EnsureFileDeletion done");
            lock (DeleteJobsList)
            {
                DeleterThread = null;
                // A file queued after the loop ended found this thread still set; a new one takes it.
                if (DeleteJobsList.Count > 0)
                    (DeleterThread = new Thread(EnsureFileDeletion)).Start();
            }
        }
    }

    /// <summary>
    /// Merges a message into the stored job, or stores it as a new job. A new job gets a fresh
    /// token source and a completed UpdateSettingsTask, so cancellation and SetJobTicket chaining
    /// work from the start.
    /// </summary>
    public static void AddOrUpdatePrintJob(JobUIInfo info)
    {
        if (info is null) return;

        // The entire method will be locked so that the properties are not messed up when called.
        lock (PrintJobList)
        {
            if (PrintJobPairs.TryGetValue(info.UniqueId, out JobUIInfo? existing))
            {
                existing.UniqueId = info.UniqueId;
                existing.Name = info.Name;
                existing.Description = info.Description;
                existing.Product = info.Product;
                existing.Icon = info.Icon;
                existing.Page = info.Page;
                // An update or abort message carries no pages, ticket or settings and is not
                // finished, so those stay as the job has them.
                existing.Ticket = info.Ticket ?? existing.Ticket;
                existing.Finished = info.Finished ?? existing.Finished;
                // Error is always taken from the message, so an update without an error clears one
                // set earlier.
                existing.Error = info.Error;
                existing.PageFiles = info.PageFiles ?? existing.PageFiles;
                existing.Settings = info.Settings ?? existing.Settings;
            }
            else
            {
                info.TokenSource = new CancellationTokenSource();
                info.UpdateSettingsTask = Task.CompletedTask;
                PrintJobPairs.TryAdd(info.UniqueId, info);
                PrintJobList.Add(info);
            }
        }
    }

    /// <summary>
    /// Stamps the error time and merges the job. A later pass deletes it two minutes after that
    /// time, or at once if it is marked for deletion.
    /// </summary>
    public static void AbortPrintJob(JobUIInfo info)
    {
        if (info is null) return;
        info.Error = DateTime.Now;
        AddOrUpdatePrintJob(info);
    }

    /// <summary>
    /// Builds the job's page list, settings and ticket from the message dictionary, marks the job
    /// finished and starts an upload pass.
    /// </summary>
    public static void HandlePrintJobData(Dictionary<string, object> dict)
    {
        if (dict is null) return;

        JobUIInfo info = dict.ReadJobInfo();

        Dictionary<int, FilenameRes> pageDict = new Dictionary<int, FilenameRes>();
        foreach (var kvp in dict)
        {
            // Keys "PageN" carry page bytes and "PageResN" carry a resolution, with N in decimal.
            // Keys Page2, PageRes2 and Page1 give two entries ordered 1, 2, and page 2 has both a
            // filename and a resolution.
            Match match = Regex.Match(kvp.Key, "^Page(Res)?([0-9]+)");
            if (match.Success)
            {
                int page = int.Parse(match.Groups[2].Value);
                FilenameRes? pageFile;
                if (pageDict.ContainsKey(page))
                {
                    pageFile = pageDict[page];
                }
                else
                {
                    pageDict.Add(page, pageFile = new FilenameRes());
                }
                if (match.Groups[1].Value == "")
                {
                    string tempFilename = Helper.GetTempFileName();
                    // Every page's bytes are written to a new temporary file, which DeleteJob
                    // later queues for deletion.
                    File.WriteAllBytes(tempFilename, (byte[])kvp.Value);
                    pageFile.Filename = tempFilename;
                }
                else
                {
                    // The value is boxed as uint, so it must be unboxed as uint before the int
                    // conversion; unboxing straight to int would throw InvalidCastException.
                    pageFile.Resolution = (int)(uint)kvp.Value;
                }
            }
        }
        info.PageFiles = pageDict
            .OrderBy(x => x.Key)
            .Select(x => x.Value)
            .ToArray();

        // Settings and ticket are always fresh objects, filled from the "Settings" and "Devmode"
        // bytes when present, so a job without them gets defaults. Because they are non-null, the
        // merge replaces the stored ones.
        info.Settings = new SettingsInfo();
        if (dict.ContainsKey("Settings"))
        {
            Helper.ConvertTalvetorSettingsToSettingsInfo(info.Settings, (byte[])dict["Settings"]);
        }

        info.Ticket = new PrintTicket();
        if (dict.ContainsKey("Devmode"))
        {
            Helper.ConvertDevmodeToPrintTicket(info.Ticket, (byte[])dict["Devmode"]);
        }

        // Setting Finished makes the job eligible for upload in RunFileUploadInner.
        info.Finished = DateTime.Now;
        AddOrUpdatePrintJob(info);

        RunFileUpload();
    }

    public static void RunFileUpload()
    {
        // Returns at once; the pass runs on the thread pool.
        Task.Run(() => WaitEnterLeaveLock.Run(RunFileUploadInner));
    }
    private static void RunFileUploadInner()
    {
        foreach (JobUIInfo info in GetJobs())
        {
            if (!info.Finished.HasValue && !info.Error.HasValue)
            {
                // Job is not in a state that it can be processed
                continue;
            }

            // A marked job is deleted locally if it has an error, if it is unstarted and has no
            // parent or finished more than two minutes ago, or if it is already uploaded.
            // Otherwise it falls through, is uploaded, and is deleted after the upload.
            if (info.MarkedForDeletion)
            {
                if (info.Error.HasValue)
                {
                    DeleteJob(info, false);
                    continue;
                }
                else if (!info.Started.HasValue)
                {
                    // A job that finished three minutes ago is deleted; one that finished one
                    // minute ago is kept.
                    if (info.Parent is null || (info.Finished.HasValue && info.Finished.Value < DateTime.Now.AddMinutes(-2)))
                    {
                        // Delete job if its parent is null or the job did finish two minutes ago.
                        // New jobs that did not finish will be accepted.
                        DeleteJob(info, false);
                        continue;
                    }
                }
                if (info.Uploaded.HasValue)
                {
                    DeleteJob(info, false);
                    continue;
                }
            }

            if (info.Error.HasValue)
            {
                // A failed job stays listed for two minutes after its error time and is then
                // deleted without touching the server.
                if (info.Error.Value < DateTime.Now.AddMinutes(-2))
                {
                    DeleteJob(info, false);
                }
            }
            else if (!info.Uploaded.HasValue)
            {
                if (info.Parent is null)
                {
                    // No parent assigned yet. Use the login state or request a new upload target.
                    PmdApiV1UploadRequest? userResult;
                    DateTime userResultTime;
                    LoginState.GetLoginState(out userResult, out userResultTime);
                    // The cached upload target is used while its time has not passed. Otherwise
                    // the token headers must still be valid; if they are not, the whole pass ends
                    // (return, not continue) and the remaining jobs wait for a later pass.
                    if (userResult is null || DateTime.Now > userResultTime)
                    {
                        RequestParam[]? headers;
                        DateTime headersTime;
                        LoginState.GetTokenState(out headers, out headersTime);
                        if (headers is null || DateTime.Now > headersTime)
                        {
                            MainForm.Instance.SignalPageRefresh(false);
                            return;
                        }

                        // Retry upload request (up to 5 times)
                        bool requested = false;
                        // Up to five attempts, one second apart; a success is cached through
                        // SetLoginState for later jobs.
                        for (int i = 0; i < 5; i++)
                        {
                            try
                            {
                                userResult = PmdApi.UploadRequest(headers);
                                LoginState.SetLoginState(userResult);
                                requested = true;
                                break;
                            }
                            catch (Exception ex)
                            {
                                Helper.LogFileWriteLine(ex);
                                Thread.Sleep(1000);
                                continue;
                            }
                        }

                        if (!requested)
                        {
                            // Reset state and let login page be shown to user.
                            LoginState.Reset();
                            MainForm.Instance.SignalPageRefresh(false);
                            return;
                        }
                    }

                    // userResult is non-null here, from either the cache or a successful request.
                    info.Parent = userResult.parentId;
                }

                try
                {
                    // Started is set before conversion, so a marked job that fails after this
                    // point is deleted by the error rule rather than the unstarted rule.
                    info.Started = DateTime.Now;

                    Helper.EnsureDocumentFormat(info);

                    // Rewinds the document stream so the upload, and the progress computed from
                    // Position, start at zero.
                    info.FileStream.Position = 0L;

                    /**
                     * Cooperative cancellation requires listening to notifications
                     * shortly after the notification arrives.
                     */
                    using (CancellationTokenSource linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(info.TokenSource!.Token, JobsCts.Token))
                    {
                        PmdApi.UploadFile(info.Parent!, info, linkedTokenSource.Token, x =>
                        {
                            info.UploadProgress = x;
                            MainForm.Instance.SignalPageRefresh(false);
                        });
                    }

                    // After a successful upload, a marked job is deleted locally only; its server
                    // copies stay.
                    info.Uploaded = DateTime.Now;
                    if (info.MarkedForDeletion)
                    {
                        DeleteJob(info, false);
                    }
                    MainForm.Instance.SignalPageRefresh(false);
                }
                catch (Exception ex)
                {
                    // Any failure, including cancellation, records the error time and message; the
                    // error rule above deletes the job two minutes later.
                    info.Error = DateTime.Now;
                    info.ErrorMessage = ex.Message;
                    Helper.LogFileWriteLine(ex);
                }
            }
        }

        // Reached only when the pass walks every job; the early returns for missing login skip it.
        MainForm.Instance.CheckShutdownState();
    }

    /// <summary>
    /// Checks every uploaded job on the server. A 404 marks the job deleted and failed and updates
    /// the UI; any other error is only logged. If any job was missing, a pass is started, and it
    /// deletes those jobs because they are marked and failed.
    /// </summary>
    public static void CheckJobs(JobUIInfo[] jobs)
    {
        // Counts the jobs that no longer exist on the server.
        int deleted = 0;
        foreach (JobUIInfo x in jobs)
        {
            if (x.Uploaded.HasValue)
            {
                try
                {
                    Helper.WriteDebugLine("Check File: {0}", x.UniqueId);
                    PmdApi.CheckFile(x);
                }
                catch (HttpRequestException ex) when (ex.StatusCode == HttpStatusCode.NotFound)
                {
                    Helper.WriteDebugLine("Check File: File does not exist");

                    // The status code NotFound implies that the file does not exist anymore.
                    x.MarkedForDeletion = true;
                    x.Error = DateTime.Now;
                    x.ErrorMessage = "The print job does not exist anymore.";

                    Helper.LogFileWriteLine(ex!);

                    // Inform the UI that a file was deleted.
                    UserPopup.Pages.Index.OnUpdateState();
                    deleted++;
                }
                catch (Exception ex)
                {
                    Helper.LogFileWriteLine(ex);
                }
            }
        }

        // Trigger the file cleanup run.
        if (deleted > 0)
        {
            RunFileUpload();
        }
    }
}
