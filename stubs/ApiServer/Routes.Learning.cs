// Stands in for the platform's REST API server: a member's learning. The member's own view of course pages (progress,
// which pages are open, quizzes taken, likes), unit progress, sessions, bookmarks, the activity log, quizzes,
// signatures and like counts, each kept in the store and computed from it.
using Garmerio.API.Models.Content;
using Garmerio.API.Models.Interfaces;
using Garmerio.API.Models.Settings;
using Garmerio.API.Models.User;
using Garmerio.Core.Models;

namespace ApiServer
{
    /// <summary>A unit of a course page that a member has completed.</summary>
    public class UnitCompletion : DataEntity
    {
        public Guid MemberId { get; set; }
        public Guid CourseId { get; set; }
        public Guid ContentId { get; set; }
        public Guid UnitId { get; set; }
    }

    /// <summary>One logged activity: its type (as Outcomes numbers them), the entity and the user.</summary>
    public class ActivityLog : DataEntity
    {
        public int Type { get; set; }
        public Guid? EntityId { get; set; }
        public Guid? UserId { get; set; }
    }

    public static partial class ApiServerApp
    {
        static partial void MapLearning(Action<string, string, Func<Call, Answer>> map)
        {
            // A member reads content and a course's outline with the member's own progress in it. The type segment is
            // constrained, so these take precedence over the general routes, whose answer they start from.
            map("GET", "content/{type:minlength(1)}/{id:guid}/{rootId:guid?}", call => ForMember(call, GetContent(call)));
            map("GET", "outline/{type:minlength(1)}/{id:guid}/{rootId:guid?}", call => ForMember(call, Outline(call)));
            map("GET", "progress/{courseId:guid}/{lessonId:guid}/{unitId:guid}", TrackProgress);
            map("GET", "session/{sessionId:guid}/{id:guid}/{rootId:guid?}", TrackSession);
            map("GET", "bookmark/{courseId:guid}/{contentId:guid}", Bookmark);
            map("GET", "activity/log/{type:int}/{entityId:guid?}", LogActivity);
            map("GET", "quiz/generate/{lessonId:guid}", GenerateQuiz);
            map("GET", "quiz/{quizId:guid}/respond/{questionId:guid}", RespondToQuestion);
            map("GET", "quiz/{quizId:guid}/complete", CompleteQuiz);
            map("GET", "sign/{id:guid}", Sign);
            map("GET", "signature/{id:guid}", SignatureOf);
            map("GET", "likes/{contentId:guid}", call => CountInteractions(call, true));
            map("GET", "dislikes/{contentId:guid}", call => CountInteractions(call, false));
        }

        private static Answer MembersOnly(Call call) =>
            call.User == null ? Answer.Fail(401, "Sign in first") : call.User is not Member ? Answer.Fail(403, "Members only") : null;

        // ------------------------------------------------------------ the member's view

        /// <summary>
        /// Fills in what belongs to the signed-in member: on course content the progress, the units done, whether the
        /// page is open and the next one too; on a course its share done, its quizzes and resume page; on a quiz block
        /// the member's quizzes; on liked content the member's own like.
        /// </summary>
        private static Answer ForMember(Call call, Answer answer)
        {
            if (answer.Code != 200 || call.User is not Member member) { return answer; }
            var learning = new Learning(call.Store, member, call.View);
            var answered = new List<DataEntity>();
            Json.Walk(answer.Result, answered.Add);
            foreach (DataEntity e in answered)
            {
                if (e is CourseContent content) { learning.Fill(content); }
                if (e is Lesson lesson) { foreach (QuizUnit quiz in lesson.Units.OfType<QuizUnit>()) { quiz.Quizzes = learning.QuizzesOf(lesson.Id.Value); } }
                if (e is IInteractive interactive) { interactive.Interaction = learning.InteractionOf(e.Id.Value); }
            }
            return answer;
        }

        /// <summary>One member's learning in the store, as the view sees the courses.</summary>
        private class Learning
        {
            private readonly Store store;
            private readonly Member member;
            private readonly View view;

            public Learning(Store store, Member member, View view)
            {
                this.store = store;
                this.member = member;
                this.view = view;
            }

            /// <summary>The units that count toward progress: every block but sections and spacers.</summary>
            public static bool Counts(UnitBase unit) => unit != null && !unit.IsSection && !unit.IsSpacer;

            public List<Lesson> Pages(Guid courseId) => store.PagesOf(courseId, view);

            public Lesson Shown(Lesson page) => store.Visible(page, view) as Lesson;

            public HashSet<Guid> Done(Guid contentId) =>
                store.All.OfType<UnitCompletion>().Where(c => c.MemberId == member.Id && c.ContentId == contentId).Select(c => c.UnitId).ToHashSet();

            /// <summary>The page's counted units the member has done.</summary>
            public int DoneOn(Lesson page)
            {
                HashSet<Guid> done = Done(page.Id.Value);
                return Shown(page)?.Units.Count(u => Counts(u) && done.Contains(u.Id ?? Guid.Empty)) ?? 0;
            }

            public int UnitsOn(Lesson page) => Shown(page)?.Units.Count(Counts) ?? 0;

            public bool Complete(Lesson page) => DoneOn(page) >= UnitsOn(page);

            /// <summary>A page is open once every page before it in the course is complete.</summary>
            public bool Open(List<Lesson> pages, Guid pageId)
            {
                int index = pages.FindIndex(p => p.Id == pageId);
                return index >= 0 && pages.Take(index).All(Complete);
            }

            public CourseProgress ProgressRecord(Guid courseId) =>
                store.All.OfType<CourseProgress>().FirstOrDefault(p => p.MemberId == member.Id && p.Course.Entity?.Id == courseId);

            /// <summary>
            /// The member's progress in a course, brought up to date: the share of units done, complete when every
            /// unit is, the date it first was, the final score (the mean of each quiz page's best completed score)
            /// and a certificate code.
            /// </summary>
            public CourseProgress Refresh(Course course, Guid? currentContentId = null)
            {
                CourseProgress progress = ProgressRecord(course.Id.Value) ?? new CourseProgress { MemberId = member.Id, Course = new PointerItem<Course> { Entity = new Course { Id = course.Id, Name = course.Name } } };
                List<Lesson> pages = Pages(course.Id.Value);
                int total = pages.Sum(UnitsOn), done = pages.Sum(DoneOn);
                progress.PercentComplete = total == 0 ? 0 : Math.Min(1f, (float)done / total);
                progress.CurrentContentId = currentContentId ?? progress.CurrentContentId;
                var scores = pages.Select(p => QuizzesOf(p.Id.Value).Where(q => q.Completed).Select(q => q.FinalScore ?? 0).DefaultIfEmpty(-1).Max()).Where(s => s >= 0).ToList();
                progress.FinalScore = scores.Count == 0 ? null : scores.Average();
                if (total > 0 && done >= total && !progress.Completed)
                {
                    progress.Completed = true;
                    progress.DateCompleted = DateTime.UtcNow;
                }
                progress.Id ??= Guid.NewGuid();
                if (progress.Completed) { progress.CertificateCode ??= progress.Id.Value.ToString("N").Substring(0, 10).ToUpperInvariant(); }
                return (CourseProgress)store.Save(progress, new SaveOptions(), member).Record;
            }

            public EntityList<Quiz> QuizzesOf(Guid lessonId) =>
                new EntityList<Quiz>(store.All.OfType<Quiz>().Where(q => q.MemberId == member.Id && q.LessonId == lessonId).OrderBy(q => q.DateCreated).Select(q => Json.Copy(q)));

            /// <summary>The member's latest like or dislike of the content.</summary>
            public ContentInteraction InteractionOf(Guid contentId) =>
                store.All.OfType<ContentInteraction>().Where(i => i.MemberId == member.Id && i.ContentId == contentId).OrderByDescending(i => i.LastUpdated).FirstOrDefault();

            public void Fill(CourseContent content)
            {
                if (store.CourseOf(content) is not Course course) { return; }
                CourseProgress progress = ProgressRecord(course.Id.Value);
                content.CourseProgress = progress == null ? null : (CourseProgress)store.Shallow(progress, view);
                List<Lesson> pages = Pages(course.Id.Value);
                if (content is Course whole)
                {
                    whole.CompletedUnits = pages.Sum(DoneOn);
                    whole.PercentComplete = progress?.PercentComplete ?? 0;
                    whole.TimeCompleted = (int)Math.Round((whole.CompletionTime ?? 0) * whole.PercentComplete);
                    whole.TotalQuizzes = pages.Sum(p => Shown(p)?.Units.OfType<QuizUnit>().Count() ?? 0);
                    // A course opens at the page the member was last on.
                    Lesson resume = pages.FirstOrDefault(p => p.Id == progress?.CurrentContentId);
                    if (resume != null && content.Id == course.Id) { whole.NextContent.Entity = (CourseContent)store.Shallow(resume, view); }
                }
                else if (content is Lesson page)
                {
                    content.CompletedUnits = DoneOn(page);
                    content.Accessible = Open(pages, page.Id.Value);
                    content.NextContentAccessible = content.NextContentAccessible && Complete(page);
                }
                else if (content is CourseCompletionContent)
                {
                    content.Accessible = pages.All(Complete);
                }
            }
        }

        // ------------------------------------------------------------ progress, sessions, bookmarks, activity

        /// <summary>A unit done: it counts once, on a page of the course that is open to the member.</summary>
        private static Answer TrackProgress(Call call)
        {
            if (MembersOnly(call) is Answer denied) { return denied; }
            var learning = new Learning(call.Store, (Member)call.User, call.View);
            if (call.Store.Find(call.RouteGuid("courseId")) is not Course course) { return NotFound("The course was not found"); }
            List<Lesson> pages = learning.Pages(course.Id.Value);
            Lesson page = pages.FirstOrDefault(p => p.Id == call.RouteGuid("lessonId"));
            if (page == null) { return NotFound("The page is not in this course"); }
            UnitBase unit = learning.Shown(page).Units.FirstOrDefault(u => u.Id == call.RouteGuid("unitId"));
            if (unit == null) { return NotFound("The block is not on this page"); }
            if (!Learning.Counts(unit)) { return Answer.Fail(400, "This block does not count toward progress"); }
            if (!learning.Open(pages, page.Id.Value)) { return Answer.Fail(403, "This page is not open yet"); }
            if (learning.Done(page.Id.Value).Contains(unit.Id.Value)) { return Answer.Fail(409, "This block is already done"); }
            call.Store.Save(new UnitCompletion { MemberId = call.User.Id.Value, CourseId = course.Id.Value, ContentId = page.Id.Value, UnitId = unit.Id.Value }, new SaveOptions(), call.User);
            return Answer.Ok(Json.Copy(learning.Refresh(course)));
        }


        /// <summary>A session keeps its first start; each call moves its end to now.</summary>
        private static Answer TrackSession(Call call)
        {
            if (MembersOnly(call) is Answer denied) { return denied; }
            if (call.Store.Find(call.RouteGuid("id")) == null) { return NotFound(); }
            DateTime now = DateTime.UtcNow;
            var session = call.Store.Find(call.RouteGuid("sessionId")) as Session;
            if (session != null && session.MemberId != call.User.Id) { return Answer.Fail(403, "Not your session"); }
            session ??= new Session { Id = call.RouteGuid("sessionId"), MemberId = call.User.Id, EntityId = call.RouteGuid("id").Value, RootEntityId = call.RouteGuid("rootId"), StartDate = now };
            session.EndDate = now;
            return Answer.Ok(Json.Copy(call.Store.Save(session, new SaveOptions(), call.User).Record));
        }

        private static Answer Bookmark(Call call)
        {
            if (MembersOnly(call) is Answer denied) { return denied; }
            var learning = new Learning(call.Store, (Member)call.User, call.View);
            if (call.Store.Find(call.RouteGuid("courseId")) is not Course course) { return NotFound("The course was not found"); }
            Guid? contentId = call.RouteGuid("contentId");
            if (!learning.Pages(course.Id.Value).Any(p => p.Id == contentId)) { return NotFound("The page is not in this course"); }
            return Answer.Ok(Json.Copy(learning.Refresh(course, contentId)));
        }

        private static Answer LogActivity(Call call)
        {
            if (call.User == null) { return Answer.Fail(401, "Sign in first"); }
            Guid? entityId = call.RouteGuid("entityId");
            if (entityId.HasValue && call.Store.Find(entityId) == null) { return NotFound(); }
            var log = new ActivityLog { Type = int.Parse(call.Route("type")), EntityId = entityId, UserId = call.User.Id };
            return Answer.Ok(Json.Copy(call.Store.Save(log, new SaveOptions(), call.User).Record));
        }

        // ------------------------------------------------------------ quizzes

        /// <summary>
        /// A new quiz for the page: its quiz block's number of questions drawn at random from the page's question bank,
        /// kept for a member. The pass mark is the quiz settings' passing grade.
        /// </summary>
        private static Answer GenerateQuiz(Call call)
        {
            if (call.User == null) { return Answer.Fail(401, "Sign in first"); }
            if (call.Store.Find(call.RouteGuid("lessonId")) is not Lesson record || call.Store.Compose(record, call.View, 2) is not Lesson lesson) { return NotFound("The page was not found"); }
            QuizUnit block = lesson.Units.OfType<QuizUnit>().FirstOrDefault();
            if (block == null) { return Answer.Fail(400, "This page has no quiz"); }
            var random = new Random();
            List<Question> drawn = lesson.Questions.OrderBy(q => random.Next()).Take(block.NumQuizQuestions ?? lesson.Questions.Count).ToList();
            for (int i = 0; i < drawn.Count; i++) { drawn[i].SortOrder = i; }
            var settings = call.Store.All.OfType<LearningQuizSettings>().FirstOrDefault() ?? new LearningQuizSettings();
            var quiz = new Quiz
            {
                Id = Guid.NewGuid(), Name = lesson.Name, LessonId = lesson.Id, MemberId = call.User is Member ? call.User.Id : null,
                PassingPercentage = settings.PassingPercentage
            };
            quiz.Questions.AddRange(drawn);
            return Answer.Ok(call.User is Member ? Json.Copy(call.Store.Save(quiz, new SaveOptions(), call.User).Record) : quiz);
        }

        private static Answer MembersQuiz(Call call, out Quiz quiz)
        {
            quiz = call.Store.Find(call.RouteGuid("quizId")) as Quiz;
            if (MembersOnly(call) is Answer denied) { return denied; }
            if (quiz == null) { return NotFound("The quiz was not found"); }
            return quiz.MemberId != call.User.Id ? Answer.Fail(403, "Not your quiz") : quiz.Completed ? Answer.Fail(409, "This quiz is already complete") : null;
        }

        /// <summary>The answer is the chosen answers' ids, comma-separated; it replaces an earlier answer to the question.</summary>
        private static Answer RespondToQuestion(Call call)
        {
            if (MembersQuiz(call, out Quiz quiz) is Answer denied) { return denied; }
            if (quiz.Questions.FirstOrDefault(q => q.Id == call.RouteGuid("questionId")) is not MultipleChoiceQuestion question) { return NotFound("The question is not in this quiz"); }
            var chosen = (call.Q("answer") ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
            if (chosen.Count == 0) { return Answer.Fail(400, "Choose an answer"); }
            if (chosen.Any(a => !Guid.TryParse(a, out Guid id) || question.Answers.All(x => x.Id != id))) { return Answer.Fail(400, "That is not an answer to this question"); }
            quiz.Responses.RemoveAll(r => r.QuestionId == question.Id);
            quiz.Responses.Add(new MultipleChoiceResponse { Id = Guid.NewGuid(), QuestionId = question.Id.Value, AnswerId = chosen.Select(Guid.Parse).Distinct().ToArray() });
            return Answer.Ok(Json.Copy(call.Store.Save(quiz, new SaveOptions(), call.User).Record));
        }

        /// <summary>
        /// The score is the share of questions answered exactly right (all the correct answers and no other); the quiz
        /// is passed at the pass mark. The course's progress takes the new score.
        /// </summary>
        private static Answer CompleteQuiz(Call call)
        {
            if (MembersQuiz(call, out Quiz quiz) is Answer denied) { return denied; }
            int right = quiz.Questions.OfType<MultipleChoiceQuestion>().Count(q =>
                quiz.Responses.OfType<MultipleChoiceResponse>().FirstOrDefault(r => r.QuestionId == q.Id) is MultipleChoiceResponse r &&
                r.AnswerId.ToHashSet().SetEquals(q.Answers.Where(a => a.IsCorrect).Select(a => a.Id.Value)));
            quiz.FinalScore = quiz.Questions.Count == 0 ? 0 : (double)right / quiz.Questions.Count;
            quiz.Passed = quiz.FinalScore * 100 >= quiz.PassingPercentage;
            quiz.Completed = true;
            quiz.DateCompleted = DateTime.UtcNow;
            Quiz saved = (Quiz)call.Store.Save(quiz, new SaveOptions(), call.User).Record;
            if (call.Store.CourseOf(call.Store.Find(quiz.LessonId)) is Course course) { new Learning(call.Store, (Member)call.User, call.View).Refresh(course); }
            return Answer.Ok(Json.Copy(saved));
        }

        // ------------------------------------------------------------ signatures and likes

        /// <summary>A member signs a page once; signing again answers the first signature.</summary>
        private static Answer Sign(Call call)
        {
            if (MembersOnly(call) is Answer denied) { return denied; }
            if (call.Store.Visible(call.Store.Find(call.RouteGuid("id")), call.View) is not EditableContent content) { return NotFound(); }
            Signature signature = SignatureOf(call.Store, call.User, content.Id.Value)
                ?? (Signature)call.Store.Save(new Signature { ContentId = content.Id, MemberId = call.User.Id, DateSigned = DateTime.UtcNow }, new SaveOptions(), call.User).Record;
            return Answer.Ok(Json.Copy(signature));
        }

        private static Signature SignatureOf(Store store, UserBase user, Guid contentId) =>
            store.All.OfType<Signature>().FirstOrDefault(s => s.MemberId == user.Id && s.ContentId == contentId);

        private static Answer SignatureOf(Call call)
        {
            if (MembersOnly(call) is Answer denied) { return denied; }
            Signature signature = SignatureOf(call.Store, call.User, call.RouteGuid("id").Value);
            return signature == null ? NotFound("Not signed") : Answer.Ok(Json.Copy(signature));
        }

        /// <summary>The content's likes (or dislikes): each member's latest interaction with it, as every read counts them.</summary>
        private static Answer CountInteractions(Call call, bool likes)
        {
            if (call.User == null) { return Answer.Fail(401, "Sign in first"); }
            if (call.Store.Find(call.RouteGuid("contentId")) is not IInteractive) { return NotFound(); }
            var latest = call.Store.LatestInteractions(call.RouteGuid("contentId").Value);
            return Answer.Ok(latest.Count(i => likes ? i.Liked : i.Disliked));
        }
    }
}
