/*
 * Renders a carousel with one slide per quote in Content.Quotes, numbered from zero. Each slide
 * shows an optional photo, the quote and its attribution, coloured through CSS custom properties.
 * SetParametersAsync derives JsId from the content's Id, and that value becomes the carousel's Id.
 * A component reference capture stores the rendered CarouselComponent, and this reference is
 * handed to every slide as its Carousel parameter.
 */
using Garmerio.API.Models.Content;
using Garmerio.Components.UI;
using Garmerio.Core.Models;
using Garmerio.Core.Models.Enums;
using Fynydd.Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Threading.Tasks;

namespace Garmerio.Components.Client.ContentBlocks
{
    public class QuoteCarouselComponent : RenderComponent
    {
        #region Parameters

        [Parameter] public QuoteCarouselUnit Content { get; set; }

        /// <summary>
        /// This value is passed to the carousel as its Id attribute. SetParametersAsync recomputes
        /// it from Content.Id.
        /// </summary>
        [Parameter] public string JsId { get; set; }

        #endregion

        #region Components

        /// <summary>
        /// This is set by the reference capture in BuildRenderTree, not by a parameter.
        /// </summary>
        CarouselComponent CarouselComponent { get; set; }

        #endregion

        #region Lifecyle Hooks

        /// <summary>
        /// JsId is recomputed from Content on every parameter set, so any JsId passed in is
        /// overwritten unless Content or its Id is null.
        /// </summary>
        public override async Task SetParametersAsync(ParameterView parameters)
        {
            await base.SetParametersAsync(parameters);
            
            // Runs before the null check in BuildRenderTree, so a null Content or Id is skipped here.
            if (Content?.Id is not null)
                JsId = Strings.GuidToId(Content.Id.Value);
        }

        protected override async Task OnInitializedAsync()
            => await base.OnInitializedAsync();

        #endregion

        #region Render Blocks

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            if (Content is not null)
            {
                // The slide index is a local that the ChildContent lambda captures, so it is
                // shared across every invocation of that fragment.
                int counter = 0;

                __builder.OpenComponent<CarouselComponent>(0);
                __builder.AddAttribute(1, "Id", JsId);
                __builder.AddAttribute(2, "ChildContent", (RenderFragment)((__builder2) => {

                    // The fragment can run again on later renders. Resetting the counter here
                    // makes the numbering restart at 0 each time instead of continuing from the
                    // previous count.
                    counter = 0;

                    foreach (QuoteBUnit quote in Content.Quotes)
                    {
                        // Every slide reuses sequence numbers 3 to 23. Blazor's diff tolerates
                        // repeated sequence numbers inside a loop because each iteration emits the
                        // same frame shape.
                        __builder2.OpenComponent<CarouselItemComponent>(3);
                        __builder2.AddAttribute(4, "Carousel", CarouselComponent);
                        // With three quotes, the slides receive SlideNum 0, 1 and 2 in list order.
                        // The counter is incremented only after each item is closed.
                        __builder2.AddAttribute(5, "SlideNum", counter);
                        __builder2.AddAttribute(6, "ChildContent", (RenderFragment)((__builder3) => {
                            __builder3.OpenElement(7, "div");
                            __builder3.AddAttribute(8, "class", "quote-slide-wrapper");
                            __builder3.OpenElement(9, "div");
                            __builder3.AddAttribute(10, "class", "quote-slide");
                            // The card colours come from the block-wide QuoteCardColorTheme, while
                            // the attribution colour comes from each quote. For example, a theme
                            // "blue" gives --slide-background-color: var(--sf-color-blue) and
                            // --slide-color: var(--sf-color-blue-contrast).
                            __builder3.AddAttribute(11, "style", "--slide-background-color: var(--sf-color-" + Content.QuoteCardColorTheme + "); --slide-color: var(--sf-color-" + Content.QuoteCardColorTheme + "-contrast); --attribution-color: var(--sf-color-" + quote.AttributionColor + ");");

                            if (quote.Photo.Entity is not null)
                            {
                                __builder3.OpenElement(12, "div");
                                __builder3.AddAttribute(13, "class", "photo");
                                // The same small-size image URL is exposed both as
                                // data-carousel-image and as the background image.
                                __builder3.AddAttribute(14, "data-carousel-image", quote.Photo.Entity.Url + "?size=small");
                                __builder3.AddAttribute(15, "style", "background-image: url('" + quote.Photo.Entity.Url + "?size=small')");
                                __builder3.CloseElement();
                            }
                            __builder3.OpenElement(16, "div");
                            __builder3.AddAttribute(17, "class", "quote");
                            // Markup is inserted as raw, unencoded HTML.
                            __builder3.AddContent(18, (MarkupString)(quote.Markup));
                            __builder3.CloseElement();
                            __builder3.AddMarkupContent(19, "\r\n                            ");
                            __builder3.OpenElement(20, "div");
                            __builder3.AddAttribute(21, "class", "attribution");
                            // The em dash precedes every attribution, even an empty one.
                            __builder3.AddContent(22, "—");
                            __builder3.AddContent(23, (MarkupString)(quote.Attribution));
                            __builder3.CloseElement();
                            // These two closes end quote-slide and then quote-slide-wrapper,
                            // matching the two divs opened at the start of the slide.
                            __builder3.CloseElement();
                            __builder3.CloseElement();
                        }
                        ));
                        __builder2.CloseComponent();
                        counter++;
                    }
                }
                ));
                // Blazor calls this with the created CarouselComponent instance. The instance is
                // kept in the CarouselComponent property, which each slide reads as its Carousel
                // parameter.
                __builder.AddComponentReferenceCapture(24, (__value) => {
                    CarouselComponent = (CarouselComponent)__value;
                });
                __builder.CloseComponent();
            }
        }

        #endregion
    }
}
