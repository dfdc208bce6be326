/*
 * Wraps a single flashcard so that its first flip marks the unit complete: it renders the card
 * body through FlashcardContentComponent and passes OnFlip down as the callback that body raises
 * on every flip.
 */
using System;
using System.Threading.Tasks;
using Garmerio.API.Models.Content;
using Fynydd.Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Garmerio.Components.UI;
using Garmerio.Components.Blocks;

namespace Garmerio.Components.Client.ContentBlocks
{
    public class FlashcardComponent : RenderComponent
    {
        public const bool ScrollToComplete = false;

        [Parameter] public FlashcardUnit Content { get; set; }
        protected bool Completed { get; set; }

        public async Task OnFlip(FlashcardUnit card)
        {
            // Completed latches on the first flip, so the inherited OnComplete fires at most once
            // per component instance however many times the card is flipped.
            if (!Completed)
            {
                Completed = true;
                await OnComplete.InvokeAsync(Content);
            }
        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Content == null)
                return;

            builder.OpenComponent<FlashcardContentComponent>(0);
            builder.AddAttribute(1, "Content", Content);
            builder.AddAttribute(2, "OnFlip", EventCallback.Factory.Create<FlashcardUnit>(this, OnFlip));
            builder.CloseComponent();
        }
    }
}
