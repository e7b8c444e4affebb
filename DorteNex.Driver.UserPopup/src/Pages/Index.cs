/*
 * Renders the popup's main page: a Bootstrap accordion of print jobs from PrintJobManager, then
 * either a logout bar with optional timers or, once the login token has expired, an auto-cancel
 * timer and a login control. For each job, the progress bar, status marker, delete icon and body
 * are chosen from its Error, Uploaded, Finished, UploadProgress and Page values. Each Index
 * subscribes to the static UpdateState event in OnInitialized and leaves it in Dispose, so a call
 * to the static OnUpdateState re-renders every live page on its own dispatcher. After a render,
 * the static NewItem flag is cleared and JavaScript is asked to collapse job items.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using DorteNex.Driver.UserPopup.Shared;
using DorteNex.Driver.UserPopup.Shared.Utils;

namespace DorteNex.Driver.UserPopup.Pages;

[Route("/")]
public class Index : ComponentBase, IDisposable
{
    /// <summary>
    /// Shared by all page instances. OnAfterRenderAsync clears it and calls EnsureCollapseItems
    /// once, and only when hidealljobs or showlastjob is set.
    /// </summary>
    public static bool NewItem;

    /// <summary>
    /// Static so that OnUpdateState, which has no instance, can reach every page that has
    /// subscribed.
    /// </summary>
    private static event Func<Task>? UpdateState;

    [Inject] private IJSRuntime JS { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Read once, so the expiry check and the later passwordticks comparison use the same
        // instant within one render.
        var nexpires = DateTime.Now;
        // isExpired drives three choices below: the waiting icon (login or clock), the bottom bar
        // (auto-cancel timer or logout bar), and whether LoginCtrl is rendered.
        var isExpired = nexpires > LoginState.GetTokenExpiry();

        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "jbox");


        __builder.OpenElement(2, "div");
        __builder.AddAttribute(3, "class", "jobs");

        var jobs = PrintJobManager.GetJobsNotMarkedForDeletion();
        if (jobs.Length > 0)
        {
            __builder.OpenElement(4, "div");
            __builder.AddAttribute(5, "class", "accordion");

            foreach (var item in jobs)
            {
                __builder.OpenElement(6, "div");
                __builder.AddAttribute(7, "id", item.UniqueId);
                // GetJobState supplies a class with a leading space, giving for example
                // "accordion-item jobfinish".
                __builder.AddAttribute(8, "class", "accordion-item" + GetJobState(item));


                __builder.OpenElement(9, "div");
                __builder.AddAttribute(10, "id", $"acch-{item.UniqueId}");
                // Flex is added once the job has an error, an upload or a finish time, the same
                // states that get a delete icon below.
                __builder.AddAttribute(11, "class", "accordion-header" + (item.Error != null || item.Uploaded != null || item.Finished != null ? " flex" : ""));

                // Bars appear only while there is neither error nor upload. A finished job with
                // UploadProgress 40 gets an animated bar with "width: 40%", an unfinished job gets
                // a full-width gray bar, and a finished job with no progress gets none.
                if (item.Error == null && item.Uploaded == null)
                {
                    if (item.Finished != null)
                    {
                        if (item.UploadProgress != null)
                        {
                            __builder.OpenElement(12, "div");
                            __builder.AddAttribute(13, "class", "loader-bar anim");
                            __builder.AddAttribute(14, "style", $"width: {item.UploadProgress}%");
                            __builder.CloseElement();
                        }
                    }
                    else
                    {
                        __builder.AddMarkupContent(15, "<div class=\"loader-bar animgray\" style=\"width: 100%\"></div>");
                    }
                }

                __builder.OpenElement(16, "button");
                __builder.AddAttribute(17, "class", "accordion-button collapsed");
                __builder.AddAttribute(18, "type", "button");
                __builder.AddAttribute(19, "data-bs-toggle", "collapse");
                __builder.AddAttribute(20, "aria-expanded", "false");
                // "accc-{UniqueId}" must match the id of the collapse div rendered after the
                // header, and "acch-{UniqueId}" its aria-labelledby; Bootstrap's collapse finds
                // the body through these ids.
                __builder.AddAttribute(21, "data-bs-target", $"#accc-{item.UniqueId}");
                __builder.AddAttribute(22, "aria-controls", $"accc-{item.UniqueId}");

                // Without an icon the default app image is used; otherwise Icon is embedded as a
                // base64 PNG data URL. Both get the same tooltip.
                if (string.IsNullOrEmpty(item.Icon))
                {
                    __builder.OpenElement(23, "img");
                    __builder.AddAttribute(24, "class", "accordion-button-icon question-cursor");
                    __builder.AddAttribute(25, "src", "/assets/app.png");
                    __builder.AddAttribute(26, "alt");
                    __builder.AddAttribute(27, "title", Helper.GetBestProcessName(item.Description, item.Product));
                    __builder.CloseElement();
                }
                else
                {
                    __builder.OpenElement(28, "img");
                    __builder.AddAttribute(29, "class", "accordion-button-icon question-cursor");
                    __builder.AddAttribute(30, "src", $"data:image/png;base64,{item.Icon}");
                    __builder.AddAttribute(31, "alt");
                    __builder.AddAttribute(32, "title", Helper.GetBestProcessName(item.Description, item.Product));
                    __builder.CloseElement();
                }

                __builder.OpenElement(33, "div");
                __builder.AddAttribute(34, "class", "accordion-button-text text-nowrap text-truncate");
                __builder.AddContent(35, GetDocumentName(item));
                __builder.CloseElement();

                // Status marker priority: error, then uploaded, then upload percentage, then
                // finished and waiting, then page number while processing. Only the first matching
                // case is shown.
                if (item.Error != null)
                {
                    __builder.AddMarkupContent(36, "<div class=\"loader-error\"><span class=\"oi oi-x question-cursor\" aria-hidden=\"true\" title=\"Error!\"></span></div>");
                }
                else if (item.Uploaded != null)
                {
                    __builder.AddMarkupContent(37, "<div class=\"loader-ok\"><span class=\"oi oi-check\" aria-hidden=\"true\"></span></div>");
                }
                else if (item.UploadProgress != null)
                {
                    __builder.OpenElement(38, "div");
                    __builder.AddAttribute(39, "class", "loader-text");
                    __builder.AddContent(40, $"{item.UploadProgress}%");
                    __builder.CloseElement();
                }
                else if (item.Finished != null)
                {
                    __builder.OpenElement(41, "div");
                    __builder.AddAttribute(42, "class", "loader-waiting");
                    // A finished job waiting for upload shows a login icon while the token is
                    // expired, otherwise a queued clock.
                    if (isExpired)
                    {
                        __builder.AddMarkupContent(43, "<span class=\"oi oi-account-login question-cursor\" aria-hidden=\"true\" title=\"Please login to proceed!\"></span>");
                    }
                    else
                    {
                        __builder.AddMarkupContent(44, "<span class=\"oi oi-clock question-cursor\" aria-hidden=\"true\" title=\"Queued\"></span>");
                    }

                    __builder.CloseElement();
                }
                else
                {
                    // Page 0 or below shows no marker; the body then reads "Processing...".
                    if (item.Page > 0)
                    {
                        __builder.OpenElement(45, "div");
                        __builder.AddAttribute(46, "class", "loader-text");
                        __builder.AddContent(47, $"Page {item.Page}...");
                        __builder.CloseElement();
                    }
                }

                // Closes the button, so everything from the icon to the status marker sits inside
                // the collapse toggle.
                __builder.CloseElement();

                // Only failed, finished or uploaded jobs can be deleted; a job still being
                // processed gets no trash icon.
                if (item.Error != null || item.Finished != null || item.Uploaded != null)
                {
                    __builder.OpenElement(48, "div");
                    __builder.AddAttribute(49, "class", "job-delete");
                    __builder.OpenElement(50, "span");
                    __builder.AddAttribute(51, "class", "oi oi-trash");
                    __builder.AddAttribute(52, "aria-hidden", "true");
                    // foreach gives each iteration its own item variable, so every icon deletes
                    // its own job.
                    __builder.AddAttribute(53, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, x => { DeleteJob(item); }));
                    __builder.CloseElement();

                    __builder.CloseElement();
                }

                // Closes the header; the delete icon sits beside the toggle button rather than
                // inside it.
                __builder.CloseElement();

                __builder.AddMarkupContent(54, "\n\t\t\t\t\t\t");

                __builder.OpenElement(55, "div");
                __builder.AddAttribute(56, "id", $"accc-{item.UniqueId}");
                __builder.AddAttribute(57, "class", "accordion-collapse collapse");
                __builder.AddAttribute(58, "aria-labelledby", $"acch-{item.UniqueId}");

                __builder.OpenElement(59, "div");
                __builder.AddAttribute(60, "class", "accordion-body");

                if (item.Error != null)
                {
                    // A null ErrorMessage falls back to a generic text.
                    __builder.AddContent(61, item.ErrorMessage ?? "An error occurred during processing. Please try again.");
                }
                else if (item.Finished != null)
                {
                    // Only finished jobs get the SettingsItem editor, and its UpdateParent
                    // callback re-renders this page. SetKey(item) ties each editor instance to its
                    // job object, so when the list changes an editor is not reused for another
                    // job.
                    __builder.OpenComponent<SettingsItem>(62);
                    __builder.AddAttribute(63, "Doc", item);
                    __builder.AddAttribute(64, "UpdateParent", EventCallback.Factory.Create(this, SettingItemRequiresUpdate));
                    __builder.SetKey(item);
                    __builder.CloseComponent();
                }
                else
                {
                    if (item.Page > 0)
                    {
                        __builder.AddContent(65, $"Processing Page {item.Page}...");
                    }
                    else
                    {
                        __builder.AddContent(66, "Processing...");
                    }
                }

                __builder.CloseElement();
                __builder.CloseElement();

                __builder.CloseElement();
            }

            __builder.CloseElement();
        }
        else
        {
            // An empty list shows this single message instead of the accordion.
            __builder.AddMarkupContent(67, "<div class=\"nojobs\">All done! No jobs here to print.</div>");
        }

        __builder.CloseElement();


        // When expired, no logout bar is shown; only a self-rendering auto-cancel timer appears,
        // and only if logouttimer is positive.
        if (isExpired)
        {
            if (Helper.Config.logouttimer != null && Helper.Config.logouttimer.Value > 0)
            {
                __builder.OpenComponent<TimerInfo>(68);
                __builder.AddAttribute(69, "SelfRender", true);
                __builder.AddAttribute(70, "Text", "Auto-Cancel Printing");
                __builder.AddAttribute(71, "GetTimerTime", new Func<DateTime>(LoginState.GetTimerExpiry));
                __builder.CloseComponent();
            }
        }
        else
        {
            __builder.OpenElement(72, "div");
            __builder.AddAttribute(73, "class", "logout-bar");

            // "Stay signed in" needs non-anonymous login, rememberpassword enabled, and the
            // current ticks past UserConfig.passwordticks.
            if (!Helper.Config.anonymouslogin && Helper.Config.rememberpassword && nexpires.Ticks > Helper.UserConfig.passwordticks)
            {
                __builder.OpenElement(74, "div");
                __builder.AddAttribute(75, "class", "logout-bar-left");
                __builder.OpenElement(76, "button");
                __builder.AddAttribute(77, "class", "btn btn-sm btn-secondary");
                __builder.AddAttribute(78, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, x => { StoreCredentials(); }));
                __builder.AddMarkupContent(79, "<span class=\"oi oi-key\" aria-hidden=\"true\"></span>Stay signed in");
                __builder.CloseElement();
                __builder.CloseElement();
            }

            __builder.OpenElement(80, "div");
            __builder.AddAttribute(81, "class", "logout-bar-right");

            // Each timer appears only when its config value is set and above 0; null or 0 hides
            // it.
            if (Helper.Config.hidetimer != null && Helper.Config.hidetimer.Value > 0)
            {
                __builder.OpenComponent<TimerInfo>(82);
                __builder.AddAttribute(83, "Text", "Auto-Hide");
                __builder.AddAttribute(84, "GetTimerTime", new Func<DateTime>(LoginState.GetHideTiming));
                __builder.CloseComponent();
            }

            if (Helper.Config.logouttimer != null && Helper.Config.logouttimer.Value > 0)
            {
                __builder.OpenComponent<TimerInfo>(85);
                __builder.AddAttribute(86, "Text", "Auto-Logout");
                __builder.AddAttribute(87, "GetTimerTime", new Func<DateTime>(LoginState.GetTimerExpiry));
                __builder.CloseComponent();
            }

            __builder.OpenElement(88, "button");
            __builder.AddAttribute(89, "class", "btn btn-sm btn-ex-talvetor");
            __builder.AddAttribute(90, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, x => { Logout(); }));

            __builder.AddMarkupContent(91, "<span class=\"oi oi-account-logout\" aria-hidden=\"true\"></span>Logout");
            __builder.CloseElement();

            __builder.CloseElement();

            __builder.CloseElement();
        }

        __builder.CloseElement();

        // LoginCtrl reports a login through OnParentId, which stores it and re-renders so that
        // isExpired is evaluated again.
        if (isExpired)
        {
            __builder.OpenComponent<LoginCtrl>(92);
            __builder.AddAttribute(93, "OnParentId", EventCallback.Factory.Create<(PmdApiV1UploadRequest PmdInfo, RequestParam[] ReqInfo, TimeSpan Skew)>(this, OnParentId));
            __builder.CloseComponent();
        }
    }

    /// <summary>
    /// Error wins over finish state: a failed job is " jobfailed" even when Finished is set. The
    /// leading space lets callers concatenate the result directly after another class.
    /// </summary>
    private static string GetJobState(JobUIInfo item)
    {
        if (item.Error != null) return " jobfailed";
        if (item.Finished == null) return " jobprepare";
        return " jobfinish";
    }

    protected override void OnInitialized()
    {
        UpdateState += OnUpdateStateInternal;
    }

    public static void OnUpdateState()
    {
        // Without the null check, Task.Run would get a null delegate when no page is subscribed;
        // the event is read once, as a page may unsubscribe meanwhile. Task.Run keeps the caller
        // from waiting on renders.
        var updateState = UpdateState;
        // Invoking the multicast delegate calls every subscribed handler in turn, but Task.Run
        // tracks only the task returned by the last one.
        if (updateState != null) Task.Run(updateState);
    }

    private async Task OnUpdateStateInternal()
    {
        // InvokeAsync moves StateHasChanged onto the component's dispatcher, which is needed
        // because OnUpdateState starts this handler from a thread-pool thread.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// The tuple from LoginCtrl carries upload info, request parameters and a clock skew. The
    /// re-render is requested without awaiting it.
    /// </summary>
    private void OnParentId((PmdApiV1UploadRequest PmdInfo, RequestParam[] ReqInfo, TimeSpan Skew) arg)
    {
        LoginState.SetLoginState(arg.PmdInfo, arg.ReqInfo, arg.Skew);
        InvokeAsync(StateHasChanged);
    }

    public void Dispose()
    {
        // Unsubscribing stops the static event from holding this page and re-rendering it after
        // disposal.
        UpdateState -= OnUpdateStateInternal;
    }

    private void DeleteJob(JobUIInfo item)
    {
        PrintJobManager.DeleteJob(item, true);
    }

    private void StoreCredentials()
    {
        LoginState.StoreCredentials();
    }

    private void Logout()
    {
        LoginState.Logout(true);
    }

    private async Task SettingItemRequiresUpdate()
    {
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Runs after every render, not only the first; clearing NewItem first makes the JavaScript
    /// call happen once per time the flag is set.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (Helper.Config.hidealljobs || Helper.Config.showlastjob)
        {
            if (NewItem)
            {
                NewItem = false;
                await JS.InvokeSafeAsync("EnsureCollapseItems", Helper.Config.hidealljobs, Helper.Config.showlastjob);
            }
        }
    }

    /// <summary>
    /// The page count is added only for finished jobs when showpagenum is on: Name "Report" with
    /// Page 3 gives "Report (3 Pages)", and Page 1 gives "Report (1 Page)".
    /// </summary>
    private string GetDocumentName(JobUIInfo item)
    {
        if (item.Finished != null && Helper.Config.showpagenum)
        {
            return item.Page > 1 ? $"{item.Name} ({item.Page} Pages)" : $"{item.Name} ({item.Page} Page)";
        }

        return item.Name;
    }
}
