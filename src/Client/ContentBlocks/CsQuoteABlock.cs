/*
 * Renders a quote block between two decorative bars: an optional photo, the quote markup, and the
 * attribution framed by em dashes. A null block renders nothing.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Garmerio.API.Models.Content;

namespace Garmerio.Components.Client.ContentBlocks
{
    public class CsQuoteABlock : CsRenderComponent
    {
        [Parameter]
        public QuoteAUnit Content { get; set; }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Content == null)
                return;

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "cs-quote-a-block", true);

            builder.AddMarkupContent(2, "<div class=\"top-bar\"></div>");

            // The photo div is only emitted when the photo entity is loaded; the small size is
            // requested by appending ?size=small to its Url.
            if (Content.Photo.Entity != null)
            {
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "photo");
                builder.AddAttribute(5, "style", $"background-image: url('{Content.Photo.Entity.Url}?size=small')");
                builder.CloseElement();
            }

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "quote");
            // Markup and Attribution are both inserted as raw HTML, not as encoded text.
            builder.AddContent(8, new MarkupString(Content.Markup));
            builder.CloseElement();
            builder.AddMarkupContent(9, "\r\n        ");
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "attribution");
            // The attribution gets an em dash on each side, each added as its own text node.
            builder.AddContent(12, "—");
            builder.AddContent(13, new MarkupString(Content.Attribution));
            builder.AddContent(14, "—");
            builder.CloseElement();
            builder.AddMarkupContent(15, "\r\n        <div class=\"bottom-bar\"></div>");
            builder.CloseElement();
        }
    }
}
