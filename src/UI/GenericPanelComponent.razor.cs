/*
 * Renders a titled panel around child content and gives it a freshly generated element id each
 * time parameters arrive, unless the parent supplies JsId.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Fynydd.Halide;
using Garmerio.Services;

namespace Garmerio.Components.UI
{
    public class GenericPanelComponent : ComponentBase
    {
        private readonly Random _rnd = new();

        [Inject] protected NavigationManager NavigationManager { get; set; } = null!;
        [Inject] protected IStateService StateService { get; set; } = null!;
        [Inject] protected IDataService DataService { get; set; } = null!;
        [Inject] protected IAPIRouteService APIRouteService { get; set; } = null!;
        [Inject] protected IClientRouteService ClientRouteService { get; set; } = null!;
        [Inject] protected IJSRuntime JS { get; set; } = null!;

        [Parameter]
        public string? JsId { get; set; }

        [Parameter]
        public RenderFragment? ChildContent { get; set; }

        [Parameter]
        public string? CssClass { get; set; }

        [Parameter]
        public string? Title { get; set; }

        [Parameter]
        public string? IconClass { get; set; } = null!;

        protected override async Task OnAfterRenderAsync(bool isFirstRender)
        {
            // On the first render only, this requests one more render; the awaited task is already
            // complete, so it adds no delay.
            if (isFirstRender)
            {
                StateHasChanged();
                await Task.FromResult<object?>(null);
            }
        }

        public override async Task SetParametersAsync(ParameterView parameters)
        {
            // Set before the base call, so a JsId passed by the parent overwrites this generated
            // one; otherwise every parameter set produces a new id.
            JsId = Guid.NewGuid().GuidToId();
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
            // e.g. CssClass wide gives "panel generic-panel wide"; an unset CssClass leaves just
            // the two base classes.
            var panelClass = "panel generic-panel" + (CssClass.HasValue() ? " " + CssClass : "");

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", panelClass);
            builder.AddAttribute(2, "id", JsId);

            builder.OpenElement(3, "h3");
            builder.OpenElement(4, "i");
            // IconClass goes straight onto an empty i element placed before the title text.
            builder.AddAttribute(5, "class", IconClass);
            builder.CloseElement();
            // Title is wrapped in MarkupString, so any HTML in it is rendered as markup rather
            // than escaped; a null title renders nothing.
            builder.AddContent(6, new MarkupString(Title ?? ""));
            builder.CloseElement();

            builder.AddMarkupContent(7, "\r\n    ");
            // The child content follows the heading inside the same panel div.
            builder.AddContent(8, ChildContent);

            builder.CloseElement();
        }
    }
}
