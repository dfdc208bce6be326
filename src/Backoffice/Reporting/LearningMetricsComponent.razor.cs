/*
 * Shows back office statistics as two panels of counts, course library and people, and loads the
 * data in stages after rendering. On the first render OnAfterRenderAsync fetches the statistics.
 * On a 200 status it stores them, asks for a re-render and moves renderLoading from 0 to 1. The
 * next render moves it to 2 and checks authentication, re-rendering if the user is signed in.
 * Until MetricsReady holds, each panel shows a full-width loading item instead of its metrics, and
 * SetParametersAsync gives the component a new id on every call and restarts the stages only while
 * no statistics are held.
 */
using Garmerio.API.Models;
using Garmerio.API.Models.Response;
using Garmerio.Components.UI;
using Garmerio.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Fynydd.Halide;
using Microsoft.JSInterop;
using System;
using System.Threading.Tasks;

namespace Garmerio.Components.Backoffice.Reporting
{
    public class LearningMetricsComponent : ComponentBase
    {
        #region Service Injection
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
        #endregion

        #region Component Properties
        /// <summary>
        /// Null until a fetch returns status 200; then it holds the response result cast to Stats
        /// and stays set, which also stops SetParametersAsync from resetting the load stage.
        /// </summary>
        protected Stats Statistics;

        [Parameter]
        public string JsId { get; set; }
        #endregion

        #region Private Variables
        /// <summary>
        /// Load stage: 0 before statistics load, 1 once they have loaded and the authentication
        /// check is pending, 2 when that check has run; only SetParametersAsync moves it back to 0.
        /// </summary>
        private int renderLoading;
        #endregion

        #region Private Functions
        private void Navigate(string url)
        {
            NavigationManager.NavigateTo(url, false);
        }

        protected override async Task OnAfterRenderAsync(bool isFirstRender)
        {
            // Acts on the first render at stage 0 or any render at stage 1, and does nothing at
            // stage 2. A non-200 response leaves stage 0, and since later renders are not first
            // renders the fetch does not run again.
            if ((isFirstRender && renderLoading == 0) 
                || renderLoading == 1)
            {
                if (renderLoading == 0)
                {
                    APIResponse statsRes = await DataService.GetAsync(
                        APIRouteService.StatisticsUrl()
                        );

                    if (statsRes.Status.Code == 200)
                    {
                        Statistics = (Stats)statsRes.Result;

                        // The stage moves to 1 before this method returns, so the render this
                        // queues takes the authentication branch next.
                        StateHasChanged();

                        renderLoading = 1;
                    }
                }
                else if (renderLoading == 1)
                {
                    // Stage 2 is set before the await, so a render that finishes while
                    // authentication is being checked skips this block instead of running it a
                    // second time.
                    renderLoading = 2;

                    await StateService.EnsureUserAuthenticated(false);
                    
                    if (StateService.IsAuthenticated)
                    {
                        // When the user is not authenticated no re-render is requested and
                        // MetricsReady stays false, so the loading items remain.
                        StateHasChanged();
                    }
                }
            }
        }
        #endregion

        #region Lifecycle Functions
        public override Task SetParametersAsync(ParameterView parameters)
        {
            // Runs on every parameter set, so the id changes each time the parent renders; both
            // panels take this same value as their id attribute.
            JsId = Strings.GuidToId(Guid.NewGuid());

            // The load state is reset to 0 only while no stats have loaded, so a later parameter
            // set keeps the loaded panels.
            if (Statistics == null)
            {
                this.renderLoading = 0;
            }
            return base.SetParametersAsync(parameters);
        }

        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();
        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
        }
        #endregion

        #region Rendering
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SfGridComponent>(0);
            builder.AddAttribute(1, "TabpCols", "2fr 3fr");
            builder.AddAttribute(2, "ColGap", "2rem");
            builder.AddAttribute(3, "RowGap", "1.5rem");
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(gridBuilder =>
            {
                // AddGridItem uses its sequence and the next one, so items at 5 and 7 take 5–6 and
                // 7–8 without overlap.
                AddGridItem(gridBuilder, 5, Panel("fa-school", "Course Library", null, CourseLibraryMetrics));
                AddGridItem(gridBuilder, 7, Panel("fa-users-class", "People", "repeat(3, 1fr)", PeopleMetrics));
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// All three must hold: statistics loaded, stage 2 reached and the user authenticated; both
        /// panels test this on each render.
        /// </summary>
        private bool MetricsReady()
        {
            return StateService.IsAuthenticated && renderLoading == 2 && Statistics != null;
        }

        /// <summary>
        /// Builds one panel: a heading with icon and title written as raw markup, then an inner
        /// two-column grid holding the metrics. A null tabletCols adds no TabpCols attribute, so
        /// Course Library keeps the inner grid's own setting while People passes three equal
        /// columns.
        /// </summary>
        private RenderFragment Panel(string iconClass, string title, string tabletCols, RenderFragment metrics) => panelBuilder =>
        {
            panelBuilder.OpenElement(0, "div");
            panelBuilder.AddAttribute(1, "class", "panel learning-metrics-component");
            panelBuilder.AddAttribute(2, "id", JsId);
            panelBuilder.AddMarkupContent(3, "<h3><i class=\"fal " + iconClass + "\"></i>" + title + "</h3>\r\n            ");

            panelBuilder.OpenComponent<SfGridComponent>(4);
            panelBuilder.AddAttribute(5, "Cols", "repeat(2, 1fr)");
            if (tabletCols != null)
            {
                panelBuilder.AddAttribute(6, "TabpCols", tabletCols);
            }
            panelBuilder.AddAttribute(7, "RowGap", "1.5rem");
            panelBuilder.AddAttribute(8, "ColGap", "1rem");
            panelBuilder.AddAttribute(9, "ChildContent", metrics);
            panelBuilder.CloseComponent();

            panelBuilder.CloseElement();
        };

        private void CourseLibraryMetrics(RenderTreeBuilder metricsBuilder)
        {
            if (MetricsReady())
            {
                AddGridItem(metricsBuilder, 0, Metric("bo-course-library", "Total", Statistics.NumCourses));
                AddGridItem(metricsBuilder, 2, Metric("bo-course-library", "Published", Statistics.NumPublishedCourses));
            }
            else
            {
                // Shown until MetricsReady holds, including when the statistics never load.
                AddLoadingItem(metricsBuilder, 10);
            }
        }

        private void PeopleMetrics(RenderTreeBuilder metricsBuilder)
        {
            if (MetricsReady())
            {
                AddGridItem(metricsBuilder, 0, Metric("bo-people", "Back Office", Statistics.NumUsers));
                AddGridItem(metricsBuilder, 2, Metric("bo-people", "Learners", Statistics.NumMembers));
                AddGridItem(metricsBuilder, 4, Metric("bo-people", "Last 30 Days", 0));
            }
            else
            {
                AddLoadingItem(metricsBuilder, 10);
            }
        }

        /// <summary>
        /// Returns a fragment for one metric: a div with class metric plus cssClass, the label in
        /// an h5 and the value in an h3; the value is passed as object and rendered as text.
        /// </summary>
        private static RenderFragment Metric(string cssClass, string label, object value) => metricBuilder =>
        {
            metricBuilder.OpenElement(0, "div");
            metricBuilder.AddAttribute(1, "class", "metric " + cssClass);
            metricBuilder.OpenElement(2, "h5");
            metricBuilder.AddContent(3, label);
            metricBuilder.CloseElement();
            metricBuilder.OpenElement(4, "h3");
            metricBuilder.AddContent(5, value);
            metricBuilder.CloseElement();
            metricBuilder.CloseElement();
        };

        /// <summary>
        /// Uses sequence for the item and sequence + 1 for its content, so callers space their
        /// sequences by two.
        /// </summary>
        private static void AddGridItem(RenderTreeBuilder builder, int sequence, RenderFragment content)
        {
            builder.OpenComponent<SfGridItemComponent>(sequence);
            builder.AddAttribute(sequence + 1, "ChildContent", content);
            builder.CloseComponent();
        }

        /// <summary>
        /// Takes sequence to sequence + 3, for the item, its two column attributes and its content.
        /// </summary>
        private static void AddLoadingItem(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenComponent<SfGridItemComponent>(sequence);
            builder.AddAttribute(sequence + 1, "ColStart", "1");
            builder.AddAttribute(sequence + 2, "ColEnd", "-1");
            builder.AddAttribute(sequence + 3, "ChildContent", (RenderFragment)(loadingBuilder =>
            {
                loadingBuilder.OpenComponent<LoadingComponent>(0);
                loadingBuilder.AddAttribute(1, "RemSize", 2d);
                loadingBuilder.AddAttribute(2, "NoPadding", true);
                loadingBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }
        #endregion
    }
}
