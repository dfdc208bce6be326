/*
 * Shows a titled panel of the five most recent public community posts, each as a clickable
 * preview. BuildRenderTree configures a CsContentList to load Post entities newest first and hands
 * the item rendering to RenderPostList. RenderPostList wraps each post in a click target that
 * calls OpenPost. RenderPost lays out an avatar column, and RenderPostDetails writes the body and
 * a "Posted … by … in …" line whose wording depends on the post's root and top content.
 * OnAfterRenderAsync uses the renderLoading counter to request up to two extra renders, checking
 * authentication on the second.
 */
using Garmerio.API.Models.Community;
using Garmerio.API.Models.Content;
using Garmerio.API.Models.User;
using Garmerio.Components.Authentication;
using Garmerio.Components.Backoffice.Editor;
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
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web;

namespace Garmerio.Components.Client.Community
{
    public class CsCommunityTrending : ComponentBase
    {
        # region "Objects"

        // Required injected objects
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
        /// <summary>
        /// Builds the article and discussion page URLs that OpenPost navigates to.
        /// </summary>
        [Inject]
        protected IClientRoutes ClientRoutes { get; set; }
        [Inject]
        protected IJSRuntime JS { get; set; }

        // Common parameters
        [Parameter]
        public string JsId { get; set; }
        [Parameter]
        public string Title { get; set; } = "What People Are Talking About";

        // Date format used for the "Posted" line
        private const DateFormats PostedDateFormat = (DateFormats)18;

        # endregion

        # region "Methods"

        // Support methods
        private void Navigate(string url)
        {
            NavigationManager.NavigateTo(url, false);
        }

        // Opens the discussion that a post belongs to
        private Task OpenPost(Post post, string discussionAnchor)
        {
            string url;

            // Article discussions live on the article page itself, so the "#discussion" anchor is
            // appended. Every other root goes to a discussion page keyed by the thread's top post,
            // which is the post's own Id when its top content is the root. For example, a reply
            // whose TopContent is post 42 opens the page for 42.
            if (post.RootContent is Article)
                url = ClientRoutes.ArticlePageUrl(post.RootContent.Id.Value) + discussionAnchor;
            else
                url = ClientRoutes.CommunityDiscussionPageUrl(post.TopContent.Id == post.RootContent.Id ? post.Id : post.TopContent.Id);

            // Navigation goes through StateService with the "Community Dashboard" label, and its
            // task is returned so the click callback awaits it.
            return StateService.NavigateWithBackLink(url, "Community Dashboard");
        }

        # endregion

        # region "Rendering"

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "cs-community-trending", true);
            builder.AddAttribute(2, "id", JsId);
            builder.OpenComponent<CsGrid>(4);
            builder.AddAttribute(5, "RowGap", "2rem");
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<CsGridItem>(8);
                grid.AddAttribute(9, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<CsHeading>(11);
                    item.AddAttribute(12, "HeadingTag", "h1");
                    item.AddAttribute(13, "HeadingText", Title);
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<CsGridItem>(16);
                grid.AddAttribute(17, "ChildContent", (RenderFragment)(item =>
                {
                    // The list is set to load five public posts ordered by DateCreated descending,
                    // with caching and query-string use turned off and adding disabled.
                    item.OpenComponent<CsContentList>(19);
                    item.AddAttribute(20, "ListType", typeof(Post));
                    item.AddAttribute(21, "AllowAdd", false);
                    item.AddAttribute(22, "ShowHeader", false);
                    item.AddAttribute(23, "Levels", 1);
                    item.AddAttribute(24, "Take", (int?)5);
                    item.AddAttribute(25, "PageSize", (int?)5);
                    item.AddAttribute(26, "QueryParams", new Dictionary<string, string>() { { "filter", "public" } });
                    item.AddAttribute(27, "SortField", "DateCreated");
                    item.AddAttribute(28, "SortAsc", false);
                    item.AddAttribute(29, "UseCache", false);
                    item.AddAttribute(30, "UseQueryString", false);
                    // The list passes itself to this template, so RenderPostList can read whatever
                    // entities it has loaded.
                    item.AddAttribute(31, "ListTemplate", (RenderFragment<CsContentList>)(list => RenderPostList(list)));
                    item.CloseComponent();
                }));
                grid.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        // Renders the posts loaded by the content list
        private RenderFragment RenderPostList(CsContentList list) => builder =>
        {
            builder.OpenComponent<CsGrid>(33);
            builder.AddAttribute(34, "RowGap", "0.75rem");
            builder.AddAttribute(35, "TabpRowGap", "1.5rem");
            builder.AddAttribute(36, "ChildContent", (RenderFragment)(grid =>
            {
                // Every loaded entity is cast to Post, matching the ListType given to the list.
                foreach (DataEntity entity in list.Content)
                {
                    var post = (Post)entity;
                    // The post and the anchor are declared inside the loop, so each click lambda
                    // captures its own post rather than the last one.
                    var discussionAnchor = "#discussion";

                    grid.OpenComponent<CsGridItem>(39);
                    grid.AddAttribute(40, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenElement(42, "div");
                        // The click handler sits on a plain wrapper div so the whole panel is
                        // clickable. Creating the callback with this as receiver re-renders this
                        // component once OpenPost's task completes.
                        item.AddAttribute(43, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenPost(post, discussionAnchor)));
                        item.OpenComponent<CsGenericPanel>(45);
                        item.AddAttribute(46, "CssClass", "post-preview");
                        item.AddAttribute(47, "ChildContent", RenderPost(post));
                        item.CloseComponent();
                        item.CloseElement();
                    }));
                    grid.CloseComponent();
                }
            }));
            builder.CloseComponent();
        };

        // Renders a single post preview with avatar and details
        private RenderFragment RenderPost(Post post) => builder =>
        {
            builder.OpenComponent<CsGrid>(49);
            // The 2.5rem first column is reserved even when no avatar is drawn, which keeps the
            // post text aligned across previews.
            builder.AddAttribute(50, "Cols", "2.5rem auto");
            builder.AddAttribute(51, "ColGap", "1.5rem");
            builder.AddAttribute(52, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<CsGridItem>(54);
                grid.AddAttribute(55, "ChildContent", (RenderFragment)(item =>
                {
                    // Posts without a member entity get an empty avatar cell, and
                    // RenderPostDetails also omits their "by" clause.
                    if (post.Member.Entity != null)
                    {
                        item.OpenComponent<CsAvatar>(58);
                        item.AddAttribute(59, "User", post.Member.Entity);
                        item.AddAttribute(60, "Size", "3rem");
                        item.AddAttribute(61, "TabpSize", "3rem");
                        item.AddAttribute(62, "TablSize", "3rem");
                        item.CloseComponent();
                    }
                }));
                grid.CloseComponent();

                grid.OpenComponent<CsGridItem>(66);
                grid.AddAttribute(67, "ChildContent", RenderPostDetails(post));
                grid.CloseComponent();
            }));
            builder.CloseComponent();
        };

        // Renders the post body and the metadata line
        private RenderFragment RenderPostDetails(Post post) => builder =>
        {
            // The post body is emitted as raw markup, not as encoded text.
            builder.AddContent(69, (MarkupString)post.Content);
            builder.OpenElement(71, "div");
            builder.AddAttribute(72, "class", "metadata");
            builder.AddMarkupContent(73, "Posted ");
            // DateCreated must have a value. It is converted to local time before formatting with
            // PostedDateFormat.
            builder.AddContent(74, Temporal.DateFormat(post.DateCreated.Value.ToLocalTime(), PostedDateFormat));
            // The author's name is HTML-encoded because it is joined into a MarkupString. Topic
            // and article names below go through AddContent, which encodes them automatically.
            builder.AddContent(75, (MarkupString)(post.Member.Entity != null ? " by <strong>" + HttpUtility.HtmlEncode(post.Member.Entity.FullName) + "</strong>" : ""));

            if (post.RootContent != null)
            {
                // A Topic root gives "in" plus the topic name, an Article root gives "on" plus the
                // article name, and a Member root marks a private discussion. Any other root type
                // adds nothing after the author.
                if (post.RootContent is Topic topic)
                {
                    builder.AddMarkupContent(77, " in ");
                    builder.AddContent(78, topic.Name);

                    // The thread title is encoded by hand because it is joined with the arrow
                    // icon's markup.
                    if (post.TopContent != null && post.TopContent is Post topPost)
                        builder.AddContent(80, (MarkupString)(" <i class=\"fal fa-long-arrow-right\"></i> " + HttpUtility.HtmlEncode(topPost.Name)));
                }
                else if (post.RootContent is Article article)
                {
                    builder.AddMarkupContent(81, " on ");
                    builder.AddContent(82, article.Name);
                }
                else if (post.TopContent != null && post.RootContent is Member)
                {
                    // When the top content is the member root itself, the post starts a private
                    // thread. Otherwise the parent thread's title follows "in".
                    if (post.TopContent.Id == post.RootContent.Id)
                    {
                        builder.AddMarkupContent(84, " as a private discussion");
                    }
                    else if (post.TopContent is Post parentPost)
                    {
                        builder.AddMarkupContent(85, " in ");
                        builder.AddContent(86, parentPost.Name);
                    }
                }
            }

            builder.CloseElement();
        };

        # endregion

        # region "Overrides"

        protected override async Task OnAfterRenderAsync(bool isFirstRender)
        {

            // On first render, but only twice, and trigger an additional StateHasChanged()
            // if it looks like there's a change in auth state: this isn't ideal, but
            // it resolves the issue where in some cases the automatic StateHasChanged()
            // seems to be missed.
            if (isFirstRender && renderLoading == 0 || renderLoading == 1)
            {
                // Because && binds tighter than ||, this block runs on the first render while the
                // counter is 0, or on any render while it is 1. The first pass requests a
                // re-render and moves to 1. That re-render's after-render call moves to 2, checks
                // authentication and renders again only if the user is now authenticated. From 2
                // onward nothing happens.
                if (renderLoading == 0)
                {
                    StateHasChanged();
                    renderLoading = 1;
                }
                else if (renderLoading == 1)
                {
                    // Moving to 2 before the await means a render arriving during the
                    // authentication check cannot enter this branch a second time.
                    renderLoading = 2;

                    // Ensure whether the user is authenticated
                    await StateService.EnsureUserAuthenticated(requireAdministrator: false);

                    // Update the UI, if we happen to authenticate during authentication
                    if (StateService.IsAuthenticated)
                        StateHasChanged();
                }
            }
        }
        /// <summary>
        /// Per-instance counter for the after-render sequence. It is 0 before the first render, 1
        /// after the forced re-render is requested, and 2 once authentication has been checked. It
        /// never goes back.
        /// </summary>
        int renderLoading = 0;

        // Runs before initialization of any kind; prepares some objects.
        public override async Task SetParametersAsync(ParameterView parameters)
        {
            // Setup unique ID for JS
            JsId = Strings.GuidToId(Guid.NewGuid());

            // Continue with base tasks
            await base.SetParametersAsync(parameters);
        }

        // Runs when a parent component provides new parameters.
        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();
        }

        // Runs after initialization of the Blazor component; use this to handle tasks that
        // should only execute when the component is loaded.
        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
        }

        # endregion
    }
}
