/*
 * Renders a statement unit's Markup as raw HTML between fixed, empty top and bottom bar divs, and
 * renders nothing while Content is null.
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
    public class CsStatementABlock : CsRenderComponent
    {
        [Parameter]
        public StatementAUnit Content { get; set; }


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
                builder.AddAttribute(2, "cs-statement-a-block", true);
                // The bars are static markup with no per-unit color, unlike the top bar in
                // CsStatementBBlock.
                builder.AddMarkupContent(3, "\r\n        <div class=\"top-bar\"></div>\r\n        ");
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "statement");
                // Markup is inserted without encoding through MarkupString, so it must already be
                // HTML.
                builder.AddContent(6, (MarkupString)Content.Markup);
                builder.CloseElement();
                builder.AddMarkupContent(7, "\r\n        <div class=\"bottom-bar\"></div>\r\n    ");
                builder.CloseElement();
                builder.AddMarkupContent(8, "\r\n");
            }
        }
    }
}
