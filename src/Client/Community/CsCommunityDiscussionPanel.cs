/*
 * Renders a clickable summary card for one community discussion post, showing its title, author
 * byline, plain-text excerpt, a link to the full discussion, any moderation notice, and
 * like/dislike counts. Community feature and moderation settings are fetched from the state
 * service only after the first render, and a second render is then forced. Because of this, the
 * moderation notice and the like/dislike sections are missing from the first pass and appear once
 * the settings arrive. Clicking anywhere on the card opens the discussion page with a back link
 * labelled from the parent topic.
 */
using Garmerio.API.Models.Community;
using Garmerio.API.Models.Interfaces;
using Garmerio.API.Models.Settings;
using Garmerio.Components.Authentication;
using Garmerio.Components.UI;
using Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Garmerio.Services;
using Garmerio.Shared.Services;
using System.Threading.Tasks;
using System.Web;

namespace Garmerio.Components.Client.Community
{
    public class CsCommunityDiscussionPanel : ComponentBase
    {
        #region Services

        [Inject] protected NavigationManager NavigationManager { get; set; }
        [Inject] protected IStateService StateService { get; set; }
        [Inject] protected IDataService DataService { get; set; }
        [Inject] protected IAPIRouteService APIRouteService { get; set; }
        [Inject] protected IClientRouteService ClientRouteService { get; set; }
        [Inject] protected IClientRoutes ClientRoutes { get; set; }
        [Inject] protected IJSRuntime JS { get; set; }
        #endregion

        #region Parameters

        /// <summary>
        /// The post being summarised; when it is null the component renders nothing at all.
        /// </summary>
        [Parameter] public Post Content { get; set; }
        /// <summary>
        /// Regenerated on every parameter pass in SetParametersAsync and written to the outer div's
        /// id attribute.
        /// </summary>
        [Parameter] public string JsId { get; set; }
        #endregion

        #region Values
        /// <summary>
        /// Both settings stay null until the first render completes, and every section that reads
        /// them checks for null first.
        /// </summary>
        protected CommunityFeatureSettings FeatureSettings;
        protected CommunityModerationSettings ModerationSettings;

        /// <summary>
        /// Used only to build the back-link label: a Topic supplies its Title, and anything else,
        /// including null, gives "Private Discussions".
        /// </summary>
        [Parameter] public IDiscussable Parent { get; set; }

        #endregion

        #region Methods
        private void Navigate(string url)
        {
            // Passing false for forceLoad keeps navigation inside the client-side router instead
            // of reloading the page.
            NavigationManager.NavigateTo(url, false);
        }

        private Task OpenDiscussion()
        {
            Topic topic = Parent as Topic;
            // Goes to the same URL as the "View Discussion" anchor, but through the state service
            // so the destination page gets a labelled back link.
            return StateService.NavigateWithBackLink(ClientRoutes.CommunityDiscussionPageUrl(Content.Id), topic != null ? topic.Title : "Private Discussions");
        }

        #endregion

        #region Events
        public override async Task SetParametersAsync(ParameterView parameters)
        {
            // A fresh id is assigned before the base call. If the parent passes JsId explicitly,
            // the base call applies that value afterwards and it wins.
            this.JsId = Strings.GuidToId(System.Guid.NewGuid());
            await base.SetParametersAsync(parameters);
        }
        #endregion

        #region Render
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);
            // Settings are loaded once, on first render only. Later renders reuse the stored
            // values.
            if (firstRender)
            {
                this.FeatureSettings = await this.StateService.GetSetting<CommunityFeatureSettings>();
                this.ModerationSettings = await this.StateService.GetSetting<CommunityModerationSettings>();
                // Assigning fields inside OnAfterRenderAsync does not schedule a render on its
                // own. Without this call the settings-dependent sections would stay hidden until
                // something else re-rendered the component.
                this.StateHasChanged();
            }
            return;
        }
        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();
            return;
        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            return;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (this.Content == null)
            {
                return;
            }

            // Sequence numbers are fixed literals so the diffing algorithm can match frames across
            // renders, including those inside the conditional branches below.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "cs-community-discussion-panel", true);
            builder.AddAttribute(2, "id", this.JsId);
            builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenDiscussion));
            // Posts that are deleted or still awaiting approval get the "deleted" class, so both
            // states share one style.
            builder.AddAttribute(4, "class", this.Content.Deleted || this.Content.AwaitingApproval ? "deleted" : "");

            builder.OpenComponent<CsGenericPanel>(5);
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(panel =>
            {
                panel.OpenComponent<CsHeading>(7);
                panel.AddAttribute(8, "ShowBottomMargin", true);
                panel.AddAttribute(9, "HeadingTag", "h3");
                panel.AddAttribute(10, "HeadingText", this.Content.Name);
                panel.CloseComponent();

                panel.OpenElement(11, "div");
                panel.AddAttribute(12, "class", "byline");
                panel.OpenComponent<CsGrid>(13);
                panel.AddAttribute(14, "Cols", "1.5rem auto");
                panel.AddAttribute(15, "ColGap", "0.5rem");
                panel.AddAttribute(16, "VerticalAlignItems", "center");
                panel.AddAttribute(17, "ChildContent", (RenderFragment)(grid =>
                {
                    grid.OpenComponent<CsGridItem>(18);
                    grid.AddAttribute(19, "ChildContent", (RenderFragment)(item =>
                    {
                        // The avatar cell is left empty when no member entity is attached, which
                        // keeps the 1.5rem grid column in place.
                        if (this.Content.Member.Entity != null)
                        {
                            item.OpenComponent<CsAvatar>(20);
                            item.AddAttribute(21, "User", this.Content.Member.Entity);
                            item.AddAttribute(22, "Size", "1.5rem");
                            item.AddAttribute(23, "TabpSize", "1.5rem");
                            item.AddAttribute(24, "TablSize", "1.5rem");
                            item.CloseComponent();
                        }
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<CsGridItem>(25);
                    grid.AddAttribute(26, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenElement(27, "span");
                        item.AddAttribute(28, "class", "byline");
                        // The name is HTML-encoded because the byline is emitted as raw markup
                        // below. The nobr wrapper keeps "on" and the date together on one line.
                        string byline = this.Content.Member.Entity != null
                            ? "by <strong>" + HttpUtility.HtmlEncode(this.Content.Member.Entity.FullName) + "</strong> <nobr>on "
                            : "<nobr>";
                        // DateCreated must have a value, since .Value throws on a null nullable.
                        // It is converted to local time and formatted as abbreviated weekday,
                        // two-digit day, abbreviated month, four-digit year, then 12-hour time
                        // with AM/PM.
                        item.AddContent(29, (MarkupString)(byline + this.Content.DateCreated.Value.ToLocalTime().ToString("ddd-dd-MMM-yyyy @ h:mm tt") + "</nobr>"));
                        item.CloseElement();
                    }));
                    grid.CloseComponent();
                }));
                panel.CloseComponent();
                panel.CloseElement();

                panel.OpenElement(30, "div");
                panel.AddAttribute(31, "class", "description");
                // Markup is stripped and the result is added as ordinary content, so Blazor
                // encodes whatever text remains instead of interpreting it.
                panel.AddContent(32, Strings.StripHtml(this.Content.Content, false, false, false));
                panel.CloseElement();

                panel.OpenComponent<CsGrid>(33);
                panel.AddAttribute(34, "Cols", "auto auto max-content max-content");
                panel.AddAttribute(35, "ColGap", "1rem");
                panel.AddAttribute(36, "ChildContent", (RenderFragment)(grid =>
                {
                    grid.OpenComponent<CsGridItem>(37);
                    grid.AddAttribute(38, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenElement(39, "a");
                        // A plain anchor to the discussion page. It sits inside the clickable div,
                        // whose handler navigates to the same URL.
                        item.AddAttribute(40, "href", this.ClientRoutes.CommunityDiscussionPageUrl(this.Content.Id));
                        item.AddMarkupContent(41, "<i class=\"fal fa-arrow-circle-right\"></i>View Discussion");
                        item.CloseElement();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<CsGridItem>(42);
                    grid.AddAttribute(43, "TabpAlignItems", "flex-center");
                    grid.AddAttribute(44, "ChildContent", (RenderFragment)(item =>
                    {
                        // Only one notice is shown, chosen by precedence. Awaiting approval beats
                        // everything; a deletion caused by reaching the dislike threshold beats a
                        // generic removal. Each message comes from moderation settings and is
                        // inserted as raw markup.
                        if (this.ModerationSettings != null && (this.Content.Deleted || this.Content.AwaitingApproval))
                        {
                            if (this.Content.AwaitingApproval)
                            {
                                item.AddContent(45, (MarkupString)this.ModerationSettings.AwaitingApprovalMessage);
                            }
                            else if (this.Content.Deleted && this.Content.DislikeThresholdReached)
                            {
                                item.AddContent(46, (MarkupString)this.ModerationSettings.DislikeThresholdMessage);
                            }
                            else if (this.Content.Deleted)
                            {
                                item.AddContent(47, (MarkupString)this.ModerationSettings.RemovedMessage);
                            }
                        }
                    }));
                    grid.CloseComponent();

                    // The dislike cell is nested inside this check, so dislikes appear only when
                    // likes are allowed too. With AllowLikes false, neither count is rendered.
                    if (this.FeatureSettings != null && this.FeatureSettings.AllowLikes)
                    {
                        grid.OpenComponent<CsGridItem>(48);
                        grid.AddAttribute(49, "CssClass", "discussion-likes");
                        grid.AddAttribute(50, "TabpAlignItems", "end");
                        grid.AddAttribute(51, "ChildContent", (RenderFragment)(item =>
                        {
                            item.OpenComponent<CsCommunityLikes>(52);
                            // Passes the stored like total for display. The same component shows
                            // dislikes when its Dislike parameter is set, as in the next cell.
                            item.AddAttribute(53, "Count", this.Content.Likes);
                            item.CloseComponent();
                        }));
                        grid.CloseComponent();

                        if (this.FeatureSettings.AllowDislikes)
                        {
                            grid.OpenComponent<CsGridItem>(54);
                            grid.AddAttribute(55, "CssClass", "discussion-dislikes");
                            grid.AddAttribute(56, "TabpAlignItems", "end");
                            grid.AddAttribute(57, "ChildContent", (RenderFragment)(item =>
                            {
                                item.OpenComponent<CsCommunityLikes>(58);
                                item.AddAttribute(59, "Dislike", true);
                                item.AddAttribute(60, "Count", this.Content.Dislikes);
                                item.CloseComponent();
                            }));
                            grid.CloseComponent();
                        }
                    }
                }));
                panel.CloseComponent();
            }));
            // Closes the generic panel that wraps all the content built in the nested fragments
            // above.
            builder.CloseComponent();

            // Closes the outer clickable div opened at the start of the render tree.
            builder.CloseElement();
        }
        #endregion
    }
}
