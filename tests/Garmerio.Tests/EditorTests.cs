/*
 * Drives the back-office editor components through bUnit against an in-process API test server,
 * signed in as an administrator, and asserts on the rendered markup and on what the API stores
 * afterwards. EditorTestContext sets up the shared pieces: an HttpClient whose handler buffers
 * request bodies, a file chooser that always yields one fixed file, and helpers that render the
 * editor at an address, read items back and retry steps. Act retries a UI action when a re-render
 * has dropped its handler, WaitForAssertion waits on markup, and Eventually polls stored data
 * until Wait runs out. EditorJobTests walk through whole tasks, while EditorRuleTests pin single
 * rules: routing, field controls, validation, publish-status text and block drop order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AngleSharp.Dom;
using Bunit;
using Garmerio.API.Models.Content;
using Garmerio.API.Models.Settings;
using Garmerio.API.Models.User;
using Garmerio.Components.Backoffice;
using Garmerio.Components.Backoffice.Editor;
using Garmerio.Components.Backoffice.Settings;
using Garmerio.Components.FormInput;
using Garmerio.Components.Navigation;
using Garmerio.Core.Models;
using Garmerio.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Tewr.Blazor.FileReader;
using Xunit;

namespace Garmerio.Tests
{
    /// <summary>
    /// The back-office editor against the API stand-in, signed in as its first administrator: the
    /// editor page (CsContentEditRender) at an address, with the content tree beside it.
    /// </summary>
    public abstract class EditorTestContext : ApiTestContext
    {
        /// <summary>
        /// Ids of items the tests expect to be stored already: a course, three of its lessons, an
        /// article and a member. They also serve as segments in editor addresses such as
        /// /edit/{course}/{course}/{lesson}.
        /// </summary>
        protected static readonly Guid CourseId = Guid.Parse("c0000000-0000-0000-0000-000000000001");
        protected static readonly Guid WelcomeId = Guid.Parse("c0000000-0000-0000-0000-000000000011");
        protected static readonly Guid HazardsId = Guid.Parse("c0000000-0000-0000-0000-000000000012");
        protected static readonly Guid QuizLessonId = Guid.Parse("c0000000-0000-0000-0000-000000000013");
        protected static readonly Guid ArticleId = Guid.Parse("a0000000-0000-0000-0000-000000000001");
        protected static readonly Guid AlexId = Guid.Parse("d0000000-0000-0000-0000-000000000001");
        /// <summary>
        /// Upper bound for every WaitForAssertion, WaitForElement and Eventually below, so a slow
        /// render or save fails a test only after this long.
        /// </summary>
        protected static readonly TimeSpan Wait = TimeSpan.FromSeconds(15);

        /// <summary>
        /// The services are registered before any component renders. Sign-in is blocked on
        /// synchronously because a constructor can't await, so every test starts already signed in.
        /// </summary>
        protected EditorTestContext()
        {
            // The stand-in in process reads a posted body on its own thread; buffering it first keeps
            // the editor's upload progress (which re-renders its buttons) on the renderer's thread,
            // as in the browser.
            Services.AddScoped(_ => new System.Net.Http.HttpClient(new BufferFirst(Api.GetTestServer().CreateHandler())));
            // Every upload control sees this one fixed file. QuickCreatesAnArticle relies on its
            // name and byte count reaching the stored attachment.
            Services.AddScoped<IFileReaderService>(_ => new OneFileReader("guide.pdf", new byte[] { 37, 80, 68, 70 }));
            SignInAsAdministrator().GetAwaiter().GetResult();
        }

        /// <summary>The editor page at the address, with an editing tree as the layout gives it.</summary>
        protected IRenderedComponent<CsContentEditRender> Editor(string url)
        {
            // The editor page gets no address parameter, so the address has to be current before
            // the page renders.
            Services.GetRequiredService<NavigationManager>().NavigateTo(url);
            // Rendered on its own and handed to the page to play the part of the layout's tree.
            // The three flags match an editing layout that shows unpublished items and menu items.
            var tree = Render<CsTree>(p => p.Add(t => t.EditingMode, true).Add(t => t.Unpublished, true).Add(t => t.ShowMenuItems, true));
            return Render<CsContentEditRender>(p => p.Add(e => e.CsTree, tree.Instance));
        }

        /// <summary>The item as an administrator reads it now (null when it is gone).</summary>
        protected async Task<T> Stored<T>(Guid id) where T : DataEntity =>
            (await Data.GetAsync(Routes.ContentUrl("DataEntity", id), unpublished: true)).Result as T;

        /// <summary>
        /// Reads a list address with unpublished items and levels 0. The result is cast to a
        /// DataEntity sequence and filtered to T, so items of other types in the list are dropped
        /// instead of failing the cast.
        /// </summary>
        protected async Task<List<T>> StoredList<T>(string url) where T : DataEntity =>
            ((IEnumerable<DataEntity>)(await Data.GetAsync(url, unpublished: true, levels: 0)).Result).OfType<T>().ToList();

        /// <summary>
        /// Matches the trimmed text exactly and takes the last match. When nothing matches, Last
        /// throws InvalidOperationException, which Act does not catch; wrapping Click in
        /// WaitForAssertion is what retries a button that hasn't appeared yet.
        /// </summary>
        protected static void Click<T>(IRenderedComponent<T> cut, string text, string selector = "[cs-button], a, button") where T : IComponent =>
            Act(() => cut.FindAll(selector).Last(e => e.TextContent.Trim() == text).Click());

        /// <summary>
        /// Runs a user action; pages still loading re-render, and an element found just before a
        /// re-render has lost its handler, so the action is tried again on the fresh markup.
        /// </summary>
        protected static void Act(Action action)
        {
            // Allows up to 50 tries, 100 ms apart, which is about five seconds. On the 50th
            // failure the filter is false and the exception reaches the test. Only the
            // stale-handler exception is retried; any other exception fails at once.
            for (int tries = 1; ; tries++)
            {
                try { action(); return; }
                catch (Bunit.Rendering.UnknownEventHandlerIdException) when (tries < 50) { System.Threading.Thread.Sleep(100); }
            }
        }

        /// <summary>Retries the check (one that reads the stand-in) until it passes or time is up.</summary>
        protected static async Task Eventually(Func<Task> check)
        {
            // The deadline is taken once. Any exception counts as "not yet", whether it is an
            // assertion failure or a null item. After Wait has passed, the filter is false and the
            // last failure is rethrown.
            var until = DateTime.UtcNow + Wait;
            while (true)
            {
                try { await check(); return; }
                catch (Exception) when (DateTime.UtcNow < until) { await Task.Delay(100); }
            }
        }

        /// <summary>
        /// Sends a change event carrying the whole value, as a browser does after editing a field.
        /// It runs through Act for the stale-handler retry.
        /// </summary>
        protected static void Type(IElement input, string value) => Act(() => input.Change(value));

        /// <summary>Waits until every form on the page has its controls (they are captured after a first render).</summary>
        protected static void WaitForForms<T>(IRenderedComponent<T> cut) where T : class, IComponent =>
            cut.WaitForAssertion(() =>
            {
                // At least one form must exist, and every field in it must have a captured
                // Control. Units fields are skipped because they keep a control per block in
                // UnitControls instead, as EachFieldAttributeGetsItsControl shows.
                var forms = cut.FindComponents<CsContentProperties>();
                Assert.NotEmpty(forms);
                Assert.All(forms, f => Assert.All(f.Instance.Properties.Where(p => !(p.Attributes is Garmerio.API.Models.Attributes.UnitsField)), p => Assert.NotNull(p.Control)));
            }, Wait);

        /// <summary>
        /// Loads each request body fully into memory before passing the request on. Requests
        /// without a body go straight to the inner handler.
        /// </summary>
        private class BufferFirst : System.Net.Http.DelegatingHandler
        {
            public BufferFirst(System.Net.Http.HttpMessageHandler inner) : base(inner) { }

            protected override async Task<System.Net.Http.HttpResponseMessage> SendAsync(System.Net.Http.HttpRequestMessage request, System.Threading.CancellationToken cancellationToken)
            {
                if (request.Content != null) await request.Content.LoadIntoBufferAsync();
                return await base.SendAsync(request, cancellationToken);
            }
        }

        /// <summary>A file chooser that always holds one file.</summary>
        internal class OneFileReader : IFileReaderService, IFileReaderRef, IFileReference, IFileInfo
        {
            /// <summary>
            /// Each call to CreateMemoryStreamAsync wraps this array in a new MemoryStream starting
            /// at position zero, so opening the file twice reads it twice from the start.
            /// </summary>
            private readonly byte[] Bytes;
            public OneFileReader(string name, byte[] bytes) { Name = name; Bytes = bytes; }
            public string Name { get; }
            public long Size => Bytes.Length;
            public string Type => "application/pdf";
            public DateTime? LastModified => null;
            /// <summary>
            /// Whatever element is referenced, the reference is this object, which lists itself as
            /// the only chosen file and describes itself as its own file info.
            /// </summary>
            public IFileReaderRef CreateReference(ElementReference element) => this;
            public Task<IEnumerable<IFileReference>> EnumerateFilesAsync() => Task.FromResult<IEnumerable<IFileReference>>(new[] { this });
            public Task ClearValue() => Task.CompletedTask;
            public Task<IFileInfo> ReadFileInfoAsync() => Task.FromResult<IFileInfo>(this);
            public async Task<Stream> OpenReadAsync() => await CreateMemoryStreamAsync();
            public Task<MemoryStream> CreateMemoryStreamAsync() => Task.FromResult(new MemoryStream(Bytes));
        }
    }

    /// <summary>
    /// xUnit builds a new instance for each test, so each test renders in its own bUnit context
    /// with a fresh sign-in.
    /// </summary>
    public class EditorJobTests : EditorTestContext
    {
        [Fact]
        public async Task ListsSearchesAndPagesArticles()
        {
            // Eleven articles are posted. Even numbers get the spills excerpt, so a search for
            // spills should find exactly Note 02, 04, 06, 08 and 10. The 00 format pads numbers so
            // the names sort as text.
            for (int i = 1; i <= 11; i++)
                await Data.PostAsync(Routes.ContentUrl(nameof(Article)), new Article { Name = $"Note {i:00}", Excerpt = i % 2 == 0 ? "About spills" : "About ladders" });

            var cut = Editor("/list/Article");
            // The first page shows ten rows, and the page links, without the prev and next arrows,
            // are exactly 1 and 2.
            cut.WaitForAssertion(() => Assert.Equal(10, cut.FindAll(".cs-value-name").Count), Wait);
            Assert.Equal(new[] { "1", "2" }, cut.FindAll(".pages a:not(.prev):not(.next)").Select(a => a.TextContent.Trim()));

            // The click is retried inside WaitForAssertion because the page links may not be wired
            // yet, and First throws until link 2 exists.
            cut.WaitForAssertion(() => cut.FindAll(".pages a").First(a => a.TextContent.Trim() == "2").Click(), Wait);
            // Only the last two rows are compared, leaving out whatever else page two holds.
            cut.WaitForAssertion(() => Assert.Equal(new[] { "Note 10", "Note 11" }, cut.FindAll(".cs-value-name").Select(e => e.TextContent.Trim()).TakeLast(2)), Wait);

            // The search box reads its text through JS interop, so the mocked getValue supplies
            // the query, and Enter then runs the search.
            JSInterop.Setup<string>("CsTextbox.getValue", _ => true).SetResult("spills");
            Act(() => cut.Find("input[placeholder=search], textarea[placeholder=search]").KeyDown("Enter"));
            // The names are sorted before comparing, so the check covers which articles match and
            // not the order the list shows them in.
            cut.WaitForAssertion(() => Assert.Equal(new[] { "Note 02", "Note 04", "Note 06", "Note 08", "Note 10" }, cut.FindAll(".cs-value-name").Select(e => e.TextContent.Trim()).OrderBy(n => n)), Wait);
        }

        [Fact]
        public async Task CreatesAnArticleWithItsFields()
        {
            var cut = Editor("/add/Article");
            // Fields are filled only after every control exists.
            WaitForForms(cut);
            Type(cut.Find("textarea[placeholder='Add a Title']"), "Ladder Inspection");
            Type(cut.Find(".field-excerpt textarea"), "Three points of contact.");
            Type(cut.Find(".field-originalurl input"), "https://example.com/ladders");
            // A click on the svg toggles the checkbox. CommentsEnabled starts false on a new
            // article, so one click makes it true.
            Act(() => cut.Find(".field-commentsenabled svg").Click());
            Click(cut, "Save Progress");

            // A successful first save moves to /edit/ followed by the new item's 36-character
            // GUID, which the next line reads back.
            cut.WaitForAssertion(() => Assert.Matches("/edit/[0-9a-f-]{36}$", Services.GetRequiredService<NavigationManager>().Uri), Wait);
            var saved = await Stored<Article>(Guid.Parse(Services.GetRequiredService<NavigationManager>().Uri.Split('/').Last()));
            // The slug is derived from the title: "Ladder Inspection" is lowercased and hyphenated
            // under the articles/ prefix, giving articles/ladder-inspection. A saved article also
            // gets a DatePublished.
            Assert.Equal(("Ladder Inspection", "articles/ladder-inspection", "Three points of contact.", "https://example.com/ladders", true), (saved.Name, saved.Slug, saved.Excerpt, saved.OriginalUrl, saved.CommentsEnabled));
            Assert.NotNull(saved.DatePublished);
        }

        [Fact]
        public async Task AddsRenamesAndRemovesBlocks()
        {
            var cut = Editor($"/edit/{ArticleId}");
            // Blocks are counted by their drag bars, so the later counts are relative to whatever
            // units the stored article already has.
            cut.WaitForElement(".field-units [cs-block-dragbar]", Wait);
            int before = cut.FindAll(".field-units [cs-block-dragbar]").Count;

            // Opening the last add charm and picking the rich-text panel, matched by its
            // description text, are retried together until the picker has rendered.
            cut.WaitForAssertion(() =>
            {
                cut.FindAll(".field-units [cs-block-add] .add-charm a").Last().Click();
                cut.FindAll("[cs-block-add-picker] .text-panel").First(p => p.TextContent.Contains("Formatted text.")).ParentElement.Click();
            }, Wait);
            cut.WaitForAssertion(() => Assert.Equal(before + 1, cut.FindAll(".field-units [cs-block-dragbar]").Count), Wait);
            var added = cut.FindAll(".field-units [cs-block-dragbar]").Last();
            // The new block is the last drag bar and carries its default name until it is renamed.
            Assert.Contains("New Rich Text Block", added.TextContent);

            // rename it in its title bar
            Act(() => cut.Find($"#{added.Id} .label i.fa-edit").Click());
            // The name input's id is the block element's id plus -name-input. Its button commits
            // the typed name.
            Type(cut.Find($"#{added.Id}-name-input textarea"), "Summary");
            Act(() => cut.Find($"#{added.Id}-name-input [cs-button]").Click());
            cut.WaitForAssertion(() => Assert.Contains("Summary", cut.Find($"#{added.Id} .label").TextContent), Wait);

            // give it small margins, then collapse it
            var summary = added.GetAttribute("pairingid");
            // The block's settings live in a separate element whose id is the drag bar's
            // pairingid. Choosing small-margins there sets MarginSize.
            Act(() => cut.Find($"#{summary} input[type=radio][value=small-margins]").Change("small-margins"));
            // A mouse-down on the disclosure collapses the block, which is stored as Expanded
            // false.
            Act(() => cut.Find($"#{added.Id} .disclosure").MouseDown());

            // remove the heading block through its general settings, confirming first
            var heading = cut.FindAll(".field-units [cs-block-dragbar]").First(d => d.TextContent.Contains("Heading")).GetAttribute("pairingid");
            // The first delete click only opens a confirmation inside the heading's settings, and
            // DELETE NOW then removes the block.
            Act(() => cut.FindAll($"#{heading} .delete-option svg").Last().Click());
            Act(() => cut.Find($"#{heading}").QuerySelectorAll("[cs-button]").First(b => b.TextContent.Trim() == "DELETE NOW").Click());
            // One block added and one removed brings the count back to where it started.
            cut.WaitForAssertion(() => Assert.Equal(before, cut.FindAll(".field-units [cs-block-dragbar]").Count), Wait);
            Click(cut, "Save Progress");

            // The save completes after the click returns, so the stored article is polled. The
            // renamed block must have the highest SortOrder, and no HeadingUnit may remain.
            await Eventually(async () =>
            {
                var units = (await Stored<Article>(ArticleId)).Units;
                Assert.Equal(before, units.Count);
                var last = units.OrderBy(u => u.SortOrder).Last();
                Assert.Equal(("Summary", "small-margins", false), (last.Name, last.MarginSize, last.Expanded));
                Assert.DoesNotContain(units, u => u is HeadingUnit);
            });
        }

        [Fact]
        public void OpensContentNeverPublished()
        {
            // An article id the tests expect to be stored but never published. The banner says so,
            // and the article's title still renders.
            var cut = Editor("/edit/a0000000-0000-0000-0000-000000000003");
            cut.WaitForAssertion(() => Assert.Contains("not yet published", cut.Find("[cs-content-publish-status]").TextContent), Wait);
            Assert.Contains("Ladder Checks", cut.Markup);
        }

        [Fact]
        public async Task PublishesAndUnpublishes()
        {
            var cut = Editor($"/edit/{ArticleId}");
            cut.WaitForElement("[cs-content-edit]", Wait);
            // Unpublishing makes the banner appear and the Unpublish button disappear, and the
            // stored article then reads Published false.
            Click(cut, "Unpublish");
            cut.WaitForAssertion(() => Assert.Contains("not yet published", cut.Find("[cs-content-publish-status]").TextContent), Wait);
            cut.WaitForAssertion(() => Assert.DoesNotContain(cut.FindAll("[cs-button]"), b => b.TextContent.Contains("Unpublish")), Wait);
            Assert.False((await Stored<Article>(ArticleId)).Published);

            // Save & Publish removes the banner entirely, matching the
            // published-and-version-published row of PublishStateIsShownForTheVersionBeingEdited.
            Click(cut, "Save & Publish");
            cut.WaitForAssertion(() => Assert.Empty(cut.FindAll("[cs-content-publish-status]")), Wait);
            Assert.True((await Stored<Article>(ArticleId)).VersionPublished);

            // The preview opens through JS interop, so only the URL passed to openPreview is
            // checked: a preview path ending in /article/ and the article's id.
            Act(() => cut.Find("a.preview-widget[title='Mobile phone preview']").Click());
            cut.WaitForAssertion(() => Assert.StartsWith("http://localhost:5000/preview/", (string)JSInterop.VerifyInvoke("JsHelpers.openPreview").Arguments[0]), Wait);
            Assert.EndsWith("/article/" + ArticleId, (string)JSInterop.VerifyInvoke("JsHelpers.openPreview").Arguments[0]);
        }

        [Fact]
        public async Task AddsAQuestionAtAnAddressTypedDirectly()
        {
            // The layout's tree, started on another page, hasn't loaded the lesson: the save has no branch of it to refresh.
            var tree = Render<CsTree>(p => p.Add(t => t.EditingMode, true).Add(t => t.Unpublished, true).Add(t => t.ShowMenuItems, true));
            // The ret query names the address the editor returns to after saving, which the
            // navigation check below expects.
            Services.GetRequiredService<NavigationManager>().NavigateTo($"/add/Questions/MultipleChoiceQuestion/{QuizLessonId}/{QuizLessonId}?ret=/list/{QuizLessonId}/{QuizLessonId}/Lesson/Questions");
            var cut = Render<CsContentEditRender>(p => p.Add(e => e.CsTree, tree.Instance));
            WaitForForms(cut);
            // The rich-text editor reads its HTML through JS interop. The mock answers
            // getInnerHtml, and SetValue puts the same text into the component on the renderer's
            // thread.
            JSInterop.Setup<string>("CsRichTextEditor.getInnerHtml", _ => true).SetResult("<p>Where is the spill kit kept?</p>");
            await cut.InvokeAsync(() => cut.FindComponent<CsRichTextEditor>().Instance.SetValue("<p>Where is the spill kit kept?</p>"));
            // The click is awaited directly instead of through Click, so the save handler has run
            // before the wait for navigation begins.
            await cut.FindAll("[cs-button]").Last(e => e.TextContent.Trim() == "Save Progress").ClickAsync(new Microsoft.AspNetCore.Components.Web.MouseEventArgs());
            cut.WaitForAssertion(() => Assert.EndsWith($"/list/{QuizLessonId}/{QuizLessonId}/Lesson/Questions", Services.GetRequiredService<NavigationManager>().Uri), Wait);
            // Questions come from the Question list and are filtered to multiple-choice ones under
            // the quiz lesson with the typed text.
            Assert.Contains(await StoredList<MultipleChoiceQuestion>(Routes.ContentUrl(nameof(Question))), q => q.ParentId == QuizLessonId && q.QuestionText == "<p>Where is the spill kit kept?</p>");
        }

        [Fact]
        public async Task DeletesALesson()
        {
            // As the save bar's Delete sends it: back to the item's own editor, which then has nothing to show.
            var cut = Editor($"/delete/{CourseId}/{CourseId}/{HazardsId}?ret=" + Uri.EscapeDataString($"/edit/{CourseId}/{CourseId}/{HazardsId}"));
            // The click is retried until the confirmation button exists.
            cut.WaitForAssertion(() => Click(cut, "Yes, delete this item"), Wait);
            await Eventually(async () => Assert.Null(await Stored<Lesson>(HazardsId)));
            // With the item gone, its editor has nothing to open, and the page ends on the
            // dashboard instead.
            cut.WaitForAssertion(() => Assert.EndsWith("/dashboard", Services.GetRequiredService<NavigationManager>().Uri), Wait);
        }

        [Fact]
        public async Task CancelsADeleteThatFailed()
        {
            // Someone else deleted the lesson first, so this delete answers NotFound; the panel can still be left.
            var cut = Editor($"/delete/{CourseId}/{CourseId}/{HazardsId}");
            // The confirmation panel is shown first, and only then is the lesson removed through
            // the API, so the click's delete meets a missing item.
            cut.WaitForAssertion(() => Assert.Contains(cut.FindAll("[cs-button]"), b => b.TextContent.Trim() == "Yes, delete this item"), Wait);
            await Data.DeleteAsync(Routes.ContentUrl("DataEntity", HazardsId));
            Click(cut, "Yes, delete this item");
            // The failure message carries the status name of the response.
            cut.WaitForAssertion(() => Assert.Contains("Could not delete the content (NotFound)", cut.Markup), Wait);
            Click(cut, "No, cancel");
            // Cancelling leaves the delete address even after the failure.
            cut.WaitForAssertion(() => Assert.DoesNotContain("/delete/", Services.GetRequiredService<NavigationManager>().Uri), Wait);
        }

        [Fact]
        public async Task DuplicatesALesson()
        {
            var cut = Editor($"/duplicate/{CourseId}/{CourseId}/{HazardsId}");
            cut.WaitForAssertion(() => Click(cut, "Yes, duplicate lesson"), Wait);
            // A copy is named after its original with " (Copy)" appended and sits among the
            // course's children.
            await Eventually(async () => Assert.Contains("Hazards in Pictures (Copy)", (await StoredList<Lesson>(Routes.ListUrl("Course", CourseId, "Children"))).Select(l => l.Name)));
        }

        [Fact]
        public async Task MovesALessonUnderAnother()
        {
            var cut = Editor($"/move/{CourseId}/{CourseId}/{HazardsId}");
            // The new parent is picked by its exact label text in the move tree.
            cut.WaitForAssertion(() => cut.FindAll("[cs-content-move] [cs-label] span.clickable").First(s => s.TextContent == "Welcome and Basics").Click(), Wait);
            Click(cut, "Move Content");
            await Eventually(async () => Assert.Equal(WelcomeId, (await Stored<Lesson>(HazardsId)).ParentId));
            // After the move, the editor reopens the lesson at its new path: course, new parent,
            // lesson.
            cut.WaitForAssertion(() => Assert.EndsWith($"/edit/{CourseId}/{WelcomeId}/{HazardsId}", Services.GetRequiredService<NavigationManager>().Uri), Wait);
        }

        [Fact]
        public async Task SortsACoursesLessons()
        {
            var cut = Editor($"/sort/{CourseId}");
            cut.WaitForElement(".sort-list", Wait);
            // Dropping the quiz lesson on the top zone of the welcome lesson puts it first, so
            // Welcome, Hazards, Quiz becomes Check Your Knowledge, Welcome and Basics, Hazards in
            // Pictures.
            Act(() => cut.Find($"[id='{QuizLessonId}']").DragStart());
            Act(() => cut.Find($"[id='{WelcomeId}-top']").Drop());
            Click(cut, "Save Sort Order");
            // The children list is compared in the order it returns, which is expected to be the
            // saved sort order.
            await Eventually(async () => Assert.Equal(new[] { "Check Your Knowledge", "Welcome and Basics", "Hazards in Pictures" },
                (await StoredList<Lesson>(Routes.ListUrl("Course", CourseId, "Children"))).Select(l => l.Name)));
        }

        [Fact]
        public async Task SortsTheLessonOfTheLastDrag()
        {
            // The first drag is let go outside any drop zone.
            var cut = Editor($"/sort/{CourseId}");
            cut.WaitForElement(".sort-list", Wait);
            // A drag that ends without a drop must not stick. The later drag's lesson is the one
            // moved, so the result matches SortsACoursesLessons.
            Act(() => cut.Find($"[id='{HazardsId}']").DragStart());
            Act(() => cut.Find($"[id='{HazardsId}']").DragEnd());
            Act(() => cut.Find($"[id='{QuizLessonId}']").DragStart());
            Act(() => cut.Find($"[id='{WelcomeId}-top']").Drop());
            Click(cut, "Save Sort Order");
            await Eventually(async () => Assert.Equal(new[] { "Check Your Knowledge", "Welcome and Basics", "Hazards in Pictures" },
                (await StoredList<Lesson>(Routes.ListUrl("Course", CourseId, "Children"))).Select(l => l.Name)));
        }

        [Fact]
        public async Task RevertsToAnEarlierVersion()
        {
            // Saving an edited name stores a newer version, so the version list has at least two
            // entries.
            var lesson = await Stored<Lesson>(WelcomeId);
            lesson.Name = "Welcome, Edited";
            await Data.PostAsync(Routes.ContentUrl("DataEntity"), lesson);

            var cut = Editor($"/versions/{CourseId}/{CourseId}/{WelcomeId}");
            cut.WaitForElement(".version-list input[type=radio]", Wait);
            Click(cut, "Revert to Version");
            // Reverting with no version chosen shows a prompt instead of reverting.
            cut.WaitForAssertion(() => Assert.Contains("Please choose a version.", cut.Markup), Wait);
            // The second radio is expected to be the earlier version, the one that still holds the
            // original name.
            Act(() => cut.FindAll(".version-list input[type=radio]")[1].Change("1"));
            Click(cut, "Revert to Version");
            await Eventually(async () => Assert.Equal("Welcome and Basics", (await Stored<Lesson>(WelcomeId)).Name));
        }

        [Fact]
        public async Task ApprovesOneRequestAndDeclinesAnother()
        {
            // Posts one more request alongside the one the tests expect to be stored already,
            // which gives two approve links.
            await Data.PostAsync(Routes.ContentUrl(nameof(MembershipRequest)), new MembershipRequest { FirstName = "Tom", LastName = "Baker", Email = "tom.baker@example.com" });
            var cut = Editor("/list/MembershipRequest");
            cut.WaitForAssertion(() => Assert.Equal(2, cut.FindAll(".cs-list-approve-link").Count), Wait);

            // Each click is retried until the link is there and wired, and each is followed by a
            // wait for one fewer approve link.
            cut.WaitForAssertion(() => cut.FindAll(".cs-list-approve-link")[0].Click(), Wait);
            cut.WaitForAssertion(() => Assert.Single(cut.FindAll(".cs-list-approve-link")), Wait);
            cut.WaitForAssertion(() => cut.Find(".cs-list-decline-link").Click(), Wait);
            cut.WaitForAssertion(() => Assert.Empty(cut.FindAll(".cs-list-approve-link")), Wait);

            // The newest request (Tom's) is listed first: approved, he is a member; Nia's is declined.
            var members = await StoredList<Member>(Routes.ContentUrl(nameof(Member)));
            Assert.Contains(members, m => m.Email == "tom.baker@example.com");
            Assert.DoesNotContain(members, m => m.Email == "nia.patel@example.com");
            // The request list is empty afterwards, whether a request was approved or declined.
            Assert.Empty(await StoredList<MembershipRequest>(Routes.ContentUrl(nameof(MembershipRequest))));
        }

        [Fact]
        public async Task SavesASettingsSection()
        {
            var cut = Render<CsSettingsSection>(p => p.Add(s => s.Section, "Community"));
            WaitForForms(cut);
            // The checkbox component is captured before the click so its Value can be read after
            // re-renders.
            var approval = cut.FindComponents<CsCheckbox>().First(c => c.Instance.Label == "Approve posts before they show");
            // Found and clicked on the renderer's thread: the form may still be drawing, and a click found before a
            // re-render fails later, outside Act.
            await cut.InvokeAsync(() => cut.Find("#Moderation [cs-checkbox] svg").Click());
            cut.WaitForAssertion(() => Assert.True(approval.Instance.Value), Wait);
            // The Save Settings button is the one inside the Moderation group, found by its
            // trimmed text.
            Act(() => cut.FindAll("#Moderation [cs-button]").First(b => b.TextContent.Trim() == "Save Settings").Click());
            await Eventually(async () =>
                Assert.True(((IEnumerable<DataEntity>)(await Data.GetAsync(Routes.SettingsUrl("Community"))).Result).OfType<CommunityModerationSettings>().Single().RequireApproval));
        }

        [Fact]
        public async Task QuickCreatesAnArticle()
        {
            var cut = Render<CsCreateQuickItem>(p => p.Add(q => q.ItemType, typeof(Article)));
            Click(cut, "Create Article");
            // Submitting with no name shows the required message and creates nothing yet.
            cut.WaitForAssertion(() => Assert.Contains("Name is required", cut.Markup), Wait);

            Type(cut.Find("textarea[placeholder='Enter a name']"), "Spill Kit Guide");
            Type(cut.Find("textarea[placeholder='Add an excerpt']"), "Where the kits are.");
            var category = cut.Find("[cs-tag-input] input[type=text]");
            // The tag input turns typed text into a category on an Enter key-up.
            Act(() => category.Input("Safety"));
            Act(() => category.KeyUp("Enter"));
            // A change on the file input makes the upload read the single file that OneFileReader
            // holds.
            Act(() => cut.FindAll("input[type=file]").Last().Change(""));
            // Waits until the upload holds exactly one file's bytes before creating.
            cut.WaitForAssertion(() => Assert.Single(cut.FindComponents<CsUpload>().Last().Instance.FileSourceBytes), Wait);
            Click(cut, "Create Article");

            cut.WaitForAssertion(() => Assert.Matches("/edit/[0-9a-f-]{36}$", Services.GetRequiredService<NavigationManager>().Uri), Wait);
            var article = await Stored<Article>(Guid.Parse(Services.GetRequiredService<NavigationManager>().Uri.Split('/').Last()));
            Assert.Equal(("Spill Kit Guide", "Safety"), (article.Name, article.Category.Single()));
            // The uploaded file is stored as the article's only FileAttachmentUnit, keeping the
            // chosen file name.
            var file = article.Units.OfType<FileAttachmentUnit>().Single().File.Entity;
            Assert.Equal("guide.pdf", file.Filename);
            // The stand-in keeps the upload's bytes and serves them at the address it gave the file.
            Assert.Equal(file.FileSize, (await Api.GetTestClient().GetByteArrayAsync(file.Url)).Length);
        }

        [Fact]
        public async Task QuickCreatesACourseWithItsCertificatePage()
        {
            // The quick item is posted straight to the API. ItemType picks a Course, and File
            // carries a one-byte payload.
            var quick = (QuickItem)(await Data.PostAsync(Routes.ContentUrl(nameof(QuickItem)), new QuickItem { Name = "Forklift Basics", ItemType = typeof(Course), File = { Entity = new ContentFile { Filename = "guide.pdf", FileData = new byte[] { 37 } } } })).Result;
            var tree = Render<CsTree>(p => p.Add(t => t.EditingMode, true).Add(t => t.Unpublished, true).Add(t => t.ShowMenuItems, true));
            Services.GetRequiredService<NavigationManager>().NavigateTo($"/edit/{quick.Id}");
            Render<CsContentEditRender>(p => p.Add(e => e.CsTree, tree.Instance));
            // Opening the new course, the tree must list the certificate page that came with it.
            tree.WaitForAssertion(() => Assert.Contains("Course Completion Content", tree.Markup), Wait);
        }

        [Fact]
        public void CopiesAShortCode()
        {
            // A notification's Title label, which offers a shortcode picker.
            var cut = Render<CsInputLabel>(p => p.Add(l => l.Content, new Garmerio.API.Models.Notifications.Notification()).Add(l => l.FieldName, "Title").Add(l => l.Label, "Title"));
            Act(() => cut.FindAll("a").Single(a => a.TextContent == "View Shortcodes").Click());
            Assert.Contains("First name", cut.Find("[cs-shortcode-picker]").TextContent);
            Act(() => cut.FindAll("[cs-shortcode-picker] a.copy").First().Click());
            // Copying goes through JS interop. The first shortcode listed is expected to be
            // FirstName in double braces.
            Assert.Equal("{{FirstName}}", JSInterop.VerifyInvoke("JsHelpers.copyText").Arguments[0]);
        }

        [Fact]
        public async Task ShowsAndRemovesAMembersAssignment()
        {
            var cut = Render<CsMemberLists>(p => p.Add(m => m.Content, new Member { Id = AlexId }));
            cut.WaitForAssertion(() => Assert.Contains("Workplace Safety Basics", cut.Markup), Wait);
            // Counts the member's assignments through the memberid query before unassigning.
            var before = (await StoredList<Assignment>(Routes.ContentUrl(nameof(Assignment)) + "?memberid=" + AlexId)).Count;
            Click(cut, "Unassign");
            await Eventually(async () => Assert.Equal(before - 1, (await StoredList<Assignment>(Routes.ContentUrl(nameof(Assignment)) + "?memberid=" + AlexId)).Count));
        }

    }

    public class EditorRuleTests : EditorTestContext
    {
        [Theory]
        [InlineData("/list/Course", typeof(CsContentList), null)]
        [InlineData("/list/{C}/{Q}/Lesson/Questions", typeof(CsContentList), null)]
        [InlineData("/add/Article", typeof(CsContentEdit), null)]
        [InlineData("/add/Lesson/{C}/{C}", typeof(CsContentEdit), null)]
        [InlineData("/edit/{C}", typeof(CsContentEdit), "{C}")]
        [InlineData("/edit/{C}/{C}/{W}", typeof(CsContentEdit), "{W}")]
        [InlineData("/delete/{C}/{C}/{W}", typeof(CsContentDelete), "{W}")]
        [InlineData("/duplicate/{C}/{C}/{W}", typeof(CsContentClone), "{W}")]
        [InlineData("/move/{C}/{C}/{W}", typeof(CsContentMove), "{W}")]
        [InlineData("/sort/{C}", typeof(CsContentSort), "{C}")]
        [InlineData("/versions/{C}/{C}/{W}", typeof(CsContentVersions), "{W}")]
        public void EachEditorAddressOpensItsScreen(string route, Type screen, string contentId)
        {
            // Replaces {C}, {W} and {Q} with the course, welcome-lesson and quiz-lesson ids. A
            // null contentId, used by list and add rows, stays null.
            string Fill(string text) => text?.Replace("{C}", CourseId.ToString()).Replace("{W}", WelcomeId.ToString()).Replace("{Q}", QuizLessonId.ToString());
            var cut = Editor(Fill(route));
            // Exactly one component of the screen's type must be among everything rendered.
            cut.WaitForAssertion(() => Assert.Single(cut.FindComponents<IComponent>(), c => c.Instance.GetType() == screen), Wait);
            if (contentId != null)
            {
                // The screen's Content property is read by reflection. Its id must be the last id
                // in the address, for example {W} in /edit/{C}/{C}/{W} and {C} in /sort/{C}.
                var shown = (DataEntity)screen.GetProperty("Content").GetValue(cut.FindComponents<IComponent>().Single(c => c.Instance.GetType() == screen).Instance);
                Assert.Equal(Fill(contentId), shown.Id.ToString());
            }
        }

        [Fact]
        public void AnAddressOutsideTheEditorShowsNothing()
        {
            // An action word the editor doesn't route to falls through to a not-found message.
            var cut = Editor("/publish/everything");
            cut.WaitForAssertion(() => Assert.Contains("Nothing exists at this address", cut.Markup), Wait);
        }

        [Theory]
        [InlineData(typeof(Course), "Slug", typeof(CsTextbox))]
        [InlineData(typeof(Course), "Description", typeof(CsRichTextEditor))]
        [InlineData(typeof(Course), "CompletionTime", typeof(CsNumericInput))]
        [InlineData(typeof(Article), "OriginalUrl", typeof(CsTextbox))]
        [InlineData(typeof(Article), "DatePublished", typeof(CsDatePicker))]
        [InlineData(typeof(Article), "Tags", typeof(CsTagInput))]
        [InlineData(typeof(Article), "CommentsEnabled", typeof(CsCheckbox))]
        [InlineData(typeof(ExternalCourse), "Type", typeof(CsListInput))]
        [InlineData(typeof(SectionUnit), "BlockSpacing", typeof(CsListbox))]
        [InlineData(typeof(SectionUnit), "BackgroundColor", typeof(CsColorPicker))]
        [InlineData(typeof(ExternalCourse), "File", typeof(CsUpload))]
        [InlineData(typeof(Article), "Thumbnail", typeof(CsImageCropper))]
        [InlineData(typeof(Article), "MemberRoles", typeof(CsContentPicker))]
        [InlineData(typeof(Article), "Units", typeof(CsBlockEditor))]
        public void EachFieldAttributeGetsItsControl(Type type, string property, Type control)
        {
            // Each type is created empty with a new id. An article also gets one rich-text block
            // so that its units field has a block control to check.
            var content = (DataEntity)Activator.CreateInstance(type);
            content.Id = Guid.NewGuid();
            if (content is Article article) article.Units.Add(new RichTextUnit { Id = Guid.NewGuid(), Name = "Text" });
            var cut = Render<CsContentProperties>(p => p.Add(c => c.Content, content));
            cut.WaitForAssertion(() =>
            {
                var field = cut.Instance.Properties.Single(f => f.Property.Name == property);
                // A units field keeps one control per block in UnitControls. With the single block
                // added above, Single picks it.
                Assert.IsType(control, field.Attributes is Garmerio.API.Models.Attributes.UnitsField ? field.UnitControls.Values.Single() : field.Control);
            }, Wait);
            // The URL field also renders as an input of type url.
            if (property == "OriginalUrl") Assert.Equal("url", cut.Find(".field-originalurl input").GetAttribute("type"));
        }

        [Fact]
        public async Task ARequiredFieldMustBeFilled()
        {
            // An empty question fails validation: the text field shows its message and a required
            // marker.
            var empty = Render<CsContentProperties>(p => p.Add(c => c.Content, new MultipleChoiceQuestion { Id = Guid.NewGuid() }));
            empty.WaitForAssertion(() => Assert.NotNull(empty.Instance.Properties.Single(f => f.Property.Name == "QuestionText").Control), Wait);
            // Validate runs on the renderer's thread and returns false when any field fails.
            Assert.False(await empty.InvokeAsync(() => empty.Instance.Validate()));
            Assert.Contains("The question needs its text", empty.Find(".field-questiontext").TextContent);
            Assert.NotNull(empty.Find(".field-questiontext [cs-required]"));

            var filled = Render<CsContentProperties>(p => p.Add(c => c.Content, new MultipleChoiceQuestion { Id = Guid.NewGuid(), QuestionText = "<p>Who may stop unsafe work?</p>" }));
            filled.WaitForAssertion(() => Assert.NotNull(filled.Instance.Properties.Single(f => f.Property.Name == "QuestionText").Control), Wait);
            Assert.True(await filled.InvokeAsync(() => filled.Instance.Validate()));
        }

        [Theory]
        [InlineData(false, false, false, "This item is not yet published and is hidden from members.")]
        [InlineData(true, false, true, "This item is published but these changes are pending.")]
        [InlineData(true, false, false, "This item is published and live for members.")]
        [InlineData(true, true, false, "")]
        public void PublishStateIsShownForTheVersionBeingEdited(bool published, bool versionPublished, bool pending, string shown)
        {
            // Row by row: never published reads hidden; published with pending changes reads
            // pending; published with nothing pending reads live; published with its version
            // published renders nothing, which the test treats as the empty string.
            var content = new Article { Published = published, VersionPublished = versionPublished, PublishedChangesPending = pending };
            var cut = Render<CsContentPublishStatus>(p => p.Add(s => s.CourseContent, content));
            // Runs of whitespace are collapsed so line breaks in the markup don't matter. Empty
            // markup skips Find, which would throw when the element is missing.
            Assert.Equal(shown, System.Text.RegularExpressions.Regex.Replace(cut.Markup.Length == 0 ? "" : cut.Find("[cs-content-publish-status]").TextContent, @"\s+", " ").Trim());
        }

        [Theory]
        [InlineData("D", "B", true, "A D B C")]
        [InlineData("A", "C", false, "B C A D")]
        [InlineData("A", "C", true, "B A C D")]
        [InlineData("C", "A", false, "A C B D")]
        public async Task ADroppedBlockTakesItsPlace(string dragged, string target, bool onTop, string order)
        {
            var article = new Article { Id = Guid.NewGuid() };
            // Four blocks, A, B, C and D, with SortOrder 0 to 3.
            foreach (var (name, i) in new[] { "A", "B", "C", "D" }.Select((n, i) => (n, i)))
                article.Units.Add(new RichTextUnit { Id = Guid.NewGuid(), Name = name, SortOrder = i });
            // A block's drop-zone id is GuidToId of its Guid, with -top-divider or -bottom-divider
            // appended.
            string Id(string name) => Halide.Strings.GuidToId(article.Units.Single(u => u.Name == name).Id);
            var cut = Render<CsContentProperties>(p => p.Add(c => c.Content, article));
            // The units field's position in Properties is passed as text.
            string index = cut.Instance.Properties.FindIndex(f => f.Property.Name == "Units").ToString();

            await cut.InvokeAsync(() =>
            {
                // Tracing the cases: D on top of B gives A D B C; A below C gives B C A D; A on
                // top of C gives B A C D; C below A gives A C B D.
                if (onTop) cut.Instance.OnDropTop(Id(dragged), Id(target) + "-top-divider", index);
                else cut.Instance.OnDropBottom(Id(dragged), Id(target) + "-bottom-divider", index);
            });

            Assert.Equal(order, string.Join(" ", article.Units.OrderBy(u => u.SortOrder).Select(u => u.Name)));
            // After the drop, the sort orders are 0 to 3 again with no gaps or repeats.
            Assert.Equal(new[] { 0, 1, 2, 3 }, article.Units.Select(u => u.SortOrder).OrderBy(o => o));
        }
    }
}
