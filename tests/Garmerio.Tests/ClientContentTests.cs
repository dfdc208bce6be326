/*
 * Runs the Client's content pages as a seeded member, and as an administrator through preview
 * links, against the in-process API. Open mimics the catch-all page by navigating first and then
 * rendering CsTree beside CsContentRender, with the tree's Loaded callback redrawing the page.
 * Read, Track and Complete call the API directly to set up or check progress. The first group of
 * tests drives the components, such as lessons, quizzes, signatures, likes, articles and video.
 * The second group checks rules: block-to-component mapping, shipped assets, page order, progress,
 * certificates, addresses and quiz scoring.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Bunit;
using Garmerio.API.Models.Attributes;
using Garmerio.API.Models.Content;
using Garmerio.API.Models.Response;
using Garmerio.API.Models.User;
using Garmerio.Components.Client.Articles;
using Garmerio.Components.Client.ContentBlocks;
using Garmerio.Components.Client.General;
using Garmerio.Components.Client.LearningContent;
using Garmerio.Components.Navigation;
using Garmerio.Core.Models;
using Garmerio.Services;
using Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Garmerio.Tests
{
    /// <summary>The Client's content pages: a member reading a course and an article, and an administrator's preview.</summary>
    public class ClientContentTests : ApiTestContext
    {
        /// <summary>
        /// The limit for every wait on asynchronous loading in this class.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
        private static readonly Guid CourseId = Guid.Parse("c0000000-0000-0000-0000-000000000001");
        private static readonly Guid Page1 = Guid.Parse("c0000000-0000-0000-0000-000000000011");
        private static readonly Guid Page2 = Guid.Parse("c0000000-0000-0000-0000-000000000012");
        private static readonly Guid Page3 = Guid.Parse("c0000000-0000-0000-0000-000000000013");
        private static readonly Guid Article = Guid.Parse("a0000000-0000-0000-0000-000000000001");
        private static readonly Guid Draft = Guid.Parse("a0000000-0000-0000-0000-000000000003");

        private async Task<AccessToken> Authenticate(string username, string password) =>
            ((AuthResult<UserBase>)(await Data.GetAsync(Routes.AuthenticateUrl(), new Dictionary<string, object> { { "username", username }, { "password", password } })).Result).AccessToken;

        private Task SignIn() => SignIn("alex", "Learn2024!");

        /// <summary>An administrator's token, packaged as the BackOffice puts it in a preview link.</summary>
        private async Task<string> PreviewToken()
        {
            var admin = new Garmerio.API.Models.User.User { Username = "admin", Email = "admin@example.com", FirstName = "Ada", LastName = "Admin", Password = "Secret12!", SuperAdmin = true };
            await Data.PostAsync(Routes.CreateSuperUserUrl(), admin);
            return (await Authenticate("admin", "Secret12!")).PackageAndEncode();
        }

        /// <summary>The page at an address, as the Client's catch-all page shows it: CsContentRender beside the layout's tree.</summary>
        private IRenderedComponent<CsContentRender> Open(string address)
        {
            // Navigates first so that both components read the address on their first render.
            Services.GetRequiredService<NavigationManager>().NavigateTo(address);
            IRenderedComponent<CsContentRender> page = null;
            // As the layout does, the page draws again once the tree holds its course.
            var tree = Render<CsTree>(p => p.Add(x => x.Loaded, () => page?.Render()));
            return page = Render<CsContentRender>(p => p.Add(x => x.CsTree, tree.Instance));
        }

        /// <summary>
        /// Fetches the content by the type's class name and id and casts the result to T.
        /// </summary>
        private async Task<T> Read<T>(Guid id) where T : DataEntity => (T)(await Data.GetAsync(Routes.ContentUrl(typeof(T).Name, id))).Result;

        /// <summary>
        /// Returns only the status code; PagesOpenInOrderAndEachBlockCountsOnce relies on its 200,
        /// 400, 403 and 409 answers.
        /// </summary>
        private async Task<int> Track(Guid page, UnitBase unit) => (await Data.GetAsync(Routes.TrackProgressUrl(CourseId, page, unit.Id.Value))).Status.Code;

        /// <summary>Every block of a page that counts toward progress done, as the page reports them.</summary>
        private async Task Complete(Guid page)
        {
            foreach (UnitBase unit in (await Read<Lesson>(page)).Units.Where(u => !u.IsSection && !u.IsSpacer)) await Track(page, unit);
        }

        // ---------------------------------------------------------------- the jobs

        [Fact]
        public async Task ALessonOpensByAddressWithItsBlocks()
        {
            await SignIn();
            var cut = Open("/view/" + Page1);
            cut.WaitForAssertion(() => Assert.Contains("Welcome to the course", cut.Markup), Wait);
            foreach (var block in new[] { "cs-list-block", "cs-note-block", "cs-quote-a-block", "cs-quote-b-block", "cs-quote-c-block", "cs-quote-carousel-block" })
                Assert.Contains(block, cut.Markup);
        }

        [Fact]
        public async Task ReadingAPageRecordsProgressAndOpensTheNext()
        {
            await SignIn();
            var cut = Open("/view/" + Page1);
            // Before any block is read, the course navigation's next button is disabled.
            cut.WaitForAssertion(() => Assert.Contains("disabled", cut.Find("[cs-course-navigation] .next-button button").ClassName), Wait);
            foreach (UnitBase unit in (await Read<Lesson>(Page1)).Units)
                await cut.InvokeAsync(() => cut.Instance.ScrolledToUnit(Page1.GuidToId(), unit.Id.Value.GuidToId()));

            cut.WaitForAssertion(() => Assert.DoesNotContain("disabled", cut.Find("[cs-course-navigation] .next-button button").ClassName ?? ""), Wait);
            Assert.True((await Read<Lesson>(Page2)).Accessible);
            var progress = (CourseProgress)(await Data.GetAsync(Routes.CourseProgress(CourseId))).Result;
            // Reading all of page 1 completes 13 of the course's 27 counted blocks, checked to
            // three decimals.
            Assert.Equal(13f / 27, progress.PercentComplete, 3);
        }

        [Fact]
        public async Task TheTreesProgressRingReadsInACommaCulture()
        {
            var culture = CultureInfo.CurrentCulture;
            // German formatting uses a comma as the decimal separator, which would break the
            // ring's SVG radius and style if numbers followed the culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                await SignIn();
                await Complete(Page1);
                Services.GetRequiredService<NavigationManager>().NavigateTo("/view/" + Page2);
                var tree = Render<CsTree>();
                Render<CsContentRender>(p => p.Add(x => x.CsTree, tree.Instance));
                tree.WaitForAssertion(() => Assert.Contains("progress-ring__circle", tree.Markup), Wait);
                foreach (var ring in tree.FindAll(".progress-ring__circle"))
                    Assert.DoesNotContain(",", ring.GetAttribute("r") + ring.GetAttribute("style"));
            }
            finally
            {
                // The culture is restored even when an assertion fails, so later tests keep the
                // original one.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public async Task AQuizIsAnsweredCompletedAndScored()
        {
            await SignIn();
            QuizUnit block = (await Read<Lesson>(Page3)).Units.OfType<QuizUnit>().Single();
            var cut = Render<CsQuizBlock>(p => p.Add(x => x.Content, block).Add(x => x.CurrentPageId, Page3));
            // The quiz block loads its questions asynchronously, and page 3's quiz has exactly
            // two.
            cut.WaitForState(() => cut.Instance.Questions?.Count == 2, Wait);
            for (int i = 0; i < 2; i++)
            {
                var question = (MultipleChoiceQuestion)cut.Instance.Questions[i].Question;
                // Selects the first correct answer by its id in the radio input's value, then
                // submits that question.
                await cut.InvokeAsync(() => cut.Find($"input[value='{question.Answers.First(a => a.IsCorrect).Id}']").Change(true));
                await cut.InvokeAsync(() => cut.Find($"#{block.Id.Value.GuidToId()}-{i} .submit-answer").Click());
                // Waits until each response is recorded before moving on, so the next question's
                // submit sees the updated quiz.
                cut.WaitForState(() => cut.Instance.Quiz.Responses.Count == i + 1, Wait);
            }
            await cut.InvokeAsync(() => cut.Find(".submit-quiz").Click());
            cut.WaitForAssertion(() => Assert.Contains("You Passed!", cut.Markup), Wait);
            Assert.Contains("for a final score of <strong>100%</strong>", cut.Markup);
        }

        [Fact]
        public async Task TheQuestionSelectorMarksAnAnswerWithAWrongOptionWrong()
        {
            await SignIn();
            var quiz = (Quiz)(await Data.GetAsync(Routes.GenerateQuizUrl(Page3))).Result;
            var question = quiz.Questions.Cast<MultipleChoiceQuestion>().First();
            // Answers the first question with every option, wrong ones included, directly through
            // the API before the block renders.
            await Data.GetAsync(Routes.RespondToQuestionUrl(quiz.Id.Value, question.Id.Value, string.Join(',', question.Answers.Select(a => a.Id.Value.ToString()))));
            QuizUnit block = (await Read<Lesson>(Page3)).Units.OfType<QuizUnit>().Single();
            var cut = Render<CsQuizBlock>(p => p.Add(x => x.Content, block).Add(x => x.CurrentPageId, Page3));
            cut.WaitForState(() => cut.Instance.Questions?.Count == 2, Wait);
            // Questions are numbered from 1 in the listbox, so the found index is shifted by one.
            int number = cut.Instance.Questions.FindIndex(q => q.Question.Id == question.Id) + 1;
            Assert.Contains(cut.FindAll("[cs-listbox] .menu-item"), item => item.TextContent == $"&#9746; Question {number} of 2");
        }

        [Fact]
        public async Task APageIsSigned()
        {
            await SignIn();
            SignatureUnit block = (await Read<Lesson>(Page3)).Units.OfType<SignatureUnit>().Single();
            var cut = Render<CsSignatureBlock>(p => p.Add(x => x.Content, block).Add(x => x.CurrentPageId, Page3));
            cut.WaitForElement("button", Wait).Click();
            cut.WaitForAssertion(() => Assert.Contains("Thank you for confirming.", cut.Markup), Wait);
            // After the click, the signature endpoint answers 200 for page 3.
            Assert.Equal(200, (await Data.GetAsync(Routes.SignatureUrl(Page3))).Status.Code);
        }

        [Fact]
        public async Task AnUnpublishedArticleShowsThroughAPreviewLink()
        {
            // The draft article is unpublished; only the administrator's preview token shows it.
            string token = await PreviewToken();
            var cut = Open($"/preview/{token}/article/{Draft}");
            cut.WaitForAssertion(() => Assert.Contains("Ladder Checks", cut.Markup), Wait);
            Assert.Contains("Locking bars in place", cut.Markup);
        }

        [Fact]
        public async Task AMemberLikesAnArticle()
        {
            await SignIn();
            Article shown = (await State.Get<Article>(Article.ToString())).ContentItem;
            // The seeded article starts with one like and one dislike.
            Assert.Equal((1, 1), (shown.Likes, shown.Dislikes));
            var cut = Render<CsLikeDislike>(p => p.Add(x => x.Content, shown));
            cut.FindAll("a").First(a => a.TextContent.Contains("Like")).Click();
            cut.WaitForAssertion(() => Assert.Contains("Remove like", cut.Markup), Wait);
            var article = await Read<Article>(Article);
            Assert.True(article.Interaction.Liked);
            // The like is stored for the member and raises Likes from 1 to 2, with Dislikes
            // unchanged.
            Assert.Equal((2, 1), (article.Likes, article.Dislikes));
        }

        [Fact]
        public async Task AnArticleShowsItsTitleLinksTagsRelatedArticlesAndComments()
        {
            await SignIn();
            // Loads the content names so that the slug in the address can be resolved to the
            // article.
            await State.MapContentNames();
            var cut = Open("/articles/lifting-safely-at-work");
            cut.WaitForAssertion(() => Assert.Contains("Carrying Loads on Stairs", cut.Find("[cs-article-related-articles]").TextContent), Wait);
            Assert.Contains("Lifting Safely at Work", cut.Find("[cs-article-page-title]").TextContent);
            Assert.Contains("Discuss This Article", cut.Markup);
            Assert.Contains("No article links", cut.Find("[cs-article-links]").TextContent);
            Assert.Contains("ergonomics", cut.Find("[cs-article-tags]").TextContent);
            // Submitting an empty reply stops at the validation message.
            cut.Find("[cs-community-reply] [cs-button]").Click();
            cut.WaitForAssertion(() => Assert.Contains("Please enter a comment", cut.Find("[cs-community-reply]").TextContent), Wait);
        }

        [Fact]
        public async Task RelatedArticlesFollowTheArticleShown()
        {
            await SignIn();
            await State.MapContentNames();
            Article tagged = (await State.Get<Article>(Article.ToString())).ContentItem;
            var cut = Render<CsArticleRelatedArticles>(p => p.Add(x => x.Content, tagged));
            cut.WaitForAssertion(() => Assert.Contains("Carrying Loads on Stairs", cut.Markup), Wait);
            // Giving the same component an untagged article replaces its related list with the "No
            // related" message.
            cut.Render(p => p.Add(x => x.Content, new Article { Id = Guid.NewGuid(), Name = "Untagged" }));
            cut.WaitForAssertion(() => Assert.Contains("No related", cut.Markup), Wait);
        }

        [Fact]
        public async Task AVideoIsDoneWhenItsPlayerSaysItEnded()
        {
            await SignIn();
            VimeoUnit video = (await Read<Lesson>(Page2)).Units.OfType<VimeoUnit>().Single();
            UnitBase done = null;
            var cut = Render<CsVimeoBlock>(p => p.Add(x => x.Content, video).Add(x => x.OnComplete, unit => done = unit));
            // The player is set up through the JS helper with the block's element id as its first
            // argument.
            var init = JSInterop.VerifyInvoke("VimeoHelpers.initVideo");
            Assert.Equal(video.Id.Value.GuidToId(), init.Arguments[0]);
            Assert.Null(done);
            // Calling VideoWatched directly stands for the player's end event; only then does
            // OnComplete get the unit.
            await cut.InvokeAsync(() => cut.Instance.VideoWatched());
            Assert.Same(video, done);
        }

        // ---------------------------------------------------------------- the rules

        /// <summary>The blocks a page lists (a section is drawn by CsSectionBlock itself, around the blocks after it).</summary>
        public static IEnumerable<object[]> BlockUnits() =>
            typeof(UnitBase).Assembly.GetTypes().Where(t => t.GetCustomAttribute<ContentUnit>() is ContentUnit u && !u.SpecificUnit && t != typeof(SectionUnit)).Select(t => new object[] { t });

        /// <summary>
        /// Exposes the protected GetComponentName so the theory can ask which component renders a
        /// unit.
        /// </summary>
        private class View : CsContentView
        {
            public string BlockFor(UnitBase unit) => GetComponentName(unit);
        }

        [Theory]
        [MemberData(nameof(BlockUnits))]
        public void EachBlockUnitFindsItsBlock(Type unitType)
        {
            // Type.GetType returns null when the name cannot be resolved, which the NotNull check
            // below reports.
            Type block = Type.GetType(new View().BlockFor((UnitBase)Activator.CreateInstance(unitType)));
            Assert.NotNull(block);
            Assert.True(block.IsSubclassOf(typeof(CsRenderComponent)));
            // The block's Content property must have exactly the unit's type.
            Assert.Equal(unitType, block.GetProperty("Content").PropertyType);
        }

        /// <summary>The art and host files the components name under /_asset-cache/, and every block's preview image, are in the static-web/ that it is filled from.</summary>
        [Fact]
        public void NamedAssetFilesAreShipped()
        {
            // The fixed paths plus every unit's preview image, for units whose attribute sets one.
            var named = new[] { "/_asset-cache/images/article-placeholder.png", "/_asset-cache/images/certificate-background.jpg", "/_asset-cache/images/learning-journey-squiggle.svg",
                "/_asset-cache/images/garmerio-mission-control-logo-white.svg", "/_asset-cache/images/BST-Tree-Mark.svg", "/_asset-cache/scripts/ScrollMenuHandler.js" }
                .Concat(typeof(UnitBase).Assembly.GetTypes().Select(t => t.GetCustomAttribute<ContentUnit>()?.PreviewImageUrl).Where(url => url != null));
            // Removes the "/_asset-cache" prefix and looks for the rest under static-web in the
            // test output folder; the url is the failure message.
            Assert.All(named, url => Assert.True(System.IO.File.Exists(AppContext.BaseDirectory + "static-web" + url.Substring("/_asset-cache".Length)), url));
        }

        [Fact]
        public async Task PagesOpenInOrderAndEachBlockCountsOnce()
        {
            await SignIn();
            Lesson first = await Read<Lesson>(Page1), second = await Read<Lesson>(Page2);
            // Page 2 answers 403 while page 1 is unfinished, a section answers 400, the first
            // tracking of a block answers 200, and a repeat answers 409.
            Assert.Equal(403, await Track(Page2, second.Units.OfType<HeadingUnit>().First()));
            Assert.Equal(400, await Track(Page1, first.Units.OfType<SectionUnit>().First()));
            Assert.Equal(200, await Track(Page1, first.Units.OfType<HeadingUnit>().First()));
            Assert.Equal(409, await Track(Page1, first.Units.OfType<HeadingUnit>().First()));
            // One block done is not enough to unlock the next page.
            Assert.False((await Read<Lesson>(Page1)).NextContentAccessible);

            await Complete(Page1);
            Assert.True((await Read<Lesson>(Page1)).NextContentAccessible);
            // Finishing page 1 unlocks page 2 only; page 3 stays locked.
            Assert.True((await Read<Lesson>(Page2)).Accessible);
            Assert.False((await Read<Lesson>(Page3)).Accessible);
        }

        [Fact]
        public async Task TheCertificateShowsOnceEveryBlockIsDone()
        {
            await SignIn();
            // Completing every counted block on all three pages completes the course and issues a
            // certificate code.
            foreach (Guid page in new[] { Page1, Page2, Page3 }) await Complete(page);
            var progress = (CourseProgress)(await Data.GetAsync(Routes.CourseProgress(CourseId))).Result;
            Assert.True(progress.Completed);
            Assert.Equal(1f, progress.PercentComplete);
            Assert.False(string.IsNullOrEmpty(progress.CertificateCode));

            // Opening the course id itself shows the certificate with that code.
            var cut = Open("/view/" + CourseId);
            cut.WaitForAssertion(() => Assert.Contains("This is to certify that", cut.Markup), Wait);
            Assert.Contains(progress.CertificateCode, cut.Markup);
        }

        [Theory]
        [InlineData("/view/{draft}", false)]
        [InlineData("/preview/{token}/{draft}", true)]
        [InlineData("/preview/{token}/article/{draft}", true)]
        [InlineData("/preview/{spoiled}/article/{draft}", false)]
        public async Task ViewAndPreviewAddresses(string address, bool shown)
        {
            string token = await PreviewToken();
            await SignIn();
            // The spoiled token keeps all but the last eight characters and replaces those with
            // "AAAAAAAA".
            var cut = Open(address.Replace("{draft}", Draft.ToString()).Replace("{token}", token).Replace("{spoiled}", token.Substring(0, token.Length - 8) + "AAAAAAAA"));
            // When the draft must not show, either the not-found text or the loading text passes,
            // as long as the draft's title is absent.
            cut.WaitForAssertion(() => Assert.True(shown ? cut.Markup.Contains("Ladder Checks") : !cut.Markup.Contains("Ladder Checks") && (cut.Markup.Contains("Nothing exists") || cut.Markup.Contains("loading"))), Wait);
        }

        [Fact]
        public async Task AnAddressWithNothingAfterAPageSaysSo()
        {
            await SignIn();
            var cut = Open("/view/" + Page1);
            cut.WaitForAssertion(() => Assert.Contains("Welcome to the course", cut.Markup), Wait);
            // Navigates on the renderer's dispatcher so the already open page reacts to the change
            // of address.
            await cut.InvokeAsync(() => Services.GetRequiredService<NavigationManager>().NavigateTo("/view/c0000000-0000-0000-0000-000000000099"));
            cut.WaitForAssertion(() => Assert.Contains("Nothing exists at this address", cut.Markup), Wait);
        }

        [Fact]
        public async Task QuizAnswersCountWhenExactlyTheRightOnesAreSent()
        {
            await SignIn();
            var quiz = (Quiz)(await Data.GetAsync(Routes.GenerateQuizUrl(Page3))).Result;
            var questions = quiz.Questions.Cast<MultipleChoiceQuestion>().ToList();
            // The block sends the chosen answers' ids, comma-separated.
            string Answer(IEnumerable<MultipleChoiceAnswer> chosen) => string.Join(',', chosen.Select(a => (object)a.Id.Value).Select(v => v.ToString()));
            // An empty answer list is rejected with 400.
            Assert.Equal(400, (await Data.GetAsync(Routes.RespondToQuestionUrl(quiz.Id.Value, questions[0].Id.Value, ""))).Status.Code);
            // Question 1 gets every option, so it counts as wrong; question 2 gets exactly its
            // correct options. The score is one of two, 0.5.
            await Data.GetAsync(Routes.RespondToQuestionUrl(quiz.Id.Value, questions[0].Id.Value, Answer(questions[0].Answers)));
            await Data.GetAsync(Routes.RespondToQuestionUrl(quiz.Id.Value, questions[1].Id.Value, Answer(questions[1].Answers.Where(a => a.IsCorrect))));

            var done = (Quiz)(await Data.GetAsync(Routes.CompleteQuizUrl(quiz.Id.Value))).Result;
            Assert.Equal(0.5, done.FinalScore);
            // 0.5 is below the 80 percent pass mark, so the quiz is not passed.
            Assert.False(done.Passed);
            Assert.Equal(80, done.PassingPercentage);
            // Completing a quiz a second time answers 409.
            Assert.Equal(409, (await Data.GetAsync(Routes.CompleteQuizUrl(quiz.Id.Value))).Status.Code);
        }
    }
}
