/*
 * Renders the header panel for a discussable content item: a title area that depends on the
 * runtime type of Content, a button that navigates to the create-discussion page for that item,
 * and a row of three metrics. While Content is null, the panel shows a loading indicator instead.
 * The component keeps no state of its own besides JsId; everything shown is read from Content on
 * each render, so it updates only when the parent re-renders it with changed data.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Halide;
using Garmerio.Routes;
using Garmerio.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Garmerio.Core.Models;
using Garmerio.API.Models;
using Garmerio.API.Models.Interfaces;
using Garmerio.Shared.Services;
using Garmerio.API.Models.Types;
using Garmerio.API.Models.User;
using Garmerio.API.Models.Community;
using Garmerio.API.Models.Response;
using Garmerio.API.Models.Configs;
using Garmerio.Components.FormInput;
using Garmerio.Components.Modal;
using Garmerio.Extensions;

namespace Garmerio.Components.Client.Community
{
    public class CsCommunityTopicHeader:ComponentBase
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
        /// <summary>
        /// If the caller does not set this, SetParametersAsync replaces it with a new generated id
        /// on every parameter pass, so the div's id can change between renders.
        /// </summary>
        [Parameter]
        public string JsId { get; set; }
        /// <summary>
        /// Can be a Topic, a user (UserBase) or another item. BuildRenderTree casts any other type
        /// to DataEntity.
        /// </summary>
        [Parameter]
        public IDiscussable Content { get; set; }
        /// <summary>
        /// Passes false for forceLoad, so navigation stays inside the client app and does not
        /// reload the page.
        /// </summary>
        void Navigate(string url)
        {
            NavigationManager.NavigateTo(url, false);
        }
        /// <summary>
        /// Generates the id before base applies the parameters, so an explicit JsId still takes
        /// precedence.
        /// </summary>
        public override async Task SetParametersAsync(ParameterView parameters)
        {
            JsId = $"{Strings.GuidToId(Guid.NewGuid())}";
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
        /// <summary>
        /// The sequence numbers are hard-coded so Blazor can compare render frames. They must stay
        /// unique and stable whenever elements are added or moved.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "cs-community-topic-header", true);
            builder.AddAttribute(2, "id", JsId);
            builder.OpenComponent<Components.UI.CsGenericPanel>(4);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(panel =>
            {
                // Content arriving later, such as after an async load in the parent, switches the
                // panel from the loading indicator to the header on the next render.
                if (Content is not null)
                {
                    panel.OpenComponent<Components.UI.CsGrid>(8);
                    panel.AddAttribute(9, "TabpCols", "auto max-content");
                    panel.AddAttribute(10, "RowGap", "1.5rem");
                    panel.AddAttribute(11, "ColGap", "1.5rem");
                    panel.AddAttribute(12, "TabpVerticalAlignItems", "start");
                    panel.AddAttribute(13, "ChildContent", (RenderFragment)(headerGrid =>
                    {
                        headerGrid.OpenComponent<Components.UI.CsGridItem>(15);
                        headerGrid.AddAttribute(16, "ChildContent", (RenderFragment)(titleItem =>
                        {
                            // Topics show their own title and description. Users get a fixed
                            // heading for private discussions. Any other content shows its name.
                            if (Content is Topic topic)
                            {
                                titleItem.OpenComponent<Components.UI.CsHeading>(19);
                                titleItem.AddAttribute(20, "HeadingTag", "h1");
                                titleItem.AddAttribute(21, "HeadingText", topic.Title);
                                titleItem.CloseComponent();
                                titleItem.OpenElement(23, "p");
                                // The description is rendered as raw HTML through MarkupString
                                // rather than escaped text, so any tags it holds become live
                                // markup.
                                titleItem.AddContent(24, (MarkupString)topic.Description);
                                titleItem.CloseElement();
                            }
                            else if (Content is UserBase)
                            {
                                titleItem.OpenComponent<Components.UI.CsHeading>(27);
                                titleItem.AddAttribute(28, "HeadingTag", "h1");
                                titleItem.AddAttribute(29, "HeadingText", "Your Private Discussions");
                                titleItem.CloseComponent();
                            }
                            else
                            {
                                titleItem.OpenComponent<Components.UI.CsHeading>(32);
                                titleItem.AddAttribute(33, "HeadingTag", "h1");
                                // The direct cast throws InvalidCastException if Content is
                                // neither a Topic, a UserBase nor a DataEntity.
                                titleItem.AddAttribute(34, "HeadingText", ((DataEntity)Content).GetName());
                                titleItem.CloseComponent();
                            }
                            // This appears for every content type. The target URL is built from
                            // Content.Id when the button is clicked, not when it is rendered.
                            titleItem.OpenElement(37, "button");
                            titleItem.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                                () => Navigate(ClientRoutes.CommunityCreateDiscussionsUrl(Content.Id))));
                            titleItem.AddMarkupContent(39, "<i class=\"far fa-comment\"></i> Create a Discussion");
                            titleItem.CloseElement();
                        }));
                        headerGrid.CloseComponent();

                        headerGrid.OpenComponent<Components.UI.CsGridItem>(42);
                        headerGrid.AddAttribute(43, "ChildContent", (RenderFragment)(metricsItem =>
                        {
                            // Three equal columns by default. The Tabp and Tabl variants swap in
                            // fixed widths of 8rem and 10rem per column.
                            metricsItem.OpenComponent<Components.UI.CsGrid>(45);
                            metricsItem.AddAttribute(46, "Cols", "1fr 1fr 1fr");
                            metricsItem.AddAttribute(47, "ColGap", "1rem");
                            metricsItem.AddAttribute(48, "RowGap", "1rem");
                            metricsItem.AddAttribute(49, "TabpCols", "repeat(3, 8rem)");
                            metricsItem.AddAttribute(50, "TablCols", "repeat(3, 10rem)");
                            metricsItem.AddAttribute(51, "CollapseWhitespace", true);
                            metricsItem.AddAttribute(52, "ChildContent", (RenderFragment)(metricsGrid =>
                            {
                                metricsGrid.OpenComponent<Components.UI.CsGridItem>(54);
                                metricsGrid.AddAttribute(55, "ChildContent", (RenderFragment)(discussionsItem =>
                                {
                                    discussionsItem.OpenComponent<Components.UI.CsMetric>(57);
                                    discussionsItem.AddAttribute(58, "Label", "Discussions");
                                    // Discussions shows the direct post count, while Posts below
                                    // shows the total. For example, 3 discussions with 5 replies
                                    // each would show 3 and 18 if the total counts every post.
                                    discussionsItem.AddAttribute(59, "Value", (object)Content.NumDirectPosts);
                                    discussionsItem.AddAttribute(60, "BackgroundColorName", "secondary");
                                    discussionsItem.CloseComponent();
                                }));
                                metricsGrid.CloseComponent();

                                metricsGrid.OpenComponent<Components.UI.CsGridItem>(63);
                                metricsGrid.AddAttribute(64, "ChildContent", (RenderFragment)(postsItem =>
                                {
                                    postsItem.OpenComponent<Components.UI.CsMetric>(66);
                                    postsItem.AddAttribute(67, "Label", "Posts");
                                    postsItem.AddAttribute(68, "Value", (object)Content.NumTotalPosts);
                                    postsItem.AddAttribute(69, "BackgroundColorName", "secondary");
                                    postsItem.CloseComponent();
                                }));
                                metricsGrid.CloseComponent();

                                metricsGrid.OpenComponent<Components.UI.CsGridItem>(72);
                                metricsGrid.AddAttribute(73, "ChildContent", (RenderFragment)(membersItem =>
                                {
                                    membersItem.OpenComponent<Components.UI.CsMetric>(75);
                                    membersItem.AddAttribute(76, "Label", "Members");
                                    // A null Members list shows 0 rather than failing. The count
                                    // is of the Guid array, which reply handling keeps free of
                                    // duplicate authors.
                                    membersItem.AddAttribute(77, "Value", (object)(Content.Members is not null ? Content.Members.Count() : 0));
                                    membersItem.AddAttribute(78, "BackgroundColorName", "secondary");
                                    membersItem.CloseComponent();
                                }));
                                metricsGrid.CloseComponent();
                            }));
                            metricsItem.CloseComponent();
                        }));
                        headerGrid.CloseComponent();
                    }));
                    panel.CloseComponent();
                }
                else
                {
                    // Shown inside the same panel and wrapper div, so the layout and id stay the
                    // same when the content appears.
                    panel.OpenComponent<Components.UI.CsLoading>(85);
                    panel.CloseComponent();
                }
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }
    }
}
