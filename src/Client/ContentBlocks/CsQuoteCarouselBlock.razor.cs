/*
 * Renders a list of quotes as slides inside a CsCarousel, with one CsCarouselItem per quote and a
 * zero-based SlideNum. Parameters are assigned first, and SetParametersAsync then derives JsId
 * from the content id. BuildRenderTree passes JsId as the carousel Id, captures the created
 * carousel into the CsCarousel property and hands that property to every slide. Each slide sets
 * CSS custom properties from colour theme names and shows an optional photo, the quote and an
 * attribution.
 */
using System.Threading.Tasks;
using Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Garmerio.API.Models.Content;
using Garmerio.Components.UI;

namespace Garmerio.Components.Client.ContentBlocks
{
    public class CsQuoteCarouselBlock : CsRenderComponent
    {
        [Parameter]
        public QuoteCarouselUnit Content { get; set; }

        [Parameter]
        public string JsId { get; set; }

        /// <summary>
        /// Filled by the component reference capture in BuildRenderTree. The slide fragment reads
        /// it when that fragment runs, not when the fragment is created.
        /// </summary>
        CsCarousel CsCarousel { get; set; }

        public override async Task SetParametersAsync(ParameterView parameters)
        {
            // The base call assigns the incoming parameters first, so the JsId set below replaces
            // any JsId given by the parent whenever Content has an Id. With no Content, or a null
            // Id, the passed value is kept.
            await base.SetParametersAsync(parameters);

            if (Content?.Id != null)
                JsId = Content.Id.Value.GuidToId();
        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Content == null)
                return;

            builder.AddContent(0, "    ");
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "cs-quote-carousel-block", true);
            builder.AddMarkupContent(3, "\r\n        ");
            builder.OpenComponent<CsCarousel>(4);
            builder.AddAttribute(5, "Id", JsId);
            builder.AddAttribute(6, "ChildContent", new RenderFragment(slides =>
            {
                slides.AddMarkupContent(7, "\r\n");

                // Counts slides from zero, so three quotes get SlideNum 0, 1 and 2.
                var slideNum = 0;

                // An empty Quotes list produces a carousel containing only whitespace, and a null
                // list would throw here.
                foreach (var quote in Content.Quotes)
                {
                    slides.AddContent(8, "                    ");
                    slides.OpenComponent<CsCarouselItem>(9);
                    slides.AddAttribute(10, "Carousel", CsCarousel);
                    slides.AddAttribute(11, "SlideNum", slideNum);
                    slides.AddAttribute(12, "ChildContent", new RenderFragment(slide =>
                    {
                        slide.AddMarkupContent(13, "\r\n                        ");
                        slide.OpenElement(14, "div");
                        slide.AddAttribute(15, "class", "quote-slide-wrapper");
                        slide.AddMarkupContent(16, "\r\n                            ");
                        slide.OpenElement(17, "div");
                        slide.AddAttribute(18, "class", "quote-slide");
                        // Theme names are turned into variable names. For example, a theme of blue
                        // yields var(--cs-color-blue) for the background and
                        // var(--cs-color-blue-contrast) for the text, while the attribution colour
                        // comes from each quote.
                        slide.AddAttribute(19, "style", $"--slide-background-color: var(--cs-color-{Content.QuoteCardColorTheme}); --slide-color: var(--cs-color-{Content.QuoteCardColorTheme}-contrast); --attribution-color: var(--cs-color-{quote.AttributionColor});");
                        slide.AddMarkupContent(20, "\r\n");

                        // Only Entity is tested, and Photo is read directly; a quote without an
                        // entity gets no photo element.
                        if (quote.Photo.Entity != null)
                        {
                            slide.AddContent(21, "                                    ");
                            slide.OpenElement(22, "div");
                            slide.AddAttribute(23, "class", "photo");
                            // The same small-size URL goes both to the data attribute and to the
                            // inline background image.
                            slide.AddAttribute(24, "data-carousel-image", $"{quote.Photo.Entity.Url}?size=small");
                            slide.AddAttribute(25, "style", $"background-image: url('{quote.Photo.Entity.Url}?size=small')");
                            slide.CloseElement();
                            slide.AddMarkupContent(26, "\r\n");
                        }

                        slide.AddContent(27, "                                ");
                        slide.OpenElement(28, "div");
                        slide.AddAttribute(29, "class", "quote");
                        slide.AddContent(30, new MarkupString(quote.Markup));
                        slide.CloseElement();
                        slide.AddMarkupContent(31, "\r\n                                ");
                        slide.OpenElement(32, "div");
                        slide.AddAttribute(33, "class", "attribution");
                        slide.AddContent(34, "—");
                        slide.AddContent(35, new MarkupString(quote.Attribution));
                        slide.CloseElement();
                        slide.AddMarkupContent(36, "\r\n                            ");
                        slide.CloseElement();
                        slide.AddMarkupContent(37, "\r\n                        ");
                        slide.CloseElement();
                        slide.AddMarkupContent(38, "\r\n                    ");
                    }));
                    slides.CloseComponent();
                    slides.AddMarkupContent(39, "\r\n");

                    slideNum++;
                }

                slides.AddContent(40, "        ");
            }));
            // Must follow the attributes and sit before CloseComponent, so that it attaches to the
            // CsCarousel frame opened above.
            builder.AddComponentReferenceCapture(41, carousel => CsCarousel = (CsCarousel)carousel);
            builder.CloseComponent();
            builder.AddMarkupContent(42, "\r\n    ");
            builder.CloseElement();
            builder.AddMarkupContent(43, "\r\n");
        }
    }
}
