/*
 * Renders a content unit's embed code as raw HTML inside a wrapper div, and renders nothing when
 * no unit is supplied.
 */
using System;
using System.Threading.Tasks;
using Garmerio.API.Models.Content;
using Fynydd.Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Garmerio.Components.Client.ContentBlocks
{
    public class EmbedComponent : RenderComponent
    {
        [Parameter] public EmbedUnit Content { get; set; }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Content == null)
                return;

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "units-embed-wrapper");
            // Casting to MarkupString makes Blazor insert EmbedCode as markup rather than
            // HTML-encoded text, so its tags become live elements.
            builder.AddContent(2, (MarkupString)Content.EmbedCode);
            builder.CloseElement();
        }
    }
}
