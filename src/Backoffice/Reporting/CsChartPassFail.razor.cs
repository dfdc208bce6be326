/*
 * Renders a pass/fail trend line chart whose canvas is drawn by the JavaScript
 * `ChartHelpers.initLineChart` function. A fresh Guid-based JsId is created each time parameters
 * are set. Once the first render has put the canvas in the DOM, the component passes that id plus
 * "-canvas" to the script.
 */
using Fynydd.Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Garmerio.Components.FormInput;
using Garmerio.Components.UI;
using Garmerio.Core.Models;
using Garmerio.Services;
using System;
using System.Threading.Tasks;

namespace Garmerio.Components.Backoffice.Reporting
{
    public partial class CsChartPassFail : ComponentBase
    {
        [Inject]
        protected NavigationManager NavigationManager { get; set; }

        [Inject]
        protected IStateService StateService { get; set; }

        [Inject]
        protected IDataService DataService { get; set; }

        [Inject]
        protected IAPIRouteService APIRouteService { get; set; }

        [Inject]
        protected IClientRouteService ClientRouteService { get; set; }

        [Inject]
        protected IJSRuntime JS { get; set; }

        [Parameter]
        public string JsId { get; set; }
        readonly Random _rnd = new Random();

        protected override async Task OnAfterRenderAsync(bool isFirstRender)
        {
            if (isFirstRender)
            {
                // This must run after the first render, because the canvas with this id only
                // exists in the DOM once the render tree has been applied.
                await JS.InvokeVoidAsync("ChartHelpers.initLineChart", JsId + "-canvas");

                // This queues one more render, and because isFirstRender is then false, the chart
                // set-up is not repeated.
                StateHasChanged();
            }
        }

        public override async Task SetParametersAsync(ParameterView parameters)
        {
            // The id is assigned before the base call copies the incoming parameters, so a JsId
            // passed by the parent replaces the generated one.
            JsId = Strings.GuidToId(Guid.NewGuid());

            await base.SetParametersAsync(parameters);
        }

        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();
        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
        }
    }
}
