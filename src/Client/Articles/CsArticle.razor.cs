/*
 * Blazor code-behind that loads an Article by Id through the state service after the first render
 * and reloads it on every navigation location change. The handler is attached in
 * OnInitializedAsync and detached in Dispose.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.JSInterop;

using Garmerio.Services;
using Garmerio.API.Models.Content;

namespace Garmerio.Components.Client.Articles
{
    public partial class CsArticle : ComponentBase, IDisposable
    {
        [Inject]
        protected NavigationManager NavigationManager { get; set; }

        [Inject]
        protected ICachingService CachingService { get; set; }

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
        public string Id { get; set; }

        protected Article Content { get; set; }

        protected async Task LoadContent()
        {
            GetResult<Article> result = await StateService.Get<Article>(Id);
            // Only a 200 status replaces Content; any other code keeps the previous article.
            if (result.Response.Status.Code == 200)
            {
                Content = result.ContentItem;

                // Loading runs after rendering, so a re-render must be requested here.
                StateHasChanged();
            }
        }

        private void LocationChanged(object sender, LocationChangedEventArgs e)
        {
            // The task is not awaited, so the handler returns before loading finishes.
            LoadContent();
        }

        protected override async Task OnAfterRenderAsync(bool isFirstRender)
        {
            await base.OnAfterRenderAsync(isFirstRender);

            // Loading only on the first render stops the re-render from StateHasChanged from
            // looping back into another load.
            if (isFirstRender)
            {
                await LoadContent();
            }
        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();

            NavigationManager.LocationChanged += LocationChanged;
        }

        public void Dispose()
        {
            NavigationManager.LocationChanged -= LocationChanged;
        }
    }
}
