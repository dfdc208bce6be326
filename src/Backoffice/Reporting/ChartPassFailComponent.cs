/*
 * Draws a pass/fail trend line chart whose canvas is set up in the browser by JavaScript once it
 * exists. SetParametersAsync gives the component a fresh id from a new Guid. The render tree uses
 * that id for the panel and for the canvas, which is the id plus "-canvas". After the first
 * render, OnAfterRenderAsync passes the same canvas id to the script, so the markup and the script
 * stay matched by id alone.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using System;
using Fynydd.Halide;
namespace Garmerio.Components.Backoffice.Reporting
{
    public partial class ChartPassFailComponent : ComponentBase
    {
        [Inject] protected NavigationManager NavigationManager { get; set; }
        [Inject] protected Services.IStateService StateService { get; set; }
        [Inject] protected Services.IDataService DataService { get; set; }
        [Inject] protected Services.IAPIRouteService APIRouteService { get; set; }
        [Inject] protected Services.IClientRouteService ClientRouteService { get; set; }
        [Inject] protected IJSRuntime JS { get; set; }

        #region ComponentBase Methods
        protected override async System.Threading.Tasks.Task
            OnAfterRenderAsync(bool isFirstRender)
        {
            if (isFirstRender)
            {
                // The canvas only exists in the DOM after the first render, so the chart is set up
                // here rather than in OnInitializedAsync; the id must match the one built in
                // BuildRenderTree.
                await JS.InvokeVoidAsync("ChartHelpers.initLineChart", this.JsId + "-canvas");
                // Asks for one more render after the script call finishes; later renders skip this
                // block because isFirstRender is false.
                this.StateHasChanged();
            }
        }
        #endregion ComponentBase Methods

        [Parameter] public string JsId { get; set; }

        private readonly Random _rnd = new Random();
        public override async System.Threading.Tasks.Task
            SetParametersAsync(ParameterView parameters)
        {
            // The id is assigned before base applies the incoming parameters, so a JsId supplied
            // by the parent overwrites this generated value.
            this.JsId = Guid.NewGuid().GuidToId();
            await base.SetParametersAsync(parameters);
        }

        protected override async System.Threading.Tasks.Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();
        }
        protected override async System.Threading.Tasks.Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
        }
    }
}
