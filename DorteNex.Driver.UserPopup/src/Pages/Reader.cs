/*
 * Guides setup of a card reader at /reader, reading its state from MainForm.Instance. If a reader
 * already exists, the page reloads the root page; more than one reader shows a warning; a single
 * device offers a setup button. The button calls EnsureBootLoader, whose pair of results sets
 * patchBootLoader and isProcessing, and these two values select the message and spinner. Device
 * arrival and removal events, subscribed in OnInitialized and removed in Dispose, re-check the
 * state and repeat the setup step while processing is still under way.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace DorteNex.Driver.UserPopup.Pages;

[Route("/reader")]
public class Reader : ComponentBase, IDisposable
{
    [Inject] private NavigationManager NavMan { get; set; }

    /// <summary>
    /// Both flags are reset at every EnsureReaderState call; tooManyReaders takes precedence over
    /// hasDevice when rendering.
    /// </summary>
    private bool tooManyReaders;
    private bool hasDevice;
    private bool isProcessing;
    /// <summary>
    /// Null before any attempt and at the start of each click. With a device present: true and not
    /// processing means writing the config failed, true and processing means waiting for the
    /// reconnect, and false and not processing means boot mode could not be entered.
    /// </summary>
    private bool? patchBootLoader;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "readerback");
        __builder.OpenElement(2, "button");
        __builder.AddAttribute(3, "class", "btn btn-sm btn-secondary");
        __builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, x => { GoBack(); }));
        __builder.AddMarkupContent(5, "<span class=\"oi oi-arrow-thick-left\" aria-hidden=\"true\"></span>");
        __builder.AddMarkupContent(6, "<span>Go Back</span>");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(7, "\n");
        __builder.OpenElement(8, "div");
        __builder.AddAttribute(9, "class", "readergeneral");
        __builder.AddMarkupContent(10, "<img src=\"/assets/reader.png\" alt>");

        if (tooManyReaders)
        {
            __builder.AddMarkupContent(11, "<div class=\"readermsg\">There are too many readers plugged into the system. Please make sure that only one reader is connected!</div>");
        }
        else if (hasDevice)
        {
            // The result message is shown above the spinner or the button; false while processing
            // shows no message here.
            if (patchBootLoader != null)
            {
                if (patchBootLoader.Value == true)
                {
                    if (isProcessing == false)
                    {
                        __builder.AddMarkupContent(12, "<div class=\"alert alert-danger\">Writing config to reader failed! Please disconnect the card reader and try again!</div>");
                    }
                    else
                    {
                        __builder.AddMarkupContent(13, "<div class=\"alert alert-secondary\">Card reader has been set up. Please reconnect the card reader!</div>");
                    }
                }
                else if (isProcessing == false)
                {
                    __builder.AddMarkupContent(14, "<div class=\"alert alert-danger\">Cannot switch to boot mode. Please disconnect the card reader and try again!</div>");
                }
            }

            // While processing, the spinner replaces the setup button, so it cannot be clicked
            // again.
            if (isProcessing)
            {
                __builder.OpenElement(15, "div");
                __builder.AddAttribute(16, "class", "readerqq");
                __builder.AddMarkupContent(17, "<div class=\"lds-ring\"><div></div><div></div><div></div><div></div></div>");
                if (patchBootLoader != null && patchBootLoader.Value == true)
                {
                    __builder.AddMarkupContent(18, "<span>Waiting for card reader to reconnect...</span>");
                }
                else
                {
                    __builder.AddMarkupContent(19, "<span>Please wait...</span>");
                }

                __builder.CloseElement();
            }
            else
            {
                __builder.AddMarkupContent(20, "<div class=\"readermsg\">In order to use the card reader found on your system with TALVETOR Print, click the button below.</div>\n\t\t\t");

                __builder.OpenElement(21, "button");
                __builder.AddAttribute(22, "class", "btn btn-ex-talvetor");
                __builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, x => { ClaimReaderClick(); }));
                __builder.AddContent(24, "Setup Card Reader");
                __builder.CloseElement();
            }
        }
        else
        {
            // With no device but still processing, for example while the reader is unplugged for
            // reconnecting, the spinner stays up.
            if (isProcessing)
            {
                if (patchBootLoader != null && patchBootLoader.Value == true)
                {
                    __builder.AddMarkupContent(25, "<div class=\"alert alert-secondary\">Card reader has been set up. Please reconnect the card reader!</div>");
                }

                __builder.OpenElement(26, "div");
                __builder.AddAttribute(27, "class", "readerqq");
                __builder.AddMarkupContent(28, "<div class=\"lds-ring\"><div></div><div></div><div></div><div></div></div>");
                if (patchBootLoader != null && patchBootLoader.Value == true)
                {
                    __builder.AddMarkupContent(29, "<span>Waiting for card reader to reconnect...</span>");
                }
                else
                {
                    __builder.AddMarkupContent(30, "<span>Please wait...</span>");
                }

                __builder.CloseElement();
            }
            else
            {
                // Reached when no device is found, not too many readers are present, and nothing
                // is being processed.
                __builder.AddMarkupContent(31, "<div class=\"readermsg\">No card reader has been found! Please plug in a card reader compatible with TALVETOR Print!</div>");
            }
        }

        __builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        // The event is raised outside the render cycle, so the handler re-renders through
        // InvokeAsync via EnsureReaderState(true).
        MainForm.DeviceArriveRemove += OnDeviceArriveRemove;
    }

    protected override async Task OnInitializedAsync()
    {
        // The first render follows initialization, so no explicit refresh is requested here.
        EnsureReaderState(false);

        await Task.CompletedTask;
    }

    public void Dispose()
    {
        MainForm.DeviceArriveRemove -= OnDeviceArriveRemove;
    }

    void OnDeviceArriveRemove()
    {
        EnsureReaderState(true);
    }

    void EnsureReaderState(bool refresh)
    {
        // Reset first, so that a removed device clears the previous state.
        tooManyReaders = false;
        hasDevice = false;

        if (MainForm.Instance.ReaderExists)
        {
            // forceLoad true makes a full reload of the root page rather than a client-side
            // navigation.
            NavMan.NavigateTo("/", true);
        }
        else
        {
            if (MainForm.Instance.NumReaders > 1)
            {
                tooManyReaders = true;
            }
            else if (MainForm.Instance.HasLastDevice)
            {
                hasDevice = true;

                // While setup is under way, a device arriving again (such as the reconnected
                // reader) runs ProcessReader again to advance setup.
                if (isProcessing)
                {
                    ProcessReader();
                }
            } 
        }

        if (refresh)
        {
            // The re-render is requested without awaiting it.
            InvokeAsync(StateHasChanged);
        }
    }

    void ClaimReaderClick()
    {
        // Clearing the previous result hides old messages before EnsureBootLoader returns.
        patchBootLoader = null;

        ProcessReader();
    }

    void ProcessReader()
    {
        // Item1 becomes patchBootLoader and Item2 becomes isProcessing.
        var val = MainForm.Instance.EnsureBootLoader();
        patchBootLoader = val.Item1;
        isProcessing = val.Item2;
    }

    void GoBack()
    {
        // Same forced reload of the root page as when a reader already exists.
        NavMan.NavigateTo("/", true);
    }
}
