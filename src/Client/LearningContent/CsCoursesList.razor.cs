/*
 * Code-behind for a course list that wraps a CsContentList and forwards reset and query-parameter
 * requests to it. Query parameters arrive through UpdateQueryParams and are held with a pending
 * flag. After a render, OnAfterRenderAsync pushes them to the list once ContentList is available.
 */
using Microsoft.AspNetCore.Components;
using System.Net.Http;
using Garmerio.API.Models.Content;
using Garmerio.Components.Backoffice.Editor;
using Garmerio.Services;
using Garmerio.Shared.Services;
using System.Collections.Generic;

using Halide;
using System;
using System.Threading.Tasks;
using Garmerio.Core.Models;

namespace Garmerio.Components.Client.LearningContent
{

	public partial class CsCoursesList : ComponentBase
	{

		#region Dependency Injections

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
		protected IClientRoutes ClientRoutes { get; set; }

		[Inject]
		protected HttpClient HttpClient { get; set; }

		#endregion



		#region Parameters

		[Parameter]
		public bool AdminMode { get; set; }

		[Parameter]
		public int PageSize { get; set; } = 12;

		[Parameter]
		public bool ShowUnpublished { get; set; }

		#endregion



		#region Private Fields

		/// <summary>
		/// Set by UpdateQueryParams and cleared once OnAfterRenderAsync has passed QueryParams to
		/// ContentList; it stays set while ContentList is null, so the push is retried after a
		/// later render.
		/// </summary>
		private bool queryParamsSet = false;

		private CsContentList ContentList { get; set; }

		#endregion



		#region Properties

		public Dictionary<string, string> QueryParams { get; set; }

		#endregion



		#region Methods

		protected void Navigate(string url)
		{
			NavigationManager.NavigateTo(url, false);
		}

		public async Task Reset(bool emptySearch = true, bool resetSort = true)
		{
			// Requires ContentList to be non-null; the third argument is always passed as false.
			await ContentList.Reset(emptySearch, resetSort, false);
		}

		public void UpdateQueryParams(Dictionary<string, string> query)
        {
			QueryParams = query;
			queryParamsSet = true;
			StateHasChanged();
		}

		#endregion



		#region Lifecycle

		protected override async Task OnAfterRenderAsync(bool isFirstRender)
		{
			if (queryParamsSet && ContentList != null)
			{
				// The flag is cleared before the await so that renders during or after
				// SetQueryParams do not send the same parameters again.
				queryParamsSet = false;
				await ContentList.SetQueryParams(QueryParams, false, false, false);
			}
		}

		#endregion
	}
}
