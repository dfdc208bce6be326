/*
 * Renders one slide of a CarouselComponent. Its element id and mousedown script are built from the
 * parent carousel's Id and the slide number, and its default state and node label are exposed as
 * data attributes.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Fynydd.Halide;

namespace Garmerio.Components.UI
{
    public class CarouselItemComponent : ComponentBase
    {
        [Parameter]
        public RenderFragment ChildContent { get; set; } = null!;

        [Parameter]
        public CarouselComponent Carousel { get; set; } = null!;

        [Parameter]
        public int SlideNum { get; set; }

        [Parameter]
        public string? CssClass { get; set; }

        [Parameter]
        public string? NodeLabel { get; set; }

        [Parameter]
        public bool? DefaultState { get; set; } = null;

        [Inject]
        protected IJSRuntime JS { get; set; } = null!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Needs Carousel to be set; with carousel Id abc and SlideNum 2 the id is abc-2 and
            // the mousedown text is CarouselHelpers.setActiveSlide('abc', 2).
            var slideId = Carousel.Id + "-" + SlideNum.ToString();
            var mouseDown = "CarouselHelpers.setActiveSlide('" + Carousel.Id + "', " + SlideNum.ToString() + ")";
            // A null state gives an empty attribute, true gives correct and false gives incorrect.
            var defaultState = DefaultState == null ? "" : (DefaultState.Value ? "correct" : "incorrect");
            var nodeLabel = NodeLabel.HasValue() ? NodeLabel : "";

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "carousel-item", true);
            builder.AddAttribute(2, "id", slideId);
            builder.AddAttribute(3, "class", CssClass);
            // Passed as a string, so it is written out as an inline script attribute rather than
            // as a Blazor event handler.
            builder.AddAttribute(4, "onmousedown", mouseDown);
            builder.AddAttribute(5, "data-default-state", defaultState);
            builder.AddAttribute(6, "data-node-label", nodeLabel);
            builder.AddContent(7, ChildContent);
            builder.CloseElement();
        }
    }
}
