/*
 * Drives the back-office components for assignments, notifications and dashboard widgets against
 * the in-process API that ApiTestContext starts. Each test signs in as the super user, renders a
 * component with bUnit, and fills it through its content pickers, inputs and buttons. It then
 * waits for the component's success text before reading the stored records back through the
 * content list endpoint. The Pick, List and Values helpers carry the steps the tests share. The
 * fixed ids name records in the API's seeded data, so the names, counts and links asserted below
 * depend on that data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Bunit;
using Garmerio.API.Models.Content;
using Garmerio.API.Models.Notifications;
using Garmerio.API.Models.Response;
using Garmerio.API.Models.User;
using Garmerio.API.Models.User.Role;
using Garmerio.Components.Backoffice;
using Garmerio.Components.Backoffice.Reporting;
using Garmerio.Components.FormInput;
using Garmerio.Components.UI;
using Garmerio.Core.Models;
using Garmerio.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Garmerio.Tests
{
    /// <summary>The back office's assignments, notifications and dashboard widgets.</summary>
    public class AdministrationTests : ApiTestContext
    {
        /// <summary>
        /// Seeded ids. The tests rely on Team holding exactly the Priya and Tom members, and on
        /// SafetyEssentials holding Course and then Article in sort order.
        /// </summary>
        private static readonly Guid Alex = Guid.Parse("d0000000-0000-0000-0000-000000000001");
        private static readonly Guid Priya = Guid.Parse("90000000-0000-0000-0000-000000000011");
        private static readonly Guid Tom = Guid.Parse("90000000-0000-0000-0000-000000000012");
        private static readonly Guid Team = Guid.Parse("90000000-0000-0000-0000-000000000001");
        private static readonly Guid SafetyEssentials = Guid.Parse("90000000-0000-0000-0000-000000000021");
        private static readonly Guid Course = Guid.Parse("c0000000-0000-0000-0000-000000000001");
        private static readonly Guid Article = Guid.Parse("a0000000-0000-0000-0000-000000000001");

        /// <summary>
        /// Each (Key, Value) pair becomes a query filter; repeating a key would make ToDictionary
        /// throw. The result is cast to a sequence and only items of type T are kept, so items of
        /// any other type are dropped silently.
        /// </summary>
        private async Task<List<T>> List<T>(string type, params (string Key, object Value)[] filters)
        {
            var response = await Data.GetAsync(Routes.ContentUrl(type), filters.ToDictionary(f => f.Key, f => f.Value));
            return ((IEnumerable<object>)response.Result).OfType<T>().ToList();
        }

        /// <summary>Picks the entity in the picker of its type (the first picker whose types hold it).</summary>
        private static Task Pick(IRenderedComponent<IComponent> cut, DataEntity entity) =>
            cut.InvokeAsync(() => cut.FindComponents<CsContentPicker>().First(p => p.Instance.ItemTypes.Contains(entity.GetType())).Instance.ContentSelected(new List<DataEntity> { entity }));

        /// <summary>
        /// Reads every CsMetric's Value as a double, in render order, so the array comparisons
        /// below depend on the order in which the widget lays out its metrics.
        /// </summary>
        private static IEnumerable<double> Values(IRenderedComponent<IComponent> cut) =>
            cut.FindComponents<CsMetric>().Select(m => Convert.ToDouble(m.Instance.Value)).ToList();

        /// <summary>
        /// CsLearningMetrics moves on to its sign-in check in the render after the statistics arrive. The browser
        /// runs that render's after-render step once the page has taken it, by when the component is waiting for
        /// it; bUnit runs it at once, before. So the test renders it once more, as the browser's next render does.
        /// </summary>
        private static void ShowMetrics(IRenderedComponent<CsLearningMetrics> metrics)
        {
            // Statistics is a private field read by reflection; a rename makes GetField return
            // null and this line throw.
            metrics.WaitForState(() => typeof(CsLearningMetrics).GetField("Statistics", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(metrics.Instance) != null);
            // StateHasChanged is protected, so it is invoked by reflection, and on the renderer's
            // dispatcher because renders must run there.
            metrics.InvokeAsync(() => typeof(ComponentBase).GetMethod("StateHasChanged", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(metrics.Instance, null));
        }

        /// <summary>
        /// Assigns through the form, checks the stored row, then resets the form and unassigns the
        /// same pair.
        /// </summary>
        [Fact]
        public async Task AssignsAnArticleToAMemberAndUnassignsIt()
        {
            await SignInAsAdministrator();
            var cut = Render<CsAssignment>();
            await Pick(cut, new Member { Id = Alex });
            await Pick(cut, new Article { Id = Article });
            await cut.InvokeAsync(() => cut.FindComponent<CsNumericInput>().Instance.SetValue(7));
            cut.Find("[cs-button]").Click();
            cut.WaitForAssertion(() => Assert.Contains("The items have been assigned successfully", cut.Markup));
            Assignment assigned = (await List<Assignment>("Assignment", ("memberid", Alex))).Single(a => a.ArticleId == Article);
            Assert.Equal(("Lifting Safely at Work", DateTime.Today.AddDays(7)), (assigned.ItemName, assigned.DueDate.Value.ToLocalTime().Date));

            // After success the primary button brings the form back; the pickers are filled again
            // below because the reset empties them.
            cut.Find("button.primary").Click();
            // Switches the form from assign to unassign mode before submitting.
            cut.Find("[cs-radio] input[value=unassign]").Change(true);
            await Pick(cut, new Member { Id = Alex });
            await Pick(cut, new Article { Id = Article });
            cut.Find("[cs-button]").Click();
            cut.WaitForAssertion(() => Assert.Contains("The items have been unassigned successfully", cut.Markup));
            Assert.DoesNotContain(await List<Assignment>("Assignment", ("memberid", Alex)), a => a.ArticleId == Article);
        }

        [Fact]
        public async Task TheFormAfterAnUnassignOffersToAssign()
        {
            // Starts directly in unassign mode, so the reset must switch the mode back rather than
            // keep the last one used.
            await SignInAsAdministrator();
            var cut = Render<CsAssignment>();
            cut.Find("[cs-radio] input[value=unassign]").Change(true);
            await Pick(cut, new Member { Id = Alex });
            await Pick(cut, new Article { Id = Article });
            cut.Find("[cs-button]").Click();
            cut.WaitForAssertion(() => Assert.Contains("The items have been unassigned successfully", cut.Markup));

            cut.Find("button.primary").Click();
            Assert.StartsWith("Assign Items", cut.FindComponent<CsHeading>().Instance.HeadingText);
        }

        [Fact]
        public async Task AnAssignmentToATeamReachesEachOfItsMembers()
        {
            await SignInAsAdministrator();
            // Posts the request without the form: one role and one collection, with no due date.
            var request = new AssignItems();
            request.MemberRoles.Add(new MemberRole { Id = Team });
            request.Collections.Add(new Collection { Id = SafetyEssentials });
            Assert.Equal(200, (await Data.PostAsync(Routes.AssignItemsUrl(), request)).Status.Code);

            // Rows are grouped by member so that each member's rows can be checked separately;
            // Equivalent ignores the order of the keys.
            var byMember = (await List<Assignment>("Assignment")).Where(a => a.CollectionId == SafetyEssentials).ToLookup(a => a.MemberId);
            Assert.Equivalent(new[] { Priya, Tom }, byMember.Select(m => m.Key.Value));
            foreach (var member in byMember)
            {
                // Each member gets one row per collection item in SortOrder, and each row holds
                // either CourseId or ArticleId, hence the ?? between them.
                Assert.Equal(new Guid?[] { Course, Article }, member.OrderBy(a => a.SortOrder).Select(a => a.CourseId ?? a.ArticleId));
                // The request set no due date, so every row's DueDate stays null while
                // CollectionId points back at the collection.
                Assert.All(member, a => Assert.Equal((SafetyEssentials, (DateTime?)null), (a.CollectionId.Value, a.DueDate)));
            }
        }

        [Fact]
        public async Task SendsANotificationThatTheMembersGet()
        {
            await SignInAsAdministrator();
            var cut = Render<CsSendNotification>();
            // The form's textboxes appear only after its asynchronous load, so the test waits for
            // them before setting the title.
            cut.WaitForAssertion(() => Assert.NotEmpty(cut.FindComponents<CsTextbox>()));
            await cut.InvokeAsync(() => cut.FindComponents<CsTextbox>().First(t => t.Instance.Label == "Title").Instance.SetValue("Toolbox talk on Friday"));
            // A first send with a title but no recipients must stop at the validation message.
            cut.FindAll("[cs-button]").First().Click();
            cut.WaitForAssertion(() => Assert.Contains("Select at least one", cut.Markup));

            await Pick(cut, new Member { Id = Alex });
            await Pick(cut, new MemberRole { Id = Team });
            cut.FindAll("[cs-button]").First().Click();
            cut.WaitForAssertion(() => Assert.Contains("The notification has been sent successfully", cut.Markup));

            Assert.Equivalent(new[] { Alex, Priya, Tom }, (await List<UserNotification>("UserNotification")).Where(n => n.Notification.Entity?.Title == "Toolbox talk on Friday").Select(n => n.UserId.Value));
            // Switches to the member's own sign-in and filters by userid, so the read shows what
            // that member sees.
            await SignIn("alex", "Learn2024!");
            UserNotification mine = (await List<UserNotification>("UserNotification", ("userid", Alex))).Single(n => n.Notification.Entity?.Title == "Toolbox talk on Friday");
            // The notification arrives unread, and its author is the administrator who sent it;
            // Ada is the first name given by SignInAsAdministrator.
            Assert.Equal(("Toolbox talk on Friday", false, "Ada"), (mine.Notification.Entity.Title, mine.Read, mine.Notification.Entity.Author.Entity.FirstName));
        }

        [Fact]
        public async Task TheDashboardWidgetsShowTheStoresNumbers()
        {
            await SignInAsAdministrator();
            var metrics = Render<CsLearningMetrics>();
            // Activity type 3 is passed as is; the test only checks what the chart draws from it.
            var chart = Render<CsChart>(p => p.Add(c => c.ActivityTypes, new List<int> { 3 }).Add(c => c.Label, "Content Views"));
            var passFail = Render<CsChartPassFail>();
            var members = Render<ContentCount>(p => p.Add(c => c.ContentType, typeof(Member)).Add(c => c.Label, "Members"));

            ShowMetrics(metrics);
            metrics.WaitForAssertion(() => Assert.Equal(new[] { 14d, 14d, 1d, 10d, 0d }, Values(metrics)));
            Assert.Contains("Learners", metrics.Markup);
            members.WaitForAssertion(() => Assert.Equal(new[] { 10d }, Values(members)));
            chart.WaitForAssertion(() => Assert.Contains(JSInterop.Invocations, i => i.Identifier == "ChartHelpers.initLineChart" && i.Arguments.Count == 4));
            var drawn = JSInterop.Invocations.First(i => i.Identifier == "ChartHelpers.initLineChart" && i.Arguments.Count == 4);
            // Argument 1 holds the day labels and argument 2 the counts: 31 labels ending with
            // today's "MMM d" label, whose counts add up to zero.
            Assert.Equal((31, DateTime.Today.ToString("MMM d"), 0), (((string[])drawn.Arguments[1]).Length, ((string[])drawn.Arguments[1]).Last(), ((int[])drawn.Arguments[2]).Sum()));
            Assert.Contains(JSInterop.Invocations, i => i.Identifier == "ChartHelpers.initLineChart" && (string)i.Arguments[0] == passFail.Instance.JsId + "-canvas");
        }

        [Fact]
        public async Task CountsLeaveUnpublishedItemsOutUnlessAskedFor()
        {
            await SignInAsAdministrator();
            // Posted without publish, so the new course stays unpublished.
            await Data.PostAsync(Routes.ContentUrl("Course"), new Course { Name = "Forklift Refresher" });
            var published = Render<ContentCount>(p => p.Add(c => c.ContentType, typeof(Course)));
            // OnlyPublished false counts the unpublished course too, giving 15 against the
            // default's 14.
            var all = Render<ContentCount>(p => p.Add(c => c.ContentType, typeof(Course)).Add(c => c.OnlyPublished, false));
            var metrics = Render<CsLearningMetrics>();

            published.WaitForAssertion(() => Assert.Equal(new[] { 14d }, Values(published)));
            all.WaitForAssertion(() => Assert.Equal(new[] { 15d }, Values(all)));
            ShowMetrics(metrics);
            metrics.WaitForAssertion(() => Assert.Equal(new[] { 15d, 14d }, Values(metrics).Take(2)));
        }
    }
}
