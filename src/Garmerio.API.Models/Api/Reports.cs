// The platform's model types, written from how their callers use them.
using System;
using Garmerio.Core.Models.Attributes;

namespace Garmerio.API.Models.Reports
{
    /// <summary>A member's progress in one assigned course, article or collection.</summary>
    [Report("Assigned Learning Progress", Icon = "fal fa-tasks", RefreshHours = 1)]
    public class AssignedLearningProgressReport
    {
        /// <summary>
        /// One name column for each kind of item the summary lists, each a plain string that may be
        /// null; no column says which kind a row is.
        /// </summary>
        public string CourseName { get; set; }
        public string ArticleName { get; set; }
        public string CollectionName { get; set; }
        /// <summary>0 to 1.</summary>
        public double PercentComplete { get; set; }
    }

    /// <summary>One member's (or team's) assignment, grouped by member or team, with its due date and reminders.</summary>
    [Report("Assigned Learning Danger Zone", Icon = "fal fa-exclamation-triangle", RefreshHours = 1, HasDetailPage = true, Exportable = true)]
    public class AssignedLearningDangerZoneReport
    {
        /// <summary>
        /// The member and team columns are all nullable, so a row grouped by team can leave the
        /// member columns empty and one grouped by member can leave the team columns empty.
        /// </summary>
        public Guid? MemberId { get; set; }
        public string MemberFirstName { get; set; }
        public string MemberLastName { get; set; }
        public string MemberJobTitle { get; set; }
        public Guid? MemberRoleId { get; set; }
        public string MemberRoleName { get; set; }
        /// <summary>
        /// The manager columns are nullable too, so a row may carry no manager at all.
        /// </summary>
        public Guid? ManagerId { get; set; }
        public string ManagerFirstName { get; set; }
        public string ManagerLastName { get; set; }
        public string ManagerJobTitle { get; set; }
        /// <summary>
        /// CourseName and ItemName are separate columns. SortOrder is a nullable int, so a row may
        /// have no order value.
        /// </summary>
        public string CourseName { get; set; }
        public string ItemName { get; set; }
        public int? SortOrder { get; set; }
        /// <summary>0 to 1.</summary>
        public double PercentComplete { get; set; }
        /// <summary>
        /// DueDate is nullable, so an assignment row need not have a due date.
        /// </summary>
        public DateTime? DueDate { get; set; }
        /// <summary>Minutes.</summary>
        public int? CompletionTime { get; set; }
        /// <summary>
        /// NumRemindersSent is a plain int that defaults to 0, while LastReminderSentDate is
        /// nullable; nothing in the type keeps the two in step.
        /// </summary>
        public int NumRemindersSent { get; set; }
        public DateTime? LastReminderSentDate { get; set; }
    }

    /// <summary>
    /// Counts only, with no name or date column, on the one-hour refresh; none of the four Usage
    /// reports (community, course, article, people) is marked HasDetailPage or Exportable.
    /// </summary>
    [Report("Community Usage", Icon = "fal fa-comments", RefreshHours = 1)]
    public class CommunityUsageReport
    {
        public int TopicCount { get; set; }
        public int DiscussionCount { get; set; }
        public int ReplyCount { get; set; }
        /// <summary>
        /// LikedCount and DislikedCount sit beside the topic, discussion and reply counts;
        /// CommunityFeatureSettings has separate switches for likes and dislikes.
        /// </summary>
        public int LikedCount { get; set; }
        public int DislikedCount { get; set; }
    }

    /// <summary>Course completions on one day.</summary>
    [Report("Course Completion Trend", Icon = "fal fa-chart-line", RefreshNightly = true)]
    public class CourseCompletionTrendReport
    {
        /// <summary>
        /// This is one of the three per-day reports, along with MemberSignInsReport and
        /// NewMemberSignupsReport. All three use RefreshNightly instead of RefreshHours.
        /// </summary>
        public DateTime DateCompleted { get; set; }
        public int NumCompletions { get; set; }
    }

    [Report("Course Usage", Icon = "fal fa-graduation-cap", RefreshHours = 1)]
    public class CourseUsageReport
    {
        /// <summary>
        /// Count, PublishedCount and UnpublishedCount are three stored values; the type does not
        /// compute one from the others.
        /// </summary>
        public int Count { get; set; }
        public int PublishedCount { get; set; }
        public int UnpublishedCount { get; set; }
        /// <summary>
        /// The course summary has a LikedCount but no DislikedCount, unlike ArticleUsageReport and
        /// CommunityUsageReport.
        /// </summary>
        public int LikedCount { get; set; }
        /// <summary>Minutes.</summary>
        public int AverageCompletionTime { get; set; }
    }

    /// <summary>
    /// Per-course rows, marked both HasDetailPage and Exportable like the other statistics reports.
    /// </summary>
    [Report("Course Statistics", Icon = "fal fa-graduation-cap", RefreshHours = 1, HasDetailPage = true, Exportable = true)]
    public class CourseStatisticsReport
    {
        public string CourseName { get; set; }
        public string Instructor { get; set; }
        public string Category { get; set; }
        public int NumLessons { get; set; }
        public int NumQuestions { get; set; }
        public int NumLikes { get; set; }
        public int NumComments { get; set; }
        /// <summary>
        /// DatePublished is nullable while LastUpdated is not, so every row has an update time but
        /// may lack a publish time.
        /// </summary>
        public DateTime? DatePublished { get; set; }
        public DateTime LastUpdated { get; set; }
    }

    /// <summary>
    /// Pairs the planned minutes with the members' average. For example, CompletionTime 30 and
    /// AverageDuration 45 mean members took 15 minutes longer than the course is meant to take.
    /// Both are nullable, so either may be missing.
    /// </summary>
    [Report("Course Duration", Icon = "fal fa-stopwatch", RefreshHours = 1, HasDetailPage = true, Exportable = true)]
    public class CourseDurationReport
    {
        public string CourseName { get; set; }
        public string Instructor { get; set; }
        public string Category { get; set; }
        /// <summary>Minutes the course is meant to take.</summary>
        public int? CompletionTime { get; set; }
        /// <summary>Minutes members took on average.</summary>
        public int? AverageDuration { get; set; }
    }

    /// <summary>
    /// Unlike CourseStatisticsReport, this counts dislikes and views, and it names an Author where
    /// courses name an Instructor.
    /// </summary>
    [Report("Article Statistics", Icon = "fal fa-newspaper", RefreshHours = 1, HasDetailPage = true, Exportable = true)]
    public class ArticleStatisticsReport
    {
        public string ArticleName { get; set; }
        public string Author { get; set; }
        public string Category { get; set; }
        public int NumLikes { get; set; }
        public int NumDislikes { get; set; }
        public int NumViews { get; set; }
        public int NumComments { get; set; }
        public DateTime? DatePublished { get; set; }
        public DateTime LastUpdated { get; set; }
    }

    [Report("Article Usage", Icon = "fal fa-newspaper", RefreshHours = 1)]
    public class ArticleUsageReport
    {
        public int Count { get; set; }
        public int PublishedCount { get; set; }
        public int UnpublishedCount { get; set; }
        public int LikedCount { get; set; }
        public int DislikedCount { get; set; }
    }

    /// <summary>
    /// NumHiddenReplies is a separate column from NumReplies. DateCreated and LastActivity are both
    /// non-nullable, so each discussion row has both times.
    /// </summary>
    [Report("Discussion Statistics", Icon = "fal fa-comment-alt-lines", RefreshHours = 1, HasDetailPage = true, Exportable = true)]
    public class DiscussionStatisticsReport
    {
        public string DiscussionName { get; set; }
        public string AuthorFullName { get; set; }
        public int NumReplies { get; set; }
        public int NumHiddenReplies { get; set; }
        public int NumLikes { get; set; }
        public int NumDislikes { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime LastActivity { get; set; }
    }

    /// <summary>
    /// NumDiscussions and NumPosts are separate counts. Unlike the course, article and discussion
    /// reports, this has no author or instructor column.
    /// </summary>
    [Report("Topic Statistics", Icon = "fal fa-comments", RefreshHours = 1, HasDetailPage = true, Exportable = true)]
    public class TopicStatisticsReport
    {
        public string TopicName { get; set; }
        public int NumDiscussions { get; set; }
        public int NumPosts { get; set; }
        public int NumLikes { get; set; }
        public int NumDislikes { get; set; }
        public DateTime? DatePublished { get; set; }
        public DateTime LastUpdated { get; set; }
    }

    /// <summary>One member's (or team's) progress in one course or article.</summary>
    [Report("Learning", Icon = "fal fa-user-graduate", RefreshHours = 1, HasDetailPage = true, Exportable = true)]
    public class LearningReport
    {
        /// <summary>
        /// This repeats the member, team and manager columns of AssignedLearningDangerZoneReport,
        /// all nullable, so that rows for a team can leave the member columns empty.
        /// </summary>
        public Guid? MemberId { get; set; }
        public string MemberFirstName { get; set; }
        public string MemberLastName { get; set; }
        public string MemberJobTitle { get; set; }
        public Guid? MemberRoleId { get; set; }
        public string MemberRoleName { get; set; }
        public Guid? ManagerId { get; set; }
        public string ManagerFirstName { get; set; }
        public string ManagerLastName { get; set; }
        public string ManagerJobTitle { get; set; }
        /// <summary>
        /// ItemName names the course or article. SortOrder is nullable, as in the danger-zone
        /// report.
        /// </summary>
        public string ItemName { get; set; }
        public int? SortOrder { get; set; }
        /// <summary>0 to 1.</summary>
        public double PercentComplete { get; set; }
        /// <summary>0 to 1.</summary>
        public double? FinalScore { get; set; }
        /// <summary>Minutes the course is meant to take.</summary>
        public int? CompletionTime { get; set; }
        /// <summary>Minutes spent.</summary>
        public int? Duration { get; set; }
        /// <summary>
        /// Both dates are nullable, so a row may have no due date and no completion date. Read
        /// CompletionTime against Duration: 30 planned and 45 spent means 15 minutes over.
        /// </summary>
        public DateTime? DueDate { get; set; }
        public DateTime? DateCompleted { get; set; }
    }

    /// <summary>Member sign-ins on one day.</summary>
    [Report("Member Sign-Ins", Icon = "fal fa-sign-in", RefreshNightly = true, HasDetailPage = true)]
    public class MemberSignInsReport
    {
        /// <summary>
        /// This is the only report marked HasDetailPage without Exportable. The per-sign-in
        /// MemberSignInDetailReport is the reverse: it is Exportable with no detail page.
        /// </summary>
        public DateTime Date { get; set; }
        public int NumSignins { get; set; }
    }

    /// <summary>One sign-in of a member.</summary>
    [Report("Member Sign-In Detail", Icon = "fal fa-sign-in", RefreshHours = 1, Exportable = true)]
    public class MemberSignInDetailReport
    {
        /// <summary>
        /// The member is stored as text (names, job title and location), with no id column.
        /// </summary>
        public DateTime Date { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string JobTitle { get; set; }
        public string Location { get; set; }
    }

    /// <summary>New member signups on one day.</summary>
    [Report("New Member Signups", Icon = "fal fa-user-plus", RefreshNightly = true)]
    public class NewMemberSignupsReport
    {
        public DateTime Date { get; set; }
        public int NumSignups { get; set; }
    }

    /// <summary>
    /// SignInCount is a single total here, while MemberSignInsReport splits sign-ins by day.
    /// </summary>
    [Report("People Usage", Icon = "fal fa-users", RefreshHours = 1)]
    public class PeopleUsageReport
    {
        public int BackOfficeUserCount { get; set; }
        public int MemberCount { get; set; }
        public int TeamCount { get; set; }
        public int SignInCount { get; set; }
    }

    /// <summary>How often a question is answered wrongly.</summary>
    [Report("Question Efficacy", Icon = "fal fa-question-circle", RefreshHours = 1, HasDetailPage = true, Exportable = true)]
    public class QuestionEfficacyReport
    {
        /// <summary>
        /// PercentFailure is a fraction: a value of 0.25 means a quarter of the answers to that
        /// question were wrong.
        /// </summary>
        public string CourseName { get; set; }
        public string LessonName { get; set; }
        public string QuestionText { get; set; }
        /// <summary>0 to 1.</summary>
        public double PercentFailure { get; set; }
    }

    /// <summary>One member's signature of an article.</summary>
    [Report("Signatures", Icon = "fal fa-signature", RefreshHours = 1, HasDetailPage = true, Exportable = true)]
    public class SignatureReport
    {
        /// <summary>
        /// Names are stored as whole full-name strings, not split into first and last as in the
        /// Learning reports. DateSigned is nullable, so a row may have no signing date.
        /// </summary>
        public string ArticleName { get; set; }
        public string MemberFullName { get; set; }
        public string ManagerFullname { get; set; }
        public DateTime? DateSigned { get; set; }
    }
}
