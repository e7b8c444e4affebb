/*
 * Root component of the window's web view: it routes each URL to a page in this assembly and wraps
 * every matched page in MainLayout. On initialization it copies its injected NavigationManager
 * into a static property, so code outside the components can switch pages. That property stays
 * null until OnInitialized has run. URLs with no matching route render nothing.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebView.WindowsForms;
using DorteNex.Driver.UserPopup.Shared;
using System;

namespace DorteNex.Driver.UserPopup
{
    public class App : ComponentBase
    {
        [Inject]
        private NavigationManager NavMan { get; set; } = null;

        /// <summary>
        /// The pages' navigation, for the window to switch pages from outside them.
        /// </summary>
        public static NavigationManager Navigation { get; private set; }

        protected override void OnInitialized()
        {
            // The static property is overwritten on each initialization, so if several App
            // instances exist, the last one initialized is the one outside code navigates with.
            Navigation = NavMan;
        }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // The numeric arguments are fixed sequence numbers that the renderer uses to diff
            // successive trees, so each one must stay tied to its own position.
            __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Routing.Router>(0);
            __builder.AddAttribute(1, "AppAssembly", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Reflection.Assembly>(typeof(global::DorteNex.Driver.UserPopup.App).Assembly));
            __builder.AddAttribute(2, "Found", (global::Microsoft.AspNetCore.Components.RenderFragment<global::Microsoft.AspNetCore.Components.RouteData>)((routeData) => (__builder2) =>
            {
                __builder2.OpenComponent<global::Microsoft.AspNetCore.Components.CascadingValue<global::Microsoft.AspNetCore.Components.RouteData>>(3);
                // Cascading the route data under the name RouteData lets descendant components
                // receive it as a named cascading parameter.
                __builder2.AddAttribute(4, "Name", "RouteData");
                __builder2.AddAttribute(5, "Value", routeData);
                __builder2.AddAttribute(6, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                {
                    __builder3.OpenComponent<global::Microsoft.AspNetCore.Components.RouteView>(7);
                    __builder3.AddAttribute(8, "RouteData", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.RouteData>(routeData));
                    // MainLayout applies only to pages that do not declare a layout of their own.
                    __builder3.AddAttribute(9, "DefaultLayout", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Type>(typeof(global::DorteNex.Driver.UserPopup.Shared.MainLayout)));
                    __builder3.CloseComponent();
                }
                ));
                __builder2.CloseComponent();
            }
            ));
            // An empty fragment means an unknown URL renders blank content instead of an error
            // page.
            __builder.AddAttribute(10, "NotFound", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
            {

            }
            ));
            __builder.CloseComponent();
        }
    }
}
