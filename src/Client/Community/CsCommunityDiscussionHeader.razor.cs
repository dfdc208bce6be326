/*
 * Code-behind for the header shown above a single Post in a discussion, holding injected services,
 * the Post as Content and an element id; its only behaviour is plain navigation and generating
 * that id.
 */
using Garmerio.API.Models.Community;
using Garmerio.API.Models.Interfaces;
using Garmerio.Components.Backoffice.Editor;
using Garmerio.Services;
using Garmerio.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Threading.Tasks;
using static Halide.Strings;

namespace Garmerio.Components.Client.Community
{
    public partial class CsCommunityDiscussionHeader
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
        protected IClientRoutes ClientRoutes { get; set; }

        [Inject]
        protected IJSRuntime JS { get; set; }



        [Parameter]
        public Post Content { get; set; }

        [Parameter]
        public string JsId { get; set; }

        protected void Navigate(string url)
        {
            // NavigationManager resolves a relative url against the app's base address.
            NavigationManager.NavigateTo(url);
        }

        public override async Task SetParametersAsync(ParameterView parameters)
        {
            // Generated before base assigns parameters, so a JsId given by the parent replaces it;
            // without one, each parameter update gives the header a new id.
            JsId = GuidToId(Guid.NewGuid());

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
