/*
 * Drives the learner's client components through bUnit against the API test context. Each test
 * signs in as the same learner, renders a component and waits for its asynchronous loads to show
 * in the markup. It then checks rendered text, the URI the NavigationManager moved to, recorded JS
 * interop calls, or progress read straight back from the data service. Loads and saves finish
 * after the render returns, so the helpers Library, Quiet and the polling Progress overload are
 * what keep the assertions deterministic. Clicks run through InvokeAsync, on the renderer's
 * dispatcher, once the markup has stopped changing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bunit;
using Garmerio.API.Models.Content;
using Garmerio.API.Models.Notifications;
using Garmerio.API.Models.User;
using Garmerio.Components.Client.LearningContent;
using Garmerio.Components.Client.Reporting;
using Garmerio.Components.Notifications;
using Garmerio.Core.Models;
using Garmerio.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Garmerio.Tests
{
    /// <summary>The learner's screens: course library, course page, external course, dashboard, learning journey, notifications.</summary>
    public class JourneyTests : ApiTestContext
    {
        /// <summary>
        /// Course ids from the seeded data that several tests share; they are passed as strings or
        /// parsed with Guid.Parse as each API expects.
        /// </summary>
        private const string SafetyBasics = "c0000000-0000-0000-0000-000000000001";
        private const string ScormCourse = "c7000000-0000-0000-0000-000000000001";
        private const string LinkedCourse = "c7000000-0000-0000-0000-000000000002";
        /// <summary>
        /// Upper bound for every WaitForAssertion here; the assertion is retried on each render
        /// until it passes or this time runs out.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);

        /// <summary>
        /// Read afresh on every use, so it reflects the latest navigation a click caused rather
        /// than the URI when the test began.
        /// </summary>
        private string Uri => Services.GetRequiredService<NavigationManager>().Uri;

        /// <summary>
        /// Every test in this class calls this first, so the expected titles, counts and progress
        /// below are this one learner's.
        /// </summary>
        private Task SignIn() => SignIn("alex", "Learn2024!");

        /// <summary>
        /// Unpolled read of the signed-in member's stored CourseProgress, cast from the response
        /// Result; it returns whatever is stored at that moment, even while a save is still in
        /// flight.
        /// </summary>
        private async Task<CourseProgress> Progress(string courseId) => (CourseProgress)(await Data.GetAsync(Routes.CourseProgress(Guid.Parse(courseId)))).Result;

        /// <summary>
        /// Renders the course list and applies the query parameters as a URL would; it returns only
        /// after titles or the empty-list message exist and the markup has stopped changing.
        /// </summary>
        private async Task<IRenderedComponent<CsCoursesList>> Library(Dictionary<string, string> query)
        {
            var cut = Render<CsCoursesList>();
            // Run through InvokeAsync so the state change and the re-render it triggers happen on
            // the renderer's dispatcher.
            await cut.InvokeAsync(() => cut.Instance.UpdateQueryParams(query));
            // The selector matches either outcome, so a filter that yields no courses still ends
            // the wait instead of timing out.
            cut.WaitForAssertion(() => Assert.NotEmpty(cut.FindAll("[cs-content-panel] .title, .no-content")), Wait);
            // Without this, the pager's extra render could replace elements between a later find
            // and click.
            await Quiet(cut);
            return cut;
        }

        /// <summary>Waits until the list has stopped re-rendering (the pager renders once more after the data is in).</summary>
        private static async Task Quiet(IRenderedComponent<IComponent> cut)
        {
            string markup;
            // Snapshots the markup, pauses 150 ms and compares; it loops until one full pause
            // passes with no change, and it has no iteration limit.
            do { markup = cut.Markup; await Task.Delay(150); } while (markup != cut.Markup);
        }

        /// <summary>The member's progress in the course once the saves in flight have landed.</summary>
        private async Task<CourseProgress> Progress(string courseId, Func<CourseProgress, bool> settled)
        {
            CourseProgress progress = null;
            // Polls up to 100 times, 50 ms apart (about five seconds at most), stopping as soon as
            // settled returns true; the first read is not delayed.
            for (int i = 0; i < 100 && (progress == null || !settled(progress)); i++)
            {
                if (i > 0) await Task.Delay(50);
                progress = await Progress(courseId);
            }
            // If the predicate never holds, the last read is still returned, so the caller's own
            // asserts report the mismatch.
            return progress;
        }

        /// <summary>
        /// Titles in document order; callers compare whole arrays, so both order and count matter.
        /// </summary>
        private static string[] Titles(IRenderedComponent<IComponent> cut) => cut.FindAll("[cs-content-panel] .title").Select(t => t.TextContent).ToArray();

        [Fact]
        public async Task CourseLibraryPagesAndOpensACourseWithABackLink()
        {
            await SignIn();
            var cut = await Library(new Dictionary<string, string>());
            Assert.Contains("All Courses", cut.Markup);
            // The first page of the unfiltered library holds twelve cards; the remaining titles
            // appear on page 2 below.
            Assert.Equal(12, Titles(cut).Length);

            // The page link is chosen by its text rather than its position, and the click runs
            // inside InvokeAsync so the load it starts goes through the dispatcher.
            await cut.InvokeAsync(() => cut.FindAll("[cs-paging] .pages a").Single(a => a.TextContent == "2").Click());
            cut.WaitForAssertion(() => Assert.Equal(new[] { "Working at Height", "Workplace Safety Basics" }, Titles(cut)), Wait);

            // Waits out the pager's trailing render so the panel clicked next belongs to the final
            // markup.
            await Quiet(cut);
            // The last panel on page 2 is the SafetyBasics course, which the URI check confirms.
            await cut.InvokeAsync(() => cut.FindAll("[cs-content-panel]").Last().Click());
            cut.WaitForAssertion(() => Assert.EndsWith("/course/" + SafetyBasics, Uri), Wait);
            // Opening a course from the list records a back link in the shared state, titled after
            // the list it came from.
            Assert.Equal("Course List", State.GetBackLink().Title);
        }

        /// <summary>
        /// Each row maps one query key and value to a heading and the exact ordered titles; the
        /// titles are comma-joined to fit an attribute argument and are split back before
        /// comparing.
        /// </summary>
        [Theory]
        [InlineData("courses", "my", "Assigned Courses", "Fire Safety,First Aid Essentials,Manual Handling (SCORM),Workplace Safety Basics")]
        [InlineData("courses", "inprogress", "In-Progress Courses", "Workplace Safety Basics")]
        [InlineData("courses", "completed", "Completed Courses", "Fire Safety")]
        [InlineData("courses", "favorites", "Favorite Courses", "Forklift Operation")]
        [InlineData("courses", "external", "Imported Courses", "Manual Handling (SCORM)")]
        [InlineData("courses", "linked", "Linked Courses", "First Aid Essentials")]
        [InlineData("courses", "new", "New Courses", "Manual Handling (SCORM)")]
        [InlineData("category", "Equipment", "Courses - Equipment", "Driving for Work,Forklift Operation")]
        public async Task LibraryFiltersComeFromTheQuery(string key, string value, string heading, string titles)
        {
            await SignIn();
            var cut = await Library(new Dictionary<string, string> { { key, value } });
            Assert.Contains(heading, cut.Markup);
            Assert.Equal(titles.Split(','), Titles(cut));
        }

        [Fact]
        public async Task ArticlesAreSearchedWithinTheirFilter()
        {
            await SignIn();
            // The filter travels as a query parameter, so the search is limited to that filter's
            // articles and exactly one title comes back.
            var found = await State.Search<EntityList<Article>>("Article", "Name:1", "work stairs", queryParams: new Dictionary<string, string> { { "filter", "my" } });
            Assert.Equal(new[] { "Lifting Safely at Work" }, found.ContentItem.Select(a => a.Name));
        }

        [Fact]
        public async Task CardsShowProgressAndCompletion()
        {
            await SignIn();
            var cut = await Library(new Dictionary<string, string> { { "category", "Safety" } });
            // Panels are indexed by title text; ToDictionary throws if two panels in the category
            // share a title.
            var panels = cut.FindAll("[cs-content-panel]").ToDictionary(p => p.QuerySelector(".title").TextContent);
            // The in-progress card shows its percentage and time left, the completed card has no
            // progress bar at all, and the not-started card shows only its length.
            Assert.Contains("in-progress", panels["Workplace Safety Basics"].ClassName);
            Assert.Equal("34%", panels["Workplace Safety Basics"].QuerySelector(".percentage").TextContent);
            Assert.Contains("30m left", panels["Workplace Safety Basics"].TextContent);
            Assert.Contains("completed", panels["Fire Safety"].ClassName);
            Assert.Null(panels["Fire Safety"].QuerySelector(".progress-bar"));
            Assert.DoesNotContain("in-progress", panels["Ladder Safety"].ClassName);
            Assert.Contains("20m", panels["Ladder Safety"].TextContent);
        }

        [Fact]
        public async Task CourseDetailResumesAtTheBookmark()
        {
            await SignIn();
            // With a saved bookmark the button reads Continue and names the bookmarked lesson.
            var cut = Render<CsCourseDetail>(p => p.Add(x => x.CourseId, SafetyBasics));
            cut.WaitForAssertion(() => Assert.Contains("Continue This Course", cut.Markup), Wait);
            Assert.Contains("Hazards in Pictures", cut.Markup);
            // The click must wait for the markup to settle, or button.in-progress may be replaced
            // before it is clicked.
            await Quiet(cut);
            await cut.InvokeAsync(() => cut.Find("button.in-progress").Click());
            // Resuming goes to the lesson's slug route under the course slug, not to an id-based
            // route.
            Assert.EndsWith("/courses/workplace-safety-basics/hazards-in-pictures", Uri);

            // A course with no progress offers Take This Course, and its button opens the generic
            // view route by course id.
            var fresh = Render<CsCourseDetail>(p => p.Add(x => x.CourseId, "c7000000-0000-0000-0000-000000000004"));
            fresh.WaitForAssertion(() => Assert.Contains("Take This Course", fresh.Markup), Wait);
            await Quiet(fresh);
            await fresh.InvokeAsync(() => fresh.Find("button").Click());
            Assert.EndsWith("/view/c7000000-0000-0000-0000-000000000004", Uri);
        }

        [Fact]
        public async Task ACourseWithoutInstructorComesWithEmptyListsAndAnUnknownOneIsNotFound()
        {
            await SignIn();
            // Read directly through the state service; the Instructor collection comes back empty,
            // and Assert.Empty would throw on null.
            Assert.Empty((await State.Get<Course>("c7000000-0000-0000-0000-000000000011")).ContentItem.Instructor);
            // A freshly generated id matches no course, so the detail shows its not-found message
            // rather than waiting on a load.
            var unknown = Render<CsCourseDetail>(p => p.Add(x => x.CourseId, Guid.NewGuid().ToString()));
            unknown.WaitForAssertion(() => Assert.Contains("Course was not found.", unknown.Markup), Wait);
        }

        [Fact]
        public async Task LinkedCourseOpensInATabAndIsMarkedComplete()
        {
            await SignIn();
            var cut = Render<CsCourseDetail>(p => p.Add(x => x.CourseId, LinkedCourse));
            cut.WaitForAssertion(() => Assert.Contains("Take This Course", cut.Markup), Wait);
            // No primary button exists yet; the completion button appears only after the course
            // link has been opened.
            Assert.Empty(cut.FindAll("button.primary"));
            await Quiet(cut);

            await cut.InvokeAsync(() => cut.Find("button").Click());
            // The course opens through the openTab interop call, whose first argument is the
            // course's address.
            Assert.Equal("https://example.org/first-aid", JSInterop.Invocations["JsHelpers.openTab"].Single().Arguments[0]);
            cut.WaitForAssertion(() => Assert.Contains("Complete Course", cut.Find("button.primary").TextContent), Wait);

            await cut.InvokeAsync(() => cut.Find("button.primary").Click());
            cut.WaitForAssertion(() => Assert.Contains("Course Completed", cut.Markup), Wait);
            // Completion is saved asynchronously, so the polling overload waits for Completed
            // before the values are checked.
            var progress = await Progress(LinkedCourse, p => p.Completed);
            Assert.True(progress.Completed);
            // Completing a linked course stores the full fraction 1.
            Assert.Equal(1f, progress.PercentComplete);
        }

        [Fact]
        public async Task ScormCourseRecordsWhatTheCourseReports()
        {
            await SignIn();
            // Fetched through the state service and cast, so the component receives the
            // ExternalCourse the course detail would pass.
            var course = (ExternalCourse)(await State.Get<Course>(ScormCourse)).ContentItem;
            var cut = Render<CsExternalCourseView>(p => p.Add(x => x.Content, course));
            // The iframe points at the package's index page with an endpoint query for reporting
            // back; only this prefix is fixed.
            cut.WaitForAssertion(() => Assert.StartsWith("/external/f7000000000000000000000000000001/index.html?endpoint=", cut.Find("iframe").GetAttribute("src")), Wait);
            // ScormHelper.init must have run once before any progress is reported.
            cut.WaitForAssertion(() => Assert.Single(JSInterop.Invocations["ScormHelper.init"]), Wait);

            // UpdateProgress receives what the course reports: location, status, progress fraction
            // and its own data string.
            await cut.InvokeAsync(() => cut.Instance.UpdateProgress("page-2", "incomplete", 0.5, "{\"visited\":2}"));
            // Read back without polling, so all four values must already be stored when the
            // awaited invocation returns.
            var progress = await Progress(ScormCourse);
            Assert.Equal(("page-2", "incomplete", 0.5, "{\"visited\":2}"), (progress.ScormLocation, progress.ScormStatus, progress.ScormProgress, progress.ScormData));
            // An incomplete status keeps Completed false while PercentComplete mirrors the
            // reported 0.5.
            Assert.Equal(0.5f, progress.PercentComplete);
            Assert.False(progress.Completed);

            var reopened = (ExternalCourse)(await State.Get<Course>(ScormCourse)).ContentItem;
            var again = Render<CsExternalCourseView>(p => p.Add(x => x.Content, reopened));
            // A second view of the reopened course calls init again.
            again.WaitForAssertion(() => Assert.Equal(2, JSInterop.Invocations["ScormHelper.init"].Count), Wait);
            // Every init argument after the first replays the stored location, status, progress
            // and data, so the course can resume where it stopped.
            Assert.Equal(new object[] { "page-2", "incomplete", 0.5, "{\"visited\":2}" }, JSInterop.Invocations["ScormHelper.init"].Last().Arguments.Skip(1));

            // Reported through the first component instance, which keeps working after the second
            // view has rendered.
            await cut.InvokeAsync(() => cut.Instance.UpdateProgress("page-3", "passed", 0.9, "{\"visited\":3}"));
            progress = await Progress(ScormCourse);
            Assert.True(progress.Completed);
            // A passed status marks the course complete and raises PercentComplete to 1 even
            // though 0.9 was reported; it also stamps DateCompleted.
            Assert.Equal(("page-3", "passed", 1f), (progress.ScormLocation, progress.ScormStatus, progress.PercentComplete));
            Assert.NotNull(progress.DateCompleted);

            await cut.InvokeAsync(() => cut.Instance.Finish());
            // Finish returns the learner to the course page by id.
            Assert.EndsWith("/course/" + ScormCourse, Uri);
        }

        [Fact]
        public async Task DashboardCountsAndCarouselsShowTheMembersLearning()
        {
            await SignIn();
            var stats = Render<CsLearningStats>();
            stats.WaitForAssertion(() => Assert.Contains("85%", stats.Markup), Wait);
            // The four metric values in page order; the last is the 85% that the wait above looked
            // for.
            Assert.Equal(new[] { "5", "2", "1", "85%" }, stats.FindAll("[cs-metric] .value").Select(v => v.TextContent.Trim()));

            var assigned = Render<CsLearningCarousel>(p => p.Add(x => x.Type, LearningJourneyType.Assignments));
            // The assignments carousel mixes an article with courses, so Titles matches content
            // panels of any type.
            assigned.WaitForAssertion(() => Assert.Equal(new[] { "Lifting Safely at Work", "Workplace Safety Basics", "Manual Handling (SCORM)", "First Aid Essentials" }, Titles(assigned)), Wait);
            var history = Render<CsLearningCarousel>(p => p.Add(x => x.Type, LearningJourneyType.History));
            history.WaitForAssertion(() => Assert.Equal(new[] { "Fire Safety" }, Titles(history)), Wait);
            // The history carousel offers a See All button.
            Assert.Equal("See All", history.Find(".see-all button").TextContent);
        }

        [Fact]
        public async Task LearningHistoryPagesWithShowMore()
        {
            await SignIn();
            // Posts a completed progress record for the linked course, so the history gains a
            // second, newest entry dated today.
            var done = new CourseProgress { Course = new PointerItem<Course>(new Course { Id = Guid.Parse(LinkedCourse) }), PercentComplete = 1f };
            Assert.Equal(200, (await Data.PostAsync(Routes.ContentUrl("CourseProgress"), done)).Status.Code);

            // With a page size of 1 only the newest completion shows, and the older one stays
            // hidden until more is requested.
            var cut = Render<CsLearningJourney>(p => p.Add(x => x.Type, LearningJourneyType.History).Add(x => x.PageSize, 1));
            cut.WaitForAssertion(() => Assert.Contains("First Aid Essentials", cut.Markup), Wait);
            Assert.Contains("TODAY", cut.Markup);
            Assert.DoesNotContain("Fire Safety", cut.Markup);

            // Clicking the button loads the next page.
            await cut.InvokeAsync(() => cut.Find("[cs-button]").Click());
            cut.WaitForAssertion(() => Assert.Contains("Completed on Monday, Jun 2, 2025", cut.Markup), Wait);
            // After the second page there is nothing more to fetch, so no [cs-button] remains.
            Assert.Empty(cut.FindAll("[cs-button]"));
        }

        [Fact]
        public async Task CurrentAssignmentsAreGroupedByDueDate()
        {
            await SignIn();
            var cut = Render<CsLearningJourney>(p => p.Add(x => x.Type, LearningJourneyType.CurrentAssignments));
            // Waits for all four day groups, which render overdue first, then by due date, with
            // undated assignments last.
            cut.WaitForAssertion(() => Assert.Equal(4, cut.FindAll("[cs-learning-journey-day]").Count), Wait);
            var days = cut.FindAll("[cs-learning-journey-day]").Select(d => d.TextContent).ToList();
            Assert.Contains("OVERDUE", days[0]);
            Assert.Contains("Not signed", days[0]);
            Assert.Contains("Tuesday, Jan 15, 2030", days[1]);
            Assert.Contains("Not started yet", days[2]);
            Assert.Contains("NO DUE DATE", days[3]);
        }

        [Fact]
        public async Task NotificationIsMarkedReadWithItsShortCodesReplaced()
        {
            await SignIn();
            var notification = (await State.Get<UserNotification>("79000000-0000-0000-0000-000000000101")).ContentItem;
            // The notification starts unread, so the checks below show that rendering the detail
            // is what marks it read.
            Assert.False(notification.Read);

            var cut = Render<CsNotificationDetail>(p => p.Add(x => x.Content, notification));
            // Short codes in both the title and the body are replaced with the learner's names.
            cut.WaitForAssertion(() => Assert.Contains("Your course is due soon, Alex", cut.Find("h1").TextContent), Wait);
            Assert.Contains("Hi Alex Rivera, please finish", cut.Markup);
            // The unread count drops to zero and the stored record reads back with Read set, so
            // the mark is persisted and not only shown.
            Assert.Equal(0, await State.NotificationCount(true));
            Assert.True(((UserNotification)(await Data.GetAsync(Routes.ContentUrl("UserNotification", notification.Id))).Result).Read);

            await cut.InvokeAsync(() => cut.Find("button.primary").Click());
            // The primary button leads back to the notifications list.
            Assert.EndsWith("/notifications", Uri);
        }
    }
}
