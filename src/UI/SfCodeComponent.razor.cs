/*
 * Wraps child content in a pre element nested inside three sf-code elements, followed by a fixed
 * hint that shows a left-arrow icon and the word scrollable.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Garmerio.Components.UI
{
    public class SfCodeComponent : ComponentBase
    {
        [Parameter] public RenderFragment ChildContent { get; set; } = null!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "sf-code");

            builder.OpenElement(1, "sf-code-inner");
            builder.OpenElement(2, "sf-code-content");
            builder.OpenElement(3, "pre");
            builder.AddContent(4, ChildContent);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(5, "\r\n    ");
            // Fixed markup, so the hint is rendered whether or not the content overflows.
            builder.AddMarkupContent(6, "<div><i class=\"fal fa-long-arrow-left\"></i>scrollable</div>");

            builder.CloseElement();
        }
    }
}
