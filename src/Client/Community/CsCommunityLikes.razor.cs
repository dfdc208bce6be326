/*
 * Shows a like or dislike counter: a span classed likes or dislikes holding a heart or
 * broken-heart icon and the Count formatted with digit grouping. The only value it changes itself
 * is JsId, which gets a new GUID-derived value on each parameter set unless the parent passes one.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Garmerio.Shared.Services;
using Garmerio.Services;
using Halide;
using Microsoft.JSInterop;
using Garmerio.API.Models.Community;

namespace Garmerio.Components.Client.Community
{
    public class CsCommunityLikes : ComponentBase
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
        protected IJSRuntime JS { get; set; }

        [Parameter]
        public int Count { get; set; } = 0;

        [Parameter]
        public bool Dislike { get; set; } = false;

        [Parameter]
        public string JsId { get; set; } = null;

        void Navigate(string url)
        {
            NavigationManager.NavigateTo(url);
        }

        public override async Task SetParametersAsync(ParameterView parameters)
        {
            // Set before the base call, so a JsId passed by the parent overrides it; otherwise the
            // id changes on every parameter set.
            JsId = Strings.GuidToId(System.Guid.NewGuid());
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

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "cs-community-likes", true);
            builder.AddAttribute(2, "id", JsId);
            // Dislike selects both this class and the icon name below, so the two always agree.
            builder.AddAttribute(3, "class", Dislike ? "dislikes" : "likes");
            builder.AddMarkupContent(4, "\r\n    ");
            builder.OpenElement(5, "i");
            builder.AddAttribute(6, "class", "fas fa-" + (Dislike ? "heart-broken" : "heart"));
            builder.CloseElement();
            builder.OpenElement(7, "span");
            builder.AddAttribute(8, "class", "count");
            // The format groups thousands and keeps at least one digit: 1234 gives 1,234 under a
            // culture that groups with commas, 0 gives 0, and -5 gives -5.
            builder.AddContent(9, Count.ToString("#,##0"));
            builder.CloseElement();
            builder.AddMarkupContent(10, "\r\n");
            builder.CloseElement();
        }
    }
}
