using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Garmerio.Components.UI
{
    /// <summary>
    /// Wraps content in nested cs-scroll elements and adds a fixed "scrollable" hint with a
    /// left-arrow icon after the inner area.
    /// </summary>
    public class CsScroll : ComponentBase
    {
        [Parameter]
        public RenderFragment ChildContent { get; set; }

        /// <summary>The content keeps its own width (at least the scroller's), so wider content scrolls.</summary>
        [Parameter]
        public bool AutoWidth { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "cs-scroll");
            builder.OpenElement(1, "cs-scroll-inner");
            builder.OpenElement(2, "cs-scroll-content");
            if (AutoWidth)
                builder.AddAttribute(6, "style", "width: max-content; min-width: 100%;");
            builder.AddContent(3, ChildContent);
            builder.CloseElement();
            builder.CloseElement();
            // The hint is placed inside cs-scroll but outside cs-scroll-inner, so it does not
            // scroll with the content.
            builder.AddMarkupContent(4, "\r\n\t");
            builder.AddMarkupContent(5, "<div><i class=\"fal fa-long-arrow-left\"></i>scrollable</div>");
            builder.CloseElement();
        }
    }
}
