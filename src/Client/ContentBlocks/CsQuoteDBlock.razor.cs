/*
 * Renders a quote unit as an optional full-size photo followed by a quote panel. Inside the panel,
 * a CsGrid places a quote-left icon in a narrow first column and the quote text, with its optional
 * attribution, in the second. Nothing is rendered without Content. The grid cells are
 * RenderFragment lambdas passed as ChildContent to CsGrid and to each CsGridItem.
 */
using System.Threading.Tasks;
using Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Garmerio.API.Models.Content;
using Garmerio.Components.UI;

namespace Garmerio.Components.Client.ContentBlocks
{
    public class CsQuoteDBlock : CsRenderComponent
    {
        [Parameter]
        public QuoteDUnit Content { get; set; }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Stops before any frame is written, so the Content members read below are never
            // reached through a null Content.
            if (Content == null)
                return;

            builder.AddContent(0, "    ");
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "cs-quote-d-block", true);
            builder.AddMarkupContent(3, "\r\n");

            // Only Entity is tested, and Photo is read directly. The URL carries no size query,
            // unlike the small images in the other quote blocks.
            if (Content.Photo.Entity != null)
            {
                builder.AddContent(4, "        ");
                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "class", "photo");
                builder.AddAttribute(7, "style", $"background-image: url('{Content.Photo.Entity.Url}')");
                builder.CloseElement();
                builder.AddMarkupContent(8, "\r\n");
            }

            builder.AddContent(9, "        ");
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "quote");
            builder.AddMarkupContent(12, "\r\n            ");
            builder.OpenComponent<CsGrid>(13);
            // Two tracks: 1.25rem for the icon and auto for the quote, with 0.5rem between them.
            builder.AddAttribute(14, "Cols", "1.25rem auto");
            builder.AddAttribute(15, "ColGap", "0.5rem");
            builder.AddAttribute(16, "RowGap", "1rem");
            builder.AddAttribute(17, "ChildContent", new RenderFragment(grid =>
            {
                grid.AddMarkupContent(18, "\r\n                ");
                grid.OpenComponent<CsGridItem>(19);
                grid.AddAttribute(20, "ChildContent", new RenderFragment(iconItem =>
                {
                    // Static markup; aria-hidden keeps the decorative icon out of the
                    // accessibility tree.
                    iconItem.AddMarkupContent(21, "<i class=\"fa fa-quote-left\" aria-hidden=\"true\"></i>");
                }));
                grid.CloseComponent();
                grid.AddMarkupContent(22, "\r\n                ");
                grid.OpenComponent<CsGridItem>(23);
                grid.AddAttribute(24, "ChildContent", new RenderFragment(quoteItem =>
                {
                    quoteItem.AddMarkupContent(25, "\r\n                    ");
                    // Inserted as raw HTML without its own wrapping element, so the quote markup
                    // sits directly inside the grid item.
                    quoteItem.AddContent(26, new MarkupString(Content.Markup));
                    quoteItem.AddMarkupContent(27, "\r\n");

                    // The attribution div, which here has no leading dash, is left out when
                    // HasValue returns false for Attribution.
                    if (Content.Attribution.HasValue())
                    {
                        quoteItem.AddContent(28, "                    ");
                        quoteItem.OpenElement(29, "div");
                        quoteItem.AddAttribute(30, "class", "attribution");
                        quoteItem.AddContent(31, new MarkupString(Content.Attribution));
                        quoteItem.CloseElement();
                        quoteItem.AddMarkupContent(32, "\r\n");
                    }

                    quoteItem.AddContent(33, "                ");
                }));
                grid.CloseComponent();
                grid.AddMarkupContent(34, "\r\n            ");
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(35, "\r\n        ");
            builder.CloseElement();
            builder.AddMarkupContent(36, "\r\n    ");
            builder.CloseElement();
            builder.AddMarkupContent(37, "\r\n");
        }
    }
}
