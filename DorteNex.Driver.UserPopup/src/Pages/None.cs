/*
 * Serves the /none route as an empty page whose only effect is to call the JavaScript function
 * UnloadMqtt once when the component initializes.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace DorteNex.Driver.UserPopup.Pages;

[Route("/none")]
public class None : ComponentBase
{
    [Inject] private IJSRuntime JS { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
    }

    protected override async Task OnInitializedAsync()
    {
        await JS.InvokeVoidAsync("UnloadMqtt");
    }
}
