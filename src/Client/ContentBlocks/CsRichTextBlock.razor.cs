/*
 * Renders rich-text markup as raw HTML, wrapping each table in a scroll container followed by a
 * "scrollable" arrow hint.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Garmerio.API.Models.Content;

namespace Garmerio.Components.Client.ContentBlocks
{
    public class CsRichTextBlock : CsRenderComponent
    {
        [Parameter]
        public RichTextUnit Content { get; set; }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Content == null)
                return;

            var scrollOpen = "\r\n<div cs-scroll style=\"--scroll-width: fit-content;\">\r\n\t<div cs-scroll-inner>\r\n\t\t<div cs-scroll-content>";
            var scrollClose = "\r\n\t\t</div>\r\n\t</div>\r\n\t<div cs-arrow><i class=\"fal fa-long-arrow-left\"></i>scrollable</div>\r\n</div>";

            builder.AddContent(0, "    ");
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "cs-rich-text-block", true);
            // An ordinal, case-sensitive Replace wraps every table. For example,
            // "<p>a</p><table>..</table>" becomes "<p>a</p>" + scrollOpen + "<table>..</table>" +
            // scrollClose. An uppercase <TABLE is left unwrapped, and a null Markup would throw.
            builder.AddContent(3, new MarkupString(Content.Markup.Replace("<table", scrollOpen + "<table").Replace("</table>", "</table>" + scrollClose)));
            builder.CloseElement();
            builder.AddMarkupContent(4, "\r\n");
        }
    }
}
