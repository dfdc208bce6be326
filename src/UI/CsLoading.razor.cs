/*
 * Renders a spinning sync icon inside nested layout wrappers, where each parameter adds or removes
 * one inline style rule on a particular layer.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Garmerio.Components.UI
{
    /// <summary>
    /// Spinner icon inside the cs-unit, outer-wrapper and inner-wrapper nesting.
    /// </summary>
    public class CsLoading : ComponentBase
    {
        [Parameter]
        public string WrapperId { get; set; }

        [Parameter]
        public double RemSize { get; set; }

        [Parameter]
        public bool Invert { get; set; }

        /// <summary>
        /// Defaults to true, so unit padding is zeroed unless the parent passes false.
        /// </summary>
        [Parameter]
        public bool NoPadding { get; set; } = true;

        [Parameter]
        public bool ShowDottedLine { get; set; } = true;

        [Parameter]
        public bool NoOuterMargin { get; set; }

        [Parameter]
        public bool AddTopMargin { get; set; }

        [Parameter]
        public bool FullWidth { get; set; }

        [Parameter]
        public bool AlignLeft { get; set; }

        [Parameter]
        public string InnerPadding { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The same vertical-padding override is applied to both cs-unit and cs-inner-wrapper.
            var verticalPadding = NoPadding ? " --vertical-unit-padding: 0;" : "";
            // Style for the outer wrapper; e.g. NoPadding and AddTopMargin set with NoOuterMargin
            // unset gives " --horizontal-unit-padding: 0; margin-top: 2rem;".
            var horizontalPadding = (NoPadding ? " --horizontal-unit-padding: 0;" : "") + (NoOuterMargin ? " margin: 0;" : "") + (AddTopMargin ? " margin-top: 2rem;" : "");
            // Hiding the dotted line adds border: none, and InnerPadding is copied verbatim into a
            // padding rule whenever it is not null.
            var loadingStyle = (ShowDottedLine ? "" : "border: none;") + (FullWidth ? "width: 100%;" : "") + (AlignLeft ? "text-align: left;" : "") + (InnerPadding != null ? "padding: " + InnerPadding + ";" : "");
            // A RemSize of zero or below leaves the icon's font size alone, while 1.5 gives
            // font-size: 1.5rem; Invert makes the icon white.
            var iconStyle = (RemSize > 0 ? "font-size: " + RemSize.ToString() + "rem;" : "") + (Invert ? "color: white;" : "");

            builder.OpenElement(0, "cs-unit");
            builder.AddAttribute(1, "id", WrapperId);
            builder.AddAttribute(2, "style", verticalPadding);

            builder.OpenElement(3, "cs-outer-wrapper");
            builder.AddAttribute(4, "style", horizontalPadding);

            builder.OpenElement(5, "cs-inner-wrapper");
            builder.AddAttribute(6, "style", verticalPadding);

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "loading");
            builder.AddAttribute(9, "style", loadingStyle);

            builder.OpenElement(10, "p");
            builder.OpenElement(11, "i");
            builder.AddAttribute(12, "class", "fal fa-sync fa-spin");
            builder.AddAttribute(13, "style", iconStyle);
            builder.CloseElement();
            builder.CloseElement();

            // Closes the loading div, the inner wrapper, the outer wrapper and cs-unit, in that
            // order.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
