/*
 * Renders a clickable panel that shows a photo and arbitrary child markup side by side in a
 * two-cell CsGrid. The root div carries an element id from JsId, an optional class, and a click
 * handler that forwards to the OnClick callback. The first grid cell shows PhotoUrl as a CSS
 * background image and the second wraps ChildContent. Nothing is cached between renders, so each
 * render reads the current parameter values.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Garmerio.Services;
using Garmerio.Core.Models;
using Garmerio.API.Models;
using System;
using System.Threading.Tasks;
using Tewr.Blazor.FileReader;
using Halide;
using static Halide.Storage;
using Microsoft.JSInterop;
using System.Web;

namespace Garmerio.Components.UI
{
    public class CsPhotoPanel : ComponentBase
    {
        /**
         * Injected Service Dependencies.
         */
        [Inject]
        protected NavigationManager NavigationManager { get; set; }
        [Inject]
        protected Garmerio.Services.IStateService StateService { get; set; }
        [Inject]
        protected Garmerio.Services.IDataService DataService { get; set; }
        [Inject]
        protected Garmerio.Services.IAPIRouteService APIRouteService { get; set; }
        [Inject]
        protected Garmerio.Services.IClientRouteService ClientRouteService { get; set; }
        [Inject]
        protected IJSRuntime JS { get; set; }

        /**
         * Parameters.
         */
        [Parameter]
        public string JsId { get; set; }
        [Parameter]
        public RenderFragment ChildContent { get; set; }
        [Parameter]
        public string CssClass { get; set; }
        [Parameter]
        public string PhotoUrl { get; set; }
        [Parameter]
        public string IconClass { get; set; }
        [Parameter]
        public EventCallback OnClick { get; set; }

        /**
         * Overrides.
         */
        public override async Task SetParametersAsync(ParameterView parameters)
        {
            // A fresh id is generated before the base call applies incoming parameters, so a JsId
            // passed by the parent overwrites it; when none is passed, the id is regenerated on
            // every parameter update, not just the first.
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

        /**
         * Markup.
         */
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed literals tied to each source position, as Blazor's
            // render-tree diffing expects; keep them unique and unchanged when editing this tree.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "cs-photo-panel", true);
            // The class value is a leading space plus CssClass when HasValue accepts it, otherwise
            // an empty string.
            builder.AddAttribute(2, "class", CssClass.HasValue() ? " " + CssClass : "");
            builder.AddAttribute(3, "id", JsId);
            // The mouse event arguments are dropped, and any click inside the div, including one
            // on the child content, reaches OnClick.
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClick.InvokeAsync()));

            builder.OpenComponent<CsGrid>(5);
            builder.AddAttribute(6, "TabpCols", "1fr 3fr");
            builder.AddAttribute(7, "TabpColGap", "1.5rem");
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<CsGridItem>(9);
                grid.AddAttribute(10, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenElement(11, "div");
                    item.AddAttribute(12, "cs-photo-panel-photo", true);
                    // The photo is drawn as the background image of an empty div rather than an
                    // img element, so its size comes from styling keyed on the
                    // cs-photo-panel-photo attribute.
                    item.AddAttribute(13, "style", "background-image: url('" + PhotoUrl + "');");
                    item.CloseElement();
                }));
                grid.CloseComponent();

                grid.OpenComponent<CsGridItem>(14);
                grid.AddAttribute(15, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenElement(16, "div");
                    item.AddAttribute(17, "cs-photo-panel-content", true);
                    item.AddContent(18, ChildContent);
                    item.CloseElement();
                }));
                grid.CloseComponent();
            }));
            builder.CloseComponent();

            builder.CloseElement();
        }
    }
}
