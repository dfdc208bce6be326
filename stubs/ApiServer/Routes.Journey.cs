// The learner's routes of the API stand-in: the course library's filters, a member's course progress and bookmark,
// the learning journey (current assignments and history), the average quiz score, the member's own notifications,
// and the files of external (SCORM) courses. Progress is one CourseProgress record per member and course.
using System.Reflection;
using Garmerio.API.Models.Content;
using Garmerio.API.Models.Notifications;
using Garmerio.API.Models.User;
using Garmerio.Core.Models;

namespace ApiServer
{
    public static partial class ApiServerApp
    {
        static partial void MapJourney(Action<string, string, Func<Call, Answer>> map);

        static partial void MapJourney(Action<string, string, Func<Call, Answer>> map)
        {
            map("GET", "content/Course", call => Learner(call, Page(call, typeof(Course), CourseFilter(call, call.Store.All))));
            map("GET", "content/Course/{id:guid}/{rootId:guid?}", call => Learner(call, ForMember(call, GetContent(call))));
            map("GET", "search/Course", SearchCourses);
            map("GET", "content/Article", call => Page(call, typeof(Article), ArticleFilter(call, call.Store.All)));
            map("GET", "search/Article", call => SearchAmong(call, typeof(Article), ArticleFilter(call, call.Store.All)));
            map("POST", "content/CourseProgress", SaveProgress);
            map("GET", "progress/{courseId:guid}", GetProgress);
            map("GET", "bookmark/{courseId:guid}", GetBookmark);
            map("GET", "journey", Journey);
            map("GET", "quiz/average", AverageQuizScore);
            map("GET", "content/UserNotification", MyNotifications);
            map("GET", "external/{fileId}/{**path}", ExternalFile);
        }

        // ------------------------------------------------------------ a member's progress

        private static bool Done(CourseProgress progress) => progress.Completed || progress.PercentComplete >= 1f;

        /// <summary>The member's progress record in the course (the latest, should there be more).</summary>
        private static CourseProgress ProgressOf(Store store, Guid? memberId, Guid? courseId) =>
            memberId == null ? null : store.All.OfType<CourseProgress>()
                .Where(p => p.MemberId == memberId && p.Course.Entity?.Id == courseId)
                .OrderByDescending(p => p.LastUpdated).FirstOrDefault();

        /// <summary>A progress record as the member gets it: its course as a pointer (id and name) only.</summary>
        private static CourseProgress Shown(Store store, CourseProgress progress)
        {
            CourseProgress copy = Json.Copy(progress);
            DataEntity course = store.Find(progress.Course.Entity?.Id);
            copy.Course = new PointerItem<Course>(new Course { Id = course?.Id, Name = course?.Name });
            return copy;
        }

        /// <summary>Every course in the answer carries the signed-in member's progress, share done and minutes done.</summary>
        private static Answer Learner(Call call, Answer answer)
        {
            if (call.User is not Member member || answer.Result == null) { return answer; }
            var courses = new List<Course>();
            Json.Walk(answer.Result, e => { if (e is Course course) { courses.Add(course); } });
            foreach (Course course in courses)
            {
                CourseProgress progress = ProgressOf(call.Store, member.Id, course.Id);
                if (progress == null) { continue; }
                course.CourseProgress = Shown(call.Store, progress);
                course.PercentComplete = progress.PercentComplete;
                course.TimeCompleted = (int)Math.Round((course.CompletionTime ?? 0) * progress.PercentComplete);
            }
            return answer;
        }

        /// <summary>
        /// A member's progress as posted (the course, the share done, SCORM values, the current page): one record per
        /// member and course; a share of 1 completes the course, and a completed course stays completed.
        /// </summary>
        private static Answer SaveProgress(Call call)
        {
            if (call.Admin) { return Save(call); }
            if (call.User is not Member member) { return Answer.Fail(403, "Members only"); }
            var posted = Json.Read(call.Body ?? string.Empty, typeof(DataEntity)) as CourseProgress;
            if (posted == null || call.Store.Find(posted.Course.Entity?.Id) is not Course course) { return Answer.Fail(400, "Post the progress of a course"); }
            CourseProgress existing = ProgressOf(call.Store, member.Id, course.Id);
            posted.Id = existing?.Id ?? posted.Id;
            posted.MemberId = member.Id;
            posted.Course = new PointerItem<Course>(new Course { Id = course.Id, Name = course.Name });
            posted.PercentComplete = Math.Clamp(posted.PercentComplete, 0f, 1f);
            posted.Completed = (existing != null && Done(existing)) || Done(posted);
            if (posted.Completed)
            {
                posted.PercentComplete = 1f;
                posted.DateCompleted = existing?.DateCompleted ?? posted.DateCompleted ?? DateTime.UtcNow;
            }
            var (code, message, record) = call.Store.Save(posted, new SaveOptions(), member);
            return code != 200 ? Answer.Fail(code, message) : Answer.Ok(Shown(call.Store, (CourseProgress)record));
        }

        /// <summary>The member's progress in the course; asking for it starts the course.</summary>
        private static Answer GetProgress(Call call)
        {
            if (call.User is not Member member) { return Answer.Fail(403, "Members only"); }
            if (call.Store.Visible(call.Store.Find(call.RouteGuid("courseId")), call.View) is not Course course) { return NotFound("The course was not found"); }
            CourseProgress progress = ProgressOf(call.Store, member.Id, course.Id);
            if (progress == null)
            {
                var started = new CourseProgress { MemberId = member.Id, Course = new PointerItem<Course>(new Course { Id = course.Id, Name = course.Name }) };
                progress = (CourseProgress)call.Store.Save(started, new SaveOptions(), member).Record;
            }
            return Answer.Ok(Shown(call.Store, progress));
        }

        /// <summary>The page of the course the member was last on.</summary>
        private static Answer GetBookmark(Call call)
        {
            if (call.User is not Member member) { return Answer.Fail(403, "Members only"); }
            CourseProgress progress = ProgressOf(call.Store, member.Id, call.RouteGuid("courseId"));
            DataEntity page = call.Store.Find(progress?.CurrentContentId);
            DataEntity shown = page == null ? null : call.Store.Shallow(page, call.View);
            return shown == null ? NotFound("There is no bookmark in this course") : Answer.Ok(shown);
        }

        // ------------------------------------------------------------ the course library and article lists

        private static IEnumerable<Assignment> AssignmentsOf(Store store, Guid? memberId) =>
            store.All.OfType<Assignment>().Where(a => memberId != null && a.MemberId == memberId);

        /// <summary>
        /// The "courses" filter for the signed-in member: my (assigned), inprogress, notstarted, completed, favorites
        /// (liked), external, linked, new (added in the last 30 days); without it every course.
        /// </summary>
        private static IEnumerable<DataEntity> CourseFilter(Call call, IEnumerable<DataEntity> records)
        {
            Store store = call.Store;
            Guid? me = (call.User as Member)?.Id;
            IEnumerable<Course> courses = records.OfType<Course>();
            switch (call.Q("courses")?.ToLowerInvariant())
            {
                case "my": return courses.Where(c => AssignmentsOf(store, me).Any(a => a.CourseId == c.Id));
                case "inprogress": return courses.Where(c => ProgressOf(store, me, c.Id) is CourseProgress p && !Done(p));
                case "notstarted": return courses.Where(c => ProgressOf(store, me, c.Id) == null);
                case "completed": return courses.Where(c => ProgressOf(store, me, c.Id) is CourseProgress p && Done(p));
                case "favorites": return courses.Where(c => store.All.OfType<ContentInteraction>().Any(i => i.MemberId == me && i.ContentId == c.Id && i.Liked));
                case "external": return courses.OfType<ExternalCourse>();
                case "linked": return courses.OfType<LinkedCourse>();
                case "new": return courses.Where(c => c.DateCreated >= DateTime.UtcNow.AddDays(-30));
                default: return courses;
            }
        }

        /// <summary>Courses scored against the query as in Search, within the "courses" filter.</summary>
        private static Answer SearchCourses(Call call) =>
            Learner(call, SearchAmong(call, typeof(Course), CourseFilter(call, call.Store.All)));

        /// <summary>The "filter" on articles for the signed-in member: my (assigned), assignedinprogress (assigned, viewed, not signed), completed (signed).</summary>
        private static IEnumerable<DataEntity> ArticleFilter(Call call, IEnumerable<DataEntity> records)
        {
            Store store = call.Store;
            Guid? me = (call.User as Member)?.Id;
            bool Signed(Article a) => store.All.OfType<Signature>().Any(s => s.MemberId == me && s.ContentId == a.Id);
            bool Assigned(Article a) => AssignmentsOf(store, me).Any(x => x.ArticleId == a.Id);
            bool Viewed(Article a) => store.All.OfType<Session>().Any(s => s.MemberId == me && s.EntityId == a.Id);
            IEnumerable<Article> articles = records.OfType<Article>();
            switch (call.Q("filter")?.ToLowerInvariant())
            {
                case "my": return articles.Where(Assigned);
                case "assignedinprogress": return articles.Where(a => Assigned(a) && Viewed(a) && !Signed(a));
                case "completed": return articles.Where(Signed);
                default: return articles;
            }
        }

        // ------------------------------------------------------------ learning journey

        /// <summary>type current: the member's assignments not yet done, by due date; type history: what the member completed, newest first.</summary>
        private static Answer Journey(Call call)
        {
            if (call.User is not Member member) { return Answer.Fail(403, "Members only"); }
            bool history = string.Equals(call.Q("type"), "history", StringComparison.OrdinalIgnoreCase);
            List<Assignment> items = history ? History(call, member) : Current(call, member);
            var (page, paging) = Lists.Slice(call, items);
            return Learner(call, Answer.Ok(new EntityList<Assignment>(page), paging));
        }

        /// <summary>An assignment filled in: the item as the view sees it, its name, the member's progress or signature.</summary>
        private static Assignment Entry(Call call, Guid memberId, Assignment assignment)
        {
            Assignment entry = Json.Copy(assignment);
            DataEntity record = call.Store.Find(assignment.CourseId ?? assignment.ArticleId);
            entry.Item = record == null ? null : call.Store.Compose(record, call.View, call.View.Depth);
            entry.ItemName = entry.Item?.Name;
            if (entry.Item is Course) { entry.CourseName = entry.Item.Name; }
            if (entry.Item is Article) { entry.ArticleName = entry.Item.Name; }
            CourseProgress progress = entry.Item is Course ? ProgressOf(call.Store, memberId, entry.Item.Id) : null;
            entry.Progress = progress == null ? null : Shown(call.Store, progress);
            entry.Signature = entry.Item is Article ? call.Store.All.OfType<Signature>().FirstOrDefault(s => s.MemberId == memberId && s.ContentId == entry.Item.Id) : null;
            return entry;
        }

        private static List<Assignment> Current(Call call, Member member) =>
            AssignmentsOf(call.Store, member.Id).Select(a => Entry(call, member.Id.Value, a))
                .Where(a => a.Item != null && a.Signature == null && (a.Progress == null || !Done(a.Progress)))
                .OrderBy(a => a.DueDate ?? DateTime.MaxValue).ThenBy(a => a.ItemName).ToList();

        /// <summary>Completed courses and signed articles, each dated (DueDate) by the day it was done.</summary>
        private static List<Assignment> History(Call call, Member member)
        {
            Guid me = member.Id.Value;
            var courses = call.Store.All.OfType<CourseProgress>().Where(p => p.MemberId == me && Done(p))
                .Select(p => (Assignment: new Assignment { Id = p.Id, MemberId = me, CourseId = p.Course.Entity?.Id }, Day: p.DateCompleted ?? p.LastUpdated));
            var articles = call.Store.All.OfType<Signature>().Where(s => s.MemberId == me)
                .Select(s => (Assignment: new Assignment { Id = s.Id, MemberId = me, ArticleId = s.ContentId }, Day: (DateTime?)s.DateSigned));
            return courses.Concat(articles).Select(x =>
            {
                Assignment entry = Entry(call, me, x.Assignment);
                entry.DueDate = x.Day?.Date;
                return entry;
            }).Where(a => a.Item != null).OrderByDescending(a => a.DueDate).ThenBy(a => a.ItemName).ToList();
        }

        /// <summary>The average final score of the member's completed quizzes (none: no score).</summary>
        private static Answer AverageQuizScore(Call call)
        {
            if (call.User is not Member member) { return Answer.Fail(403, "Members only"); }
            var scores = call.Store.All.OfType<Quiz>().Where(q => q.MemberId == member.Id && q.Completed && q.FinalScore.HasValue).Select(q => q.FinalScore.Value).ToList();
            return Answer.Ok(new AverageScore { Score = scores.Count == 0 ? null : scores.Average() });
        }

        // ------------------------------------------------------------ notifications

        /// <summary>The signed-in user's own notifications, newest first unless sorted; "filter" unread leaves out those read.</summary>
        private static Answer MyNotifications(Call call)
        {
            if (call.User == null) { return Answer.Fail(401, "Sign in first"); }
            bool unread = string.Equals(call.Q("filter"), "unread", StringComparison.OrdinalIgnoreCase);
            var mine = call.Store.All.OfType<UserNotification>().Where(n => (call.Admin || n.UserId == call.User.Id) && !(unread && n.Read));
            List<UserNotification> shown = Lists.Filter(call, typeof(UserNotification), mine);
            List<UserNotification> ordered = string.IsNullOrWhiteSpace(call.Q("sort")) ? shown.OrderByDescending(n => n.DateCreated).ToList() : Lists.Sort(call, shown);
            var (page, paging) = Lists.Slice(call, ordered);
            return Answer.Ok(page.Select(n => call.Store.Compose(n, call.View, call.View.Depth)).ToList(), paging);
        }

        // ------------------------------------------------------------ external courses

        /// <summary>
        /// A file of an external course's unpacked package (the stand-in keeps it in its folder external/{file id}), for a
        /// package an external course in the store holds; the file comes back as a ContentFile with its bytes.
        /// </summary>
        private static Answer ExternalFile(Call call)
        {
            string fileId = call.Route("fileId");
            bool held = call.Store.All.OfType<ExternalCourse>().Any(c => c.File.Entity?.Id?.ToString("N") == fileId);
            string root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "external", fileId ?? string.Empty));
            string file = Path.GetFullPath(Path.Combine(root, call.Route("path") ?? "index.html"));
            if (!held || !file.StartsWith(root + Path.DirectorySeparatorChar) || !File.Exists(file)) { return NotFound("The course file was not found"); }
            return Answer.Ok(new ContentFile { Filename = Path.GetFileName(file), FileData = File.ReadAllBytes(file) });
        }
    }
}
