// The platform's model types, written from how their callers use them.
using System;
using Garmerio.API.Models.Attributes;
using Garmerio.API.Models.Content;
using Garmerio.API.Models.User;
using Garmerio.API.Models.User.Role;
using Garmerio.Core.Models;
using Garmerio.Core.Models.Attributes;

namespace Garmerio.API.Models.Settings
{
    /// <summary>
    /// Each SettingsObject names a group, a title and a position within the group. For example,
    /// Community has Features at 1 and Moderation at 2, and Notifications has General at 1 and
    /// Email at 2.
    /// </summary>
    [SettingsObject("Authentication", "Okta Sign-In", 1)]
    public class AuthenticationOktaSettings : DataEntity
    {
        [CheckboxField("Use Okta", 1, Description = "Members sign in through Okta; passwords are not kept here")]
        public bool UseOkta { get; set; }

        /// <summary>
        /// OktaDomain is a URL field showing an example placeholder.
        /// </summary>
        [UrlField("Okta Domain", 2, Placeholder = "https://example.okta.com")]
        public string OktaDomain { get; set; }

        /// <summary>
        /// Spellcheck and autocorrect are turned off on the ClientId field.
        /// </summary>
        [TextField("Client Id", 3, Spellcheck = false, Autocorrect = false)]
        public string ClientId { get; set; }
    }

    [SettingsObject("Community", "Features", 1)]
    public class CommunityFeatureSettings : DataEntity
    {
        /// <summary>
        /// Both community switches default to true, so likes and dislikes are allowed until they
        /// are unticked and saved.
        /// </summary>
        [CheckboxField("Allow likes", 1)]
        public bool AllowLikes { get; set; } = true;

        [CheckboxField("Allow dislikes", 2)]
        public bool AllowDislikes { get; set; } = true;
    }

    [SettingsObject("Community", "Moderation", 2)]
    public class CommunityModerationSettings : DataEntity
    {
        /// <summary>
        /// RequireApproval defaults to false. AwaitingApprovalMessage below sits with it, and Post
        /// has an AwaitingApproval flag of the same name.
        /// </summary>
        [CheckboxField("Approve posts before they show", 1)]
        public bool RequireApproval { get; set; }

        /// <summary>
        /// The field accepts whole numbers from 0. With a value of 5, a post with five dislikes is
        /// hidden, and DislikeThresholdMessage holds the text about hidden posts.
        /// </summary>
        [NumericField("Dislike threshold", 2, IntegerOnly = true, MinValue = 0, Description = "Posts with this many dislikes are hidden; 0 for never")]
        public int DislikeThreshold { get; set; }

        [RichTextField("Awaiting approval message", 3, SimpleMode = true)]
        public string AwaitingApprovalMessage { get; set; } = "This post is awaiting approval.";

        [RichTextField("Too many dislikes message", 4, SimpleMode = true)]
        public string DislikeThresholdMessage { get; set; } = "This post has been hidden because of its dislikes.";

        /// <summary>
        /// Each of the three moderation messages starts with default text, so a new settings object
        /// is not blank.
        /// </summary>
        [RichTextField("Removed message", 5, SimpleMode = true)]
        public string RemovedMessage { get; set; } = "This post has been removed.";
    }

    /// <summary>What the platform calls each content type: {Type}Name for one, {Type}ListName for a list.</summary>
    [SettingsObject("Content", "Content Names", 1)]
    public class ContentNameSettings : DataEntity
    {
        /// <summary>
        /// Each content type has a pair of labels, singular then plural. SeparatorLabel opens a
        /// group at Course (Learning), Member (People) and Topic (Community). The sort numbers run
        /// from 1 to 24 without gaps.
        /// </summary>
        [TextField("Course", 1, SeparatorLabel = "Learning")] public string CourseName { get; set; } = "Course";
        [TextField("Courses", 2)] public string CourseListName { get; set; } = "Courses";
        [TextField("Imported Course", 3)] public string ExternalCourseName { get; set; } = "Imported Course";
        [TextField("Imported Courses", 4)] public string ExternalCourseListName { get; set; } = "Imported Courses";
        [TextField("Linked Course", 5)] public string LinkedCourseName { get; set; } = "Linked Course";
        [TextField("Linked Courses", 6)] public string LinkedCourseListName { get; set; } = "Linked Courses";
        [TextField("Lesson", 7)] public string LessonName { get; set; } = "Lesson";
        [TextField("Lessons", 8)] public string LessonListName { get; set; } = "Lessons";
        [TextField("Article", 9)] public string ArticleName { get; set; } = "Article";
        [TextField("Articles", 10)] public string ArticleListName { get; set; } = "Articles";
        [TextField("Collection", 11)] public string CollectionName { get; set; } = "Collection";
        [TextField("Collections", 12)] public string CollectionListName { get; set; } = "Collections";
        [TextField("Member", 13, SeparatorLabel = "People")] public string MemberName { get; set; } = "Member";
        [TextField("Members", 14)] public string MemberListName { get; set; } = "Members";
        /// <summary>
        /// The properties keep the model names (MemberRole, User, UserRole) while the defaults read
        /// Team, Administrator and Administrator Role.
        /// </summary>
        [TextField("Team", 15)] public string MemberRoleName { get; set; } = "Team";
        [TextField("Teams", 16)] public string MemberRoleListName { get; set; } = "Teams";
        [TextField("Administrator", 17)] public string UserName { get; set; } = "Administrator";
        [TextField("Administrators", 18)] public string UserListName { get; set; } = "Administrators";
        [TextField("Administrator Role", 19)] public string UserRoleName { get; set; } = "Administrator Role";
        [TextField("Administrator Roles", 20)] public string UserRoleListName { get; set; } = "Administrator Roles";
        [TextField("Topic", 21, SeparatorLabel = "Community")] public string TopicName { get; set; } = "Topic";
        [TextField("Topics", 22)] public string TopicListName { get; set; } = "Topics";
        [TextField("Post", 23)] public string PostName { get; set; } = "Post";
        [TextField("Posts", 24)] public string PostListName { get; set; } = "Posts";
    }

    [SettingsObject("Notifications", "General", 1)]
    public class NotificationsGeneralSettings : DataEntity
    {
        /// <summary>
        /// EnableNotifications defaults to true. The system sender avatar must be square (aspect
        /// ratio 1).
        /// </summary>
        [CheckboxField("Enable notifications", 1)]
        public bool EnableNotifications { get; set; } = true;

        [TextField("System sender name", 2)]
        public string SystemUserName { get; set; } = "System";

        [ImageField("System sender avatar", 3, RequiredAspectRatio = 1)]
        public PropertyItem<ContentImage> SystemAvatar { get; set; } = new PropertyItem<ContentImage>();
    }

    [SettingsObject("Notifications", "Email", 2)]
    public class NotificationsEmailSettings : DataEntity
    {
        /// <summary>
        /// UseEmail defaults to false while EmailNotifications defaults to true. So email stays off
        /// until UseEmail is ticked, at which point "Email every member" is already on.
        /// </summary>
        [CheckboxField("Send notifications by email", 1)]
        public bool UseEmail { get; set; }

        [CheckboxField("Email every member", 2, Description = "When off, members choose in their profile whether they get email notifications")]
        public bool EmailNotifications { get; set; } = true;

        /// <summary>
        /// FromAddress uses the email input type and, unlike SystemUserName, has no default.
        /// </summary>
        [TextField("Sender address", 3, InputType = "email")]
        public string FromAddress { get; set; }
    }

    [SettingsObject("Learning", "Quizzes", 1)]
    public class LearningQuizSettings : DataEntity
    {
        [CheckboxField("Randomize answer order of new questions", 1)]
        public bool RandomizeAnswers { get; set; }

        /// <summary>
        /// A whole number from 0 to 100, with a default of 80. The reports use fractions from 0 to
        /// 1, so 80 here corresponds to 0.8 there.
        /// </summary>
        [NumericField("Passing grade (%)", 2, IntegerOnly = true, MinValue = 0, MaxValue = 100)]
        public int PassingPercentage { get; set; } = 80;
    }
}

namespace Garmerio.API.Models.Notifications
{
    /// <summary>A message sent to members and administrators.</summary>
    [MetaData("Notification", "fal fa-bell")]
    [ListView("Notifications", "fal fa-bell")]
    [ListGrid(DefaultSortField = "DateCreated", DefaultSortAsc = false, SearchFields = "Title:2,Message:1", ShowVersions = false, ShowDuplicate = false)]
    public class Notification : EditableContent
    {
        /// <summary>
        /// Title and Message accept Member short codes. UserNotification keeps its own Title and
        /// Message fields beside its pointer back here.
        /// </summary>
        [ListColumn("Title", 1, Width = "1fr")]
        [TextField("Title", 1, MaxLength = 150)]
        [ShortCodeSupport(typeof(Member))]
        public string Title { get; set; }

        [RichTextField("Message", 2)]
        [ShortCodeSupport(typeof(Member))]
        public string Message { get; set; }

        /// <summary>
        /// Recipients are picked in four separate lists: members, teams, administrators and
        /// administrator roles. The Recipients separator opens the group at the first list.
        /// </summary>
        [ContentPickerField("Members", typeof(Member), SortOrder = 3, SeparatorLabel = "Recipients")]
        public PointerList<Member> Members { get; set; } = new PointerList<Member>();

        [ContentPickerField("Teams", typeof(MemberRole), SortOrder = 4)]
        public PointerList<MemberRole> MemberRoles { get; set; } = new PointerList<MemberRole>();

        [ContentPickerField("Administrators", typeof(Garmerio.API.Models.User.User), SortOrder = 5)]
        public PointerList<Garmerio.API.Models.User.User> Users { get; set; } = new PointerList<Garmerio.API.Models.User.User>();

        [ContentPickerField("Administrator Roles", typeof(UserRole), SortOrder = 6)]
        public PointerList<UserRole> UserRoles { get; set; } = new PointerList<UserRole>();

        /// <summary>
        /// Author and RelatedItem have no field attribute, unlike the fields above. Both start as
        /// empty pointer objects rather than null.
        /// </summary>
        public PointerItem<UserBase> Author { get; set; } = new PointerItem<UserBase>();

        /// <summary>The content the notification is about, if any.</summary>
        public PointerItem<DataEntity> RelatedItem { get; set; } = new PointerItem<DataEntity>();
    }

    /// <summary>One recipient's copy of a notification.</summary>
    public class UserNotification : DataEntity
    {
        /// <summary>
        /// The copy points back to its Notification. UserId is a bare nullable Guid rather than a
        /// pointer.
        /// </summary>
        public PointerItem<Notification> Notification { get; set; } = new PointerItem<Notification>();
        public Guid? UserId { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public PointerItem<DataEntity> RelatedItem { get; set; } = new PointerItem<DataEntity>();
        /// <summary>
        /// Read defaults to false on a new copy.
        /// </summary>
        public bool Read { get; set; }
    }
}
