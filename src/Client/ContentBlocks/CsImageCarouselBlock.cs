/*
 * Renders an image carousel with one CsCarouselItem per image that has a photo entity. Each item
 * shows the image as a background, uses CSS height variables chosen by the image's size, and adds
 * an optional caption. SetParametersAsync derives the carousel's element id from Content.Id before
 * rendering. The rendered CsCarousel is captured into a private property that each item receives.
 * VisibleSlideCount is passed on only when it parses as an integer, and nothing renders while
 * Content is null.
 */
using Garmerio.API.Models.Content;
using Garmerio.Components.UI;
using Garmerio.Data.API;
using Garmerio.Data.Client.State;
using Garmerio.Shared.Services;
using Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Threading.Tasks;

namespace Garmerio.Components.Client.ContentBlocks
{
    public class CsImageCarouselBlock : CsRenderComponent
    {
        [Parameter] public ImageCarouselUnit Content { get; set; }
        /// <summary>
        /// SetParametersAsync overwrites this from Content.Id whenever Content.Id has a value,
        /// replacing any JsId the parent passed in.
        /// </summary>
        [Parameter] public string JsId { get; set; }
        private CsCarousel CsCarousel { get; set; }

        public override async Task SetParametersAsync(ParameterView parameters)
        {
            // This runs after the base call, so Content already holds the new parameters. A JsId
            // supplied by the parent is kept only when Content or its Id is null.
            await base.SetParametersAsync(parameters);
            if (Content?.Id != null)
                JsId = Strings.GuidToId(Content.Id.Value);
        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Content == null)
            {
                return;
            }

            var counter = 0;

            builder.AddContent(0, "    ");
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "cs-image-carousel-block", true);
            builder.AddMarkupContent(3, "\r\n        ");
            builder.OpenComponent<CsCarousel>(4);
            builder.AddAttribute(5, "Id", JsId);
            // A non-numeric or empty VisibleSlideCount leaves the TabpVisibleSlides parameter
            // unset.
            if (int.TryParse(Content.VisibleSlideCount, out var visibleSlideCount))
                builder.AddAttribute(6, "TabpVisibleSlides", visibleSlideCount);
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(slidesBuilder =>
            {
                slidesBuilder.AddMarkupContent(8, "\r\n");

                // The counter is reset inside the fragment because the fragment can run again on
                // later renders. Without the reset, slide numbering would continue from the
                // previous pass.
                counter = 0;

                foreach (var image in Content.Images)
                {
                    // Images without a photo entity produce no item, but counter still advances
                    // below, so SlideNum equals the image's position in Content.Images.
                    if (image.Photo.Entity != null)
                    {
                        var height = "";
                        var tabpHeight = "";
                        var tablHeight = "";

                        // Maps the size keyword to base, tabp and tabl heights written into CSS
                        // custom properties; for example, medium gives 18rem, 24rem and 30rem. Any
                        // other value, including fit, gets auto for all three.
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
                            case "large":
                                height = "20rem";
                                tabpHeight = "30rem";
                                tablHeight = "40rem";
                                break;
                            case "fill":
                                height = "100vh";
                                tabpHeight = "100vh";
                                tablHeight = "100vh";
                                break;
                            default:
                                height = "auto";
                                tabpHeight = "auto";
                                tablHeight = "auto";
                                break;
                        }

                        slidesBuilder.AddContent(9, "                ");
                        slidesBuilder.OpenComponent<CsCarouselItem>(10);
                        slidesBuilder.AddAttribute(11, "Carousel", CsCarousel);
                        slidesBuilder.AddAttribute(12, "SlideNum", counter);
                        slidesBuilder.AddAttribute(13, "ChildContent", (RenderFragment)(itemBuilder =>
                        {
                            var imageUrl = image.Photo.Entity.Url;

                            itemBuilder.AddMarkupContent(14, "\r\n                    ");
                            itemBuilder.OpenElement(15, "div");
                            itemBuilder.AddAttribute(16, "image-wrapper", true);
                            // The same ?size=large URL appears in the data attribute, in the
                            // background image and, for fit, in an img tag.
                            itemBuilder.AddAttribute(17, "data-carousel-image", imageUrl + "?size=large");
                            itemBuilder.AddAttribute(18, "style", "--height: " + height + "; --tabpHeight: " + tabpHeight + "; --tablHeight: " + tablHeight + "; background-image: url('" + imageUrl + "?size=large');");
                            itemBuilder.AddMarkupContent(19, "\r\n                        ");
                            // Only fit adds a real img element. Every other size relies on the
                            // background image alone.
                            itemBuilder.AddContent(20, (MarkupString)(image.Size == "fit" ? "<img src=\"" + imageUrl + "?size=large\" />" : ""));
                            itemBuilder.AddMarkupContent(21, "\r\n                    ");
                            itemBuilder.CloseElement();
                            itemBuilder.AddMarkupContent(22, "\r\n");

                            if (Strings.HasValue(image.Caption))
                            {
                                itemBuilder.AddContent(23, "                        ");
                                itemBuilder.OpenElement(24, "div");
                                itemBuilder.AddAttribute(25, "cs-image-caption", true);
                                // The caption is inserted as raw markup, so its HTML renders
                                // rather than being escaped.
                                itemBuilder.AddContent(26, (MarkupString)image.Caption);
                                itemBuilder.CloseElement();
                                itemBuilder.AddMarkupContent(27, "\r\n");
                            }

                            itemBuilder.AddContent(28, "                ");
                        }));
                        slidesBuilder.CloseComponent();
                        slidesBuilder.AddMarkupContent(29, "\r\n");
                    }

                    counter++;
                }

                slidesBuilder.AddContent(30, "        ");
            }));
            // Stores the carousel instance once it is rendered. Items built during a render see
            // whatever value the property held when their fragment ran.
            builder.AddComponentReferenceCapture(31, value => CsCarousel = (CsCarousel)value);
            builder.CloseComponent();
            builder.AddMarkupContent(32, "\r\n    ");
            builder.CloseElement();
            builder.AddMarkupContent(33, "\r\n");
        }
    }
}
