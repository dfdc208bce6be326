// The platform's model types, written from how their callers use them.
using System;
using Garmerio.API.Models.Attributes;
using Garmerio.API.Models.Interfaces;
using Garmerio.API.Models.User;
using Garmerio.API.Models.User.Role;
using Garmerio.Core.Models;
using Newtonsoft.Json;

namespace Garmerio.API.Models.Content
{
    /// <summary>Content edited in the back office: its place under a parent, address and publish state.</summary>
    public class EditableContent : Garmerio.Core.Models.Content
    {
        public Guid? ParentId { get; set; }
        public string ParentProperty { get; set; }
        public RelationshipType? ParentRelationship { get; set; }
        public virtual string Slug { get; set; }
        /// <summary>The public address, set by the server.</summary>
        public string Url { get; set; }
        public bool PublishedChangesPending { get; set; }
    }

    /// <summary>Content that lives in a content tree.</summary>
    public class TreeContent : EditableContent
    {
    }

    /// <summary>A page of a page tree.</summary>
    public class PageContent : TreeContent
    {
    }

    /// <summary>A node of a course tree: the course itself or one of its pages.</summary>
    public class CourseContent : TreeContent
    {
        [TreeView]
        public EntityList<Lesson> Children { get; set; } = new EntityList<Lesson>();

        /// <summary>The course this page belongs to.</summary>
        public PointerItem<CourseContent> RootContent { get; set; } = new PointerItem<CourseContent>();
        public PointerItem<CourseContent> NextContent { get; set; } = new PointerItem<CourseContent>();
        public PointerItem<CourseContent> PrevContent { get; set; } = new PointerItem<CourseContent>();
        /// <summary>Whether the signed-in member may open this page.</summary>
        public bool Accessible { get; set; } = true;
        public bool NextContentAccessible { get; set; }
        public int TotalUnits { get; set; }
        public int CompletedUnits { get; set; }
        /// <summary>The signed-in member's progress in the course.</summary>
        public CourseProgress CourseProgress { get; set; }
    }

    /// <summary>A course.</summary>
    [MetaData("Course", "fal fa-graduation-cap", IconColor = "primary")]
    [ListView("Courses", "fal fa-graduation-cap")]
    [ListGrid(DefaultSortField = "Name", SearchFields = "Name:3,Excerpt:2,Description:1")]
    [ListItem]
    [TreeRoot("courses/{name}")]
    [CanPreview]
    public class Course : CourseContent, IRoleBased, IInteractive
    {
        /// <summary>
        /// Name is overridden only to attach list and sort attributes; storage stays in the base.
        /// Column order 0 puts it first, 2fr gives it twice the share of a 1fr column, and the cell
        /// links to the course's editor. Sortable order 0 puts it first among the sort options, and
        /// the ListGrid's DefaultSortField also sorts the list by it.
        /// </summary>
        [ListColumn("Name", 0, Width = "2fr", IsEditLink = true)]
        [Sortable("Name", 0)]
        public override string Name { get => base.Name; set => base.Name = value; }

        /// <summary>
        /// Slug is virtual in EditableContent so this override can attach its editor field. The
        /// TreeRoot template "courses/{name}" puts the slug of the item's name after "courses/".
        /// </summary>
        [TextField("Address", 1, Description = "The course's address on the site")]
        public override string Slug { get => base.Slug; set => base.Slug = value; }

        /// <summary>
        /// Excerpt shares list order 1 with nothing else, so it gets its own 2fr column, and it
        /// cannot be sorted. The search box weighs it 2, against Name's 3 and Description's 1.
        /// AutoHeight grows the three starting rows, up to 500 characters.
        /// </summary>
        [ListColumn("Excerpt", 1, Width = "2fr", Sortable = false)]
        [TextField("Excerpt", 2, Rows = 3, AutoHeight = true, MaxLength = 500)]
        public string Excerpt { get; set; }

        /// <summary>
        /// Without SimpleMode this rich text field gets the full toolbar, unlike the simple-mode
        /// fields of Topic and Question.
        /// </summary>
        [RichTextField("Description", 3)]
        public string Description { get; set; }

        /// <summary>
        /// The value is stored as an array, but MaxItems = 1 lets the editor accept one tag at
        /// most. It starts as an empty array rather than null.
        /// </summary>
        [ListColumn("Category", 2)]
        [TagField("Category", 4, MaxItems = 1)]
        [Sortable("Category", 2)]
        public string[] Category { get; set; } = new string[0];

        /// <summary>
        /// MaxItems keeps its default of 0 here, so any number of instructors can be tagged.
        /// </summary>
        [TagField("Instructor", 5)]
        public string[] Instructor { get; set; } = new string[0];

        /// <summary>
        /// MinValue = 0 replaces the default of double.MinValue, while MaxValue stays
        /// double.MaxValue. IntegerOnly matches the int? type, and null means no length is set.
        /// IsContentSetting moves the field into the editor's settings group.
        /// </summary>
        [NumericField("Length (minutes)", 6, IntegerOnly = true, MinValue = 0)]
        [IsContentSetting]
        public int? CompletionTime { get; set; }

        [CheckboxField("Must pass quizzes to complete", 7)]
        [IsContentSetting]
        public bool MustPassQuizzes { get; set; }

        /// <summary>
        /// RequiredAspectRatio 1 is width over height, so the image must be square, for example
        /// 400×400.
        /// </summary>
        [SquareThumbnail]
        [ImageField("Thumbnail", 8, RequiredAspectRatio = 1)]
        [IsContentSetting]
        public PropertyItem<ContentImage> Thumbnail { get; set; } = new PropertyItem<ContentImage>();

        /// <summary>
        /// A ratio of 1.5 means width over height, so a 1200×800 image fits and a 900×900 one does
        /// not.
        /// </summary>
        [CardThumbnail]
        [ImageField("Card Image", 9, RequiredAspectRatio = 1.5)]
        [IsContentSetting]
        public PropertyItem<ContentImage> CardThumbnail { get; set; } = new PropertyItem<ContentImage>();

        /// <summary>
        /// The picker offers only MemberRole items. MaxItems stays 0, so any number of teams can be
        /// picked. This list is how Course implements IRoleBased.
        /// </summary>
        [ContentPickerField("Teams", typeof(MemberRole), SortOrder = 10)]
        [IsContentSetting]
        public PointerList<MemberRole> MemberRoles { get; set; } = new PointerList<MemberRole>();

        /// <summary>
        /// No editor field attribute is attached here, unlike the properties above it.
        /// </summary>
        public PropertyItem<CourseCompletionContent> CompletionContent { get; set; } = new PropertyItem<CourseCompletionContent>();

        public int TotalQuizzes { get; set; }
        /// <summary>The signed-in member's progress, 0 to 1.</summary>
        public double PercentComplete { get; set; }
        /// <summary>Minutes of the course the signed-in member has done.</summary>
        public int TimeCompleted { get; set; }
        /// <summary>
        /// These three members, together with Id, make Course an IInteractive. Interaction holds
        /// the signed-in member's own like or dislike, not a count.
        /// </summary>
        public int Likes { get; set; }
        public int Dislikes { get; set; }
        public ContentInteraction Interaction { get; set; }
    }

    public enum ExternalCourseType
    {
        Package,
        Link
    }

    /// <summary>A course run from an uploaded SCORM package.</summary>
    [MetaData("Imported Course", "fal fa-box-open", IconColor = "secondary")]
    [ListItem]
    public class ExternalCourse : Course
    {
        /// <summary>
        /// Labels and Values pair by position: "SCORM Package" stores ExternalCourseType.Package
        /// and "Link" stores ExternalCourseType.Link. Sort order 11 places this field after
        /// Course's last field, which is 10.
        /// </summary>
        [RadioListField("Type", 11, Labels = new[] { "SCORM Package", "Link" }, Values = new object[] { ExternalCourseType.Package, ExternalCourseType.Link }, Horizontal = true)]
        public ExternalCourseType Type { get; set; }

        /// <summary>
        /// Only .zip files are accepted. The 500 MB limit replaces FileField's default of 20, and
        /// MaxFiles stays 1.
        /// </summary>
        [FileField("Course Package", 12, FileTypeExtensions = new[] { "zip" }, MaxFileSizeMb = 500)]
        public PropertyItem<ContentFile> File { get; set; } = new PropertyItem<ContentFile>();

        [RichTextField("Course Outline", 13)]
        public string CourseOutline { get; set; }
    }

    /// <summary>A course on another site.</summary>
    [MetaData("Linked Course", "fal fa-external-link", IconColor = "secondary")]
    [ListItem]
    public class LinkedCourse : Course
    {
        /// <summary>
        /// LinkedCourse also numbers its first own field 11, right after the inherited fields that
        /// end at 10.
        /// </summary>
        [UrlField("Link", 11, Placeholder = "https://")]
        public string Link { get; set; }

        [RichTextField("Course Outline", 12)]
        public string CourseOutline { get; set; }
    }

    /// <summary>A page of a course, made of blocks; lessons nest.</summary>
    [MetaData("Lesson", "fal fa-file-alt", DisplayNameInEditor = true)]
    [ListItem]
    [CanPreview]
    public class Lesson : CourseContent
    {
        /// <summary>
        /// The block editor edits this list. Any UnitBase block can go in it, except blocks marked
        /// SpecificUnit, which need a property of exactly their type.
        /// </summary>
        [UnitsField("Content", 1)]
        public PropertyList<UnitBase> Units { get; set; } = new PropertyList<UnitBase>();

        /// <summary>
        /// ListView on a property names this child list "Question Bank" with its icon.
        /// </summary>
        [ListView("Question Bank", "fal fa-question-circle")]
        public EntityList<Question> Questions { get; set; } = new EntityList<Question>();

        public int NumUnits { get; set; }
    }

    /// <summary>The certificate page shown when a course is complete.</summary>
    [MetaData("Course Completion Content", "fal fa-award", DisplayNameInEditor = false)]
    [CanPreview]
    public class CourseCompletionContent : CourseContent
    {
        /// <summary>
        /// The type's MetaData sets DisplayNameInEditor = false, so this editor shows no name box
        /// and new items get no "New" prefix.
        /// </summary>
        [UnitsField("Content", 1)]
        public PropertyList<UnitBase> Units { get; set; } = new PropertyList<UnitBase>();

        /// <summary>The course the certificate belongs to.</summary>
        public Course Course { get; set; }
    }

    /// <summary>An article.</summary>
    [MetaData("Article", "fal fa-newspaper", IconColor = "primary")]
    [ListView("Articles", "fal fa-newspaper")]
    [ListGrid(DefaultSortField = "DatePublished", DefaultSortAsc = false, SearchFields = "Name:3,Excerpt:2,Tags:2")]
    [ListItem]
    [TreeRoot("articles/{name}")]
    [CanPreview]
    public class Article : EditableContent, IRoleBased, IInteractive, IDiscussable
    {
        /// <summary>
        /// The same override pattern as Course.Name, making Name the first list column and the
        /// first sort option.
        /// </summary>
        [ListColumn("Name", 0, Width = "2fr", IsEditLink = true)]
        [Sortable("Name", 0)]
        public override string Name { get => base.Name; set => base.Name = value; }

        /// <summary>
        /// The TreeRoot template "articles/{name}" puts the slug of the name after "articles/".
        /// </summary>
        [TextField("Address", 1, Description = "The article's address on the site")]
        public override string Slug { get => base.Slug; set => base.Slug = value; }

        [ListColumn("Excerpt", 1, Width = "2fr", Sortable = false)]
        [TextField("Excerpt", 2, Rows = 3, AutoHeight = true, MaxLength = 500)]
        public string Excerpt { get; set; }

        [UnitsField("Content", 3)]
        public PropertyList<UnitBase> Units { get; set; } = new PropertyList<UnitBase>();

        /// <summary>
        /// Unlike Course's tag arrays, Author and the tag arrays below it have no initializer, so
        /// they start as null.
        /// </summary>
        [TagField("Author", 4)]
        [IsContentSetting]
        public string[] Author { get; set; }

        /// <summary>
        /// List column format "d" shows the date part only. Sortable("Newest", 1, false) sorts
        /// descending, newest first, which matches the ListGrid default of DatePublished
        /// descending.
        /// </summary>
        [ListColumn("Published", 2, Format = "d")]
        [DateField("Date Published", 5)]
        [IsContentSetting]
        [Sortable("Newest", 1, false)]
        public DateTime? DatePublished { get; set; }

        /// <summary>
        /// MaxItems = 1 allows a single category tag. List order 3 places it after Published, which
        /// is 2.
        /// </summary>
        [ListColumn("Category", 3)]
        [TagField("Category", 6, MaxItems = 1)]
        [IsContentSetting]
        public string[] Category { get; set; }

        [TagField("Tags", 7)]
        [IsContentSetting]
        public string[] Tags { get; set; }

        [TagField("Source", 8, MaxItems = 1)]
        [IsContentSetting]
        public string[] Source { get; set; }

        [UrlField("Original Address", 9, Placeholder = "https://")]
        [IsContentSetting]
        public string OriginalUrl { get; set; }

        [SquareThumbnail]
        [ImageField("Thumbnail", 10, RequiredAspectRatio = 1)]
        [IsContentSetting]
        public PropertyItem<ContentImage> Thumbnail { get; set; } = new PropertyItem<ContentImage>();

        /// <summary>
        /// The On and Off labels replace CheckboxField's default Yes and No.
        /// </summary>
        [CheckboxField("Comments", 11, TrueLabel = "On", FalseLabel = "Off")]
        [IsContentSetting]
        public bool CommentsEnabled { get; set; }

        /// <summary>
        /// Like Course, this list makes Article an IRoleBased, with the teams picked from
        /// MemberRole items.
        /// </summary>
        [ContentPickerField("Teams", typeof(MemberRole), SortOrder = 12)]
        [IsContentSetting]
        public PointerList<MemberRole> MemberRoles { get; set; } = new PointerList<MemberRole>();

        public int Likes { get; set; }
        public int Dislikes { get; set; }
        public ContentInteraction Interaction { get; set; }

        /// <summary>Ids of the members taking part in the article's discussion.</summary>
        public Guid[] Members { get; set; }
        /// <summary>The posts of its discussion (replies, for a post), each a child record under "Posts".</summary>
        public EntityList<Community.Post> Posts { get; set; } = new EntityList<Community.Post>();
        public int NumDirectPosts { get; set; }
        public int NumTotalPosts { get; set; }
    }

    /// <summary>A named group of courses and articles that can be assigned together.</summary>
    [MetaData("Collection", "fal fa-layer-group")]
    [ListView("Collections", "fal fa-layer-group")]
    [ListGrid]
    [ListItem]
    public class Collection : EditableContent
    {
        /// <summary>
        /// This is a plain multi-line text field starting at three rows, not rich text.
        /// </summary>
        [TextField("Description", 1, Rows = 3, AutoHeight = true)]
        public string Description { get; set; }

        [ContentPickerField("Courses", typeof(Course), SortOrder = 2)]
        public PointerList<Course> Courses { get; set; } = new PointerList<Course>();

        [ContentPickerField("Articles", typeof(Article), SortOrder = 3)]
        public PointerList<Article> Articles { get; set; } = new PointerList<Article>();
    }

    /// <summary>A collection of courses.</summary>
    [MetaData("Course Collection", "fal fa-layer-group")]
    [ListItem]
    public class CourseCollection : Collection
    {
    }

    /// <summary>A question of a lesson's question bank.</summary>
    [MetaData("Question", "fal fa-question-circle")]
    [ListGrid(SearchFields = "QuestionText:1", DefaultSortField = "SortOrder")]
    public class Question : EditableContent
    {
        /// <summary>
        /// SimpleMode gives the question text the reduced toolbar. Required marks the field as
        /// needing a value, and RequiredText is the message for an empty one. The attribute is
        /// written as Attributes.Required, naming its namespace.
        /// </summary>
        [ListColumn("Question", 1, Width = "1fr")]
        [RichTextField("Question", 1, SimpleMode = true, RequiredText = "The question needs its text")]
        [Attributes.Required]
        public string QuestionText { get; set; }

        [ImageField("Question Image", 2)]
        public PropertyItem<ContentImage> QuestionImage { get; set; } = new PropertyItem<ContentImage>();
    }

    /// <summary>A question answered by picking one or more answers.</summary>
    [MetaData("Multiple Choice Question", "fal fa-list-ol")]
    [ListItem]
    public class MultipleChoiceQuestion : Question
    {
        /// <summary>
        /// MultipleChoiceAnswer is a SpecificUnit block, so the block picker offers it only for a
        /// property like this one, which holds exactly that type.
        /// </summary>
        [UnitsField("Answers", 3)]
        public PropertyList<MultipleChoiceAnswer> Answers { get; set; } = new PropertyList<MultipleChoiceAnswer>();

        [CheckboxField("Randomize answer order", 4)]
        [IsContentSetting]
        public bool RandomizeAnswerOrder { get; set; }
    }

    /// <summary>One answer of a multiple-choice question.</summary>
    [ContentUnit("Answer", "Answers", SpecificUnit = true, IconClass = "fal fa-check-square", IconColor = "secondary", HideAdvancedOptions = true)]
    public class MultipleChoiceAnswer : UnitBase
    {
        [RichTextField("Answer", 1, SimpleMode = true)]
        public string AnswerText { get; set; }

        [ImageField("Answer Image", 2)]
        public PropertyItem<ContentImage> AnswerImage { get; set; } = new PropertyItem<ContentImage>();

        /// <summary>
        /// Each answer carries its own flag, so more than one answer can be marked correct.
        /// MultipleChoiceResponse.AnswerId is an array for the same reason.
        /// </summary>
        [CheckboxField("Correct answer", 3)]
        public bool IsCorrect { get; set; }
    }

    /// <summary>A member's quiz: the questions drawn for it and the answers given.</summary>
    public class Quiz : EditableContent
    {
        public Guid? LessonId { get; set; }
        public Guid? MemberId { get; set; }
        /// <summary>
        /// Questions is a PropertyList of the drawn questions themselves, not pointers. Each entry
        /// in Responses points back to a question through its QuestionId.
        /// </summary>
        public PropertyList<Question> Questions { get; set; } = new PropertyList<Question>();
        public PropertyList<QuestionResponse> Responses { get; set; } = new PropertyList<QuestionResponse>();
        public bool Completed { get; set; }
        public DateTime? DateCompleted { get; set; }
        /// <summary>0 to 1.</summary>
        public double? FinalScore { get; set; }
        /// <summary>
        /// Passed is stored, not computed here. FinalScore runs 0 to 1 while PassingPercentage runs
        /// 0 to 100, so a comparison must scale one of them: a score of 0.75 is 75, which is below
        /// a PassingPercentage of 80.
        /// </summary>
        public bool Passed { get; set; }
        /// <summary>0 to 100.</summary>
        public int PassingPercentage { get; set; }
    }

    /// <summary>A member's answer to one question.</summary>
    public class QuestionResponse : DataEntity
    {
        public Guid QuestionId { get; set; }
    }

    public class MultipleChoiceResponse : QuestionResponse
    {
        /// <summary>
        /// AnswerId holds the ids of the picked answers and starts as an empty array, so a response
        /// with nothing picked has zero entries rather than null.
        /// </summary>
        public Guid[] AnswerId { get; set; } = new Guid[0];
    }

    /// <summary>A member's progress in a course.</summary>
    public class CourseProgress : DataEntity
    {
        /// <summary>
        /// Starts as an empty pointer, not null, like the other PointerItem properties.
        /// </summary>
        public PointerItem<Course> Course { get; set; } = new PointerItem<Course>();
        public Guid? MemberId { get; set; }
        public Guid? CurrentContentId { get; set; }
        /// <summary>0 to 1.</summary>
        public float PercentComplete { get; set; }
        public bool Completed { get; set; }
        public DateTime? DateCompleted { get; set; }
        /// <summary>0 to 1.</summary>
        public double? FinalScore { get; set; }
        public string CertificateCode { get; set; }
        public string ScormLocation { get; set; }
        public string ScormStatus { get; set; }
        public double ScormProgress { get; set; }
        public string ScormData { get; set; }
    }

    /// <summary>An article's signature by a member.</summary>
    public class Signature : DataEntity
    {
        public Guid? ContentId { get; set; }
        public Guid? MemberId { get; set; }
        public DateTime DateSigned { get; set; }
    }

    /// <summary>A course or article a member has to do, with its due date and progress.</summary>
    [MetaData("Assignment", "fal fa-tasks")]
    public class Assignment : DataEntity
    {
        public Guid? MemberId { get; set; }
        public Guid? CourseId { get; set; }
        public string CourseName { get; set; }
        public Guid? ArticleId { get; set; }
        public string ArticleName { get; set; }
        public Guid? CollectionId { get; set; }
        public string CollectionName { get; set; }
        public string CollectionTitle { get; set; }
        public string CollectionSubtitle { get; set; }
        /// <summary>The course's or article's name (when not given, the item's, else the course's or article's name).</summary>
        public string ItemName { get => itemName ?? Item?.Name ?? CourseName ?? ArticleName; set => itemName = value; }
        /// <summary>
        /// This is the backing field for ItemName's fallback chain. If itemName, Item and
        /// CourseName are all null and ArticleName is "Code of Conduct", ItemName returns "Code of
        /// Conduct". Setting a value overrides the whole chain.
        /// </summary>
        private string itemName;
        public DateTime? DueDate { get; set; }
        public DataEntity Item { get; set; }
        public CourseProgress Progress { get; set; }
        public Signature Signature { get; set; }
    }

    /// <summary>What the back office assigns to members and teams.</summary>
    public class AssignItems : DataEntity
    {
        /// <summary>
        /// Each list starts empty, not null. The members and the teams picked here each receive
        /// every course, article and collection picked alongside them.
        /// </summary>
        public PointerList<Member> Members { get; set; } = new PointerList<Member>();
        public PointerList<MemberRole> MemberRoles { get; set; } = new PointerList<MemberRole>();
        public PointerList<Course> Courses { get; set; } = new PointerList<Course>();
        public PointerList<Article> Articles { get; set; } = new PointerList<Article>();
        public PointerList<Collection> Collections { get; set; } = new PointerList<Collection>();
        public DateTime? StartDate { get; set; }
        public int? DaysToComplete { get; set; }
        /// <summary>Removes the assignments instead of adding them.</summary>
        public bool Unassign { get; set; }
    }

    /// <summary>Assigns articles.</summary>
    public class AssignArticles : AssignItems
    {
    }

    /// <summary>Assigns courses and course collections.</summary>
    public class AssignCourses : AssignItems
    {
        /// <summary>
        /// AssignCourses adds CourseCollections to the inherited lists, a list of course
        /// collections only.
        /// </summary>
        public PointerList<CourseCollection> CourseCollections { get; set; } = new PointerList<CourseCollection>();
    }

    /// <summary>A member's time on a page.</summary>
    public class Session : DataEntity
    {
        public Guid? MemberId { get; set; }
        /// <summary>
        /// EntityId is a non-nullable Guid, so a session always names the page it covers, while
        /// MemberId and RootEntityId may be null.
        /// </summary>
        public Guid EntityId { get; set; }
        public Guid? RootEntityId { get; set; }
        /// <summary>
        /// The time spent is EndDate minus StartDate; for example, a start of 10:00 and an end of
        /// 10:25 give 25 minutes.
        /// </summary>
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
    }

    /// <summary>A member's like or dislike of content.</summary>
    public class ContentInteraction : DataEntity
    {
        public Guid MemberId { get; set; }
        public Guid ContentId { get; set; }
        public bool Liked { get; set; }
        public bool Disliked { get; set; }
    }

    /// <summary>An average quiz score.</summary>
    public class AverageScore : DataEntity
    {
        public double? Score { get; set; }
    }

    /// <summary>An uploaded image, with its crop (left, top, width, height).</summary>
    public class ContentImage : Media
    {
    }

    /// <summary>An uploaded file.</summary>
    public class ContentFile : Media
    {
    }
}
