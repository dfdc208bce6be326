/*
 * Renders an empty overlay div whose click runs page JavaScript to close the tree and menu named
 * by TreeId and WrapperId.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

using Halide;

namespace Garmerio.Components.UI {
    public class CsOverlay : ComponentBase {
        [Parameter]
        public string WrapperId { get; set; }

        [Parameter]
        public string TreeId { get; set; }

        [Parameter]
        public bool CoverMenu { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder) {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "cs-overlay", true);
            // The handler is a plain string, so it is emitted as an inline onclick script calling
            // JsHelpers in the browser rather than a .NET callback.
            builder.AddAttribute(2, "onclick", "JsHelpers.closeTree('" + TreeId + "'); JsHelpers.closeMenu('" + WrapperId + "');");
            // CoverMenu raises the overlay to z-index 9001; otherwise the style is empty.
            builder.AddAttribute(3, "style", CoverMenu ? "z-index: 9001;" : "");
            builder.CloseElement();
        }
    }

}
