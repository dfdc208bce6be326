/*
 * Renders a Tags heading followed by the current article's tags as links, each navigating to the
 * article list filtered by that tag. BuildRenderTree shows the links when Tags has entries and a
 * "No tags" paragraph when it is empty. When Content or Tags is null, only the heading is shown.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Garmerio.Services;
using Garmerio.Shared.Services;
using Garmerio.API.Models.Content;
using Garmerio.API.Models.Interfaces;
using Garmerio.Core.Models;
using Garmerio.Components.UI;
using Halide;

namespace Garmerio.Components.Client.Articles
{
    public class CsArticleTags : ComponentBase
    {

        #region dependencies

        [Inject] protected NavigationManager NavigationManager { get; set; }

        [Inject] protected IStateService StateService { get; set; }

        [Inject] protected IDataService DataService { get; set; }

        [Inject] protected IAPIRouteService APIRouteService { get; set; }

        [Inject] protected IClientRouteService ClientRouteService { get; set; }
        
        [Inject] protected IClientRoutes ClientRoutes { get; set; }

        [Inject] protected IJSRuntime JS { get; set; }

        #endregion


        #region parameters

        [Parameter] public Article Content { get; set; } = null!;
        [Parameter] public string? JsId { get; set; }


        #endregion

        #region methods

        private void Navigate(string url)
        {
            NavigationManager.NavigateTo(url);
        }

        #endregion

        #region lifecycle

        /// <summary>
        /// A new id is set before base.SetParametersAsync copies the supplied parameters, so a JsId
        /// supplied by the parent takes precedence; otherwise the id changes on every parameter
        /// set.
        /// </summary>
        public override async Task SetParametersAsync(ParameterView parameters)
        {
            // generate ID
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

        #endregion

        #region rendering

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "cs-article-tags", true);
            builder.AddAttribute(2, "id", JsId);

            builder.OpenComponent<CsHeading>(3);
            builder.AddAttribute(4, "ShowBottomMargin", true);
            builder.AddAttribute(5, "HeadingTag", "h3");
            builder.AddAttribute(6, "HeadingIcon", "fal fa-tag");
            builder.AddAttribute(7, "HeadingText", "Tags");
            builder.CloseComponent();

            // The heading above is always rendered, even when there is no article or tag list.
            if (Content is not null && Content.Tags is not null)
            {
                if (Content.Tags.Length > 0)
                {
                    builder.OpenElement(8, "div");
                    builder.AddAttribute(9, "class", "tags");

                    // Every tag reuses sequence numbers 10 to 13. Blazor accepts repeated numbers
                    // inside a loop and matches the anchors by their position.
                    foreach (var tag in Content.Tags)
                    {
                        builder.OpenElement(10, "a");
                        // The lambda captures this iteration's tag. The tag is lowercased and
                        // URL-encoded before it is joined, so "Game Dev" adds
                        // "?search=tags:game+dev" to the articles URL built with null arguments.
                        builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                            Navigate(ClientRoutes.ArticlesUrl(null, null) + "?search=tags:" + WebUtility.UrlEncode(tag.ToLower()))));
                        builder.AddAttribute(12, "class", "tag");
                        builder.AddContent(13, tag);
                        builder.CloseElement();
                    }

                    builder.CloseElement();
                }
                else
                {
                    // An empty array gets this message, while a null Tags array renders nothing
                    // under the heading.
                    builder.AddMarkupContent(14, "<p>No tags</p>");
                }
            }

            builder.CloseElement();
        }

        #endregion

    }
}
