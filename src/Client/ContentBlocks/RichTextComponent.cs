/*
 * Renders a rich-text block by inserting its markup inside a wrapper div, or renders nothing while
 * Content is null.
 */
using Garmerio.API.Models.Content;
using Garmerio.Core.Models;
using Garmerio.Core.Models.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Threading.Tasks;

namespace Garmerio.Components.Client.ContentBlocks
{
    public class RichTextComponent : RenderComponent
    {
        #region Parameters

        [Parameter] public RichTextUnit Content { get; set; }

        #endregion

        #region Lifecyle Hooks

        protected override async Task OnInitializedAsync()
            => await base.OnInitializedAsync();

        #endregion

        #region Render Blocks

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            if (Content is not null)
            {
                __builder.OpenElement(0, "div");
                __builder.AddAttribute(1, "class", "units-richtext-wrapper");
                // The MarkupString cast makes Markup go into the DOM as raw HTML instead of
                // encoded text.
                __builder.AddContent(2, (MarkupString)(Content.Markup));
                __builder.CloseElement();
            }
        }

        #endregion
    }
}
