/*
 * Renders images in a CsGrid whose TabpCols template comes from Content.DesktopColumns. Each image
 * with a photo entity becomes a CsGridItem holding a background-image wrapper, sized by CSS height
 * variables taken from the image's size. Fit images also get an img tag, and any image can have a
 * raw-markup caption. Images without a photo entity are skipped, and nothing renders while Content
 * is null.
 */
using Garmerio.API.Models.Content;
using Garmerio.Components.UI;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Threading.Tasks;
using Halide;

namespace Garmerio.Components.Client.ContentBlocks
{


    public class CsImageGridBlock : CsRenderComponent
    {
        [Parameter] public ImageGridUnit Content { get; set; }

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

            builder.AddContent(0, "    ");
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "cs-image-grid-block", true);
            builder.AddMarkupContent(3, "\r\n        ");
            builder.OpenComponent<CsGrid>(4);
            // DesktopColumns is inserted as-is without parsing; for example, 3 gives repeat(3,
            // 1fr).
            builder.AddAttribute(5, "TabpCols", "repeat(" + Content.DesktopColumns + ", 1fr)");
            builder.AddAttribute(6, "ColGap", "1rem");
            builder.AddAttribute(7, "RowGap", "1.5rem");
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(gridBuilder =>
            {
                gridBuilder.AddMarkupContent(9, "\r\n");

                foreach (var image in Content.Images)
                {
                    // Skipped images add no grid item, so the grid holds only images that have a
                    // photo entity.
                    if (image.Photo.Entity == null)
                    {
                        continue;
                    }

                    // These are declared inside the loop, so each item's fragment captures its own
                    // heights rather than the last image's.
                    var height = "";
                    var tabpHeight = "";
                    var tablHeight = "";

                    // Uses the same keywords as the other image blocks but with grid-specific
                    // heights; for example, medium gives 15rem, 18rem and 20rem. Fit has no case,
                    // so it falls to the default and gets auto for all three.
                    switch (image.Size)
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
                            height = "15rem";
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

                    // Sequence numbers 10 to 26 repeat on every iteration, which is what Blazor's
                    // diffing expects for loop bodies.
                    gridBuilder.AddContent(10, "                    ");
                    gridBuilder.OpenComponent<CsGridItem>(11);
                    // The fragment runs when CsGridItem renders its child content, and it reads
                    // image from the per-iteration foreach variable.
                    gridBuilder.AddAttribute(12, "ChildContent", (RenderFragment)(itemBuilder =>
                    {
                        var imageUrl = image.Photo.Entity.Url;

                        itemBuilder.AddMarkupContent(13, "\r\n                        ");
                        itemBuilder.OpenElement(14, "div");
                        itemBuilder.AddAttribute(15, "image-wrapper", true);
                        // As in the carousel block, data-carousel-image holds the large URL
                        // alongside the background image.
                        itemBuilder.AddAttribute(16, "data-carousel-image", imageUrl + "?size=large");
                        itemBuilder.AddAttribute(17, "style", "--height: " + height + "; --tabpHeight: " + tabpHeight + "; --tablHeight: " + tablHeight + "; background-image: url('" + imageUrl + "?size=large');");
                        // Only fit emits an img tag; other sizes show the image only as a
                        // background.
                        itemBuilder.AddContent(18, (MarkupString)(image.Size == "fit" ? "<img src=\"" + imageUrl + "?size=large\" />" : ""));
                        itemBuilder.CloseElement();
                        itemBuilder.AddMarkupContent(19, "\r\n");

                        if (Strings.HasValue(image.Caption))
                        {
                            itemBuilder.AddContent(20, "                            ");
                            itemBuilder.OpenElement(21, "div");
                            itemBuilder.AddAttribute(22, "cs-image-caption", true);
                            // The caption is raw markup, so any HTML inside it renders as
                            // elements.
                            itemBuilder.AddContent(23, (MarkupString)image.Caption);
                            itemBuilder.CloseElement();
                            itemBuilder.AddMarkupContent(24, "\r\n");
                        }

                        itemBuilder.AddContent(25, "                    ");
                    }));
                    gridBuilder.CloseComponent();
                    gridBuilder.AddMarkupContent(26, "\r\n");
                }

                gridBuilder.AddContent(27, "            ");
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(28, "\r\n    ");
            builder.CloseElement();
            builder.AddMarkupContent(29, "\r\n");
        }
    }
}
