/*
 * Draws a horizontal progress bar for a fractional Value, optionally followed by a percentage
 * label or, once finished, a check icon. All look-and-feel settings reach the styling as CSS
 * custom properties on the root div. A single complete flag picks the bar colour, the inner
 * element's class and the label content. Layout is handed to CsGrid with one or two cells
 * depending on ShowValue.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Garmerio.Services;
using Garmerio.Core.Models;
using Garmerio.API.Models;
using Tewr.Blazor.FileReader;
using Halide;
using static Halide.Storage;
using Microsoft.JSInterop;
using System.Web;

namespace Garmerio.Components.UI
{
    public class CsProgressBar : ComponentBase
    {
        // Config.
        [Parameter]
        public string BarBackgroundColor { get; set; } = "rgba(0, 0, 0, 0.07)";
        [Parameter]
        public string ProgressColor { get; set; } = "var(--cs-color-primary)";
        [Parameter]
        public string ProgressCompleteColor { get; set; } = "var(--cs-color-success)";
        [Parameter]
        public bool ShowValue { get; set; } = true;
        [Parameter]
        public string BarHeight { get; set; } = "0.35rem";
        [Parameter]
        public string BarCornerRadius { get; set; } = "0.125rem";
        [Parameter]
        public string FontSize { get; set; } = "0.75rem";

        // Params.
        [Parameter]
        public float Value { get; set; }

        // Markup.
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Value is a fraction where 1 means done; anything at or above 1, such as 1.2, counts
            // as complete.
            var complete = Value >= 1f;
            // The "0%" format multiplies by 100 and rounds, so 0.456 becomes "46%", while 0.996
            // becomes "100%" even though complete stays false.
            var percentage = Value.ToString("0%");

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "cs-progress-bar", true);
            // --percentage carries the formatted label text, and the progress colour switches to
            // ProgressCompleteColor only when complete is true.
            builder.AddAttribute(2, "style",
                "--percentage: " + percentage +
                "; --bar-background-color: " + BarBackgroundColor +
                "; --progress-color: " + (complete ? ProgressCompleteColor : ProgressColor) +
                "; --bar-height: " + BarHeight +
                "; --bar-corner-radius: " + BarCornerRadius +
                "; --font-size: " + FontSize + ";");

            builder.OpenComponent<CsGrid>(3);
            // With a label, the bar takes the remaining width and the label column shrinks to fit
            // its text; without a label, the bar fills a single column.
            builder.AddAttribute(4, "Cols", ShowValue ? "auto max-content" : "1fr");
            builder.AddAttribute(5, "ColGap", "0.5rem");
            builder.AddAttribute(6, "VerticalAlignItems", "center");
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<CsGridItem>(8);
                grid.AddAttribute(9, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenElement(10, "div");
                    item.AddAttribute(11, "class", "bar");
                    item.OpenElement(12, "div");
                    // The inner div is the filled part of the bar; it has the class incomplete
                    // until Value reaches 1 and an empty class afterwards.
                    item.AddAttribute(13, "class", complete ? "" : "incomplete");
                    item.CloseElement();
                    item.CloseElement();
                }));
                grid.CloseComponent();

                if (ShowValue)
                {
                    grid.OpenComponent<CsGridItem>(14);
                    grid.AddAttribute(15, "ChildContent", (RenderFragment)(item =>
                    {
                        if (!complete)
                        {
                            item.OpenElement(16, "p");
                            item.AddAttribute(17, "class", "value");
                            item.AddContent(18, percentage);
                            item.CloseElement();
                        }
                        else
                        {
                            // At completion the percentage text is replaced by raw markup for a
                            // Font Awesome check-circle icon.
                            item.AddMarkupContent(19, "<p class=\"done\"><i class=\"fas fa-check-circle\"></i></p>");
                        }
                    }));
                    grid.CloseComponent();
                }
            }));
            builder.CloseComponent();

            builder.CloseElement();
        }
    }
}
