/*
 * Shows two backoffice panels with learning statistics: course counts and people counts. After a
 * render it fetches the statistics, then on a later render checks authentication, and only then
 * draws the metric values. Until all three conditions are met, each panel shows a loading
 * indicator instead. Every parameter set gives the component a new JsId and resets renderLoading
 * to 0, which restarts this sequence.
 */
using System;
using System.Threading.Tasks;
using System.Security.Claims;
using System.Security.Principal;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Garmerio.Services;
using Garmerio.API;
using Garmerio.API.Models;
using Garmerio.API.Models.Response;
using Garmerio.Models;
using Garmerio.Core.Models;
using Garmerio.Core.Enums;
using Garmerio.Components.UI;
using static Garmerio.Services.StateService;


namespace Garmerio.Components.Backoffice.Reporting
{
    public class CsLearningMetrics : ComponentBase
    {
		#region Dependency Injection
	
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
		
		[Parameter]
		public string JsId { get; set; }
		
		/// <summary>
		/// Stays null until a fetch returns status 200. The panel renderer checks it before any
		/// metric method reads its counts.
		/// </summary>
		protected Stats Statistics;
		
		#region Methods
		
		private void Navigate(string url)
		{
			NavigationManager.NavigateTo(url, false);
		}
		
		int renderLoading;
		protected override async Task OnAfterRenderAsync(bool isFirstRender)
		{
			// renderLoading is a three-step state: 0 waits for statistics, 1 waits for the user
			// check, 2 shows the metrics. States 0 and 1 run on any render, so a reset to 0 fetches
			// again, and a non-200 response leaves it at 0, which is retried on a later render.
			if(renderLoading == 0 || renderLoading == 1)
			{
				if(renderLoading == 0)
				{
					APIResponse response = await DataService.GetAsync(APIRouteService.StatisticsUrl());
					if(response.Status.Code == 200)
					{
						Statistics = (Stats)response.Result;
						// Requests another render. The after-render pass that follows is what runs
						// the state-1 user check.
						StateHasChanged();
						renderLoading = 1;
					}
				}
				else if(renderLoading == 1)
				{
					// Set before the await, so an after-render pass that runs during
					// authentication finds state 2 and does not start a second check.
					renderLoading = 2;
					
					// ensure user authenticated
					await StateService.EnsureUserAuthenticated(false);
					
					// When the user is not authenticated, no re-render is requested, so the panels
					// keep showing the loading item.
					if(StateService.IsAuthenticated)
					{
						StateHasChanged();
					}
				}
			}
		}
		
		public override async Task SetParametersAsync(ParameterView parameters)
        {
			// A fresh id on every parameter set. Each panel appends its suffix "0" or "1", giving
			// it its own JsId.
			JsId = Fynydd.Halide.Strings.GuidToId(Guid.NewGuid());
            // Reset before the base call, because the base call runs the lifecycle and render that
            // read this state.
            renderLoading = 0;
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

		#endregion

		#region Rendering

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenComponent<CsGrid>(0);
			builder.AddAttribute(1, "TabpCols", "2fr 3fr");
			builder.AddAttribute(2, "ColGap", "2rem");
			builder.AddAttribute(3, "RowGap", "1.5rem");
			builder.AddAttribute(4, "ChildContent", (RenderFragment)(grid =>
			{
				grid.OpenComponent<CsGridItem>(0);
				// The second grid item uses sequences 2 and 3, because this item already takes 0
				// and 1.
				grid.AddAttribute(1, "ChildContent", RenderPanel("0", "fal fa-school", "Course Library", null, RenderCourseMetrics));
				grid.CloseComponent();

				grid.OpenComponent<CsGridItem>(2);
				grid.AddAttribute(3, "ChildContent", RenderPanel("1", "fal fa-users-class", "People", "repeat(3, 1fr)", RenderPeopleMetrics));
				grid.CloseComponent();
			}));
			builder.CloseComponent();
		}

		/// <summary>
		/// Builds one panel fragment with a heading and a metric grid. The renderMetrics callback
		/// fills that grid once the data is ready, and a loading item fills it until then.
		/// </summary>
		private RenderFragment RenderPanel(string idSuffix, string iconClass, string title, string tabletCols, Action<RenderTreeBuilder> renderMetrics)
		{
			return panel =>
			{
				panel.OpenComponent<CsGenericPanel>(0);
				panel.AddAttribute(1, "CssClass", "learning-metrics");
				panel.AddAttribute(2, "JsId", JsId + idSuffix);
				panel.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
				{
					content.AddMarkupContent(0, "<h3><i class=\"" + iconClass + "\"></i>" + title + "</h3>");
					content.OpenComponent<CsGrid>(1);
					content.AddAttribute(2, "Cols", "repeat(2, 1fr)");
					// A null tabletCols adds no TabpCols attribute. Course Library passes null;
					// People passes three columns.
					if(tabletCols != null)
					{
						content.AddAttribute(3, "TabpCols", tabletCols);
					}
					content.AddAttribute(4, "RowGap", "1.5rem");
					content.AddAttribute(5, "ColGap", "1rem");
					content.AddAttribute(6, "CollapseWhitespace", true);
					content.AddAttribute(7, "ChildContent", (RenderFragment)(metricGrid =>
					{
						// All three must hold. Without the Statistics check, the metric callbacks
						// would read counts from a null object.
						if(StateService.IsAuthenticated && renderLoading == 2 && Statistics != null)
						{
							renderMetrics(metricGrid);
						}
						else
						{
							RenderLoadingItem(metricGrid);
						}
					}));
					content.CloseComponent();
				}));
				panel.CloseComponent();
			};
		}

		private void RenderCourseMetrics(RenderTreeBuilder builder)
		{
			// Sequences step by two because RenderMetric uses both sequence and sequence + 1.
			RenderMetric(builder, 0, "Total", (double)Statistics.NumCourses, "primary");
			RenderMetric(builder, 2, "Published", (double)Statistics.NumPublishedCourses, "primary");
		}

		private void RenderPeopleMetrics(RenderTreeBuilder builder)
		{
			RenderMetric(builder, 0, "Back Office", (double)Statistics.NumUsers, "secondary");
			RenderMetric(builder, 2, "Learners", (double)Statistics.NumMembers, "secondary");
			// This metric is passed a constant 0 rather than a value from Statistics.
			RenderMetric(builder, 4, "Last 30 Days", 0d, "secondary");
		}

		/// <summary>
		/// Wraps one CsMetric in a CsGridItem. It uses sequence for the item and sequence + 1 for
		/// its content.
		/// </summary>
		private static void RenderMetric(RenderTreeBuilder builder, int sequence, string label, double value, string colorName)
		{
			builder.OpenComponent<CsGridItem>(sequence);
			builder.AddAttribute(sequence + 1, "ChildContent", (RenderFragment)(item =>
			{
				item.OpenComponent<CsMetric>(0);
				item.AddAttribute(1, "Label", label);
				item.AddAttribute(2, "Value", value);
				item.AddAttribute(3, "ValueSize", "2.5rem");
				item.AddAttribute(4, "TablValueSize", "2.5rem");
				item.AddAttribute(5, "BackgroundColorName", colorName);
				item.CloseComponent();
			}));
			builder.CloseComponent();
		}

		private static void RenderLoadingItem(RenderTreeBuilder builder)
		{
			builder.OpenComponent<CsGridItem>(10);
			// ColStart 1 and ColEnd -1 make the loading item span the whole row of the two-column
			// grid.
			builder.AddAttribute(11, "ColStart", "1");
			builder.AddAttribute(12, "ColEnd", "-1");
			builder.AddAttribute(13, "ChildContent", (RenderFragment)(item =>
			{
				item.OpenComponent<CsLoading>(0);
				item.AddAttribute(1, "RemSize", 2d);
				item.AddAttribute(2, "NoOuterMargin", true);
				item.CloseComponent();
			}));
			builder.CloseComponent();
		}

		#endregion
    }
}
