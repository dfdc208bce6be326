/*
 * Draws a two-slice pie chart of Value against the rest of TotalRange through a JavaScript chart
 * helper, showing the formatted value and an optional title. The first render shows a loading
 * indicator. OnAfterRenderAsync then sets Loaded and calls RenderChart, whose StateHasChanged
 * swaps in the container whose element id is JsId. After that, parameter updates redraw only when
 * Value has changed.
 */
using System;
using System.Threading.Tasks;
using Garmerio.Components.UI;
using Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace Garmerio.Components.Charts {
    public class CsSingleValuePieChart : ComponentBase, IDisposable {

        private bool Loaded = false;
        /// <summary>
        /// Value at the last parameter-driven redraw; the first render does not set it, so it
        /// starts at 0.
        /// </summary>
        private double LastValue;

        [Inject] protected IJSRuntime JS { get; set; }


        [Parameter] public string JsId { get; set; }
        [Parameter] public string ValueFormat { get; set; } = "#,##0";
        [Parameter] public string ValueSuffix { get; set; } = "";
        [Parameter] public string ValueLabel { get; set; } = "";
        [Parameter] public string EmptyLabel { get; set; } = "";
        [Parameter] public string EmptyColor { get; set; } = "#f2f2f2";
        [Parameter] public string ValueColor { get; set; } = "#00A8EB";
        [Parameter] public string Title { get; set; } = "";
        [Parameter] public double TotalRange { get; set; }
        [Parameter] public double Value { get; set; }

        protected async Task RenderChart() {
            StateHasChanged();
            // Table rows are an empty header row, then the value slice and the remainder slice;
            // with TotalRange 100 and Value 30 the slices are 30 and 70.
            object[] sampleData = new object[] {
                new object[] { "", "" },
                new object[] { ValueLabel, Value },
                new object[] { EmptyLabel, TotalRange - Value }
            };

            // Colors follow row order, so ValueColor fills the value slice and EmptyColor the
            // remainder.
            await JS.InvokeVoidAsync("ChartHelpers.createGooglePieChart", JsId, sampleData, new string[] { ValueColor, EmptyColor });

            StateHasChanged();
        }

        protected override async Task OnAfterRenderAsync(bool isFirstRender) {
            if (!Loaded) {
                Loaded = true;
                await RenderChart();
            }
        }

        public override async Task SetParametersAsync(ParameterView parameters) {
            await base.SetParametersAsync(parameters);
            // This runs after base assignment, so a JsId given by the parent wins; otherwise an id
            // is generated once and kept.
            if (!Strings.HasValue(JsId)) JsId = Strings.GuidToId(Guid.NewGuid());
            // With Value 30 and LastValue still 0, the first update after loading redraws and
            // stores 30; later updates with 30 do not.
            if (Loaded && LastValue != Value) {
                LastValue = Value;
                await RenderChart();
            }
        }

        protected override async Task OnParametersSetAsync() {
            await base.OnParametersSetAsync();
        }
        protected override async Task OnInitializedAsync() {
            await base.OnInitializedAsync();
        }

        public void Dispose(){
            _ = JS.InvokeVoidAsync("ChartHelpers.disposeGoogleChart", JsId);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder) {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "cs-single-value-pie-chart", true);
            if (!Loaded) {
                builder.OpenComponent<CsLoading>(2);
                builder.CloseComponent();
            } else {
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "cs-chart-container", true);
                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "cs-chart", true);
                builder.AddAttribute(7, "id", JsId);
                builder.CloseElement();
                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "cs-pie-value", true);
                // For example, Value 1234.4 with format "#,##0" and suffix "%" shows "1,234%".
                builder.AddContent(10, Value.ToString(ValueFormat) + ValueSuffix);
                builder.CloseElement();
                builder.CloseElement();
                if (Strings.HasValue(Title)) {
                    builder.OpenElement(11, "h3");
                    // As a MarkupString, Title is inserted as raw HTML, not as encoded text.
                    builder.AddContent(12, (MarkupString)Title);
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
        }
    }
}
