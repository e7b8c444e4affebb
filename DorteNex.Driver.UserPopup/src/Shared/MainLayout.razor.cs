/*
 * Wraps the routed page body in a main element whose class names the page type in lower case, such
 * as page-index for a page class Index; without route data the class is left off.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace DorteNex.Driver.UserPopup.Shared
{
	public class MainLayout : LayoutComponentBase
	{
		[CascadingParameter(Name = "RouteData")]
		protected RouteData RouteData { get; set; }

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			if (RouteData == null)
			{
				builder.OpenElement(0, "main");
				builder.AddContent(1, Body);
				builder.CloseElement();
				return;
			}
			builder.OpenElement(2, "main");
			builder.AddAttribute(3, "class", "page-" + RouteData.PageType.Name.ToLowerInvariant());
			builder.AddContent(4, Body);
			builder.CloseElement();
		}
	}
}
