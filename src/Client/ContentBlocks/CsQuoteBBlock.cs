/*
 * Renders a quote block without the bars or dashes of the A layout: an optional photo, the quote
 * markup, and an attribution coloured through a CSS variable built from AttributionColor. A null
 * block renders nothing.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Garmerio.API.Models.Content;

namespace Garmerio.Components.Client.ContentBlocks
{
    public class CsQuoteBBlock : CsRenderComponent
    {
        [Parameter]
        public QuoteBUnit Content { get; set; }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Content == null)
                return;

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "cs-quote-b-block", true);

            // The photo div is only emitted when the photo entity is loaded; ?size=small is
            // appended to its Url to request the small size.
            if (Content.Photo.Entity != null)
            {
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "photo");
                builder.AddAttribute(4, "style", $"background-image: url('{Content.Photo.Entity.Url}?size=small')");
                builder.CloseElement();
            }

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "quote");
            // Markup is inserted as raw HTML, not as encoded text.
            builder.AddContent(7, new MarkupString(Content.Markup));
            builder.CloseElement();
            builder.AddMarkupContent(8, "\r\n        ");
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "attribution");
            // AttributionColor is spliced into a CSS variable name, e.g. "blue" gives
            // var(--cs-color-blue); an empty value yields var(--cs-color-).
            builder.AddAttribute(11, "style", $"--attribution-color: var(--cs-color-{Content.AttributionColor});");
            // The attribution is raw HTML with no dashes around it; its colour comes only from the
            // style attribute above.
            builder.AddContent(12, new MarkupString(Content.Attribution));
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
