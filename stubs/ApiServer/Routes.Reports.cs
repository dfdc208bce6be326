// Stands in for the platform's REST API server: its report routes. Each report's rows are computed from the store on every
// call (sign-ins, signups, course progress, quiz responses, posts, signatures, assignments, page sessions, likes), for the
// members of the chosen teams and with the report's own filters, then searched, sorted and paged; the CSV is written from
// the same rows. A report's refresh time is kept in the store as a ReportTime.
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Garmerio.API.Models.Community;
using Garmerio.API.Models.Content;
using Garmerio.API.Models.Reports;
using Garmerio.API.Models.Response;
using Garmerio.API.Models.User;
using Garmerio.API.Models.User.Role;
using Garmerio.Core.Models;
using ReportAttribute = Garmerio.Core.Models.Attributes.Report;

namespace ApiServer
{
    /// <summary>A member's sign-in (DateCreated is when), kept by auth/authenticate for the sign-in reports.</summary>
    public class SignIn : DataEntity
    {
        public Guid? MemberId { get; set; }
    }

    public static partial class ApiServerApp
    {
        static partial void MapReports(Action<string, string, Func<Call, Answer>> map)
        {
            map("GET", "report/times", ReportTimes);
            map("GET", "report/{report}", ReportRows);
            map("GET", "report/{report}/refresh", RefreshReport);
            map("GET", "report/{report}/download", DownloadReport);
        }

        /// <summary>The report row types by name: the model types marked [Report].</summary>
        private static readonly Dictionary<string, Type> reportTypes = typeof(ReportTime).Assembly.GetTypes()
            .Where(t => t.GetCustomAttribute<ReportAttribute>() != null).ToDictionary(t => t.Name, StringComparer.OrdinalIgnoreCase);

        /// <summary>How each report's rows are made; a chart or a set of totals answers all its rows at once.</summary>
        private static readonly Dictionary<string, (Func<ReportScope, IEnumerable<object>> Rows, bool Whole)> reportRows = new(StringComparer.OrdinalIgnoreCase)
        {
            [nameof(ArticleStatisticsReport)] = (ArticleStatistics, false),
            [nameof(ArticleUsageReport)] = (ArticleUsage, true),
            [nameof(AssignedLearningDangerZoneReport)] = (DangerZone, false),
            [nameof(AssignedLearningProgressReport)] = (AssignedProgress, false),
            [nameof(CommunityUsageReport)] = (CommunityUsage, true),
            [nameof(CourseCompletionTrendReport)] = (s => Trend(s, s.All<CourseProgress>().Where(p => p.Completed && p.DateCompleted.HasValue && s.Counts(p.MemberId)).Select(p => p.DateCompleted.Value))
                .Select(t => new CourseCompletionTrendReport { DateCompleted = t.Start, NumCompletions = t.Count }), true),
            [nameof(CourseDurationReport)] = (CourseDuration, false),
            [nameof(CourseStatisticsReport)] = (CourseStatistics, false),
            [nameof(CourseUsageReport)] = (CourseUsage, true),
            [nameof(DiscussionStatisticsReport)] = (DiscussionStatistics, false),
            [nameof(LearningReport)] = (LearningRows, false),
            [nameof(MemberSignInDetailReport)] = (SignInDetail, false),
            [nameof(MemberSignInsReport)] = (s => Trend(s, SignIns(s, null).Select(i => i.DateCreated.Value))
                .Select(t => new MemberSignInsReport { Date = t.Start, NumSignins = t.Count }), true),
            [nameof(NewMemberSignupsReport)] = (s => Trend(s, s.Members.Where(m => m.DateCreated.HasValue).Select(m => m.DateCreated.Value))
                .Select(t => new NewMemberSignupsReport { Date = t.Start, NumSignups = t.Count }), true),
            [nameof(PeopleUsageReport)] = (PeopleUsage, true),
            [nameof(QuestionEfficacyReport)] = (QuestionEfficacy, false),
            [nameof(SignatureReport)] = (Signatures, false),
            [nameof(TopicStatisticsReport)] = (TopicStatistics, false)
        };

        // ------------------------------------------------------------ routes

        /// <summary>When each report was last refreshed: at the stand-in's start until someone refreshes it.</summary>
        private static Answer ReportTimes(Call call)
        {
            if (AdminOnly(call) is Answer denied) { return denied; }
            return Answer.Ok(new EntityList<ReportTime>(reportTypes.Keys.OrderBy(n => n).Select(n => TimeOf(call, n))));
        }

        private static Answer RefreshReport(Call call)
        {
            if (AdminOnly(call) is Answer denied) { return denied; }
            if (!reportTypes.TryGetValue(call.Route("report"), out Type type)) { return NotFound("Unknown report " + call.Route("report")); }
            ReportTime time = TimeOf(call, type.Name);
            time.LastRefresh = DateTime.UtcNow;
            time.LastUpdated = time.LastRefresh;
            return Answer.Ok(time);
        }

        private static ReportTime TimeOf(Call call, string name) =>
            call.Store.All.OfType<ReportTime>().FirstOrDefault(t => t.ReportType == name)
            ?? (ReportTime)call.Store.Save(new ReportTime { Name = name, ReportType = name, LastRefresh = call.Store.Loaded }, new SaveOptions(), null).Record;

        /// <summary>A page of the report's rows ("start", "total"), searched ("search") and sorted ("sort", "sortasc").</summary>
        private static Answer ReportRows(Call call)
        {
            if (AdminOnly(call) is Answer denied) { return denied; }
            var (type, rows, failure) = Rows(call);
            if (failure != null) { return failure; }
            string search = call.Q("search")?.Trim();
            if (!string.IsNullOrEmpty(search))
            {
                rows = rows.Where(r => type.GetProperties().Any(p => p.GetValue(r) is string text && text.Contains(search, StringComparison.OrdinalIgnoreCase))).ToList();
            }
            string sort = call.Q("sort");
            if (!string.IsNullOrWhiteSpace(sort))
            {
                PropertyInfo property = SortProperty(type, sort);
                if (property == null) { return Answer.Fail(400, "Unknown sort field " + sort); }
                Func<object, object> key = property.Name.EndsWith("FullName", StringComparison.OrdinalIgnoreCase)
                    ? r => property.GetValue(r) is string name ? name.Split(' ').Last() + " " + name : null
                    : property.GetValue;
                rows = (call.Q("sortasc") == "false" ? rows.OrderByDescending(key, Lists.Order) : rows.OrderBy(key, Lists.Order)).ToList();
            }
            if (reportRows[type.Name].Whole)
            {
                return Answer.Ok(rows, new Paging { StartIndex = 0, PageSize = rows.Count, ReturnedResults = rows.Count, TotalResults = rows.Count });
            }
            var (page, paging) = Lists.Slice(call, rows);
            return Answer.Ok(page, paging);
        }

        /// <summary>All the report's rows as CSV bytes, dates moved by "utcoffset" hours.</summary>
        private static Answer DownloadReport(Call call)
        {
            if (AdminOnly(call) is Answer denied) { return denied; }
            var (type, rows, failure) = Rows(call);
            if (failure != null) { return failure; }
            int offset = call.QInt("utcoffset") ?? 0;
            PropertyInfo[] columns = type.GetProperties();
            static string Cell(string text) => text.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0 ? text : "\"" + text.Replace("\"", "\"\"") + "\"";
            string Value(object value) => value switch
            {
                null => string.Empty,
                DateTime date => date.AddHours(offset).ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture),
                IFormattable number => number.ToString(null, CultureInfo.InvariantCulture),
                _ => value.ToString()
            };
            var csv = new StringBuilder();
            csv.Append(string.Join(",", columns.Select(c => Cell(Regex.Replace(c.Name, "(?<=[a-z])(?=[A-Z])", " "))))).Append("\r\n");
            foreach (object row in rows) { csv.Append(string.Join(",", columns.Select(c => Cell(Value(c.GetValue(row)))))).Append("\r\n"); }
            return Answer.Ok(Encoding.UTF8.GetBytes(csv.ToString()));
        }

        private static (Type Type, List<object> Rows, Answer Failure) Rows(Call call)
        {
            if (!reportTypes.TryGetValue(call.Route("report"), out Type type)) { return (null, null, NotFound("Unknown report " + call.Route("report"))); }
            return (type, reportRows[type.Name].Rows(new ReportScope(call)).ToList(), null);
        }

        /// <summary>The sort fields the report components send, by the row property they stand for.</summary>
        private static readonly Dictionary<string, string[]> sortFields = new(StringComparer.OrdinalIgnoreCase)
        {
            ["post.Name"] = new[] { "DiscussionName" },
            ["topic.Name"] = new[] { "TopicName" },
            ["role.Name"] = new[] { "MemberRoleName" },
            ["lesson.Name"] = new[] { "LessonName" },
            ["activity.ActivityDate"] = new[] { "Date" },
            ["member.LastName"] = new[] { "MemberLastName", "LastName", "MemberFullName", "AuthorFullName" },
            ["manager.LastName"] = new[] { "ManagerLastName", "ManagerFullname" },
            ["(CASE WHEN course.Name IS NOT NULL THEN course.Name ELSE article.Name END)"] = new[] { "ItemName" },
            ["AVG(main.PercentComplete)"] = new[] { "PercentComplete" },
            ["1.0 - SUM(CAST(main.Correct as float)) / COUNT(*)"] = new[] { "PercentFailure" }
        };

        /// <summary>"table.Field" is the row's TableField or Field (article.Name is ArticleName, main.NumLikes is NumLikes).</summary>
        private static PropertyInfo SortProperty(Type type, string field)
        {
            string[] parts = field.Split('.');
            string[] names = sortFields.TryGetValue(field, out string[] known) ? known
                : parts.Length == 2 && parts[0].Length > 0 ? new[] { char.ToUpperInvariant(parts[0][0]) + parts[0].Substring(1) + parts[1], parts[1] } : new string[0];
            return names.Select(n => type.GetProperty(n)).FirstOrDefault(p => p != null);
        }

        // ------------------------------------------------------------ what a report call sees

        /// <summary>The store, the members of the chosen teams ("roles"; all members when none is chosen) and the filters.</summary>
        private sealed class ReportScope
        {
            public ReportScope(Call call)
            {
                Call = call;
                Store = call.Store;
                var chosen = (call.Q("roles") ?? string.Empty).Split(',').Select(r => Guid.TryParse(r.Trim(), out Guid id) ? id : Guid.Empty).Where(id => id != Guid.Empty).ToHashSet();
                Teams = chosen.Count > 0 ? chosen : null;
                Members = Store.All.OfType<Member>().Where(m => Teams == null || TeamsOf(m).Any()).OrderBy(m => m.LastName).ThenBy(m => m.FirstName).ToList();
                memberIds = Members.Select(m => m.Id.Value).ToHashSet();
            }

            private readonly HashSet<Guid> memberIds;
            public Call Call { get; }
            public Store Store { get; }
            public HashSet<Guid> Teams { get; }
            public List<Member> Members { get; }

            public IEnumerable<T> All<T>() => Store.All.OfType<T>();
            public bool Counts(Guid? memberId) => memberId.HasValue && memberIds.Contains(memberId.Value);
            public string Filter(string key, string fallback) => string.IsNullOrWhiteSpace(Call.Q(key)) ? fallback : Call.Q(key);
            /// <summary>The start of the "period" filter: "12months" is the last twelve months, "all" has none.</summary>
            public DateTime? Since(string fallback) => Filter("period", fallback) == "12months" ? DateTime.UtcNow.AddMonths(-12) : null;
            /// <summary>A member's teams, of the chosen ones when teams are chosen.</summary>
            public IEnumerable<Guid> TeamsOf(UserBase member) =>
                member.Roles.Where(r => r?.Id != null && (Teams == null || Teams.Contains(r.Id.Value))).Select(r => r.Id.Value).Distinct();
        }

        private static bool InPeriod(DateTime? date, DateTime? since) => since == null || (date.HasValue && date.Value >= since.Value);

        private static string Joined(string[] values) => values == null || values.Length == 0 ? null : string.Join(", ", values);

        private static DateTime? PublishedOn(DataEntity item) =>
            item.GetType().GetProperty("DatePublished")?.GetValue(item) as DateTime? ?? (item.Published ? item.DateCreated : null);

        private static IEnumerable<ContentInteraction> Interactions(ReportScope s, Guid? contentId, DateTime? since) =>
            s.All<ContentInteraction>().Where(i => i.ContentId == contentId && s.Counts(i.MemberId) && InPeriod(i.DateCreated, since));

        private static IEnumerable<SignIn> SignIns(ReportScope s, DateTime? since) =>
            s.All<SignIn>().Where(i => s.Counts(i.MemberId) && i.DateCreated.HasValue && InPeriod(i.DateCreated, since));

        /// <summary>Whole minutes of a member's page sessions in a course (or on an article).</summary>
        private static int? Minutes(ReportScope s, Guid? memberId, Guid? itemId)
        {
            var sessions = s.All<Session>().Where(x => x.MemberId == memberId && (x.EntityId == itemId || x.RootEntityId == itemId)).ToList();
            return sessions.Count == 0 ? null : (int)Math.Round(sessions.Sum(x => (x.EndDate - x.StartDate).TotalMinutes));
        }

        /// <summary>The posts under a topic, discussion or content, all levels down.</summary>
        private static List<Post> PostsUnder(ReportScope s, Guid id) =>
            s.Store.ChildrenOf(id, "Posts").OfType<Post>().SelectMany(p => new[] { p }.Concat(PostsUnder(s, p.Id.Value))).ToList();

        /// <summary>Counts per day (30 days), week (12), month (12) or year (5) up to today, by the "interval" filter.</summary>
        private static IEnumerable<(DateTime Start, int Count)> Trend(ReportScope s, IEnumerable<DateTime> dates)
        {
            DateTime today = DateTime.SpecifyKind(DateTime.UtcNow.Date, DateTimeKind.Utc);
            Func<DateTime, DateTime> start = d => DateTime.SpecifyKind(d.Date, DateTimeKind.Utc);
            Func<DateTime, DateTime> next = d => d.AddDays(1);
            int count = 30;
            switch (s.Filter("interval", "daily"))
            {
                case "weekly": start = d => DateTime.SpecifyKind(d.Date.AddDays(-(((int)d.DayOfWeek + 6) % 7)), DateTimeKind.Utc); next = d => d.AddDays(7); count = 12; break;
                case "monthly": start = d => new DateTime(d.Year, d.Month, 1, 0, 0, 0, DateTimeKind.Utc); next = d => d.AddMonths(1); count = 12; break;
                case "yearly": start = d => new DateTime(d.Year, 1, 1, 0, 0, 0, DateTimeKind.Utc); next = d => d.AddYears(1); count = 5; break;
            }
            var counts = dates.Select(start).GroupBy(d => d).ToDictionary(g => g.Key, g => g.Count());
            var buckets = new List<DateTime> { start(today) };
            while (buckets.Count < count) { buckets.Insert(0, start(buckets[0].AddDays(-1))); }
            return buckets.Select(b => (b, counts.GetValueOrDefault(b)));
        }

        // ------------------------------------------------------------ learning

        /// <summary>A member's learning item (a course or article, assigned or started) and how far the member has got.</summary>
        private sealed record Learned(Member Member, DataEntity Item, Assignment Assignment, double Percent, double? Score, DateTime? Completed, int? Minutes, DateTime? Active);

        private static IEnumerable<Learned> LearnedItems(ReportScope s, bool assignedOnly)
        {
            foreach (Member member in s.Members)
            {
                var assignments = s.All<Assignment>().Where(a => a.MemberId == member.Id && (a.CourseId ?? a.ArticleId).HasValue).ToList();
                var progress = s.All<CourseProgress>().Where(p => p.MemberId == member.Id && p.Course.Entity?.Id != null).ToList();
                var ids = assignments.Select(a => (a.CourseId ?? a.ArticleId).Value).Concat(assignedOnly ? new Guid[0] : progress.Select(p => p.Course.Entity.Id.Value)).Distinct();
                foreach (Guid id in ids)
                {
                    DataEntity item = s.Store.Find(id);
                    if (item is not Course && item is not Article) { continue; }
                    Assignment assignment = assignments.FirstOrDefault(a => (a.CourseId ?? a.ArticleId) == id);
                    CourseProgress course = progress.FirstOrDefault(p => p.Course.Entity.Id == id);
                    DateTime? done = item is Course
                        ? (course != null && course.Completed ? course.DateCompleted : null)
                        : s.All<Signature>().Where(x => x.MemberId == member.Id && x.ContentId == id).Select(x => (DateTime?)x.DateSigned)
                            .Concat(s.All<Session>().Where(x => x.MemberId == member.Id && x.EntityId == id).Select(x => (DateTime?)x.EndDate)).Min();
                    double percent = item is Course ? (course != null && course.Completed ? 1 : Math.Round(course?.PercentComplete ?? 0, 4)) : done.HasValue ? 1 : 0;
                    yield return new Learned(member, item, assignment, percent, course?.FinalScore, done, Minutes(s, member.Id, id), course?.LastUpdated ?? assignment?.DateCreated);
                }
            }
        }

        private static string TeamName(ReportScope s, Guid? id) => s.Store.Find(id)?.Name;

        private static Guid? FirstTeam(ReportScope s, Member member) => s.TeamsOf(member).Select(t => (Guid?)t).FirstOrDefault();

        /// <summary>By person, one row per member and item; by team ("group"), one per team and item with the members' average.</summary>
        private static IEnumerable<object> LearningRows(ReportScope s)
        {
            DateTime? since = s.Since("12months");
            var items = LearnedItems(s, false).Where(l => InPeriod(l.Active, since)).ToList();
            if (s.Filter("group", "person") != "team")
            {
                return items.Select(l => new LearningReport
                {
                    MemberId = l.Member.Id, MemberFirstName = l.Member.FirstName, MemberLastName = l.Member.LastName, MemberJobTitle = l.Member.JobTitle,
                    MemberRoleId = FirstTeam(s, l.Member), MemberRoleName = TeamName(s, FirstTeam(s, l.Member)),
                    ItemName = l.Item.Name, PercentComplete = l.Percent, FinalScore = l.Score, CompletionTime = (l.Item as Course)?.CompletionTime,
                    Duration = l.Minutes, DueDate = l.Assignment?.DueDate, DateCompleted = l.Completed
                });
            }
            return items.SelectMany(l => s.TeamsOf(l.Member).Select(team => (Team: team, Learned: l)))
                .GroupBy(x => (x.Team, x.Learned.Item.Id)).OrderBy(g => TeamName(s, g.Key.Team)).ThenBy(g => g.First().Learned.Item.Name)
                .Select(g => new LearningReport
                {
                    MemberRoleId = g.Key.Team, MemberRoleName = TeamName(s, g.Key.Team), ItemName = g.First().Learned.Item.Name,
                    PercentComplete = g.Average(x => x.Learned.Percent), CompletionTime = (g.First().Learned.Item as Course)?.CompletionTime,
                    Duration = g.Any(x => x.Learned.Minutes.HasValue) ? (int)Math.Round(g.Where(x => x.Learned.Minutes.HasValue).Average(x => x.Learned.Minutes.Value)) : null
                });
        }

        /// <summary>The assignments not yet complete, by person or by team ("group").</summary>
        private static IEnumerable<object> DangerZone(ReportScope s)
        {
            var open = LearnedItems(s, true).Where(l => l.Percent < 1).ToList();
            if (s.Filter("group", "person") != "team")
            {
                return open.Select(l => new AssignedLearningDangerZoneReport
                {
                    MemberId = l.Member.Id, MemberFirstName = l.Member.FirstName, MemberLastName = l.Member.LastName, MemberJobTitle = l.Member.JobTitle,
                    MemberRoleId = FirstTeam(s, l.Member), MemberRoleName = TeamName(s, FirstTeam(s, l.Member)),
                    CourseName = (l.Item as Course)?.Name, ItemName = l.Item.Name, PercentComplete = l.Percent, DueDate = l.Assignment.DueDate,
                    CompletionTime = (l.Item as Course)?.CompletionTime
                });
            }
            return open.SelectMany(l => s.TeamsOf(l.Member).Select(team => (Team: team, Learned: l)))
                .GroupBy(x => (x.Team, x.Learned.Item.Id)).OrderBy(g => TeamName(s, g.Key.Team)).ThenBy(g => g.First().Learned.Item.Name)
                .Select(g => new AssignedLearningDangerZoneReport
                {
                    MemberRoleId = g.Key.Team, MemberRoleName = TeamName(s, g.Key.Team), CourseName = (g.First().Learned.Item as Course)?.Name,
                    ItemName = g.First().Learned.Item.Name, PercentComplete = g.Average(x => x.Learned.Percent), CompletionTime = (g.First().Learned.Item as Course)?.CompletionTime
                });
        }

        /// <summary>Each assigned course, article or collection ("filter") with the assigned members' average progress.</summary>
        private static IEnumerable<object> AssignedProgress(ReportScope s)
        {
            string kind = s.Filter("filter", "course");
            var learned = LearnedItems(s, true).ToList();
            double Percent(Assignment a) => learned.FirstOrDefault(l => l.Member.Id == a.MemberId && l.Item.Id == (a.CourseId ?? a.ArticleId))?.Percent ?? 0;
            var assignments = s.All<Assignment>().Where(a => s.Counts(a.MemberId)).ToList();
            var groups = kind switch
            {
                "collection" => assignments.Where(a => a.CollectionId.HasValue).GroupBy(a => a.CollectionId),
                "article" => assignments.Where(a => a.ArticleId.HasValue && !a.CollectionId.HasValue).GroupBy(a => a.ArticleId),
                _ => assignments.Where(a => a.CourseId.HasValue && !a.CollectionId.HasValue).GroupBy(a => a.CourseId)
            };
            return groups.Select(g => new AssignedLearningProgressReport
            {
                CollectionName = kind == "collection" ? s.Store.Find(g.Key)?.Name ?? g.First().CollectionName : null,
                ArticleName = kind == "article" ? s.Store.Find(g.Key)?.Name ?? g.First().ArticleName : null,
                CourseName = kind != "collection" && kind != "article" ? s.Store.Find(g.Key)?.Name ?? g.First().CourseName : null,
                PercentComplete = g.Average(Percent)
            });
        }

        // ------------------------------------------------------------ content

        private static IEnumerable<T> InCategory<T>(ReportScope s, Func<T, string[]> category) where T : DataEntity
        {
            string chosen = s.Call.Q("category");
            return s.All<T>().Where(c => string.IsNullOrWhiteSpace(chosen) || (category(c) ?? new string[0]).Contains(chosen, StringComparer.OrdinalIgnoreCase)).OrderBy(c => c.Name);
        }

        private static IEnumerable<object> CourseStatistics(ReportScope s) => InCategory<Course>(s, c => c.Category).Select(course =>
        {
            var lessons = s.All<Lesson>().Where(l => CourseOf(s, l)?.Id == course.Id).ToList();
            return new CourseStatisticsReport
            {
                CourseName = course.Name, Instructor = Joined(course.Instructor), Category = Joined(course.Category), NumLessons = lessons.Count,
                NumQuestions = lessons.Sum(l => s.Store.ChildrenOf(l.Id.Value, "Questions").Count()),
                NumLikes = Interactions(s, course.Id, null).Count(i => i.Liked), NumComments = PostsUnder(s, course.Id.Value).Count,
                DatePublished = PublishedOn(course), LastUpdated = course.LastUpdated ?? DateTime.MinValue
            };
        });

        private static IEnumerable<object> CourseDuration(ReportScope s) => InCategory<Course>(s, c => c.Category).Select(course =>
        {
            var minutes = s.Members.Select(m => Minutes(s, m.Id, course.Id)).Where(m => m.HasValue).ToList();
            return new CourseDurationReport
            {
                CourseName = course.Name, Instructor = Joined(course.Instructor), Category = Joined(course.Category), CompletionTime = course.CompletionTime,
                AverageDuration = minutes.Count == 0 ? null : (int)Math.Round(minutes.Average(m => m.Value))
            };
        });

        private static IEnumerable<object> ArticleStatistics(ReportScope s)
        {
            DateTime? since = s.Since("12months");
            return InCategory<Article>(s, a => a.Category).Select(article => new ArticleStatisticsReport
            {
                ArticleName = article.Name, Author = Joined(article.Author), Category = Joined(article.Category),
                NumLikes = Interactions(s, article.Id, since).Count(i => i.Liked), NumDislikes = Interactions(s, article.Id, since).Count(i => i.Disliked),
                NumViews = s.All<Session>().Count(x => x.EntityId == article.Id && s.Counts(x.MemberId) && InPeriod(x.StartDate, since))
                    + s.All<ActivityLog>().Count(x => x.Type == 3 && x.EntityId == article.Id && s.Counts(x.UserId) && InPeriod(x.DateCreated, since)),
                NumComments = PostsUnder(s, article.Id.Value).Count(p => InPeriod(p.DateCreated, since)),
                DatePublished = PublishedOn(article), LastUpdated = article.LastUpdated ?? DateTime.MinValue
            });
        }

        /// <summary>The course a lesson (or question) is in.</summary>
        private static Course CourseOf(ReportScope s, DataEntity item)
        {
            for (int guard = 0; item != null && guard < 50; guard++, item = s.Store.Find((item as EditableContent)?.ParentId))
            {
                if (item is Course course) { return course; }
            }
            return null;
        }

        /// <summary>Counts of the content made in the period ("period"), with the likes of the chosen teams' members.</summary>
        private static (int Count, int Published, int Liked, int Disliked) Usage<T>(ReportScope s, DateTime? since, out List<T> items) where T : DataEntity
        {
            items = s.All<T>().Where(i => InPeriod(i.DateCreated, since)).ToList();
            var interactions = items.SelectMany(i => Interactions(s, i.Id, since)).ToList();
            return (items.Count, items.Count(i => i.Published), interactions.Count(i => i.Liked), interactions.Count(i => i.Disliked));
        }

        private static IEnumerable<object> CourseUsage(ReportScope s)
        {
            var (count, published, liked, _) = Usage(s, s.Since("all"), out List<Course> courses);
            var times = courses.Where(c => c.CompletionTime.HasValue).Select(c => c.CompletionTime.Value).ToList();
            yield return new CourseUsageReport
            {
                Count = count, PublishedCount = published, UnpublishedCount = count - published, LikedCount = liked,
                AverageCompletionTime = times.Count == 0 ? 0 : (int)Math.Round(times.Average())
            };
        }

        private static IEnumerable<object> ArticleUsage(ReportScope s)
        {
            var (count, published, liked, disliked) = Usage(s, s.Since("all"), out List<Article> _);
            yield return new ArticleUsageReport { Count = count, PublishedCount = published, UnpublishedCount = count - published, LikedCount = liked, DislikedCount = disliked };
        }

        // ------------------------------------------------------------ people

        private static IEnumerable<object> PeopleUsage(ReportScope s)
        {
            yield return new PeopleUsageReport
            {
                BackOfficeUserCount = s.All<Garmerio.API.Models.User.User>().Count(),
                MemberCount = s.Members.Count,
                TeamCount = s.Teams?.Count ?? s.All<MemberRole>().Count(),
                SignInCount = SignIns(s, s.Since("all")).Count()
            };
        }

        /// <summary>Each sign-in of the chosen teams' members, newest first.</summary>
        private static IEnumerable<object> SignInDetail(ReportScope s) =>
            SignIns(s, null).OrderByDescending(i => i.DateCreated).Select(i => (Sign: i, Member: (Member)s.Store.Find(i.MemberId))).Select(x => new MemberSignInDetailReport
            {
                Date = x.Sign.DateCreated.Value, FirstName = x.Member.FirstName, LastName = x.Member.LastName, JobTitle = x.Member.JobTitle, Location = x.Member.Location
            });

        /// <summary>Signed articles, and assigned articles not yet signed ("type": all, signed, unsigned), in the period.</summary>
        private static IEnumerable<object> Signatures(ReportScope s)
        {
            DateTime? since = s.Since("12months");
            string type = s.Filter("type", "all");
            var signed = s.All<Signature>().Where(x => s.Counts(x.MemberId) && InPeriod(x.DateSigned, since))
                .Select(x => (Article: s.Store.Find(x.ContentId), Member: s.Store.Find(x.MemberId) as Member, Date: (DateTime?)x.DateSigned));
            var unsigned = s.All<Assignment>().Where(a => a.ArticleId.HasValue && s.Counts(a.MemberId) && !s.All<Signature>().Any(x => x.MemberId == a.MemberId && x.ContentId == a.ArticleId))
                .Select(a => (Article: s.Store.Find(a.ArticleId), Member: s.Store.Find(a.MemberId) as Member, Date: (DateTime?)null));
            return (type == "signed" ? signed : type == "unsigned" ? unsigned : signed.Concat(unsigned))
                .Where(x => x.Article != null && x.Member != null).OrderBy(x => x.Article.Name).ThenBy(x => x.Member.LastName)
                .Select(x => new SignatureReport { ArticleName = x.Article.Name, MemberFullName = x.Member.FullName, DateSigned = x.Date });
        }

        /// <summary>Each question answered by the chosen teams' members, with the share of wrong answers.</summary>
        private static IEnumerable<object> QuestionEfficacy(ReportScope s) =>
            s.All<Quiz>().Where(q => s.Counts(q.MemberId)).SelectMany(q => q.Responses.OfType<MultipleChoiceResponse>())
                .GroupBy(r => r.QuestionId).Select(g => (Question: s.Store.Find(g.Key) as MultipleChoiceQuestion, Responses: g.ToList()))
                .Where(x => x.Question != null).Select(x =>
                {
                    var right = x.Question.Answers.Where(a => a.IsCorrect).Select(a => a.Id.Value).ToHashSet();
                    DataEntity lesson = s.Store.Find(x.Question.ParentId);
                    return new QuestionEfficacyReport
                    {
                        CourseName = CourseOf(s, lesson)?.Name, LessonName = lesson?.Name,
                        QuestionText = Regex.Replace(x.Question.QuestionText ?? string.Empty, "<[^>]+>", " ").Trim(),
                        PercentFailure = x.Responses.Count(r => !right.SetEquals(r.AnswerId)) / (double)x.Responses.Count
                    };
                }).OrderBy(r => r.CourseName).ThenBy(r => r.LessonName);

        // ------------------------------------------------------------ community

        private static IEnumerable<object> CommunityUsage(ReportScope s)
        {
            DateTime? since = s.Since("all");
            var posts = s.All<Post>().Where(p => s.Counts(p.Member.Entity?.Id) && InPeriod(p.DateCreated, since)).ToList();
            var interactions = s.All<Post>().SelectMany(p => Interactions(s, p.Id, since)).ToList();
            yield return new CommunityUsageReport
            {
                TopicCount = s.All<Topic>().Count(t => InPeriod(t.DateCreated, since)),
                DiscussionCount = posts.Count(p => Starts(s, p)), ReplyCount = posts.Count(p => !Starts(s, p)),
                LikedCount = interactions.Count(i => i.Liked), DislikedCount = interactions.Count(i => i.Disliked)
            };
        }

        /// <summary>The first post of a discussion: a post whose parent is a post is a reply (and a comment on content is no discussion).</summary>
        private static bool Starts(ReportScope s, Post post) => s.Store.Find(post.ParentId) is not (Post or Article or Course);

        private static bool Hidden(Post post) => post.Deleted || post.AwaitingApproval || post.DislikeThresholdReached;

        /// <summary>Each discussion the chosen teams' members started in the period, with its replies and likes.</summary>
        private static IEnumerable<object> DiscussionStatistics(ReportScope s)
        {
            DateTime? since = s.Since("12months");
            return s.All<Post>().Where(p => Starts(s, p) && s.Counts(p.Member.Entity?.Id) && InPeriod(p.DateCreated, since)).OrderBy(p => p.Name).Select(post =>
            {
                var replies = PostsUnder(s, post.Id.Value);
                return new DiscussionStatisticsReport
                {
                    DiscussionName = post.Name, AuthorFullName = (s.Store.Find(post.Member.Entity.Id) as UserBase)?.FullName,
                    NumReplies = replies.Count(r => !Hidden(r)), NumHiddenReplies = replies.Count(Hidden),
                    NumLikes = Interactions(s, post.Id, null).Count(i => i.Liked), NumDislikes = Interactions(s, post.Id, null).Count(i => i.Disliked),
                    DateCreated = post.DateCreated.Value, LastActivity = replies.Select(r => r.DateCreated.Value).Append(post.DateCreated.Value).Max()
                };
            });
        }

        /// <summary>Each topic with the discussions and posts of the chosen teams' members in the period.</summary>
        private static IEnumerable<object> TopicStatistics(ReportScope s)
        {
            DateTime? since = s.Since("12months");
            return s.All<Topic>().OrderBy(t => t.Title).Select(topic =>
            {
                var posts = PostsUnder(s, topic.Id.Value).Where(p => s.Counts(p.Member.Entity?.Id) && InPeriod(p.DateCreated, since)).ToList();
                var interactions = posts.SelectMany(p => Interactions(s, p.Id, since)).ToList();
                return new TopicStatisticsReport
                {
                    TopicName = topic.Title ?? topic.Name, NumDiscussions = posts.Count(p => Starts(s, p)), NumPosts = posts.Count,
                    NumLikes = interactions.Count(i => i.Liked), NumDislikes = interactions.Count(i => i.Disliked),
                    DatePublished = PublishedOn(topic), LastUpdated = topic.LastUpdated ?? DateTime.MinValue
                };
            });
        }
    }
}
