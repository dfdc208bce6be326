/*
 * Checks each report component against the seeded reporting data while signed in as the
 * administrator. Every test renders a report, waits until its board has loaded, and compares
 * metric values, the last chart point or grid cell text. Report renders a component first with no
 * team list and then re-renders it with one, as the report page does. Settled reads private
 * CsReportBoard fields through reflection to tell when a load has finished, and it runs after each
 * listbox choice or click. Several tests first add members, progress or posts through the data
 * service, so the report must include data created during the run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Bunit;
using Garmerio.API.Models.Community;
using Garmerio.API.Models.Content;
using Garmerio.API.Models.Reports;
using Garmerio.API.Models.User;
using Garmerio.Components.Charts;
using Garmerio.Components.FormInput;
using Garmerio.Components.Reporting;
using Garmerio.Components.UI;
using Garmerio.Core.Models;
using Garmerio.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Garmerio.Tests
{
    /// <summary>
    /// The reports as the report page hosts them, signed in as the administrator, on the teams and
    /// members of data.reports.json (Operations with Warehouse and Transport under it, and Office).
    /// </summary>
    public class ReportTests : ApiTestContext
    {
        private static readonly Guid Operations = Guid.Parse("e1000000-0000-0000-0000-000000000001");
        private static readonly Guid Warehouse = Guid.Parse("e1000000-0000-0000-0000-000000000002");
        /// <summary>
        /// The four team ids differ only in their final digit, 1 to 4; this list is Report's
        /// default team filter.
        /// </summary>
        private static readonly List<Guid> Teams = new[] { 1, 2, 3, 4 }.Select(n => Guid.Parse("e1000000-0000-0000-0000-00000000000" + n)).ToList();
        /// <summary>
        /// Member id used as author or owner in the tests that add data.
        /// </summary>
        private static readonly Guid Priya = Guid.Parse("e2000000-0000-0000-0000-000000000001");

        public ReportTests()
        {
            // Runs synchronously because an xUnit constructor cannot await; xUnit builds a new
            // instance for each test, so each test starts signed in as the administrator.
            SignInAsAdministrator().GetAwaiter().GetResult();
        }

        /// <summary>
        /// The report as the report page shows it: first for everyone, then (as when a team is
        /// picked) for the teams, each load finished before the next step.
        /// </summary>
        private IRenderedComponent<T> Report<T>(List<Guid> teams = null) where T : CsReport
        {
            // The first render has no Roles; its load is allowed to finish before Roles arrive, so
            // the second load does not race the first.
            var cut = Render<T>(p => p.Add(x => x.ReportSection, "Reports"));
            Settled(cut);
            // Render with parameters re-renders the same instance and adds Roles; null falls back
            // to Teams, while an empty list is passed through as it is.
            cut.Render(p => p.Add(x => x.Roles, teams ?? Teams));
            Settled(cut);
            return cut;
        }

        /// <summary>Waits until the report's board holds its rows, no load is running and the render is done.</summary>
        private static void Settled(IRenderedComponent<IComponent> cut)
        {
            cut.WaitForAssertion(() =>
            {
                var board = cut.FindComponent<CsReportBoard>().Instance;
                // LoadingData and Data are private, so they are read by reflection; if either is
                // renamed, GetField returns null and this throws on every retry until the five
                // seconds run out.
                Assert.False((bool)typeof(CsReportBoard).GetField("LoadingData", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(board));
                // A non-null Data alone is not enough, because a reload can run while the previous
                // rows are still in place.
                Assert.NotNull(typeof(CsReportBoard).GetField("Data", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(board));
            }, TimeSpan.FromSeconds(5));
            // An empty InvokeAsync waits for the dispatcher to finish any render queued by the
            // completed load, so the markup read next is current.
            cut.InvokeAsync(() => { }).GetAwaiter().GetResult();
        }

        private static async Task Choose(IRenderedComponent<IComponent> cut, int listbox, object value)
        {
            // Sets Value directly on the dispatcher, as a selection would; the index counts
            // listboxes in document order, so 0 and 1 depend on each report's filter layout.
            await cut.InvokeAsync(() => cut.FindComponents<CsListbox>()[listbox].Instance.Value = value);
            Settled(cut);
        }

        /// <summary>Clicks the first element of the selector holding the text, found and clicked in one go.</summary>
        private static async Task Click(IRenderedComponent<IComponent> cut, string selector, string text)
        {
            // First throws if no element has exactly this trimmed text.
            await cut.InvokeAsync(() => cut.FindAll(selector).First(e => e.TextContent.Trim() == text).Click());
            Settled(cut);
        }

        /// <summary>
        /// Flattens every grid cell, heading cells included, into one array in reading order, so
        /// rows are picked by counting cells: in a five-column grid, skip 5 and take 5 give the
        /// first data row.
        /// </summary>
        private static string[] Cells(IRenderedComponent<IComponent> cut, int skip, int take) =>
            cut.FindAll(".table-data [css-grid-cell]").Select(c => c.TextContent.Trim()).Skip(skip).Take(take).ToArray();

        /// <summary>
        /// Plain substring checks against the whole markup, so order and position are not tested.
        /// </summary>
        private static void Has(IRenderedComponent<IComponent> cut, params string[] texts) => Assert.All(texts, t => Assert.Contains(t, cut.Markup));

        /// <summary>
        /// Single throws unless exactly one metric has the label; the values are compared as
        /// objects, so the boxed type must match as well as the number.
        /// </summary>
        private static void Metric(IRenderedComponent<IComponent> cut, string label, object expected) =>
            Assert.Equal(expected, cut.FindComponents<CsMetric>().Single(m => m.Instance.Label == label).Instance.Value);

        /// <summary>The chart's last point: the count of today.</summary>
        private static object LastPoint(IRenderedComponent<IComponent> cut) => ((object[])cut.FindComponent<CsTrendLineChart>().Instance.DataSet.Last())[1];

        /// <summary>
        /// Posts to the content route for the type name and requires status 200, so a refused save
        /// fails the test at once.
        /// </summary>
        private async Task Post(string type, DataEntity entity) => Assert.Equal(200, (await Data.PostAsync(Routes.ContentUrl(type), entity)).Status.Code);

        /// <summary>
        /// Places the member in a single team through a MemberRole pointer; the username and email
        /// derive from the lower-cased first name.
        /// </summary>
        private static Member NewMember(string first, Guid team) => new Member
        {
            FirstName = first, LastName = "Newman", Username = first.ToLowerInvariant(), Email = first.ToLowerInvariant() + "@example.com", Password = "Secret12!",
            Roles = new PointerList<DataEntity> { new Garmerio.API.Models.User.Role.MemberRole { Id = team } }
        };

        /// <summary>Priya (Warehouse) starts a discussion in the Safety Questions topic.</summary>
        private Task PriyaStartsADiscussion()
        {
            var topic = new Topic { Id = Guid.Parse("b0000000-0000-0000-0000-000000000002") };
            // Parent and root are the same topic, with ParentProperty naming the topic collection
            // the post joins, so it counts as a new discussion rather than a reply.
            return Post("Post", new Post { Name = "Forklift keys", Content = "<p>Where are they kept?</p>", Member = new PointerItem<UserBase>(new Member { Id = Priya }), RootContent = topic, Parent = topic, ParentId = topic.Id, ParentProperty = "Posts" });
        }

        // ------------------------------------------------------------ one test a report

        [Fact]
        public void PeopleUsageCountsTheTeamsMembersAndTheirSignIns()
        {
            // Filtered to Warehouse alone, so the counts cover only that team's members and their
            // sign-ins.
            var cut = Report<CsPeopleUsageReport>(new List<Guid> { Warehouse });
            Metric(cut, "Members", 2);
            Metric(cut, "Teams", 1);
            Metric(cut, "Sign-Ins", 13);
        }

        /// <summary>
        /// Runs over the default four teams.
        /// </summary>
        [Fact]
        public void CourseUsageCountsTheMembersLikes() => Metric(Report<CsCourseUsageReport>(), "Liked", 2);

        [Fact]
        public void ArticleUsageCountsLikesAndDislikes()
        {
            var cut = Report<CsArticleUsageReport>();
            Metric(cut, "Liked", 1);
            Metric(cut, "Disliked", 1);
        }

        [Fact]
        public void CommunityUsageCountsThePostLikes()
        {
            var cut = Report<CsCommunityUsageReport>();
            Metric(cut, "Liked", 1);
            Metric(cut, "Disliked", 1);
        }

        /// <summary>
        /// The last point holds today's count.
        /// </summary>
        [Fact]
        public void MemberSignInsChartsTodaysSignIns() => Assert.Equal(2, LastPoint(Report<CsMemberSignInsReport>()));

        [Fact]
        public async Task NewMemberSignupsChartsAMemberJustAdded()
        {
            // The member is saved before the report renders, so its creation appears as today's
            // single signup.
            await Post("Member", NewMember("Nia", Warehouse));
            Assert.Equal(1, LastPoint(Report<CsNewMemberSignupsReport>()));
        }

        [Fact]
        public async Task CourseCompletionTrendChartsACompletionToday()
        {
            // A completed progress record dated now puts one completion on today's point.
            await Post("CourseProgress", new CourseProgress { MemberId = Priya, Course = new PointerItem<Course>(new Course { Id = Guid.Parse("c0000000-0000-0000-0000-000000000001") }), Completed = true, PercentComplete = 1, DateCompleted = DateTime.UtcNow });
            Assert.Equal(1, LastPoint(Report<CsCourseCompletionTrendReport>()));
        }

        [Fact]
        public void AssignedLearningProgressAveragesTheAssignedMembers()
        {
            var pie = Report<CsAssignedLearningProgressReport>().FindComponent<CsSingleValuePieChart>().Instance;
            Assert.Equal("Workplace Safety Basics", pie.Title);
            // Compared to three decimal places, so any value that rounds to 0.600 passes.
            Assert.Equal(0.6, pie.Value, 3);
        }

        [Fact]
        public void DangerZoneListsOnlyUnfinishedAssignments()
        {
            var cut = Report<CsAssignedLearningDangerZoneReport>();
            // Unfinished assignees appear with their percentage, while a member who has finished
            // is left out.
            Has(cut, "Novak, Lena", "67%", "Kim, Grace", "Haddad, Omar");
            Assert.DoesNotContain("Shah, Priya", cut.Markup);
        }

        [Fact]
        public async Task LearningByTeamAveragesEachItem()
        {
            var cut = Report<CsLearningReport>();
            // Listbox 1 is set to all before listbox 0 switches the grouping to team, and each
            // choice reloads and settles before the next.
            await Choose(cut, 1, "all");
            await Choose(cut, 0, "team");
            Has(cut, "Office", "33%", "Warehouse", "Transport");
            Assert.DoesNotContain("Shah, Priya", cut.Markup);
        }

        [Fact]
        public async Task CourseStatisticsCountsLessonsQuestionsAndLikes()
        {
            var cut = Report<CsCourseStatisticsReport>();
            // The course sits on page 2, so its row is found by title and the six cells from there
            // are compared.
            await Click(cut, ".pages a", "2");
            var cells = Cells(cut, 0, 1000);
            // IndexOf returns -1 for a missing title, which makes Skip start at the first cell, so
            // the assert then fails.
            Assert.Equal(new[] { "Workplace Safety Basics", "Jordan Lee", "Safety", "3", "2", "2" }, cells.Skip(Array.IndexOf(cells, "Workplace Safety Basics")).Take(6));
        }

        [Fact]
        public void CourseDurationAveragesTheMembersTime() =>
            Assert.Equal(new[] { "Workplace Safety Basics", "Jordan Lee", "Safety", "0:45", "0:38" }, Cells(Report<CsCourseDurationReport>(), 5, 5));

        [Fact]
        public void QuestionEfficacyShowsTheWorstQuestionFirst() =>
            Assert.Equal(new[] { "Who can stop work that isn't safe?", "60%" }, Cells(Report<CsQuestionEfficacyReport>(), 6, 2));

        [Fact]
        public async Task ArticleStatisticsCountsReadsOfAllTime()
        {
            var cut = Report<CsArticleStatisticsReport>();
            // Listbox 1 set to all widens the range, so the counts include reads of all time.
            await Choose(cut, 1, "all");
            var cells = Cells(cut, 0, 1000);
            Assert.Equal(new[] { "Lifting Safely at Work", "Jordan Lee", "Safety", "1", "1", "4" }, cells.Skip(Array.IndexOf(cells, "Lifting Safely at Work")).Take(6));
        }

        [Fact]
        public async Task SignaturesListsTheUnsignedAssignments()
        {
            var cut = Report<CsSignatureReport>();
            // The unsigned choice narrows the list to assignments without a signature.
            await Choose(cut, 0, "unsigned");
            Has(cut, "Omar Haddad", "Grace Kim", "Lena Novak");
            Assert.DoesNotContain("Priya Shah", cut.Markup);
        }

        [Fact]
        public async Task DiscussionStatisticsListsTheTeamsNewDiscussion()
        {
            await PriyaStartsADiscussion();
            // The discussion is posted before rendering, so the Warehouse-filtered report lists it
            // with zero replies.
            var cells = Cells(Report<CsDiscussionStatisticsReport>(new List<Guid> { Warehouse }), 0, 1000);
            Assert.Equal(new[] { "Forklift keys", "Priya Shah", "0" }, cells.Skip(Array.IndexOf(cells, "Forklift keys")).Take(3));
        }

        [Fact]
        public async Task TopicStatisticsCountsTheTeamsPosts()
        {
            await PriyaStartsADiscussion();
            // Skipping 14 cells reaches the topic's row, whose counts include the discussion added
            // above.
            Assert.Equal(new[] { "Safety Questions", "1", "1" }, Cells(Report<CsTopicStatisticsReport>(new List<Guid> { Warehouse }), 14, 3));
        }

        [Fact]
        public void CommunityUsageCountsAReplyToAReplyAsAReply()
        {
            // An empty list rather than null, so Report does not fall back to Teams.
            var cut = Report<CsCommunityUsageReport>(new List<Guid>());
            Metric(cut, "Discussions", 3);
            Metric(cut, "Replies", 4);
        }

        [Fact]
        public async Task ArticleStatisticsCountsAnArticleReadInTheClient()
        {
            // Creates a member and signs in as them to log one article read through the activity
            // route, then signs back in as the administrator before rendering.
            await Post("Member", NewMember("Nia", Warehouse));
            await SignIn("nia", "Secret12!");
            await Data.GetAsync(Routes.LogActivityUrl(3, Guid.Parse("a0000000-0000-0000-0000-000000000001")));
            await SignIn("adaadmin", "Secret12!");
            var cells = Cells(Report<CsArticleStatisticsReport>(new List<Guid> { Warehouse }), 0, 1000);
            // Five cells after the article title sits its read count, which now includes the read
            // just logged.
            Assert.Equal("3", cells.Skip(Array.IndexOf(cells, "Lifting Safely at Work") + 5).First());
        }

        [Fact]
        public async Task AllCategoriesAfterACategoryShowsEveryCategoryAgain()
        {
            // Both reports render up front with the default teams, and then each goes through the
            // same two choices.
            foreach (var cut in new IRenderedComponent<IComponent>[] { Report<CsCourseDurationReport>(), Report<CsArticleStatisticsReport>() })
            {
                await Choose(cut, 0, "Safety");
                // The All Categories value is read from the listbox's own options rather than
                // written out.
                await Choose(cut, 0, cut.FindComponents<CsListbox>()[0].Instance.Options.Single(o => o.Label == "All Categories").Value);
                // Returning to all categories must bring the rows back.
                Assert.DoesNotContain("There's nothing to show", cut.Markup);
            }
        }

        [Fact]
        public void SignInDetailShowsTheNewestFirstInPagesOfFifteen()
        {
            var cut = Report<CsMemberSignInDetailReport>();
            // Five heading cells plus fifteen rows of five make 80 cells on the first page.
            Assert.Equal(5 + 15 * 5, cut.FindAll(".table-data [css-grid-cell]").Count);
            // Newest first, so the first data cell is a sign-in from today.
            Assert.StartsWith("Today @", Cells(cut, 5, 1)[0]);
            Assert.NotNull(cut.FindComponent<Garmerio.Components.Navigation.CsPaging>());
        }

        // ------------------------------------------------------------ the rules the reports rest on

        [Fact]
        public async Task ATeamChosenOnTheReportPageTakesInItsSubTeams()
        {
            // The page receives only the report type and renders its own team picker, found as the
            // listbox whose options are Guid?.
            var cut = Render<CsReportPage>(p => p.Add(x => x.Title, "Reports").Add(x => x.Reports, new List<Type> { typeof(PeopleUsageReport) }));
            CsListbox teams = null;
            cut.WaitForAssertion(() => teams = cut.FindComponents<CsListbox>().Single(l => l.Instance.OptionType == typeof(Guid?)).Instance, TimeSpan.FromSeconds(5));
            Settled(cut);
            // Choosing the parent team also counts its sub-teams' members: 5 for Operations
            // against 2 for Warehouse alone.
            await cut.InvokeAsync(() => teams.Value = Operations);
            Settled(cut);
            Metric(cut, "Members", 5);
            Assert.Contains("Reports - Operations", cut.Markup);
            await cut.InvokeAsync(() => teams.Value = Warehouse);
            Settled(cut);
            Metric(cut, "Members", 2);
        }

        [Fact]
        public async Task TheNextPageShowsTheRest()
        {
            var cut = Report<CsMemberSignInDetailReport>();
            await Click(cut, ".pages a", "2");
            // Page 2 holds thirteen rows; skipping the heading and twelve rows reads the first
            // cell of its last and oldest row.
            Assert.Equal(5 + 13 * 5, cut.FindAll(".table-data [css-grid-cell]").Count);
            Assert.StartsWith("Jun 1, 2025", Cells(cut, 5 + 12 * 5, 1)[0]);
        }

        [Fact]
        public async Task AHeaderSortsAscendingThenDescending()
        {
            var cut = Report<CsMemberSignInDetailReport>();
            // The first click sorts ascending with an unflipped icon and the second sorts
            // descending with fa-flip-vertical; cell 6 is the second column of the first data row.
            await Click(cut, ".heading a", "First Name");
            Assert.Equal("Diego", Cells(cut, 6, 1)[0]);
            Assert.DoesNotContain("fa-flip-vertical", cut.Find(".heading a i").ClassName);
            await Click(cut, ".heading a", "First Name");
            Assert.Equal("Tom", Cells(cut, 6, 1)[0]);
            Assert.Contains("fa-flip-vertical", cut.Find(".heading a i").ClassName);
        }

        [Fact]
        public async Task TheDownloadIsTheShownRowsAsCsv()
        {
            var cut = Report<CsSignatureReport>();
            await Choose(cut, 0, "unsigned");
            // The download goes through downloadBytes, with the base64 content as the first
            // argument and the file name as the third.
            await cut.InvokeAsync(() => cut.Find("[cs-download-icon] a").Click());
            cut.WaitForAssertion(() => Assert.Single(JSInterop.Invocations["JsHelpers.downloadBytes"]), TimeSpan.FromSeconds(5));
            var download = JSInterop.Invocations["JsHelpers.downloadBytes"].Single().Arguments;
            Assert.Equal("SignatureReport_unsigned_12months.csv", download[2]);
            // Decoded as UTF-8, with the trailing newline trimmed, then split on CRLF so each line
            // is one CSV row.
            var lines = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String((string)download[0])).TrimEnd().Split("\r\n");
            Assert.Equal("Article Name,Member Full Name,Manager Fullname,Date Signed", lines[0]);
            // Empty manager and date fields leave two trailing commas on each row.
            Assert.Equal(new[] { "Lifting Safely at Work,Omar Haddad,,", "Lifting Safely at Work,Grace Kim,,", "Lifting Safely at Work,Lena Novak,," }, lines.Skip(1));
        }

        [Fact]
        public async Task ACachedPageIsShownUntilTheReportIsRefreshed()
        {
            var cut = Report<CsMemberSignInDetailReport>();
            await Post("Member", NewMember("Nia", Warehouse));
            // Authenticates the new member only to record a fresh sign-in after the report has
            // loaded.
            await Data.GetAsync(Routes.AuthenticateUrl(), new Dictionary<string, object> { { "username", "nia" }, { "password", "Secret12!" } });
            await Click(cut, ".pages a", "2");
            await Click(cut, ".pages a", "1");
            // Paging away and back shows the cached first page, which has no row for the new
            // sign-in.
            Assert.DoesNotContain("Nia", cut.Markup);
            // The status link reloads the report, and the new sign-in now heads the newest-first
            // list.
            await cut.InvokeAsync(() => cut.Find(".report-status a").Click());
            Settled(cut);
            Assert.Equal("Nia", Cells(cut, 6, 1)[0]);
        }
    }
}
