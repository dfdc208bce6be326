/*
 * Renders a panel div with classes built from boolean parameters, an optional CsHeading and the
 * child content. Unless the parent passes JsId, a new element id is generated each time parameters
 * are set. The first render is followed by one forced extra render.
 */
using System;
using System.Threading.Tasks;
using Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Garmerio.Services;

namespace Garmerio.Components.UI
{
	public class CsGenericPanel: ComponentBase
	{
		[Inject] protected NavigationManager NavigationManager { get; set; }
        [Inject] protected IStateService StateService { get; set; } = default!;
        [Inject] protected IDataService DataService { get; set; } = default!;
        [Inject] protected IAPIRouteService APIRouteService { get; set; } = default!;
        [Inject] protected IClientRouteService ClientRouteService { get; set; } = default!;
        [Inject] protected IJSRuntime JS { get; set; }

        [Parameter] public string JsId { get; set; }
        [Parameter] public RenderFragment ChildContent { get; set; } = default!;
        [Parameter] public bool NoPanel { get; set; } = false;
        [Parameter] public string CssClass { get; set; }
        [Parameter] public string Title { get; set; }
        [Parameter] public string IconClass { get; set; }
        [Parameter] public bool FloatOnTablet { get; set; } = false;
        [Parameter] public bool FullWidthMobile { get; set; } = true;

		protected override async Task OnAfterRenderAsync(bool isFirstRender)
        {
	        // StateHasChanged on the first render queues one more render, and the awaited task is
	        // already completed, so it adds no delay.
	        if (isFirstRender)
	        {
		        StateHasChanged();
		        await Task.FromResult(default(object));
	        }
        }
        
	    public override async Task SetParametersAsync(ParameterView parameters)
	    {
		    // This is assigned before base.SetParametersAsync so that a JsId passed by the parent
		    // overwrites it. When none is passed, a fresh id is made on each parameter set, so the
		    // element id changes whenever the parent re-renders this panel.
		    JsId = Strings.GuidToId(Guid.NewGuid());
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


        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "cs-generic-panel", true);
            // Each class is appended with a trailing space and the result is trimmed. For example,
            // CssClass "x", NoPanel true, FloatOnTablet false and FullWidthMobile at its default
            // true give "x cs-no-panel full-width-mobile".
            __builder.AddAttribute(2, "class", ((Strings.HasValue(CssClass)?CssClass + " ":"") + (NoPanel?"cs-no-panel ":"") + (FloatOnTablet?"float-tablet ":"") + (FullWidthMobile?"full-width-mobile ":"")).Trim() );
            __builder.AddAttribute(3, "id", JsId);
            __builder.AddMarkupContent(4, "\r\n");
            // The heading appears only when Title and IconClass both have values; either one alone
            // renders no heading.
            if (Title.HasValue() && IconClass.HasValue())
            {
                __builder.AddContent(5, "    ");
                __builder.OpenComponent<Garmerio.Components.UI.CsHeading>(6);
                __builder.AddAttribute(7, "ShowBottomMargin", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                __builder.AddAttribute(8, "HeadingTag", "h3");
                __builder.AddAttribute(9, "HeadingIcon", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(IconClass));
                __builder.AddAttribute(10, "HeadingText", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Title));
                __builder.CloseComponent();
                __builder.AddMarkupContent(11, "\r\n");
            }
            __builder.AddContent(12, "    ");
            __builder.AddContent(13, ChildContent);
            __builder.AddMarkupContent(14, "\r\n");
            __builder.CloseElement();
        }
    }
}
