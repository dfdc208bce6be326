/*
 * Renders a statement unit's HTML under a top bar div whose colour comes from the unit's BarColor,
 * or renders nothing when Content is null.
 */
using Garmerio.API.Models.Content;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Threading.Tasks;

namespace Garmerio.Components.Client.ContentBlocks
{
    public class StatementBComponent : RenderComponent
    {
        [Parameter]
        public StatementBUnit Content { get; set; }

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
            builder.AddAttribute(1, "class", "units-statementb-wrapper");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "top-bar");
            // BarColor is spliced into a CSS variable reference; for example "blue" gives
            // --bar-color: var(--sf-color-blue-rgb);, and a null value concatenates as empty,
            // leaving var(--sf-color--rgb).
            builder.AddAttribute(4, "style", "--bar-color: var(--sf-color-" + Content.BarColor + "-rgb);");
            builder.CloseElement();

            builder.AddMarkupContent(5, "\r\n        ");

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "statement");
            // MarkupString makes the markup render as HTML elements rather than escaped text.
            builder.AddContent(8, new MarkupString(Content.Markup));
            builder.CloseElement();

            builder.CloseElement();
        }
        #endregion
    }
}
