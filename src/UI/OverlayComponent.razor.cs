/*
 * Renders an overlay div whose inline click script closes the tree named by TreeId and then the
 * menu named by WrapperId.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Garmerio.Components.UI
{
    public class OverlayComponent : ComponentBase
    {
        [Parameter]
        public string? WrapperId { get; set; }

        [Parameter]
        public string? TreeId { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // A null id concatenates as an empty string, giving e.g. closeTree('').
            var closeScript = "JsHelpers.closeTree('" + TreeId + "'); JsHelpers.closeMenu('" + WrapperId + "');";

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "overlay-panel", true);
            builder.AddAttribute(2, "onclick", closeScript);
            builder.CloseElement();
        }
    }
}
