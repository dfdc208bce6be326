/*
 * Renders a sidebar of the current user's private group discussions. It shows a heading whose two
 * links lead to the user's community topic page and to the create-discussion page, then a fixed
 * caption. Once a current user exists, it adds a CsContentList of up to five private posts, newest
 * first. Each post row is a link to its discussion page followed by avatars of its private
 * members. Rendering is staged: every parameter set resets renderLoading to 0, the next
 * after-render passes queue a re-render and then ensure authentication, and a final re-render
 * after sign-in lets the user-dependent list appear.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Garmerio.Shared.Services;
using Garmerio.Services;
using Halide;
using Microsoft.JSInterop;
using Garmerio.API.Models.Community;
using Garmerio.API.Models.User;
using Garmerio.Core.Models;
using Garmerio.Components.Authentication;
using Garmerio.Components.Backoffice.Editor;

namespace Garmerio.Components.Client.Community
{
    public class CsCommunityGroupDiscussionsSidebar : ComponentBase
    {
        /// <summary>
        /// Render stage: 0 after each parameter set, 1 once the extra render has been queued, 2
        /// once the authentication check has started; at stage 2 OnAfterRenderAsync does nothing.
        /// </summary>
        private int renderLoading;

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
        public string JsId { get; set; } = null;

        [Parameter]
        public string Title { get; set; } = "Group Discussions";

        void Navigate(string url)
        {
            NavigationManager.NavigateTo(url);
        }

        protected override async Task OnAfterRenderAsync(bool isFirstRender)
        {
            // Stages 0 and 1 run on any render, so a reset to 0 by a later parameter set starts
            // them again.
            if (renderLoading == 0 || renderLoading == 1)
            {
                if (renderLoading == 0)
                {
                    // Queues one more render, so the next after-render pass finds stage 1 and
                    // starts the authentication step.
                    StateHasChanged();
                    renderLoading = 1;
                }
                else if (renderLoading == 1)
                {
                    // Moving to 2 before the await means after-render passes that arrive while
                    // authentication is pending skip this branch and do not call
                    // EnsureUserAuthenticated again.
                    renderLoading = 2;

                    await StateService.EnsureUserAuthenticated(false);
                    if (StateService.IsAuthenticated)
                    {
                        // Re-renders after a successful check so the parts of BuildRenderTree that
                        // depend on the current user are rebuilt.
                        StateHasChanged();
                    }
                }
            }
        }

        public override async Task SetParametersAsync(ParameterView parameters)
        {
            // The fresh id is set before the base call, so it survives only when the parent passes
            // no JsId; a supplied JsId is assigned by the base call and replaces it. Without one,
            // the element id changes on every parameter set.
            JsId = Strings.GuidToId(System.Guid.NewGuid());
            // Restarts the staged after-render sequence for each new set of parameters.
            renderLoading = 0;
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
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "cs-community-group-discussions-sidebar", true);
            builder.AddAttribute(2, "id", JsId);
            builder.AddMarkupContent(3, "\r\n\r\n    ");

            builder.OpenElement(4, "h2");
            builder.AddMarkupContent(5, "\r\n        ");
            builder.OpenElement(6, "a");
            // Both heading links do nothing while CurrentUser is null; otherwise they build their
            // target URL from the user's Id.
            builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                () => { if (StateService.CurrentUser is not null) NavigationManager.NavigateTo(ClientRoutes.CommunityTopicPageUrl(StateService.CurrentUser.Id)); }));
            // Title is cast to MarkupString, so it is inserted as raw HTML rather than as escaped
            // text.
            builder.AddContent(8, (MarkupString)Title);
            builder.CloseElement();
            builder.AddMarkupContent(9, "\r\n        ");
            builder.OpenElement(10, "a");
            builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                () => { if (StateService.CurrentUser is not null) NavigationManager.NavigateTo(ClientRoutes.CommunityCreateDiscussionsUrl(StateService.CurrentUser.Id)); }));
            builder.AddMarkupContent(12, "<i class=\"fal fa-plus-circle\"></i>");
            builder.CloseElement();
            builder.AddMarkupContent(13, "\r\n    ");
            builder.CloseElement();

            builder.AddMarkupContent(14, "\r\n    ");
            builder.AddMarkupContent(15, "<p>Private discussions for small groups</p>\r\n    <hr>\r\n\r\n");

            // Without a current user only the heading and caption render; the list is added on a
            // later render once a user is set.
            if (StateService.CurrentUser is not null)
            {
                builder.AddContent(16, "        ");
                builder.OpenComponent<CsContentList>(17);
                builder.AddAttribute(18, "ListType", typeof(Post));
                builder.AddAttribute(19, "Levels", 1);
                // Fixed query: the private filter, five items per page and in total, sorted by
                // DateCreated with SortAsc false so the newest come first, cached, and not driven
                // by the URL query string.
                builder.AddAttribute(20, "QueryParams", new Dictionary<string, string> { { "filter", "private" } });
                builder.AddAttribute(21, "UseCache", true);
                builder.AddAttribute(22, "UseQueryString", false);
                builder.AddAttribute(23, "ShowHeader", false);
                builder.AddAttribute(24, "PageSize", (int?)5);
                builder.AddAttribute(25, "Take", (int?)5);
                builder.AddAttribute(26, "AllowAdd", false);
                builder.AddAttribute(27, "SortField", "DateCreated");
                builder.AddAttribute(28, "SortAsc", false);
                // CsContentList invokes this template with itself; it reads list.Content and needs
                // every item to be a Post, as the typed foreach casts each one.
                builder.AddAttribute(29, "ListTemplate", (RenderFragment<CsContentList>)(list => listBuilder =>
                {
                    listBuilder.AddMarkupContent(30, "\r\n");

                    foreach (Post post in list.Content)
                    {
                        // Sequence numbers 31 to 51 repeat on every loop pass; they mark source
                        // positions for render diffing, not item indices.
                        listBuilder.AddContent(31, "                    ");
                        listBuilder.OpenElement(32, "p");
                        listBuilder.AddMarkupContent(33, "\r\n                        ");
                        listBuilder.OpenElement(34, "a");
                        // Each foreach iteration has its own post variable, so every handler opens
                        // its own post's discussion page, passing the text Community Dashboard to
                        // NavigateWithBackLink.
                        listBuilder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                            () => StateService.NavigateWithBackLink(ClientRoutes.CommunityDiscussionPageUrl(post.Id), "Community Dashboard")));
                        listBuilder.OpenElement(36, "strong");
                        listBuilder.AddContent(37, post.Name);
                        listBuilder.CloseElement();
                        listBuilder.CloseElement();
                        listBuilder.AddMarkupContent(38, "\r\n                        ");
                        listBuilder.OpenElement(39, "span");
                        listBuilder.AddAttribute(40, "class", "members");
                        listBuilder.AddMarkupContent(41, "\r\n");

                        // One avatar per private member, each at 1.5rem in every size setting; an
                        // empty PrivateMembers leaves the members span with no avatars.
                        foreach (Member member in post.PrivateMembers)
                        {
                            listBuilder.AddContent(42, "                                ");
                            listBuilder.OpenComponent<CsAvatar>(43);
                            listBuilder.AddAttribute(44, "User", (UserBase)member);
                            listBuilder.AddAttribute(45, "Size", "1.5rem");
                            listBuilder.AddAttribute(46, "TabpSize", "1.5rem");
                            listBuilder.AddAttribute(47, "TablSize", "1.5rem");
                            listBuilder.CloseComponent();
                            listBuilder.AddMarkupContent(48, "\r\n");
                        }

                        listBuilder.AddContent(49, "                        ");
                        listBuilder.CloseElement();
                        listBuilder.AddMarkupContent(50, "\r\n                    ");
                        listBuilder.CloseElement();
                        listBuilder.AddMarkupContent(51, "\r\n");
                    }

                    listBuilder.AddContent(52, "            ");
                }));
                builder.CloseComponent();
                builder.AddMarkupContent(53, "\r\n");
            }

            builder.AddMarkupContent(54, "\r\n");
            builder.CloseElement();
        }
    }
}
