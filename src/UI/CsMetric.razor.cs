/*
 * Renders a clickable metric tile: a label above a formatted value. Colours, widths and value
 * sizes are passed to the stylesheet as custom properties on the outer div. Each parameter pass
 * generates a fresh JsId before the base call assigns parameters. The render then picks the
 * background and formats the value by its runtime type.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Halide;
using static Halide.Temporal;
using static Halide.Storage;

namespace Garmerio.Components.UI
{
    public class CsMetric : ComponentBase
    {
        #region parameters
        [Parameter]
        public string JsId { get; set; }

        [Parameter]
        public string ValueFormatString { get; set; } = "#,##0";

        [Parameter]
        public string Label { get; set; }

        [Parameter]
        public object Value { get; set; }

        [Parameter]
        public string ValueSize { get; set; } = "1.5rem";

        [Parameter]
        public string TabpValueSize { get; set; } = "1.5rem";

        [Parameter]
        public string TablValueSize { get; set; } = "2rem";

        [Parameter]
        public string BackgroundColorName { get; set; } = "primary";

        [Parameter]
        public string BackgroundColor { get; set; }

        [Parameter]
        public string Width { get; set; } = "100%";

        [Parameter]
        public string TabpWidth { get; set; } = "100%";

        [Parameter]
        public string TablWidth { get; set; } = "100%";

        [Parameter] public EventCallback<MouseEventArgs> OnClickEvent { get; set; }
        #endregion parameters

        #region lifecycle methods
        public override async Task SetParametersAsync(ParameterView parameters)
        {
            // Set before base.SetParametersAsync, so a JsId supplied by the parent overwrites it.
            // Without one, every parameter pass gives the element a new id.
            JsId = Strings.GuidToId(Guid.NewGuid());

            await base.SetParametersAsync(parameters);
            return;
        }

        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();
            return;
        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
        }
        #endregion lifecycle methods

        #region rendering
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // An explicit BackgroundColor wins. Otherwise the named palette entry is used, e.g.
            // the default primary gives var(--cs-color-primary).
            string background = BackgroundColor.HasValue() ? BackgroundColor : "var(--cs-color-" + BackgroundColorName + ")";

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "cs-metric", true);
            builder.AddAttribute(2, "style",
                "--background-color: " + background + "; " +
                "--color: var(--cs-color-" + BackgroundColorName + "-contrast); " +
                "--width: " + Width + "; " +
                "--tabp-width: " + TabpWidth + "; " +
                "--tabl-width: " + TablWidth + "; " +
                "--value-size: " + ValueSize + "; " +
                "--tabp-value-size: " + TabpValueSize + "; " +
                "--tabl-value-size: " + TablValueSize + ";");
            builder.AddAttribute(3, "id", JsId);
            // The parent's callback is rewrapped with this component as receiver, so a click also
            // re-renders the tile.
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClickEvent));
            builder.AddMarkupContent(5, "\r\n    ");

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "label");
            // Label is inserted as raw HTML, while the value below is added as encoded text.
            builder.AddContent(8, new MarkupString(Label));
            builder.CloseElement();
            builder.AddMarkupContent(9, "\r\n    ");

            // Only double and float use ValueFormatString. With the default #,##0, 1234567.8 shows
            // as 1,234,568 under a culture with comma grouping, while an int 1234567 falls to
            // ToString and shows 1234567. Null shows N/A.
            string valueText = Value switch
            {
                null => "N/A",
                double number => number.ToString(ValueFormatString),
                float number => number.ToString(ValueFormatString),
                string text => text,
                _ => Value.ToString()
            };

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "value");
            builder.AddContent(12, valueText);
            builder.CloseElement();
            builder.AddMarkupContent(13, "\r\n");
            builder.CloseElement();
        }
        #endregion rendering

    }

}
