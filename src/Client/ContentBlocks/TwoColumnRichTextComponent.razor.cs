/*
 * Shows two pieces of rich-text HTML side by side in a grid, or nothing when Content is null. Both
 * grid items are always added, so the layout keeps two cells. ColumnContent writes nothing into a
 * cell whose markup is blank or an empty paragraph.
 */
using Garmerio.API.Models.Content;
using Garmerio.Components.UI;
using Fynydd.Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Threading.Tasks;

namespace Garmerio.Components.Client.ContentBlocks
{
    public class TwoColumnRichTextComponent : RenderComponent
    {
        #region Component Properties
        [Parameter]
        public TwoColumnRichTextUnit Content { get; set; }
        #endregion

        #region Lifecycle Functions
        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
        }
        #endregion

        #region Rendering
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Content == null)
            {
                return;
            }

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "units-twocolumnrichtext-wrapper");

            builder.OpenComponent<SfGridComponent>(2);
            builder.AddAttribute(3, "TabpCols", "50fr 50fr");
            builder.AddAttribute(4, "RowGap", "2rem");
            builder.AddAttribute(5, "TabpRowGap", "1.5rem");
            builder.AddAttribute(6, "TabpColGap", "5%");
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(gridBuilder =>
            {
                gridBuilder.OpenComponent<SfGridItemComponent>(8);
                // Markup1 fills the first cell and Markup2 the second, and each goes through the
                // same emptiness check in ColumnContent.
                gridBuilder.AddAttribute(9, "ChildContent", ColumnContent(Content.Markup1));
                gridBuilder.CloseComponent();

                gridBuilder.AddMarkupContent(10, "\r\n            ");

                gridBuilder.OpenComponent<SfGridItemComponent>(11);
                gridBuilder.AddAttribute(12, "ChildContent", ColumnContent(Content.Markup2));
                gridBuilder.CloseComponent();
            }));
            builder.CloseComponent();

            builder.CloseElement();
        }

        /// <summary>
        /// Returns a fragment rather than rendering directly, so the grid item can take it as its
        /// ChildContent.
        /// </summary>
        private static RenderFragment ColumnContent(string markup) => columnBuilder =>
        {
            // Only these two exact strings count as empty paragraphs; "<p> </p>" or "<p><br/></p>"
            // would still render a div. Markup failing Strings.HasValue also renders nothing.
            if (Strings.HasValue(markup) && markup != "<p></p>" && markup != "<p><br></p>")
            {
                columnBuilder.OpenElement(0, "div");
                columnBuilder.AddAttribute(1, "class", "units-twocolumnrichtext");
                // MarkupString emits the text as HTML elements instead of encoded text.
                columnBuilder.AddContent(2, new MarkupString(markup));
                columnBuilder.CloseElement();
            }
        };
        #endregion
    }
}
