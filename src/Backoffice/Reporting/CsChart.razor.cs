/*
 * Renders a chart panel with a title, a range selector and a canvas, and plots activity counts
 * fetched from the API onto that canvas through JavaScript chart helpers. After a render, and only
 * while the data is not yet loaded and there are activity types to report, RenderChart turns the
 * selected range into a start date, an end date and a bucket interval. It then requests the counts
 * and passes formatted labels and values to the script. Changing the listbox reruns the same path.
 * The BL0005 suppression covers JsId being assigned in SetParametersAsync.
 */
#pragma warning disable BL0005

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Garmerio.Components.UI;
using Garmerio.Services;
using Garmerio.Components.FormInput;
using Garmerio.Core.Models;
using Garmerio.API.Models.Response;
using Fynydd.Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace Garmerio.Components.Backoffice.Reporting
{
    public class CsChart: ComponentBase
    {
        #region MARKUP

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

        /// <summary>
        /// Set through the reference capture during rendering, so RenderChart can only read the
        /// selection after the first render has completed.
        /// </summary>
        protected CsListbox Range { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<CsGenericPanel>(0);
            builder.AddAttribute(1, "CssClass", "cs-chart-panel");
            builder.AddAttribute(2, "JsId", JsId);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(panel =>
            {
                panel.OpenComponent<CsGrid>(5);
                panel.AddAttribute(6, "TabpCols", "3fr 1fr");
                panel.AddAttribute(7, "ColGap", "2rem");
                panel.AddAttribute(8, "RowGap", "1.5rem");
                panel.AddAttribute(9, "ChildContent", (RenderFragment)(grid =>
                {
                    grid.OpenComponent<CsGridItem>(11);
                    grid.AddAttribute(12, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenElement(14, "h3");
                        item.AddMarkupContent(15, "<i class=\"fal fa-chart-line\"></i>");
                        item.AddContent(16, Label);
                        item.CloseElement();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<CsGridItem>(19);
                    grid.AddAttribute(20, "TabpAlignItems", "flex-end");
                    grid.AddAttribute(21, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<CsListbox>(23);
                        item.AddAttribute(24, "IncludeEmptySelection", false);
                        // Any change of selection re-fetches and redraws the chart for the new
                        // range.
                        item.AddAttribute(25, "OnChange", EventCallback.Factory.Create<CsFormControl>(this, RangeUpdate));
                        // "30" is the default selection, so the first load covers the last 30
                        // days.
                        item.AddAttribute(26, "DefaultValue", (object)"30");
                        item.AddAttribute(27, "Options", new List<ListboxOption>
                        {
                            new("Last 30 Days", "30"),
                            new("This Quarter", "Q"),
                            new("This Year", "Y")
                        });
                        item.AddComponentReferenceCapture(28, value => Range = (CsListbox)value);
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<CsGridItem>(31);
                    grid.AddAttribute(32, "ColStart", "1");
                    grid.AddAttribute(33, "ColEnd", "-1");
                    grid.AddAttribute(34, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<CsScroll>(36);
                        item.AddAttribute(37, "ChildContent", (RenderFragment)(scroll =>
                        {
                            scroll.OpenElement(39, "div");
                            scroll.AddAttribute(40, "class", "chart-container");

                            // Loaded turns true only in OnAfterRenderAsync, so the first render
                            // always shows the loading indicator, and the canvas appears on a
                            // later render.
                            if (!Loaded)
                            {
                                scroll.OpenComponent<CsLoading>(43);
                                scroll.CloseComponent();
                            }
                            else
                            {
                                scroll.OpenElement(46, "canvas");
                                // The script finds the canvas by this id, so it must match the id
                                // passed to the chart helpers in RenderChart.
                                scroll.AddAttribute(47, "id", JsId + "-canvas");
                                scroll.CloseElement();
                            }

                            scroll.CloseElement();
                        }));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();
                }));
                panel.CloseComponent();
            }));
            builder.CloseComponent();
        }

        #endregion

        #region CODE BEHIND

        [Parameter]
        public List<int> ActivityTypes { get; set; } = new();

        [Parameter]
        public string JsId { get; set; }

        [Parameter]
        public string Label { get; set; }

        [Parameter]
        public string YAxisLabel { get; set; }

        [Parameter]
        public Type EntityType { get; set; }

        [Parameter]
        public Guid? UserId { get; set; }

        private bool Loaded = false;
        /// <summary>
        /// Decides between initialising the chart on the first successful load and updating the
        /// existing chart afterwards.
        /// </summary>
        private bool chartRendered = false;

        protected async Task RangeUpdate(CsFormControl control)
        {
            await RenderChart();
        }

        protected async Task RenderChart()
        {
            DateTime startDate = default;
            DateTime endDate = DateTime.Now.Date.AddDays(1).AddSeconds(-1);
            ActivityInterval interval = ActivityInterval.Day;

            // Example with today 15 March: "Q" gives 1 January 00:00 to 31 March 23:59:59 in
            // weekly buckets, and "Y" gives 1 January to 31 December 23:59:59 in monthly buckets.
            switch ((string)Range.Value)
            {
                case "Q":
                    // Moves to the 1st of this month, then back (month - 1) % 3 months. For March
                    // this is back 2 months, to 1 January.
                    startDate = DateTime.Now.Date.AddDays(1 - DateTime.Now.Day).AddMonths(-((DateTime.Now.Month - 1) % 3));
                    endDate = startDate.AddMonths(3).AddSeconds(-1);
                    interval = ActivityInterval.Week;
                    break;
                case "Y":
                    startDate = DateTime.Now.Date.AddDays(1 - DateTime.Now.DayOfYear);
                    endDate = startDate.AddYears(1).AddSeconds(-1);
                    interval = ActivityInterval.Month;
                    break;
                default:
                    // Starts 30 days before today's midnight and ends one second before tomorrow,
                    // giving daily buckets.
                    startDate = DateTime.Now.Date.AddDays(-30);
                    endDate = DateTime.Now.Date.AddDays(1).AddSeconds(-1);
                    interval = ActivityInterval.Day;
                    break;
            }

            APIResponse apiResp = await DataService.GetAsync(
                APIRouteService.GetActivityUrl(
                    ActivityTypes,
                    EntityType,
                    startDate,
                    endDate,
                    interval,
                    UserId
                )
            );

            // On any other status code nothing is re-rendered and the chart keeps its previous
            // contents.
            if (apiResp.Status.Code == 200)
            {
                // Queues a render so the markup reflects Loaded being true, which replaces the
                // loading indicator with the canvas that the script draws into.
                StateHasChanged();

                ActivityResult result = (ActivityResult)apiResp.Result;
                // Labels and values are taken from the keys and values of Counts and paired by
                // position.
                await JS.InvokeVoidAsync("ChartHelpers." + (chartRendered ? "renderChart" : "initLineChart"), JsId + "-canvas",
                    result.Counts.Keys.Select<DateTime, string>(k =>
                    {
                        switch (interval)
                        {
                            case ActivityInterval.Day:
                                return k.ToString("MMM d");

                            case ActivityInterval.Week:
                                // A weekly key of 1 January gives the label "Jan 1-Jan 7".
                                return k.ToString("MMM d") + "-" + k.AddDays(6).ToString("MMM d");

                            case ActivityInterval.Month:
                            default:
                                return k.ToString("MMM yyyy");
                        }
                    }).ToArray(),
                    result.Counts.Values.ToArray(),
                    YAxisLabel
                );

                // Set only after a successful call, so a failed first request leaves the next
                // attempt to call initLineChart again.
                chartRendered = true;
                StateHasChanged();
            }
        }

        #endregion

        #region ASYNC METHODS

        protected override async Task OnAfterRenderAsync(bool isFirstRender)
        {
            // Loaded is set before the await so that renders caused during RenderChart do not
            // start a second load. While ActivityTypes is empty no load starts, and the loading
            // indicator stays.
            if (!Loaded && ActivityTypes.Count > 0)
            {
                Loaded = true;
                await RenderChart();
            }
        }

        public async override Task SetParametersAsync(ParameterView parameters)
        {
            // A generated id is used when none is set. It is assigned before
            // base.SetParametersAsync, so a JsId supplied by the parent still overwrites it.
            if(!JsId.HasValue())
                JsId = Guid.NewGuid().GuidToId();

            await base.SetParametersAsync(parameters);
        }

        protected async override Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();
        }

        protected async override Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
        }

        #endregion
    }
}
