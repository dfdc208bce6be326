/*
 * Renders a statement unit's HTML between an empty top bar div and an empty bottom bar div inside
 * a wrapper, or nothing at all when Content is null.
 */
using Garmerio.API.Models.Content;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Threading.Tasks;

namespace Garmerio.Components.Client.ContentBlocks
{
    public class StatementAComponent : RenderComponent
    {
        [Parameter]
        public StatementAUnit Content { get; set; }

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
                // Returning before any element is opened leaves the component's output empty.
                return;
            }

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "units-statementa-wrapper");
            builder.AddMarkupContent(2, "<div class=\"top-bar\"></div>\r\n        ");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "statement");
            // Wrapping Markup in MarkupString makes Blazor insert it as HTML rather than encoded
            // text, so the unit's tags render as elements.
            builder.AddContent(5, new MarkupString(Content.Markup));
            builder.CloseElement();
            builder.AddMarkupContent(6, "\r\n        <div class=\"bottom-bar\"></div>");
            builder.CloseElement();
        }
        #endregion
    }
}
