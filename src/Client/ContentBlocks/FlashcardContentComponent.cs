/*
 * Draws a two-sided flashcard, a front and a back box inside an inner div, and flips it by
 * toggling a CSS class from script. Both sides carry a flip link wired to Flip, which toggles the
 * class on the inner div and then raises OnFlip so a parent can track completion. Each side's
 * optional image becomes an inline background style and its text is inserted as markup.
 */
using System;
using System.Threading.Tasks;
using Garmerio.API.Models.Content;
using Fynydd.Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Garmerio.Components.Client.ContentBlocks
{
    public class FlashcardContentComponent : RenderComponent, IComponent
    {
        [Inject] protected IJSRuntime JS { get; set; }

        [Parameter] public FlashcardUnit Content { get; set; }
        [Parameter] public EventCallback<FlashcardUnit> OnFlip { get; set; }

        /// <summary>
        /// Content.Id must hold a value, because Id.Value throws when it is empty; the same
        /// GuidToId result is written as the inner div's id, which is how the script finds the
        /// element to toggle "flipped" on.
        /// </summary>
        public async Task Flip()
        {
            await JS.InvokeVoidAsync("CoreHelpers.toggleClass", Content.Id.Value.GuidToId(), "flipped");
            await OnFlip.InvokeAsync(Content);
        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Content == null)
                return;

            // An image style of "full" scales the background to cover the box and adds a "full"
            // class; any other value, including null, gives a 75% sized image.
            var frontFull = Content.FrontImageStyle == "full";
            var backFull = Content.BackImageStyle == "full";

            // A side with no image entity gets an empty style string, so the box keeps only its
            // stylesheet styling.
            var frontStyle = Content.FrontImage.Entity != null
                ? "background: url(" + Content.FrontImage.Entity.Url + ") no-repeat center center; background-size: " + (frontFull ? "cover" : "75%") + ";"
                : "";

            var backStyle = Content.BackImage.Entity != null
                ? "background: url(" + Content.BackImage.Entity.Url + ") no-repeat center center; background-size: " + (backFull ? "cover" : "75%") + ";"
                : "";

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "units-flashcard-wrapper");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "flashcard-inner");
            builder.AddAttribute(4, "id", Content.Id.Value.GuidToId());

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "flashcard-box flashcard-front" + (frontFull ? " full" : ""));
            builder.AddAttribute(7, "style", frontStyle);

            if (Content.FrontText.HasValue())
            {
                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", "flashcard-text");
                builder.AddContent(10, (MarkupString)Content.FrontText);
                builder.CloseElement();
            }

            builder.OpenElement(11, "a");
            builder.AddAttribute(12, "class", "flashcard-flip");
            builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Flip()));
            builder.AddMarkupContent(14, "<i class=\"fas fa-repeat-alt\"></i>");
            builder.CloseElement();

            builder.CloseElement();

            // Emits a line break and indentation between the front and back boxes as literal
            // markup.
            builder.AddMarkupContent(15, "\r\n            ");

            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "flashcard-box flashcard-back" + (backFull ? " full" : ""));
            builder.AddAttribute(18, "style", backStyle);

            if (Content.BackText.HasValue())
            {
                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "flashcard-text");
                builder.AddContent(21, (MarkupString)Content.BackText);
                builder.CloseElement();
            }

            builder.OpenElement(22, "a");
            builder.AddAttribute(23, "class", "flashcard-flip flip-back");
            builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Flip()));
            builder.AddMarkupContent(25, "<i class=\"fas fa-repeat-alt\"></i>");
            builder.CloseElement();

            builder.CloseElement();

            // Closes the inner flipping div and then the outer wrapper, balancing the elements
            // opened at sequence numbers 0 and 2.
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
