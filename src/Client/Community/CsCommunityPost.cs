using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Garmerio.API.Models.Community;
using Garmerio.API.Models.Interfaces;
using Garmerio.Components.Client.General;
using Garmerio.Components.UI;
using Halide;

namespace Garmerio.Components.Client.Community
{
    /// <summary>
    /// One post of a discussion thread: its author, date and text, its likes, a link to its replies and a
    /// reply box. A deleted post, or a post under a deleted one, shows no reply box.
    /// </summary>
    public class CsCommunityPost : ComponentBase
    {
        [Parameter]
        public Post Content { get; set; }

        /// <summary>What the post replies to: the discussion's root or another post.</summary>
        [Parameter]
        public IDiscussable Parent { get; set; }

        [Parameter]
        public bool ParentDeleted { get; set; }

        /// <summary>The post leads the thread (shown in full, first).</summary>
        [Parameter]
        public bool PrimaryPost { get; set; }

        /// <summary>The post heads the thread on narrow screens.</summary>
        [Parameter]
        public bool MobilePrimary { get; set; }

        /// <summary>How deep in the thread the post sits, and how deep its replies would.</summary>
        [Parameter]
        public int Level { get; set; }

        [Parameter]
        public int ReplyLevel { get; set; }

        [Parameter]
        public bool IsLast { get; set; }

        [Parameter]
        public EventCallback<Post> ViewReplies { get; set; }

        [Parameter]
        public EventCallback<Post> ReplyPosted { get; set; }

        protected bool Replying { get; set; }

        protected async Task PostedReply(Post reply)
        {
            Replying = false;
            Content.NumDirectPosts++;
            Content.NumTotalPosts++;
            await ReplyPosted.InvokeAsync(reply);
        }

        protected void Interacted(IInteractive content)
        {
            Content = (Post)content;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Content == null)
                return;

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "cs-community-post", true);
            builder.AddAttribute(2, "id", Content.Id.Value.GuidToId());
            builder.AddAttribute(3, "class", (PrimaryPost ? "primary" : "reply") + (MobilePrimary ? " mobile-primary" : "") + (IsLast ? " last" : "") + (Content.Deleted ? " deleted" : ""));
            builder.AddAttribute(4, "style", $"--level: {Level}; --reply-level: {ReplyLevel}");

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "byline");
            builder.OpenElement(7, "strong");
            builder.AddContent(8, Content.Member.Entity?.FullName);
            builder.CloseElement();
            builder.AddContent(9, " on ");
            builder.AddContent(10, Content.DateCreated?.ToLocalTime().ToString("ddd-dd-MMM-yyyy"));
            builder.CloseElement();

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "post");
            builder.AddContent(13, Content.Deleted ? (MarkupString)"<p><em>This post was removed.</em></p>" : (MarkupString)(Content.Content ?? string.Empty));
            builder.CloseElement();

            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "actions");
            if (!Content.Deleted)
            {
                builder.OpenComponent<CsLikeDislike>(16);
                builder.AddAttribute(17, "Content", (IInteractive)Content);
                builder.AddAttribute(18, "Interacted", EventCallback.Factory.Create<IInteractive>(this, Interacted));
                builder.CloseComponent();
            }
            if (Content.NumDirectPosts > 0)
            {
                builder.OpenElement(19, "a");
                builder.AddAttribute(20, "class", "view-replies");
                builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewReplies.InvokeAsync(Content)));
                builder.AddContent(22, Content.NumDirectPosts + (Content.NumDirectPosts == 1 ? " reply" : " replies"));
                builder.CloseElement();
            }
            if (!Content.Deleted && !ParentDeleted)
            {
                builder.OpenElement(23, "a");
                builder.AddAttribute(24, "class", "reply-link");
                builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Replying = !Replying));
                builder.AddContent(26, Replying ? "Cancel" : "Reply");
                builder.CloseElement();
            }
            builder.CloseElement();

            if (Replying && !Content.Deleted && !ParentDeleted)
            {
                builder.OpenComponent<CsCommunityReply>(27);
                builder.AddAttribute(28, "Content", (IDiscussable)Content);
                builder.AddAttribute(29, "Title", "Reply");
                builder.AddAttribute(30, "ButtonText", "Submit Reply");
                builder.AddAttribute(31, "ReplyPosted", EventCallback.Factory.Create<Post>(this, PostedReply));
                builder.CloseComponent();
            }

            builder.CloseElement();
        }
    }
}
