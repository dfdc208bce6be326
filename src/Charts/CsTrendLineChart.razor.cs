/*
 * Draws a multi-series line chart from a row table through a JavaScript chart helper, showing a
 * loading indicator until the first render completes. OnAfterRenderAsync sets Loaded, snapshots
 * DataSet into LastDataSet and calls RenderChart, whose StateHasChanged swaps in the container
 * whose element id is JsId. On later renders it redraws only when the table differs from that
 * snapshot. Dispose asks the script to release the chart.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Garmerio.Components.UI;
using Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace Garmerio.Components.Charts {
    public class CsTrendLineChart : ComponentBase, IDisposable {

        private bool Loaded = false;
        /// <summary>
        /// The outer array seen at the last redraw, compared against DataSet to decide whether to
        /// redraw.
        /// </summary>
        private object[] LastDataSet;

        [Inject] protected IJSRuntime JS { get; set; }


        [Parameter] public string JsId { get; set; }
        [Parameter] public object[] DataSet { get; set; }
        [Parameter] public string[] Colors { get; set; }
        [Parameter] public double LineSizeRems { get; set; } = 0.35;
        [Parameter] public double LeftWidthRems { get; set; } = 5;
        [Parameter] public double BottomWidthRems { get; set; } = 5;
        [Parameter] public string LeftAxisTitle { get; set; }
        [Parameter] public string BottomAxisTitle { get; set; }

        protected async Task RenderChart() {
            StateHasChanged();

            // With no DataSet, a fixed header-plus-twelve-month table is written back into
            // DataSet, so later comparisons and redraws use it.
            if (DataSet == null) {
                DataSet = new object[] {
                    new object[] { "Month", "Completions", "Failures" },
                    new object[] { "Jan", 15, 5 },
                    new object[] { "Feb", 20, 3 },
                    new object[] { "March", 10, 2 },
                    new object[] { "Apr", 37, 7 },
                    new object[] { "May", 12, 1 },
                    new object[] { "Jun", 58, 12 },
                    new object[] { "Jul", 41, 10 },
                    new object[] { "Aug", 5, 0 },
                    new object[] { "Sep", 29, 3 },
                    new object[] { "Oct", 37, 2 },
                    new object[] { "Nov", 13, 1 },
                    new object[] { "Dec", 33, 4 }
                };
            }
            // These are two default colours, one for each series column of the default table.
            if (Colors == null) Colors = new string[] { "#00A8EB", "#E02020" };
            await JS.InvokeVoidAsync("ChartHelpers.createGoogleTrendLineChart", JsId, DataSet, Colors, LineSizeRems, LeftWidthRems, BottomWidthRems, LeftAxisTitle, BottomAxisTitle);

            StateHasChanged();
        }


        protected override async Task OnAfterRenderAsync(bool isFirstRender) {
            if (!Loaded) {
                Loaded = true;
                LastDataSet = DataSet;
                await RenderChart();
            } else {
                // SequenceEqual compares rows by reference, so a new outer array holding the same
                // row arrays counts as equal, while freshly built rows trigger a redraw. When
                // DataSet started null, the first pass stores null and RenderChart fills DataSet.
                // The next render sees LastDataSet null and redraws once more, then both match and
                // it stops.
                if (DataSet == null || LastDataSet == null || !DataSet.SequenceEqual(LastDataSet)) {
                    LastDataSet = DataSet;
                    await RenderChart();
                }
            }
        }

        public override async Task SetParametersAsync(ParameterView parameters) {
            // This is set before base assignment, so a JsId supplied by the parent overwrites it;
            // when none is supplied, the generated id stays.
            if (!Strings.HasValue(JsId)) JsId = Strings.GuidToId(Guid.NewGuid());
            await base.SetParametersAsync(parameters);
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
            builder.AddAttribute(1, "cs-trend-line-chart", true);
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
                builder.CloseElement();
            }
            builder.CloseElement();
        }
    }
}
