/*
 * Renders one community topic as a clickable card. While Content is null it shows a CsLoading
 * indicator. Otherwise it shows a CsPhotoPanel holding the topic title, its HTML description and
 * its discussion and post counts. Clicking anywhere on the card calls NavigationManager with the
 * topic page URL that ClientRoutes builds from the topic Id. The markup is written straight into
 * RenderTreeBuilder, and nested RenderFragment lambdas supply the child content of the photo
 * panel, the grid and each grid item. A new element id is generated every time parameters are set,
 * unless the parent passes JsId.
 */
using Garmerio.API.Models;
using Garmerio.API.Models.Community;
using Garmerio.API.Rest;
using Garmerio.Components.UI;
using Garmerio.Core.Models;
using Garmerio.Services;
using Garmerio.Shared.Services;
using Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Garmerio.Components.Client.Community
{
    public class CsCommunityTopicPanel : ComponentBase
    {
        [Inject] protected NavigationManager NavigationManager { get; set; }
        [Inject] protected IStateService StateService { get; set; }
        [Inject] protected IDataService DataService { get; set; }
        [Inject] protected IAPIRouteService APIRouteService { get; set; }
        [Inject] protected IClientRouteService ClientRouteService { get; set; }
        [Inject] protected IClientRoutes ClientRoutes { get; set; }
        [Inject] protected IJSRuntime JS { get; set; }
        /// <summary>
        /// Id of the card's root div. A value from the parent is kept only if the parent passes it
        /// on every render, because SetParametersAsync replaces it first.
        /// </summary>
        [Parameter] public string JsId { get; set; }
        /// <summary>
        /// The topic to display. Null is a normal state here and renders the loading indicator
        /// instead of the card.
        /// </summary>
        [Parameter] public Topic Content { get; set; } = null;

        private void Navigate(string url) { NavigationManager.NavigateTo(url); }

        #region --- LIFECYCLE ---

        public override async Task SetParametersAsync(ParameterView parameters)
        {
            // The generated id is assigned before base runs, because base copies the incoming
            // parameters onto the properties. A JsId from the parent therefore wins. Without one,
            // the id changes on each parameter update, for example on every parent re-render.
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

        #endregion

        #region --- RENDERING ---

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The loading branch uses sequence numbers 53 to 55, which are separate from the
            // card's 0 to 52. This lets the renderer's diff tell the two branches apart when
            // Content goes from null to set. Sequence numbers must stay fixed and unique when
            // editing.
            if (Content == null)
            {
                builder.AddContent(53, "    ");
                builder.OpenComponent<CsLoading>(54);
                builder.CloseComponent();
                builder.AddMarkupContent(55, "\r\n");
                return;
            }

            // Only Thumbnail.Entity is null-checked, so Content.Thumbnail itself must be non-null.
            // For example, an entity Url of "/m/1.jpg" yields "/m/1.jpg?size=small". Without an
            // entity, the placeholder image path is used.
            string photoUrl = Content.Thumbnail.Entity != null
                ? Content.Thumbnail.Entity.Url + "?size=small"
                : "/_asset-cache/images/article-placeholder.png";

            builder.AddContent(0, "    ");
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "cs-community-topic-panel", true);
            builder.AddAttribute(3, "id", JsId);
            // The callback is created with this component as its receiver, so the component
            // re-renders after the click. Content is read inside the lambda when the click
            // happens, so the URL uses the topic set at that moment.
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigate(ClientRoutes.CommunityTopicPageUrl(Content.Id.ToString()))));
            builder.AddMarkupContent(5, "\r\n        ");

            builder.OpenComponent<CsPhotoPanel>(6);
            builder.AddAttribute(7, "PhotoUrl", photoUrl);
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(panel =>
            {
                panel.AddMarkupContent(9, "\r\n            ");
                panel.OpenComponent<CsHeading>(10);
                panel.AddAttribute(11, "ShowBottomMargin", true);
                panel.AddAttribute(12, "HeadingTag", "h2");
                panel.AddAttribute(13, "HeadingText", Content.Title);
                panel.CloseComponent();
                panel.AddMarkupContent(14, "\r\n            ");

                panel.OpenElement(15, "div");
                panel.AddAttribute(16, "class", "topic-excerpt");
                panel.AddMarkupContent(17, "\r\n                ");
                // The cast to MarkupString inserts Description as raw HTML instead of encoding it
                // as text.
                panel.AddContent(18, (MarkupString)Content.Description);
                panel.AddMarkupContent(19, "\r\n            ");
                panel.CloseElement();
                panel.AddMarkupContent(20, "\r\n            ");

                panel.OpenComponent<CsGrid>(21);
                // The grid gets a "1fr 2fr" column template. Its first item holds the fixed "Go to
                // Topic" label and its second item holds the counts.
                panel.AddAttribute(22, "TabpCols", "1fr 2fr");
                panel.AddAttribute(23, "ColGap", "1.5rem");
                panel.AddAttribute(24, "ChildContent", (RenderFragment)(grid =>
                {
                    grid.AddMarkupContent(25, "\r\n                ");
                    grid.OpenComponent<CsGridItem>(26);
                    grid.AddAttribute(27, "HideBelowTabp", "true");
                    grid.AddAttribute(28, "ChildContent", (RenderFragment)(item =>
                    {
                        item.AddMarkupContent(29, "\r\n                    ");
                        item.AddMarkupContent(30, "<div><i class=\"fal fa-arrow-circle-right\"></i>Go to Topic</div>\r\n                ");
                    }));
                    grid.CloseComponent();
                    grid.AddMarkupContent(31, "\r\n                ");

                    grid.OpenComponent<CsGridItem>(32);
                    grid.AddAttribute(33, "TabpAlignItems", "end");
                    grid.AddAttribute(34, "ChildContent", (RenderFragment)(item =>
                    {
                        item.AddMarkupContent(35, "\r\n                    ");
                        item.OpenElement(36, "div");
                        item.AddAttribute(37, "class", "dimmed");
                        item.AddMarkupContent(38, "\r\n                        ");
                        item.AddContent(39, Content.NumDirectPosts);
                        item.AddContent(40, " discussion");
                        // Plural suffix: a count of 1 gives "1 discussion", while 0 or 3 give "0
                        // discussions" or "3 discussions". The same rule is applied to
                        // NumTotalPosts below.
                        item.AddContent(41, Content.NumDirectPosts == 1 ? "" : "s");
                        item.AddMarkupContent(42, "\r\n                        ");
                        item.AddMarkupContent(43, "<span class=\"pipe\">|</span>\r\n                        ");
                        item.AddContent(44, Content.NumTotalPosts);
                        item.AddContent(45, " post");
                        item.AddContent(46, Content.NumTotalPosts == 1 ? "" : "s");
                        item.AddMarkupContent(47, "\r\n                    ");
                        item.CloseElement();
                        item.AddMarkupContent(48, "\r\n                ");
                    }));
                    grid.CloseComponent();
                    grid.AddMarkupContent(49, "\r\n            ");
                }));
                panel.CloseComponent();
                panel.AddMarkupContent(50, "\r\n        ");
            }));
            builder.CloseComponent();

            builder.AddMarkupContent(51, "\r\n    ");
            builder.CloseElement();
            builder.AddMarkupContent(52, "\r\n");
        }

        #endregion
    }
}
