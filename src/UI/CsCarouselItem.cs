/*
 * Renders one carousel slide whose element id, Carousel.Id plus "-" plus SlideNum, ties it to its
 * CsCarousel, with its default node state and label carried in data attributes.
 */
using Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Microsoft.AspNetCore.Components.Rendering;

namespace Garmerio.Components.UI
{
    public class CsCarouselItem: ComponentBase
    {
        [Inject] protected IJSRuntime JS { get; set; }

        [Parameter] public RenderFragment ChildContent { get; set; }
        [Parameter] public CsCarousel Carousel { get; set; }
        [Parameter] public int SlideNum { get; set; }
        [Parameter] public string CssClass { get; set; }
        [Parameter] public string NodeLabel { get; set; }
        [Parameter] public bool? DefaultState { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "carousel-item", true);
        // Carousel must be set, since its Id is read here and in the mousedown handler.
        __builder.AddAttribute(2, "id", Carousel.Id + "-" + SlideNum);
        __builder.AddAttribute(3, "class", CssClass);
        // The inline handler is built as text, so with Id "abc" and SlideNum 2 it reads
        // CarouselHelpers.setActiveSlide('abc', 2).
        __builder.AddAttribute(4, "onmousedown", "CarouselHelpers.setActiveSlide('" + Carousel.Id + "', " + SlideNum + ")");
        // Null gives an empty string, true gives "correct" and false gives "incorrect".
        __builder.AddAttribute(5, "data-default-state", !DefaultState.HasValue ? "" : (DefaultState.Value ? "correct" : "incorrect"));
        __builder.AddAttribute(6, "data-node-label", !NodeLabel.HasValue() ? "" : NodeLabel );
        __builder.AddMarkupContent(7, "\r\n    ");
        __builder.AddContent(8, ChildContent);
        __builder.AddMarkupContent(9, "\r\n");
        __builder.CloseElement();
    }
    }
}
