/*
 * Renders a unit's title as a heading element whose tag comes from the unit's headline style,
 * inside a wrapper whose spacing is set through CSS custom properties for phone, tablet portrait
 * and tablet landscape widths. Nothing renders when the unit or its title is missing.
 */
using System;
using System.Threading.Tasks;
using Garmerio.API.Models.Content;
using Fynydd.Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Garmerio.Components.Client.ContentBlocks
{
    public class HeadingComponent : RenderComponent
    {
        [Parameter] public HeadingUnit Content { get; set; }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Content == null || !Content.Title.HasValue())
                return;

            var tag = "h1";

            // HeadlineStyle is used verbatim as the tag name, so a value such as "h3" yields an
            // h3; an empty value keeps h1.
            if (Content.HeadlineStyle.HasValue())
                tag = Content.HeadlineStyle;

            var height = "0";
            var tabpHeight = "0";
            var tablHeight = "0";

            // BlockHeight picks a spacing for each breakpoint: "third" and "half" divide the
            // matching vertical padding variable by 3 or 2, "full" uses it whole, "paragraph" uses
            // the paragraph bottom margin, and "none" or any unknown value leaves all three at
            // "0".
            switch (Content.BlockHeight)
            {
                case "none":
                    height = "0";
                    tabpHeight = "0";
                    tablHeight = "0";
                    break;

                case "paragraph":
                    height = "var(--paragraph-bottom-margin)";
                    tabpHeight = "var(--paragraph-bottom-margin)";
                    tablHeight = "var(--paragraph-bottom-margin)";
                    break;

                case "third":
                    height = "calc(var(--zero-vertical-unit-padding) / 3)";
                    tabpHeight = "calc(var(--tablet-portrait-vertical-unit-padding) / 3)";
                    tablHeight = "calc(var(--tablet-landscape-vertical-unit-padding) / 3)";
                    break;

                case "half":
                    height = "calc(var(--zero-vertical-unit-padding) / 2)";
                    tabpHeight = "calc(var(--tablet-portrait-vertical-unit-padding) / 2)";
                    tablHeight = "calc(var(--tablet-landscape-vertical-unit-padding) / 2)";
                    break;

                case "full":
                    height = "var(--zero-vertical-unit-padding)";
                    tabpHeight = "var(--tablet-portrait-vertical-unit-padding)";
                    tablHeight = "var(--tablet-landscape-vertical-unit-padding)";
                    break;
            }

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "units-heading-wrapper");
            builder.AddAttribute(2, "style", "--height: " + height + "; --tabpHeight: " + tabpHeight + "; --tablHeight: " + tablHeight + ";");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "headline");
            // The tag and title are joined into one string and inserted as markup, so HTML in the
            // title renders as elements inside the heading.
            builder.AddContent(5, (MarkupString)("<" + tag + ">" + Content.Title + "</" + tag + ">"));
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
