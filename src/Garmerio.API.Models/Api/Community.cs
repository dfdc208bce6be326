// The platform's model types, written from how their callers use them.
using System;
using Garmerio.API.Models.Attributes;
using Garmerio.API.Models.Content;
using Garmerio.API.Models.Interfaces;
using Garmerio.API.Models.User;
using Garmerio.Core.Models;

namespace Garmerio.API.Models.Interfaces
{
    /// <summary>Something discussions can be started on (a topic, an article, a member's private space, a post).</summary>
    public interface IDiscussable
    {
        Guid? Id { get; set; }
        /// <summary>Ids of the members taking part.</summary>
        Guid[] Members { get; set; }
        int NumDirectPosts { get; set; }
        int NumTotalPosts { get; set; }
    }

    /// <summary>Something members can like and dislike.</summary>
    public interface IInteractive
    {
        Guid? Id { get; set; }
        int Likes { get; set; }
        int Dislikes { get; set; }
        /// <summary>The signed-in member's own like or dislike.</summary>
        ContentInteraction Interaction { get; set; }
    }

    /// <summary>A request that an administrator approves into a T, or declines.</summary>
    public interface IApprovable<T> where T : DataEntity
    {
        T Approve();
    }

    /// <summary>Content limited to members of some teams (MemberRoles).</summary>
    public interface IRoleBased
    {
        PointerList<Garmerio.API.Models.User.Role.MemberRole> MemberRoles { get; set; }
    }
}

namespace Garmerio.API.Models.Community
{
    /// <summary>A community topic that holds discussions.</summary>
    [MetaData("Topic", "fal fa-comments")]
    [ListView("Topics", "fal fa-comments")]
    [ListGrid(DefaultSortField = "Title", SearchFields = "Title:2,Description:1")]
    [ListItem]
    public class Topic : EditableContent, IDiscussable
    {
        [ListColumn("Title", 1, Width = "1fr")]
        [TextField("Title", 1, MaxLength = 150)]
        public string Title { get; set; }

        [RichTextField("Description", 2, SimpleMode = true)]
        public string Description { get; set; }

        [ImageField("Thumbnail", 3, RequiredAspectRatio = 1)]
        [SquareThumbnail]
        public PropertyItem<ContentImage> Thumbnail { get; set; } = new PropertyItem<ContentImage>();

        public Guid[] Members { get; set; }
        /// <summary>The posts of its discussion (replies, for a post), each a child record under "Posts".</summary>
        public EntityList<Post> Posts { get; set; } = new EntityList<Post>();
        public int NumDirectPosts { get; set; }
        public int NumTotalPosts { get; set; }
    }

    /// <summary>A discussion or a reply to one.</summary>
    [MetaData("Post", "fal fa-comment")]
    [ListView("Posts", "fal fa-comment")]
    [ListGrid(DefaultSortField = "DateCreated", DefaultSortAsc = false, AllowNew = false, SearchFields = "Name:2,Content:1")]
    public class Post : EditableContent, IDiscussable, IInteractive
    {
        /// <summary>A discussion's title (a reply's is made for it).</summary>
        [TextField("Title", 0, MaxLength = 150, RequiredText = "Give the discussion a title")]
        [Required]
        public override string Name { get => base.Name; set => base.Name = value; }

        [RichTextField("Post", 1, SimpleMode = true, RequiredText = "Write what the discussion is about")]
        [Required]
        public string Content { get; set; }

        public PointerItem<UserBase> Member { get; set; } = new PointerItem<UserBase>();

        /// <summary>Ids of the members taking part.</summary>
        public Guid[] Members { get; set; }
        /// <summary>Ids of the members this post replies to.</summary>
        public Guid[] ReplyingToMembers { get; set; }

        [CheckboxField("Private", 2)]
        public bool IsPrivate { get; set; }

        [ContentPickerField("Members", typeof(Member), SortOrder = 3, ExcludeSelf = true)]
        public PointerList<Member> PrivateMembers { get; set; } = new PointerList<Member>();

        /// <summary>What the discussion hangs off: a topic, an article or a member.</summary>
        public DataEntity RootContent { get; set; }
        /// <summary>What this post replies to: the root content or another post.</summary>
        public DataEntity Parent { get; set; }
        /// <summary>The first post of the discussion this post belongs to.</summary>
        public DataEntity TopContent { get; set; }

        public bool AwaitingApproval { get; set; }
        public bool DislikeThresholdReached { get; set; }

        /// <summary>The posts of its discussion (replies, for a post), each a child record under "Posts".</summary>
        public EntityList<Post> Posts { get; set; } = new EntityList<Post>();
        public int NumDirectPosts { get; set; }
        public int NumTotalPosts { get; set; }
        public int Likes { get; set; }
        public int Dislikes { get; set; }
        public ContentInteraction Interaction { get; set; }
    }
}
