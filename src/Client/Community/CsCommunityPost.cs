/*
 * Draws one post and, by rendering itself again, its reply tree. BuildRenderTree lays out a panel
 * of byline, body and an optional reply box. It then adds one child CsCommunityPost per reply,
 * with Level raised and ReplyLevel lowered by one, so nesting stops once ReplyLevel reaches zero.
 * ViewReplies and ReplyPosted are handed down unchanged, so every nested post raises the callbacks
 * the topmost one was given. Replying is state held by each instance: the reply link toggles it
 * and ReplyPostedEvent clears it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Garmerio.API.Models.Community;
using Garmerio.API.Models.Interfaces;
using Garmerio.API.Models.Settings;
using Garmerio.Components.Authentication;
using Garmerio.Components.Client.General;
using Garmerio.Components.UI;
using Garmerio.Services;
using Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Garmerio.Components.Client.Community
{
    /// <summary>
    /// One post of a discussion thread: its author and date, its text (or the moderation notice in its place), its
    /// likes, a reply box, and its replies nested ReplyLevel levels deep; deeper replies are opened through
    /// ViewReplies.
    /// </summary>
    public class CsCommunityPost : ComponentBase
    {
        #region Services

        /// <summary>
        /// Supplies both settings objects, fetched once in OnAfterRenderAsync.
        /// </summary>
        [Inject] protected IStateService StateService { get; set; }
        #endregion

        #region Parameters

        /// <summary>
        /// Null renders nothing. ReplyPostedEvent bumps its reply counters in place, so the object
        /// the parent holds sees the new counts too.
        /// </summary>
        [Parameter] public Post Content { get; set; }
        /// <summary>
        /// Rendered as the root element's id. Unless the parent passes one, SetParametersAsync
        /// generates a fresh value on every call, so the id changes whenever new parameters arrive.
        /// </summary>
        [Parameter] public string JsId { get; set; }

        /// <summary>What the post replies to: the discussion's root or another post.</summary>
        [Parameter] public IDiscussable Parent { get; set; }

        /// <summary>A removed parent takes no more replies, so neither do its posts.</summary>
        [Parameter] public bool ParentDeleted { get; set; }

        /// <summary>The post leads the thread; its replies are the thread itself, so it shows none.</summary>
        [Parameter] public bool PrimaryPost { get; set; }

        /// <summary>The post heads the thread on narrow screens (the post whose replies are shown).</summary>
        [Parameter] public bool MobilePrimary { get; set; }

        /// <summary>How deep in the shown thread the post sits.</summary>
        [Parameter] public int Level { get; set; }

        /// <summary>How many levels of replies are shown under the post.</summary>
        [Parameter] public int ReplyLevel { get; set; }

        /// <summary>
        /// Adds the "last" class; the parent's reply loop sets it for the final reply only.
        /// </summary>
        [Parameter] public bool IsLast { get; set; }

        /// <summary>Opens the post's replies as the thread.</summary>
        [Parameter] public EventCallback<Post> ViewReplies { get; set; }

        /// <summary>
        /// Raised by ReplyPostedEvent with the new reply, after this post's counters are updated.
        /// Nested posts are given this same callback, so one handler hears replies posted at any
        /// depth.
        /// </summary>
        [Parameter] public EventCallback<Post> ReplyPosted { get; set; }
        #endregion

        #region Values

        /// <summary>
        /// Null until loaded after the first render; every reader checks for null, so like buttons
        /// and counts are skipped until then.
        /// </summary>
        protected CommunityFeatureSettings FeatureSettings;
        /// <summary>
        /// Null until loaded; while null, a removed post shows an empty body and a pending post
        /// shows no notice.
        /// </summary>
        protected CommunityModerationSettings ModerationSettings;
        /// <summary>
        /// Shows the inline reply box; the reply link flips it and ReplyPostedEvent clears it.
        /// </summary>
        protected bool Replying;
        #endregion

        #region Methods

        /// <summary>
        /// Closes the box and raises both counters before forwarding the reply, so a handler that
        /// re-renders already sees them; e.g. NumDirectPosts 2 becomes 3, and the view link reads
        /// View 3 Replies.
        /// </summary>
        protected async Task ReplyPostedEvent(Post reply)
        {
            Replying = false;
            Content.NumDirectPosts++;
            Content.NumTotalPosts++;
            await ReplyPosted.InvokeAsync(reply);
        }

        /// <summary>
        /// Called by CsLikeDislike; re-renders so the like and dislike counts read from Content are
        /// drawn again.
        /// </summary>
        protected void Interacted(IInteractive content)
        {
            StateHasChanged();
        }
        #endregion

        #region Events

        public override async Task SetParametersAsync(ParameterView parameters)
        {
            // A JsId passed by the parent wins, as the base call assigns parameters after this line.
            JsId = Strings.GuidToId(Guid.NewGuid());
            await base.SetParametersAsync(parameters);
        }

        /// <summary>
        /// Settings load after the first render, so that render shows no likes and no moderation notice.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);
            // Only the first render fetches; StateHasChanged then forces a second render that uses
            // the settings, and later renders reuse them.
            if (firstRender)
            {
                FeatureSettings = await StateService.GetSetting<CommunityFeatureSettings>();
                ModerationSettings = await StateService.GetSetting<CommunityModerationSettings>();
                StateHasChanged();
            }
        }
        #endregion

        #region Render

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Without a post nothing is emitted, not even the wrapper or the replies.
            if (Content == null)
            {
                return;
            }

            // A removed or pending post gets no like buttons, no reply link and no reply box.
            bool open = !Content.Deleted && !Content.AwaitingApproval;
            // Materialized once so the count and the indexing used by the loop below agree; a null
            // Posts list means no replies.
            var replies = Content.Posts?.ToList();
            // Example: with ReplyLevel 2, children get 1 and grandchildren 0, so the grandchildren
            // nest nothing and offer the View Replies link instead. A primary post never nests
            // replies.
            bool showReplies = !PrimaryPost && ReplyLevel > 0 && replies != null && replies.Count > 0;

            // Sequence numbers are fixed literals so the renderer's diff matches the same node
            // across renders; a new node needs an unused literal, not a renumbering of the others.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "cs-community-post", true);
            builder.AddAttribute(2, "id", JsId);
            // Example: a non-primary last reply awaiting approval gets the classes reply last
            // pending.
            builder.AddAttribute(3, "class", ((PrimaryPost ? "primary" : "reply") + (MobilePrimary ? " mobile-primary" : "") + (IsLast ? " last" : "") + (Content.AwaitingApproval ? " pending" : "") + (Content.Deleted ? " deleted" : "")));
            builder.AddAttribute(4, "style", "--level: " + Level);

            builder.OpenComponent<CsGenericPanel>(5);
            builder.AddAttribute(6, "CssClass", "panel");
            builder.AddAttribute(7, "FullWidthMobile", false);
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(panel =>
            {
                panel.OpenComponent<CsGrid>(9);
                panel.AddAttribute(10, "Cols", "1fr");
                panel.AddAttribute(11, "RowGap", "1rem");
                panel.AddAttribute(12, "ChildContent", (RenderFragment)(grid =>
                {
                    grid.OpenComponent<CsGridItem>(13);
                    grid.AddAttribute(14, "ChildContent", (RenderFragment)RenderByline);
                    grid.CloseComponent();

                    grid.OpenComponent<CsGridItem>(15);
                    grid.AddAttribute(16, "ChildContent", (RenderFragment)(item => RenderBody(item, open, showReplies)));
                    grid.CloseComponent();

                    // The box also needs the post to be open and its parent not removed, so it
                    // disappears if either changes while Replying stays true.
                    if (Replying && open && !ParentDeleted)
                    {
                        grid.OpenComponent<CsGridItem>(17);
                        grid.AddAttribute(18, "ChildContent", (RenderFragment)(item =>
                        {
                            item.OpenComponent<CsCommunityReply>(19);
                            item.AddAttribute(20, "Content", (IDiscussable)Content);
                            // Falls back to "this post" when the author's entity is not loaded.
                            item.AddAttribute(21, "Title", "Reply to " + (Content.Member.Entity != null ? Content.Member.Entity.FullName : "this post"));
                            item.AddAttribute(22, "ButtonText", "Reply");
                            item.AddAttribute(23, "ReplyPosted", EventCallback.Factory.Create<Post>(this, ReplyPostedEvent));
                            item.CloseComponent();
                        }));
                        grid.CloseComponent();
                    }
                }));
                panel.CloseComponent();
            }));
            builder.CloseComponent();

            if (showReplies)
            {
                builder.OpenElement(24, "div");
                builder.AddAttribute(25, "class", "replies");
                for (int r = 0; r < replies.Count; r++)
                {
                    builder.OpenComponent<CsCommunityPost>(26);
                    // Keying by Id keeps each child instance, with its Replying state and JsId,
                    // tied to the same post when replies are added or reordered; unkeyed children
                    // would be reused by position.
                    builder.SetKey(replies[r].Id);
                    builder.AddAttribute(27, "Content", replies[r]);
                    builder.AddAttribute(28, "Parent", (IDiscussable)Content);
                    // Only this post's own Deleted flag is passed, so a removed post blocks
                    // replies one level down; this post's ParentDeleted is not carried further.
                    builder.AddAttribute(29, "ParentDeleted", Content.Deleted);
                    builder.AddAttribute(30, "Level", Level + 1);
                    // Counts down to zero, where nesting stops.
                    builder.AddAttribute(31, "ReplyLevel", ReplyLevel - 1);
                    // With three replies, only index 2 is marked last.
                    builder.AddAttribute(32, "IsLast", r == replies.Count - 1);
                    // Both callbacks are forwarded unchanged, so the whole tree shares one set of
                    // handlers.
                    builder.AddAttribute(33, "ViewReplies", ViewReplies);
                    builder.AddAttribute(34, "ReplyPosted", ReplyPosted);
                    builder.CloseComponent();
                }
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        private void RenderByline(RenderTreeBuilder builder)
        {
            // Without the author's entity the byline is empty: no avatar, name or date.
            if (Content.Member.Entity == null)
            {
                return;
            }

            builder.OpenComponent<CsGrid>(0);
            builder.AddAttribute(1, "Cols", "3.5rem auto");
            builder.AddAttribute(2, "ColGap", "0.5rem");
            builder.AddAttribute(3, "VerticalAlignItems", "center");
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<CsGridItem>(5);
                grid.AddAttribute(6, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<CsAvatar>(7);
                    item.AddAttribute(8, "User", Content.Member.Entity);
                    item.AddAttribute(9, "Size", "3.5rem");
                    item.AddAttribute(10, "TabpSize", "3.5rem");
                    item.AddAttribute(11, "TablSize", "3.5rem");
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<CsGridItem>(12);
                grid.AddAttribute(13, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenElement(14, "strong");
                    item.AddContent(15, Content.Member.Entity.FullName);
                    item.CloseElement();
                    if (Content.DateCreated.HasValue)
                    {
                        item.AddMarkupContent(16, "<br>");
                        item.OpenElement(17, "small");
                        // The stored time is converted to local time, then shown as day name, day,
                        // month abbreviation, year and 12-hour time with AM or PM. Without a date,
                        // only the name appears.
                        item.AddContent(18, "on " + Content.DateCreated.Value.ToLocalTime().ToString("ddd-dd-MMM-yyyy @ h:mm tt"));
                        item.CloseElement();
                    }
                }));
                grid.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void RenderBody(RenderTreeBuilder builder, bool open, bool showReplies)
        {
            // A removed post shows the notice in place of its text; a post awaiting approval shows its text (only
            // its author and administrators are sent it) with the notice below.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "post");
            if (Content.Deleted)
            {
                if (ModerationSettings != null)
                {
                    // DislikeThresholdReached picks which notice replaces the text; both are
                    // inserted as raw HTML.
                    builder.AddContent(2, (MarkupString)(Content.DislikeThresholdReached ? ModerationSettings.DislikeThresholdMessage : ModerationSettings.RemovedMessage));
                }
            }
            else
            {
                // The post text is inserted as raw HTML; null text gives an empty body.
                builder.AddContent(3, (MarkupString)(Content.Content ?? string.Empty));
            }
            builder.CloseElement();

            if (Content.AwaitingApproval && ModerationSettings != null)
            {
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "moderation");
                builder.AddContent(6, (MarkupString)ModerationSettings.AwaitingApprovalMessage);
                builder.CloseElement();
            }

            // The action links take the remaining width. The like and dislike counts each take
            // their content's width, and those cells are only added when likes are allowed.
            builder.OpenComponent<CsGrid>(7);
            builder.AddAttribute(8, "Cols", "auto max-content max-content");
            builder.AddAttribute(9, "ColGap", "1.5rem");
            builder.AddAttribute(10, "RowGap", "1rem");
            builder.AddAttribute(11, "CssClass", "charms");
            builder.AddAttribute(12, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<CsGridItem>(13);
                grid.AddAttribute(14, "ChildContent", (RenderFragment)(item =>
                {
                    // LikeOnly hides the dislike control when dislikes are off.
                    if (open && FeatureSettings != null && FeatureSettings.AllowLikes)
                    {
                        item.OpenComponent<CsLikeDislike>(15);
                        item.AddAttribute(16, "Content", (IInteractive)Content);
                        item.AddAttribute(17, "LikeOnly", !FeatureSettings.AllowDislikes);
                        item.AddAttribute(18, "Interacted", EventCallback.Factory.Create<IInteractive>(this, Interacted));
                        item.CloseComponent();
                    }
                    // A primary post never shows the reply link, so its reply box cannot be opened
                    // here.
                    if (open && !ParentDeleted && !PrimaryPost)
                    {
                        item.OpenElement(19, "a");
                        item.AddAttribute(20, "class", "reply-link");
                        // Flips Replying; the EventCallback re-renders this component afterwards,
                        // so the label switches to Cancel Reply and the box appears.
                        item.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Replying = !Replying));
                        item.AddMarkupContent(22, Replying ? "<i class=\"fal fa-times-circle\"></i>Cancel Reply" : "<i class=\"fal fa-reply\"></i>Reply");
                        item.CloseElement();
                    }
                    // Replies not shown here are opened as the thread.
                    if (!PrimaryPost && !showReplies && Content.NumDirectPosts > 0 && ViewReplies.HasDelegate)
                    {
                        item.OpenElement(23, "a");
                        item.AddAttribute(24, "class", "view-replies");
                        item.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewReplies.InvokeAsync(Content)));
                        // Example: NumDirectPosts 1 reads View 1 Reply, and 4 reads View 4
                        // Replies.
                        item.AddMarkupContent(26, "<i class=\"fal fa-comments\"></i>View " + Content.NumDirectPosts + (Content.NumDirectPosts == 1 ? " Reply" : " Replies"));
                        item.CloseElement();
                    }
                }));
                grid.CloseComponent();

                // The counts appear even on removed or pending posts; only AllowLikes gates them,
                // while the buttons also need the post to be open.
                if (FeatureSettings != null && FeatureSettings.AllowLikes)
                {
                    grid.OpenComponent<CsGridItem>(27);
                    grid.AddAttribute(28, "CssClass", "post-likes");
                    grid.AddAttribute(29, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<CsCommunityLikes>(30);
                        item.AddAttribute(31, "Count", Content.Likes);
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    // The dislike count needs both flags on.
                    if (FeatureSettings.AllowDislikes)
                    {
                        grid.OpenComponent<CsGridItem>(32);
                        grid.AddAttribute(33, "CssClass", "post-dislikes");
                        grid.AddAttribute(34, "ChildContent", (RenderFragment)(item =>
                        {
                            item.OpenComponent<CsCommunityLikes>(35);
                            item.AddAttribute(36, "Dislike", true);
                            item.AddAttribute(37, "Count", Content.Dislikes);
                            item.CloseComponent();
                        }));
                        grid.CloseComponent();
                    }
                }
            }));
            builder.CloseComponent();
        }
        #endregion
    }
}
