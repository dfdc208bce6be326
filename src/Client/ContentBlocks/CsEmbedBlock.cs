/*
 * Renders an embed unit's code as raw markup inside a div flagged with a cs-embed-block attribute,
 * and renders nothing when Content is null.
 */
using Garmerio.API.Models.Content;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Threading.Tasks;

namespace Garmerio.Components.Client.ContentBlocks
{
    public class CsEmbedBlock : CsRenderComponent
    {
        [Parameter] public EmbedUnit Content { get; set; }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
        }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            if (Content != null)
            {
                // Sequence numbers 0–2 must stay fixed constants so Blazor's diff can match these
                // frames between renders.
                __builder.OpenElement(0, "div");
                __builder.AddAttribute(1, "cs-embed-block", true);
                // The MarkupString cast makes Blazor insert EmbedCode as HTML instead of encoding
                // it as text.
                __builder.AddContent(2, (MarkupString)Content.EmbedCode);

                __builder.CloseElement();
            }
        }
    }
}
