/*
 * Renders an empty presentational div whose heights come from the unit's SpacerSize, on the same
 * named scale as a section's BlockSpacing. One height is written for each of three sizes, as CSS
 * custom properties.
 */
using Garmerio.API.Models.Content;
using Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using System.Web;

namespace Garmerio.Components.Client.ContentBlocks
{
    public class CsSpacerBlock : CsRenderComponent
    {
        [Parameter]
        public SpacerUnit Content { get; set; }

        #region Lifecycle

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();

            

        }

        #endregion

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // An empty SpacerSize renders nothing at all, while an unrecognised value renders a
            // zero-height spacer through the default case.
            if (Content != null && Content.SpacerSize.HasValue())
            {
                string height = "0";
                string tabletPortraitHeight = "0";
                string tabletLandscapeHeight = "0";

                // "paragraph" uses the paragraph bottom margin at all three sizes; "third", "half"
                // and "full" take that fraction of each size's vertical unit padding variable. For
                // example, "half" sets height to calc(var(--zero-vertical-unit-padding) / 2).
                switch (Content.SpacerSize)
                {
                    case "paragraph":
                        height = "var(--paragraph-bottom-margin)";
                        tabletPortraitHeight = "var(--paragraph-bottom-margin)";
                        tabletLandscapeHeight = "var(--paragraph-bottom-margin)";
                        break;
                    case "third":
                        height = "calc(var(--zero-vertical-unit-padding) / 3)";
                        tabletPortraitHeight = "calc(var(--tablet-portrait-vertical-unit-padding) / 3)";
                        tabletLandscapeHeight = "calc(var(--tablet-landscape-vertical-unit-padding) / 3)";
                        break;
                    case "half":
                        height = "calc(var(--zero-vertical-unit-padding) / 2)";
                        tabletPortraitHeight = "calc(var(--tablet-portrait-vertical-unit-padding) / 2)";
                        tabletLandscapeHeight = "calc(var(--tablet-landscape-vertical-unit-padding) / 2)";
                        break;
                    case "full":
                        height = "var(--zero-vertical-unit-padding)";
                        tabletPortraitHeight = "var(--tablet-portrait-vertical-unit-padding)";
                        tabletLandscapeHeight = "var(--tablet-landscape-vertical-unit-padding)";
                        break;
                    default:
                        height = "0";
                        tabletPortraitHeight = "0";
                        tabletLandscapeHeight = "0";
                        break;
                }

                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "cs-spacer-block", true);
                builder.AddAttribute(2, "role", "presentation");
                // Example: "paragraph" yields "--height: var(--paragraph-bottom-margin);
                // --tabpHeight: var(--paragraph-bottom-margin); --tablHeight:
                // var(--paragraph-bottom-margin);".
                builder.AddAttribute(3, "style", "--height: " + height + "; --tabpHeight: " + tabletPortraitHeight + "; --tablHeight: " + tabletLandscapeHeight + ";");
                builder.CloseElement();
                builder.AddMarkupContent(4, "\r\n");
            }
        }
    }
}
