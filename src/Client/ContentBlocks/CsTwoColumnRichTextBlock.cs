/*
 * Renders a TwoColumnRichTextUnit as two grid items holding the HTML in Markup1 and Markup2. The
 * columns sit side by side through TabpCols, with a 5% gap between them. A column whose markup
 * fails HasValue or is just an empty paragraph gets an empty grid item with no inner div.
 */
using Garmerio.API.Models.Content;
using Garmerio.Shared.Services;
using Garmerio.Core.Models;
using Halide;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

using System;
using System.Threading.Tasks;

using Garmerio.API.Models;
using Garmerio.Core.Models;
using Garmerio.Components.UI;

namespace Garmerio.Components.Client.ContentBlocks
{
    //=====================================================================================
    public class CsTwoColumnRichTextBlock : CsRenderComponent
    {
        #region Parameters
        [Parameter] public TwoColumnRichTextUnit Content { get; set; }
        #endregion

        //=================================================================================
        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Content == null)
            {
                return;
            }

            // Only the exact strings "<p></p>" and "<p><br></p>" count as empty paragraphs, so for
            // example "<p> </p>" is still rendered. Any other markup that passes HasValue is
            // placed in a units-twocolumnrichtext div.
            RenderFragment BuildColumn(string markup) => (column) =>
            {
                if (markup.HasValue() && markup != "<p></p>" && markup != "<p><br></p>")
                {
                    column.OpenElement(0, "div");
                    column.AddAttribute(1, "class", "units-twocolumnrichtext");
                    // MarkupString makes Blazor output the stored HTML as elements rather than as
                    // escaped text.
                    column.AddContent(2, (MarkupString)markup);
                    column.CloseElement();
                }
            };

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "cs-two-column-rich-text-block", true);
            builder.OpenComponent<CsGrid>(2);
            // Both columns get equal 50fr tracks through TabpCols. RowGap puts the paragraph
            // margin between the items when they fall on separate rows.
            builder.AddAttribute(3, "TabpCols", "50fr 50fr");
            builder.AddAttribute(4, "RowGap", "var(--paragraph-bottom-margin)");
            builder.AddAttribute(5, "TabpColGap", "5%");
            builder.AddAttribute(6, "ChildContent", (RenderFragment)((grid) =>
            {
                grid.OpenComponent<CsGridItem>(7);
                grid.AddAttribute(8, "ChildContent", BuildColumn(Content.Markup1));
                grid.CloseComponent();
                grid.OpenComponent<CsGridItem>(9);
                grid.AddAttribute(10, "ChildContent", BuildColumn(Content.Markup2));
                grid.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }
    }
}
