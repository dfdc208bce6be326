/*
 * Renders a two-sided flashcard, and a click anywhere on it calls Flip. Flip asks the JavaScript
 * helper CoreHelpers.toggleClass to toggle "flipped" on the inner element, then raises OnFlip. The
 * inner element's id comes from Content.Id through GuidToId, and the same value is passed to the
 * toggle, which ties the two together. Which side is showing lives only in that DOM class, not in
 * any field here. Each face optionally has a background image, sized by its style setting, and raw
 * HTML text.
 */
using System.Threading.Tasks;
using Garmerio.API.Models.Content;
using Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace Garmerio.Components.Client.ContentBlocks
{
    public class CsFlashcardContentBlock : CsRenderComponent
    {    
        [Inject]
        protected IJSRuntime JS { get; set; }

        [Parameter]
        public FlashcardUnit Content { get; set; }

        /// <summary>
        /// Raised on every click, after the class toggle has been requested, with this card's
        /// Content as the argument.
        /// </summary>
        [Parameter]
        public EventCallback<FlashcardUnit> OnFlip { get; set; }

        /// <summary>
        /// The toggle is awaited before OnFlip is raised, so listeners run after the visual flip
        /// has been requested. Content.Id must have a value, or reading Value throws.
        /// </summary>
        public async Task Flip()
        {
            await JS.InvokeVoidAsync("CoreHelpers.toggleClass", Content.Id.Value.GuidToId(), "flipped");
            await OnFlip.InvokeAsync(Content);
        }

        protected override async Task OnInitializedAsync() => await base.OnInitializedAsync();
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            if (Content != null)
            {
                __builder.AddContent(0, "    ");
                __builder.OpenElement(1, "div");
                __builder.AddAttribute(2, "cs-flashcard-content-block", true);
                // The handler sits on the outermost div, so clicks on the text or on the flip
                // icons bubble up to it. The flip anchors have no handler of their own.
                __builder.AddAttribute(3, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => Flip()));
                __builder.AddMarkupContent(4, "\r\n        ");
                __builder.OpenElement(5, "div");
                __builder.AddAttribute(6, "class", "flashcard-inner");
                // This id must equal the value Flip passes to toggleClass, or the toggle finds no
                // element.
                __builder.AddAttribute(7, "id", Content.Id.Value.GuidToId());
                __builder.AddMarkupContent(8, "\r\n            ");
                __builder.OpenElement(9, "div");
                // A FrontImageStyle of exactly "full" adds the "full" class and cover sizing; any
                // other value, null included, sizes the image to 75%.
                __builder.AddAttribute(10, "class", "flashcard-box flashcard-front" + (Content.FrontImageStyle == "full" ? " full" : ""));
                // With no front image entity, the style attribute is an empty string, so no
                // background is set.
                __builder.AddAttribute(11, "style", Content.FrontImage.Entity != null ? "background: url(" + Content.FrontImage.Entity.Url + ") no-repeat center center; background-size: " + (Content.FrontImageStyle == "full" ? "cover" : "75%") + ";" : "");
                __builder.AddMarkupContent(12, "\r\n");
                if (Content.FrontText.HasValue())
                {
                    __builder.AddContent(13, "                    ");
                    __builder.OpenElement(14, "div");
                    __builder.AddAttribute(15, "class", "flashcard-text");
                    __builder.AddMarkupContent(16, "\r\n                        ");
                    // Cast to MarkupString, so FrontText is inserted as raw HTML and its tags
                    // render as markup instead of being encoded.
                    __builder.AddContent(17, (MarkupString)Content.FrontText);
                    __builder.AddMarkupContent(18, "\r\n                    ");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(19, "\r\n");
                }
                __builder.AddContent(20, "                ");
                // A purely visual flip icon with no href or handler; the parent div's click
                // handles the flip.
                __builder.AddMarkupContent(21, "<a class=\"flashcard-flip\"><i class=\"fas fa-repeat-alt\"></i></a>\r\n            ");
                __builder.CloseElement();
                __builder.AddMarkupContent(22, "\r\n            ");
                __builder.OpenElement(23, "div");
                // The back face follows the same rules as the front, using BackImageStyle,
                // BackImage and BackText.
                __builder.AddAttribute(24, "class", "flashcard-box flashcard-back" + (Content.BackImageStyle == "full" ? " full" : ""));
                __builder.AddAttribute(25, "style", Content.BackImage.Entity != null ? "background: url(" + Content.BackImage.Entity.Url + ") no-repeat center center; background-size: " + (Content.BackImageStyle == "full" ? "cover" : "75%") + ";" : "");
                __builder.AddMarkupContent(26, "\r\n");
                if (Content.BackText.HasValue())
                {
                    __builder.AddContent(27, "                    ");
                    __builder.OpenElement(28, "div");
                    __builder.AddAttribute(29, "class", "flashcard-text");
                    __builder.AddMarkupContent(30, "\r\n                        ");
                    // BackText is likewise inserted as raw HTML through MarkupString.
                    __builder.AddContent(31, (MarkupString)Content.BackText);
                    __builder.AddMarkupContent(32, "\r\n                    ");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(33, "\r\n");
                }
                __builder.AddContent(34, "                ");
                __builder.AddMarkupContent(35, "<a class=\"flashcard-flip\"><i class=\"fas fa-repeat-alt\"></i></a>\r\n            ");
                __builder.CloseElement();
                __builder.AddMarkupContent(36, "\r\n        ");
                __builder.CloseElement();
                __builder.AddMarkupContent(37, "\r\n    ");
                __builder.CloseElement();
                __builder.AddMarkupContent(38, "\r\n");
            }
        }
    }
}
