/*
 * Loads and shows the settings entries for one section, named by the Section parameter. The first
 * load waits until after the first render. Only then is the user's authentication checked, the
 * settings fetched through StateService, and the page scrolled to any hash anchor in the current
 * route. Later parameter changes set Loading and reload only once Rendered is true, so no fetch
 * runs before the first render.
 */
using Garmerio.Core.Models;
using Garmerio.Services;
using Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Garmerio.Components.Backoffice.Settings{
  public partial class CsSettingsSection {
    protected bool Loading = true;
    /// <summary>
    /// Stays false through the first OnParametersSetAsync, so the initial load happens once, in
    /// OnAfterRenderAsync.
    /// </summary>
    private bool Rendered;

    [Inject] protected NavigationManager NavigationManager { get; set; }
    [Inject] protected ICacheService CacheService { get; set; }
    [Inject] protected IStateService StateService { get; set; }
    [Inject] protected IDataService DataService { get; set; }
    [Inject] protected IAPIRouteService APIRouteService { get; set; }
    [Inject] protected IClientRouteService ClientRouteService { get; set; }
    [Inject] protected Microsoft.JSInterop.IJSRuntime JS { get; set; }


    [Parameter]
    public string Section { get; set; }

    protected IEnumerable<DataEntity> SettingsObjects {get;set;}

    protected async Task LoadContent(){
      SettingsObjects = await StateService.GetSettings(Section);
      this.Loading = false;

      // Needed because LoadContent also runs from OnAfterRenderAsync, which does not re-render by
      // itself.
      this.StateHasChanged();
    }


		protected override async Task OnAfterRenderAsync(bool isFirstRender){
			await base.OnAfterRenderAsync(isFirstRender);

			if(isFirstRender){
				this.Rendered = true;
				await this.StateService.EnsureUserAuthenticated(false);

				await LoadContent();

        // Runs after LoadContent so the anchored settings markup has been rendered before the
        // scroll.
        var hash = this.ClientRouteService.GetHash(ClientRouteService.FullCurrentRoute);
        if(hash.HasValue()){
          await JS.InvokeVoidAsync("anchorLink.scrollIntoView", hash);
        }

			}
		}

		protected override async Task OnParametersSetAsync(){
			await base.OnParametersSetAsync();

			// On the first parameter set Loading stays true until the after-render load clears it.
			this.Loading = true;

			if(this.Rendered){
        await LoadContent();
      }
    }
  }
}
