using Garmerio.API.Models.Content;
using Garmerio.Core.Models;
using Garmerio.Core.Models.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Threading.Tasks;

namespace Garmerio.Components.Client.ContentBlocks
{
    /// <summary>
    /// Quote card with an optional photo, the quote, and an attribution framed by em dashes between
    /// a top and bottom bar.
    /// </summary>
    public class QuoteAComponent : RenderComponent
    {
        #region Parameters

        [Parameter] public QuoteAUnit Content { get; set; }

        #endregion

        #region Lifecyle Hooks

        protected override async Task OnInitializedAsync()
            => await base.OnInitializedAsync();

        #endregion

        #region Render Blocks

        /// <summary>
        /// Sequence numbers are fixed per call site so the diff can match elements across renders;
        /// the photo branch keeps its numbers even when skipped.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // A null Content renders nothing at all, not even the wrapper.
            if (Content is not null)
            {
                __builder.OpenElement(0, "div");
                __builder.AddAttribute(1, "class", "units-quotea-wrapper");

                __builder.AddMarkupContent(2, "<div class=\"top-bar\"></div>");

                // Content.Photo itself is dereferenced unchecked; only its Entity may be null, and
                // then the photo block is left out.
                if (Content.Photo.Entity is not null)
                {
                    __builder.OpenElement(3, "div");
                    __builder.AddAttribute(4, "class", "photo");
                    __builder.AddAttribute(5, "style", "background-image: url('" + Content.Photo.Entity.Url + "?size=small')");
                    __builder.CloseElement();
                }

                __builder.OpenElement(6, "div");
                __builder.AddAttribute(7, "class", "quote");
                // Markup is inserted as raw HTML, not encoded text.
                __builder.AddContent(8, (MarkupString)(Content.Markup));
                __builder.CloseElement();
                __builder.AddMarkupContent(9, "\r\n        ");
                __builder.OpenElement(10, "div");
                __builder.AddAttribute(11, "class", "attribution");
                __builder.AddContent(12, "—");
                // Attribution is also raw HTML, sitting between two em dashes.
                __builder.AddContent(13, (MarkupString)(Content.Attribution));
                __builder.AddContent(14, "—");
                __builder.CloseElement();
                __builder.AddMarkupContent(15, "\r\n        <div class=\"bottom-bar\"></div>");
                __builder.CloseElement();
            }
        }

        #endregion
    }
}
