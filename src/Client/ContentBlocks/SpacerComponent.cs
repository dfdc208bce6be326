/*
 * Renders an empty presentational div whose height is set per breakpoint through CSS custom
 * properties. The named SpacerSize is turned into three values, one per breakpoint. Nothing is
 * rendered when Content is null or SpacerSize fails HasValue.
 */
using Garmerio.API.Models.Content;
using Garmerio.Core.Models;
using Fynydd.Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Threading.Tasks;

namespace Garmerio.Components.Client.ContentBlocks
{
    public class SpacerComponent : RenderComponent
    {
        #region Parameters

        [Parameter] public SpacerUnit Content { get; set; }

        #endregion

        #region Lifecyle Hooks

        protected override async Task OnInitializedAsync()
            => await base.OnInitializedAsync();

        #endregion

        #region Render Blocks

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // An empty or missing SpacerSize renders nothing at all, rather than a zero-height
            // div.
            if (Content is not null && Content.SpacerSize.HasValue())
            {
                string spacerZero = "0";
                string spacerTabp = "0";
                string spacerTabl = "0";

                // For example, "half" gives calc(var(--zero-vertical-unit-padding) / 2) and the
                // matching tablet-portrait and tablet-landscape values. "paragraph" uses the
                // paragraph bottom margin at every breakpoint.
                switch (Content.SpacerSize)
                {
                    case "paragraph":
                        spacerZero = "var(--paragraph-bottom-margin)";
                        spacerTabp = "var(--paragraph-bottom-margin)";
                        spacerTabl = "var(--paragraph-bottom-margin)";

                        break;

                    case "third":
                        spacerZero = "calc(var(--zero-vertical-unit-padding) / 3)";
                        spacerTabp = "calc(var(--tablet-portrait-vertical-unit-padding) / 3)";
                        spacerTabl = "calc(var(--tablet-landscape-vertical-unit-padding) / 3)";
                        break;

                    case "half":
                        spacerZero = "calc(var(--zero-vertical-unit-padding) / 2)";
                        spacerTabp = "calc(var(--tablet-portrait-vertical-unit-padding) / 2)";
                        spacerTabl = "calc(var(--tablet-landscape-vertical-unit-padding) / 2)";
                        break;

                    case "full":
                        spacerZero = "var(--zero-vertical-unit-padding)";
                        spacerTabp = "var(--tablet-portrait-vertical-unit-padding)";
                        spacerTabl = "var(--tablet-landscape-vertical-unit-padding)";
                        break;

                    // Any other size name, such as "none", yields zero height at every breakpoint.
                    default:
                        spacerZero = "0";
                        spacerTabp = "0";
                        spacerTabl = "0";
                        break;
                }

                __builder.OpenElement(0, "div");
                // role="presentation" tells assistive technology that the div carries no meaning.
                __builder.AddAttribute(1, "role", "presentation");
                __builder.AddAttribute(2, "class", "units-spacer-wrapper");
                // The three values become the --height, --tabpHeight and --tablHeight variables on
                // the units-spacer-wrapper div.
                __builder.AddAttribute(3, "style", "--height: " + spacerZero + "; --tabpHeight: " + spacerTabp + "; --tablHeight: " + spacerTabl + ";");
                __builder.CloseElement();
            }
        }

        #endregion
    }
}
