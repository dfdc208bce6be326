/*
 * Wraps CsFlashcardContentBlock and turns its first flip into a single OnComplete notification
 * carrying this block's Content. Later flips still toggle the card but raise nothing more.
 */
using System.Threading.Tasks;
using Garmerio.API.Models.Content;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Garmerio.Components.Client.ContentBlocks
{
    public class CsFlashcardBlock : CsRenderComponent
    {
        public const bool ScrollToComplete = false;

        [Parameter]
        public FlashcardUnit Content { get; set; }

        /// <summary>
        /// Held only on this component instance and never persisted, so a newly created instance
        /// can report completion again.
        /// </summary>
        protected bool Completed { get; set; }

        /// <summary>
        /// Ignores the card argument and reports Content instead. Completed is set before the
        /// await, so a flip that arrives while OnComplete is still running does not raise it a
        /// second time.
        /// </summary>
        public async Task OnFlip(FlashcardUnit card)
        {
            if (!Completed)
            {
                Completed = true;
                await OnComplete.InvokeAsync(Content);
            }
        }

        protected override async Task OnInitializedAsync() => await base.OnInitializedAsync();

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            if (Content != null)
            {
                __builder.AddContent(0, "    ");
                __builder.OpenComponent<Garmerio.Components.Client.ContentBlocks.CsFlashcardContentBlock>(1);
                __builder.AddAttribute(2, "Content", Content);
                // Created with this component as receiver, so after OnFlip finishes, Blazor
                // re-renders this wrapper.
                __builder.AddAttribute(3, "OnFlip", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Garmerio.API.Models.Content.FlashcardUnit>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Garmerio.API.Models.Content.FlashcardUnit>(this, OnFlip)));
                __builder.CloseComponent();
                __builder.AddMarkupContent(4, "\r\n");
            }
        }
    }
}
