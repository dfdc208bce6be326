using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Garmerio.Components.UI
{
    /// <summary>
    /// Spinner icon inside the sf-unit, outer-wrapper and inner-wrapper nesting.
    /// </summary>
    public class LoadingComponent : ComponentBase
    {
        [Parameter]
        public string? WrapperId { get; set; }

        [Parameter]
        public double RemSize { get; set; }

        [Parameter]
        public bool Invert { get; set; }

        /// <summary>
        /// Defaults to true, so padding is removed unless set to false.
        /// </summary>
        [Parameter]
        public bool NoPadding { get; set; } = true;

        [Parameter]
        public bool ShowDottedLine { get; set; } = true;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The same vertical-padding override is applied to both sf-unit and sf-inner-wrapper.
            var verticalPadding = NoPadding ? " --vertical-unit-padding: 0;" : "";
            var horizontalPadding = NoPadding ? " --horizontal-unit-padding: 0;" : "";
            // Hiding the dotted line removes the whole border of the loading box.
            var loadingStyle = ShowDottedLine ? "" : "border: none;";
            // A RemSize of zero or less leaves the size to CSS. For example 1.5 with Invert gives
            // "font-size: 1.5rem;color: white;".
            var iconStyle = (RemSize > 0 ? "font-size: " + RemSize.ToString() + "rem;" : "") + (Invert ? "color: white;" : "");

            builder.OpenElement(0, "sf-unit");
            builder.AddAttribute(1, "id", WrapperId);
            builder.AddAttribute(2, "style", verticalPadding);

            builder.OpenElement(3, "sf-outer-wrapper");
            builder.AddAttribute(4, "style", horizontalPadding);

            builder.OpenElement(5, "sf-inner-wrapper");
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

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
