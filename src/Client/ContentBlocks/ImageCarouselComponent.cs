/*
 * Turns a unit's image list into carousel slides, each a div that shows the photo as a background
 * at a height chosen from the image's size setting for three breakpoints. The carousel gets a
 * script id derived from the unit id in SetParametersAsync, and an optional visible slide count.
 * Its own instance is captured into CarouselComponent after rendering and passed to every slide,
 * so on the first render slides may receive null.
 */
using System;
using System.Threading.Tasks;
using Garmerio.API.Models.Content;
using Fynydd.Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Garmerio.Components.UI;

namespace Garmerio.Components.Client.ContentBlocks
{
    public class ImageCarouselComponent : RenderComponent
    {
        [Parameter] public ImageCarouselUnit Content { get; set; }
        [Parameter] public string JsId { get; set; }

        /// <summary>
        /// Set only by the reference capture on the carousel; it stays null until the carousel has
        /// rendered once.
        /// </summary>
        private CarouselComponent CarouselComponent { get; set; }

        /// <summary>
        /// JsId is always replaced after parameters are applied, so any value passed in is
        /// overwritten. When Content or its Id is missing, JsId becomes null.
        /// </summary>
        public override async Task SetParametersAsync(ParameterView parameters)
        {
            await base.SetParametersAsync(parameters);

            JsId = Content?.Id != null ? Content.Id.Value.GuidToId() : null;
        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Content == null)
                return;

            var counter = 0;

            builder.OpenComponent<CarouselComponent>(0);
            builder.AddAttribute(1, "Id", JsId);
            // A VisibleSlideCount that is not an integer string leaves the carousel's default.
            if (int.TryParse(Content.VisibleSlideCount, out var visibleSlideCount))
                builder.AddAttribute(2, "VisibleSlides", visibleSlideCount);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(carouselBuilder =>
            {
                // Reset at the start of each run of the fragment so slide numbers begin at 0 on
                // every carousel render.
                counter = 0;

                foreach (var image in Content.Images)
                {
                    // Images without a photo entity produce no slide, yet the counter below still
                    // advances, so for images [photo, none, photo] the slides get numbers 0 and 2.
                    if (image.Photo.Entity != null)
                    {
                        string height;
                        string tabpHeight;
                        string tablHeight;

                        // Sizes map to heights for phone, tablet portrait and tablet landscape:
                        // thin 5/10/15rem, small 15/18/20rem, medium 18/24/30rem, fill the full
                        // viewport height, and any other value, including null, 20/30/40rem.
                        switch (image.Size)
                        {
                            case "thin":
                                height = "5rem";
                                tabpHeight = "10rem";
                                tablHeight = "15rem";
                                break;

                            case "small":
                                height = "15rem";
                                tabpHeight = "18rem";
                                tablHeight = "20rem";
                                break;

                            case "medium":
                                height = "18rem";
                                tabpHeight = "24rem";
                                tablHeight = "30rem";
                                break;

                            case "fill":
                                height = "100vh";
                                tabpHeight = "100vh";
                                tablHeight = "100vh";
                                break;

                            default:
                                height = "20rem";
                                tabpHeight = "30rem";
                                tablHeight = "40rem";
                                break;
                        }

                        // The URL gets a size=large query and is used both as the background image
                        // and as the data-carousel-image attribute.
                        var imageUrl = image.Photo.Entity.Url + "?size=large";

                        carouselBuilder.OpenComponent<CarouselItemComponent>(4);
                        carouselBuilder.AddAttribute(5, "Carousel", CarouselComponent);
                        carouselBuilder.AddAttribute(6, "SlideNum", counter);
                        carouselBuilder.AddAttribute(7, "ChildContent", (RenderFragment)(itemBuilder =>
                        {
                            itemBuilder.OpenElement(8, "div");
                            // A true boolean value makes Blazor emit image-wrapper as a bare
                            // attribute, not a class.
                            itemBuilder.AddAttribute(9, "image-wrapper", true);
                            itemBuilder.AddAttribute(10, "data-carousel-image", imageUrl);
                            itemBuilder.AddAttribute(11, "style", "--height: " + height + "; --tabpHeight: " + tabpHeight + "; --tablHeight: " + tablHeight + "; background-image: url(" + imageUrl + ");");
                            itemBuilder.CloseElement();
                        }));
                        carouselBuilder.CloseComponent();
                    }

                    counter++;
                }
            }));
            builder.AddComponentReferenceCapture(12, value => CarouselComponent = (CarouselComponent)value);
            builder.CloseComponent();
        }
    }
}
