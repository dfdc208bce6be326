/*
 * Generic Blazor page base that loads one content entity of type T by its Id route parameter and
 * re-renders once it arrives. Loading runs after the first render and again on every navigation
 * event; the handler is attached at initialization and detached on disposal. LastId remembers the
 * last requested Id so a repeat of the same Id is skipped.
 */
using System;
using System.Threading.Tasks;
using Garmerio.Services;
using Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Garmerio.Core.Models;
using Garmerio.Core.Structs;
using Microsoft.JSInterop;
using Garmerio.Shared.Services;
using Garmerio.API.Models.Interfaces;

namespace Garmerio.Components.Client {
    public class ContentPage<T> : ComponentBase, IDisposable where T : DataEntity {
        [Inject]
        protected NavigationManager NavigationManager { get; set; }
        [Inject]
        protected ICacheService CacheService { get; set; }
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
        protected IJSRuntime JS { get; set; }
        [Parameter]
        public string Id { get; set; }
        protected string LastId { get; set; }
        protected T Content { get; set; }
        /// <summary>
        /// Passed straight to StateService.Get; subclasses may override the default of 0.
        /// </summary>
        protected virtual int Levels { get; set; } = 0;

        protected async Task LoadContent() {
            if(Id.HasValue()) {
                // Comparison ignores case, so "Abc" after "abc" does not reload; LastId is set
                // before the request, so a failed load is not retried until Id changes.
                if(!LastId.HasValue() || Id.ToLower() != LastId.ToLower()) {
                    LastId = Id;
                    var result = await StateService.Get<T>(Id, Levels, StateService.IsPreview(), true);
                    // Content is replaced only on a non-null result with status 200; otherwise the
                    // previous Content stays shown.
                    if (result != null && result.Response.Status.Code == 200) {
                        Content = result.ContentItem;
                        // Logs a content view for the loaded item's Id; this call is not awaited.
                        var log = DataService.GetAsync(APIRouteService.LogActivityUrl(Outcomes.ContentView, Content.Id), null, 99, false);
                        StateHasChanged();
                    }
                }
            }
        }

        protected async Task Interacted(IInteractive content){
            // The cast throws InvalidCastException if the argument is not a T.
            Content = (T)content;
            StateHasChanged();
            await Task.FromResult((object)null);
        }

        protected void LocationChanged(object sender, LocationChangedEventArgs e) {
            LoadContent();
        }

        protected override async Task OnAfterRenderAsync(bool isFirstRender) {
            await base.OnAfterRenderAsync(isFirstRender);
            if(isFirstRender)
                await LoadContent();
        }

        protected override async Task OnInitializedAsync() {
            await base.OnInitializedAsync();
            NavigationManager.LocationChanged += LocationChanged;
        }

        public void Dispose() {
            // Detaching stops NavigationManager from calling LocationChanged on a disposed
            // component.
            NavigationManager.LocationChanged -= LocationChanged;
        }
    }
}
