/*
 * Renders one image across the width of the block, followed by an optional caption. When Size is
 * fit, the image is an img inside a sized wrapper; otherwise it is a cover background image. The
 * values of three CSS height variables come from a size switch. Nothing renders when Content or
 * its photo entity is null.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Garmerio.API.Models.Content;
using Garmerio.Core.Models;
using System.Threading.Tasks;
using System;
using Halide;

namespace Garmerio.Components.Client.ContentBlocks
{
    
    public class CsImageFullWidthBlock : CsRenderComponent
    {
        [Parameter] public ImageFullWidthUnit Content { get; set; }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Photo itself is dereferenced here, so Content.Photo must be non-null; only a missing
            // entity is handled.
            if (Content == null || Content.Photo.Entity == null)
            {
                return;
            }

            var height = "";
            var tabpHeight = "";
            var tablHeight = "";

            // For example, large yields 18rem, 25rem and 30rem for --height, --tabpHeight and
            // --tablHeight. Fit has no case here, so it falls to the default and gets auto for all
            // three.
            switch (Content.Size)
            {
                case "thin":
                    height = "2rem";
                    tabpHeight = "3rem";
                    tablHeight = "3rem";
                    break;
                case "small":
                    height = "5rem";
                    tabpHeight = "10rem";
                    tablHeight = "10rem";
                    break;
                case "medium":
                    height = "10rem";
                    tabpHeight = "18rem";
                    tablHeight = "20rem";
                    break;
                case "large":
                    height = "18rem";
                    tabpHeight = "25rem";
                    tablHeight = "30rem";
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

            // The URL is read once here and suffixed with ?size=large at each use.
            var imageUrl = Content.Photo.Entity.Url;

            builder.AddContent(0, "    ");
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "cs-image-full-width-block", true);
            builder.AddMarkupContent(3, "\r\n");

            // Fit shows the whole image in an img tag, with 0.25rem rounded corners when
            // UseRoundedCorners is set. The background branch below uses background-size cover
            // instead.
            if (Content.Size == "fit")
            {
                builder.AddContent(4, "        ");
                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "cs-image-full-width-block-wrapper", true);
                builder.AddAttribute(7, "style", "--height: " + height + "; --tabpHeight: " + tabpHeight + "; --tablHeight: " + tablHeight + "; --rounded-corners: " + (Content.UseRoundedCorners ? "0.25rem" : "0") + ";");
                builder.OpenElement(8, "img");
                builder.AddAttribute(9, "src", imageUrl + "?size=large");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(10, "\r\n");
            }
            else
            {
                builder.AddContent(11, "        ");
                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "cs-image-full-width-block-wrapper", true);
                // UnitStyles is appended last, so its declarations override the defaults written
                // before it. Only this branch applies UnitStyles, and it ignores
                // UseRoundedCorners.
                builder.AddAttribute(14, "style", "--height: " + height + "; --tabpHeight: " + tabpHeight + "; --tablHeight: " + tablHeight + "; background-image: url(" + imageUrl + "?size=large); background-repeat: no-repeat; background-size: cover; background-position: center center; " + Content.UnitStyles);
                builder.CloseElement();
                builder.AddMarkupContent(15, "\r\n");
            }

            if (Strings.HasValue(Content.Caption))
            {
                builder.AddContent(16, "            ");
                builder.OpenElement(17, "div");
                builder.AddAttribute(18, "cs-image-caption", true);
                // The caption is written as raw markup, so any HTML in it renders as elements.
                builder.AddContent(19, (MarkupString)Content.Caption);
                builder.CloseElement();
                builder.AddMarkupContent(20, "\r\n");
            }

            builder.AddContent(21, "    ");
            builder.CloseElement();
            builder.AddMarkupContent(22, "\r\n");
        }
    }
}
