/*
 * Empty component: its render tree adds nothing, so rendering it produces no output.
 */
using Microsoft.AspNetCore.Components;

namespace DorteNex.Driver.UserPopup
{
    public class _Imports
        : ComponentBase
    {
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
        }
    }
}
