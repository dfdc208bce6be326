/*
 * Renders a community topics sidebar. It has a heading that links to the topics page, a
 * CsContentList configured for Topic items with four items requested, and a "See All Topics" link.
 * CsContentList supplies the items and passes itself to the ListTemplate lambda. That lambda loops
 * over the list's Content and renders each topic's title as a click-to-navigate link, followed by
 * its HTML description. As in the topic panel, JsId gets a new generated value on each parameter
 * set unless the parent supplies one.
 */
using Garmerio.API.Models;
using Garmerio.API.Models.Community;
using Garmerio.API.Rest;
using Garmerio.Components.Backoffice.Editor;
using Garmerio.Components.UI;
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
    public class CsCommunityTopicsSidebar : ComponentBase
    {
        [Inject] protected NavigationManager NavigationManager { get; set; }
        [Inject] protected IStateService StateService { get; set; }
        [Inject] protected IDataService DataService { get; set; }
        [Inject] protected IAPIRouteService APIRouteService { get; set; }
        [Inject] protected IClientRouteService ClientRouteService { get; set; }
        [Inject] protected IClientRoutes ClientRoutes { get; set; }
        [Inject] protected IJSRuntime JS { get; set; }
        /// <summary>
        /// The title is rendered through MarkupString inside the heading link, so any HTML in the
        /// value is inserted unencoded.
        /// </summary>
        [Parameter] public string Title { get; set; } = "Public Topics";
        [Parameter] public string JsId { get; set; }

        private void Navigate(string url) { NavigationManager.NavigateTo(url); }

        #region --- LIFECYCLE ---

        public override async Task SetParametersAsync(ParameterView parameters)
        {
            // The id is set before base copies the parameters, so a JsId passed by the parent
            // overrides it. Without one, the id changes on every parameter update.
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
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "cs-community-topics-sidebar", true);
            builder.AddAttribute(2, "id", JsId);
            builder.AddMarkupContent(3, "\r\n\r\n    ");

            builder.OpenElement(4, "h2");
            builder.OpenElement(5, "a");
            // The heading and the "See All Topics" link navigate through a plain href, while each
            // topic entry navigates through an onclick handler.
            builder.AddAttribute(6, "href", ClientRoutes.CommunityTopicsUrl());
            builder.AddContent(7, (MarkupString)Title);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(8, "\r\n    <hr>\r\n\r\n    ");

            builder.OpenComponent<CsGrid>(9);
            builder.AddAttribute(10, "RowGap", "1.5rem");
            builder.AddAttribute(11, "ChildContent", (RenderFragment)(grid =>
            {
                grid.AddMarkupContent(12, "\r\n        ");
                grid.OpenComponent<CsGridItem>(13);
                grid.AddAttribute(14, "ChildContent", (RenderFragment)(item =>
                {
                    item.AddMarkupContent(15, "\r\n            ");
                    item.OpenComponent<CsContentList>(16);
                    // The list is configured for Topic items with the header, the add button and
                    // query-string use switched off. Four items are requested through both
                    // PageSize and Take, passed as boxed int? values.
                    item.AddAttribute(17, "ListType", typeof(Topic));
                    item.AddAttribute(18, "UseQueryString", false);
                    item.AddAttribute(19, "ShowHeader", false);
                    item.AddAttribute(20, "PageSize", (int?)4);
                    item.AddAttribute(21, "Take", (int?)4);
                    item.AddAttribute(22, "AllowAdd", false);
                    // The template receives the CsContentList instance itself and renders from its
                    // Content property.
                    item.AddAttribute(23, "ListTemplate", (RenderFragment<CsContentList>)(list => listBuilder =>
                    {
                        listBuilder.AddMarkupContent(24, "\r\n");

                        // The explicit Topic loop variable casts each item, so an item of any
                        // other type throws InvalidCastException. When the list is empty, only the
                        // surrounding whitespace renders.
                        foreach (Topic topic in list.Content)
                        {
                            // Sequence numbers 25 to 41 repeat on every iteration and no key is
                            // set, so the diff matches topic entries by their position in the
                            // list.
                            listBuilder.AddContent(25, "                        ");
                            listBuilder.OpenElement(26, "p");
                            listBuilder.AddMarkupContent(27, "\r\n                            ");
                            listBuilder.OpenElement(28, "a");
                            // A C# foreach gives each iteration its own topic variable, so every
                            // handler navigates to its own topic's page. The anchor has no href
                            // and works only through this handler.
                            listBuilder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigationManager.NavigateTo(ClientRoutes.CommunityTopicPageUrl(topic.Id.ToString()))));
                            listBuilder.AddMarkupContent(30, "\r\n                                ");
                            listBuilder.OpenElement(31, "strong");
                            listBuilder.AddContent(32, topic.Title);
                            listBuilder.CloseElement();
                            listBuilder.AddMarkupContent(33, "\r\n                            ");
                            listBuilder.CloseElement();
                            listBuilder.AddMarkupContent(34, "\r\n                            ");
                            listBuilder.OpenElement(35, "div");
                            listBuilder.AddAttribute(36, "class", "topic-excerpt");
                            listBuilder.AddMarkupContent(37, "\r\n                                ");
                            // The description is inserted as raw HTML rather than encoded text,
                            // the same as in the topic panel.
                            listBuilder.AddContent(38, (MarkupString)topic.Description);
                            listBuilder.AddMarkupContent(39, "\r\n                            ");
                            listBuilder.CloseElement();
                            listBuilder.AddMarkupContent(40, "\r\n                        ");
                            listBuilder.CloseElement();
                            listBuilder.AddMarkupContent(41, "\r\n");
                        }

                        listBuilder.AddContent(42, "                ");
                    }));
                    item.CloseComponent();
                    item.AddMarkupContent(43, "\r\n        ");
                }));
                grid.CloseComponent();
                grid.AddMarkupContent(44, "\r\n        ");

                // The second grid item holds the fixed "See All Topics" link, separated from the
                // list by the grid's 1.5rem row gap.
                grid.OpenComponent<CsGridItem>(45);
                grid.AddAttribute(46, "ChildContent", (RenderFragment)(item =>
                {
                    item.AddMarkupContent(47, "\r\n            ");
                    item.OpenElement(48, "p");
                    item.AddMarkupContent(49, "\r\n                ");
                    item.OpenElement(50, "a");
                    item.AddAttribute(51, "href", ClientRoutes.CommunityTopicsUrl());
                    item.AddAttribute(52, "class", "see-all");
                    item.AddMarkupContent(53, "<i class=\"fal fa-arrow-circle-right\"></i>See All Topics");
                    item.CloseElement();
                    item.AddMarkupContent(54, "\r\n            ");
                    item.CloseElement();
                    item.AddMarkupContent(55, "\r\n        ");
                }));
                grid.CloseComponent();
                grid.AddMarkupContent(56, "\r\n    ");
            }));
            builder.CloseComponent();

            builder.AddMarkupContent(57, "\r\n");
            builder.CloseElement();
        }

        #endregion
    }
}
