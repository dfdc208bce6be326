/*
 * Renders a statement unit's Markup as raw HTML below a single top bar whose color comes from the
 * unit, and renders nothing while Content is null.
 */
using Garmerio.API.Models.Content;
using Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using System.Web;

namespace Garmerio.Components.Client.ContentBlocks
{
    public class CsStatementBBlock : CsRenderComponent
    {
        [Parameter]
        public StatementBUnit Content { get; set; }



        #region Lifecycle



        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
        }

        #endregion

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Content != null)
            {
                builder.AddContent(0, "    ");
                builder.OpenElement(1, "div");
                builder.AddAttribute(2, "cs-statement-b-block", true);
                builder.AddMarkupContent(3, "\r\n        ");
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "top-bar");
                // BarColor is a palette name turned into a reference to its -rgb variable; for
                // example "blue" gives --bar-color: var(--cs-color-blue-rgb). No bottom bar is
                // drawn.
                builder.AddAttribute(6, "style", "--bar-color: var(--cs-color-" + Content.BarColor + "-rgb);");
                builder.CloseElement();
                builder.AddMarkupContent(7, "\r\n        ");
                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", "statement");
                // Markup is inserted without encoding through MarkupString, so it must already be
                // HTML.
                builder.AddContent(10, (MarkupString)Content.Markup);
                builder.CloseElement();
                builder.AddMarkupContent(11, "\r\n    ");
                builder.CloseElement();
                builder.AddMarkupContent(12, "\r\n");
            }
        }
    }
}
