/*
 * Code-behind for a navigation component that takes a course tree and editable content as
 * parameters. Refresh lets a caller swap the content and redraw, and Navigate closes the menu
 * wrapper through JavaScript before moving to a new URL. The lifecycle overrides defer to the base
 * behaviour.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

using Garmerio.API.Models.Content;
using Garmerio.Components.Navigation;
using Garmerio.Components.UI;
using Garmerio.Services;
using Garmerio.Shared.Services;

using Halide;
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components.Web;
using Garmerio.Core.Models;

namespace Garmerio.Components.Client.LearningContent
{
	public partial class CsCourseNavigation : ComponentBase
	{

		#region Dependency Injections

		[Inject]
		protected NavigationManager NavigationManager { get; set; }

		[Inject]
		protected IClientRouteService ClientRouteService { get; set; }

		[Inject]
		protected IClientRoutes ClientRoutes { get; set; }

		[Inject]
		protected IStateService StateService { get; set; }

		[Inject]
		protected IJSRuntime JS { get; set; }

		#endregion



		#region Parameters

		[Parameter]
		public string MenuWrapperId { get; set; }

		[Parameter]
		public CsTree CsTree { get; set; }

		[Parameter]
		public EditableContent Content { get; set; }

		#endregion



		#region Methods

		public void Refresh(EditableContent content)
		{
			// Assigning a parameter from code does not re-render the component by itself, so
			// StateHasChanged follows to redraw with the new content.
			Content = content;
			StateHasChanged();
		}

		private async Task Navigate(string url)
		{
			// The close call is awaited so the menu is shut before navigation starts; passing
			// false to NavigateTo keeps it a client-side move rather than a forced full page
			// reload.
			await JS.InvokeVoidAsync("JsHelpers.closeMenu", MenuWrapperId);
			NavigationManager.NavigateTo(url, false);
		}

		#endregion




		#region Lifecycle

		protected override async Task OnAfterRenderAsync(bool isFirstRender)
		{
			await base.OnAfterRenderAsync(isFirstRender);
		}

		public override async Task SetParametersAsync(ParameterView parameters)
		{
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
	}
}
