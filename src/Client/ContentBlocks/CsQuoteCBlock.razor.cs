/*
 * Renders a quote unit as a two-column grid, with a photo cell beside a cell holding the quote and
 * its attribution, or renders nothing when no Content is set. BuildRenderTree writes frames
 * directly to the RenderTreeBuilder. It nests RenderFragment lambdas as the ChildContent of the
 * CsGrid and of each CsGridItem. The shared block parameters come from CsRenderComponent.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Garmerio.API.Models.Content;
using Garmerio.Components.UI;

namespace Garmerio.Components.Client.ContentBlocks
{
    public class CsQuoteCBlock : CsRenderComponent
    {
        [Parameter]
        public QuoteCUnit Content { get; set; }

        /// <summary>
        /// Adds nothing to the base initialization beyond awaiting it.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Returning before any frame is written leaves the component empty, so the
            // Content.Photo and Content.Markup reads below never run against a null Content.
            if (Content == null)
                return;

            // Sequence numbers are fixed literals tied to source positions, not counters, so the
            // diff can match frames between renders. A conditional block keeps the same numbers
            // whether or not it runs.
            builder.AddContent(0, "    ");
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "cs-quote-c-block", true);
            builder.AddMarkupContent(3, "\r\n        ");
            builder.OpenComponent<CsGrid>(4);
            builder.AddAttribute(5, "TabpCols", "8rem auto");
            builder.AddAttribute(6, "TabpColGap", "2rem");
            builder.AddAttribute(7, "RowGap", "1rem");
            builder.AddAttribute(8, "ChildContent", new RenderFragment(grid =>
            {
                grid.AddMarkupContent(9, "\r\n            ");
                grid.OpenComponent<CsGridItem>(10);
                grid.AddAttribute(11, "ChildContent", new RenderFragment(photoItem =>
                {
                    photoItem.AddMarkupContent(12, "\r\n");

                    // Only Entity is checked, and Photo itself is read without a null check. With
                    // no entity the first grid item holds only whitespace, which keeps the quote
                    // in the second column.
                    if (Content.Photo.Entity != null)
                    {
                        photoItem.AddContent(13, "                    ");
                        photoItem.OpenElement(14, "div");
                        photoItem.AddAttribute(15, "class", "photo");
                        photoItem.AddAttribute(16, "style", $"background-image: url('{Content.Photo.Entity.Url}?size=small')");
                        photoItem.CloseElement();
                        photoItem.AddMarkupContent(17, "\r\n");
                    }

                    photoItem.AddContent(18, "                ");
                }));
                grid.CloseComponent();
                grid.AddMarkupContent(19, "\r\n            ");
                grid.OpenComponent<CsGridItem>(20);
                grid.AddAttribute(21, "ChildContent", new RenderFragment(quoteItem =>
                {
                    quoteItem.AddMarkupContent(22, "\r\n                ");
                    quoteItem.OpenElement(23, "div");
                    quoteItem.AddAttribute(24, "class", "quote");
                    // MarkupString makes the renderer insert Markup as HTML instead of encoded
                    // text, so tags in the quote become real elements.
                    quoteItem.AddContent(25, new MarkupString(Content.Markup));
                    quoteItem.CloseElement();
                    quoteItem.AddMarkupContent(26, "\r\n                ");
                    quoteItem.OpenElement(27, "div");
                    quoteItem.AddAttribute(28, "class", "attribution");
                    quoteItem.AddContent(29, "—");
                    quoteItem.AddContent(30, new MarkupString(Content.Attribution));
                    quoteItem.CloseElement();
                    quoteItem.AddMarkupContent(31, "\r\n            ");
                }));
                grid.CloseComponent();
                grid.AddMarkupContent(32, "\r\n        ");
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(33, "\r\n    ");
            builder.CloseElement();
            builder.AddMarkupContent(34, "\r\n");
        }
    }
}
