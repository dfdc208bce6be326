/*
 * Exercises the community screens with bUnit and the community rules through the Data API,
 * switching the signed-in user between alex, the administrator and a newly created member Kim.
 * Components are rendered with their JavaScript calls stubbed through JSInterop, so each test sets
 * the text a textbox or rich text editor will report before it clicks. The helpers below share the
 * session held by ApiTestContext: every Data and State call runs as whoever signed in last, so the
 * order of SignIn, Kim and Moderation calls decides what each request may see. The tests create
 * none of the records named by the fixed ids; they expect them to exist already.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bunit;
using Garmerio.API.Models.Community;
using Garmerio.API.Models.Content;
using Garmerio.API.Models.Settings;
using Garmerio.API.Models.User;
using Garmerio.Components.Backoffice;
using Garmerio.Components.Client.Community;
using Garmerio.Components.FormInput;
using Garmerio.Core.Models;
using Garmerio.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Garmerio.Tests
{
    /// <summary>The community and post moderation, with the rules they rest on.</summary>
    public class CommunityTests : ApiTestContext
    {
        /// <summary>
        /// The tests only read and reply to these ids, so each one must match a record that is
        /// already stored when a test starts; a mismatch shows up as a null Read or a failed cast.
        /// </summary>
        private static readonly Guid Alex = Guid.Parse("d0000000-0000-0000-0000-000000000001");
        private static readonly Guid General = Guid.Parse("b0000000-0000-0000-0000-000000000001");
        private static readonly Guid Safety = Guid.Parse("b0000000-0000-0000-0000-000000000002");
        private static readonly Guid Introduce = Guid.Parse("b0000000-0000-0000-0000-000000000101");
        private static readonly Guid IntroduceReply = Guid.Parse("b0000000-0000-0000-0000-000000000102");
        private static readonly Guid ShiftSwap = Guid.Parse("c8000000-0000-0000-0000-000000000002");

        /// <summary>
        /// Read again on every access, so after a click it gives the address the component
        /// navigated to.
        /// </summary>
        private string Uri => Services.GetRequiredService<NavigationManager>().Uri;

        /// <summary>A third member, in no private discussion.</summary>
        private async Task Kim()
        {
            // Creating a Member needs the administrator, and the password here must be the one
            // passed to SignIn two lines below.
            await SignInAsAdministrator();
            await Data.PostAsync(Routes.ContentUrl("DataEntity"), new Member { Username = "kimlee", Email = "kim@example.com", FirstName = "Kim", LastName = "Lee", Password = "Kim2024!x" });
            // From here on, every request in the calling test runs as Kim until another SignIn.
            await SignIn("kimlee", "Kim2024!x");
        }

        private async Task Moderation(bool requireApproval)
        {
            // Writes the moderation settings record at a fixed id, so a later call replaces the
            // same record. The session is left signed in as administrator, which is why callers
            // sign in again afterwards.
            await SignInAsAdministrator();
            await Data.PostAsync(Routes.ContentUrl("DataEntity"), new CommunityModerationSettings { Id = Guid.Parse("e0000000-0000-0000-0000-000000000003"), RequireApproval = requireApproval });
        }

        /// <summary>
        /// Passing the parent id and the "Posts" list name makes the new post a child of parentId,
        /// so the same helper starts a discussion under a topic or replies to a post.
        /// </summary>
        private async Task<Post> Reply(Guid parentId, string text) =>
            (Post)(await Data.PostAsync(Routes.ContentUrl("DataEntity"), new Post { Name = "Re", Content = text }, null, 0, true, parentId, "Posts")).Result;

        private async Task<List<Post>> Posts(string url, Dictionary<string, object> query = null)
        {
            var response = await Data.GetAsync(url, query, 1);
            // A refused request gives null rather than an empty list, so Assert.Empty on it throws
            // instead of passing; an empty result therefore means the server answered 200 with no
            // posts.
            return response.Status.Code == 200 ? ((IEnumerable<DataEntity>)response.Result).Cast<Post>().ToList() : null;
        }

        /// <summary>
        /// The `as` cast gives null when nothing readable comes back, which the tests use to check
        /// that a post is hidden from the current user or deleted.
        /// </summary>
        private async Task<Post> Read(Guid id) => (await Data.GetAsync(Routes.ContentUrl(nameof(Post), id), null, 1)).Result as Post;

        /// <summary>
        /// The tests pass the filter values "public", "private" and "pending".
        /// </summary>
        private static Dictionary<string, object> Filter(string filter) => new Dictionary<string, object> { { "filter", filter } };

        // ------------------------------------------------------------ the jobs

        [Fact]
        public async Task DashboardShowsTrendingTopicsAndGroupDiscussions()
        {
            await SignIn("alex", "Learn2024!");
            var search = Render<CsCommunitySearch>();
            Assert.Contains("Search Community...", search.Markup);
            var trending = Render<CsCommunityTrending>();
            var topics = Render<CsCommunityTopicsSidebar>();
            var groups = Render<CsCommunityGroupDiscussionsSidebar>();
            // Five previews are expected, and none of them may be the private shift swap
            // discussion, which the next checks confirm by its text.
            trending.WaitForAssertion(() => Assert.Equal(5, trending.FindAll(".post-preview").Count));
            Assert.Contains("Welcome, Alex!", trending.Markup);
            Assert.DoesNotContain("swap", trending.Markup);
            topics.WaitForAssertion(() => Assert.Contains("Safety Questions", topics.Markup));
            Assert.Contains("General Discussion", topics.Markup);
            groups.WaitForAssertion(() => Assert.Contains("Shift swap next week", groups.Markup));
        }

        [Fact]
        public async Task TheDashboardSearchListsThePublicPostsThatMatch()
        {
            await SignIn("alex", "Learn2024!");
            var search = Render<CsCommunitySearch>();
            // The search box reads its text through this stub, so SetResult decides what the
            // following Enter searches for.
            var word = JSInterop.Setup<string>("CsTextbox.getValue", _ => true);
            word.SetResult("first aid");
            search.Find("input[type=search]").KeyDown(new KeyboardEventArgs { Key = "Enter" });
            search.WaitForAssertion(() => Assert.Equal(2, search.FindAll("[cs-community-discussion-panel]").Count));
            Assert.Contains("Where are the first aid kits?", search.Markup);
            word.SetResult("swap");
            search.Find("input[type=search]").KeyDown(new KeyboardEventArgs { Key = "Enter" });
            // "swap" only matches the private discussion, so the dashboard search, which lists
            // public posts, has no result.
            search.WaitForAssertion(() => Assert.Contains("There is nothing to show.", search.Markup));
        }

        [Fact]
        public async Task AListWithoutItsHeaderResetsAndTakesQueryParameters()
        {
            await SignIn("alex", "Learn2024!");
            var list = Render<CsCommunitySearch>().FindComponent<Garmerio.Components.Backoffice.Editor.CsContentList>();
            // The query parameters are set before Reset, and the test expects Reset to load the
            // list with them, here the public filter.
            await list.InvokeAsync(() => list.Instance.SetQueryParams(new Dictionary<string, string> { { "filter", "public" } }));
            await list.InvokeAsync(() => list.Instance.Reset());
            list.WaitForAssertion(() => Assert.Contains("Where are the first aid kits?", list.Markup));
        }

        [Fact]
        public async Task TopicPageListsAndSearchesItsDiscussionsAndMine()
        {
            await SignIn("alex", "Learn2024!");
            var topic = (Topic)(await State.Get<DataEntity>(Safety.ToString(), 0, false, false)).ContentItem;
            var header = Render<CsCommunityTopicHeader>(p => p.Add(x => x.Content, topic));
            Assert.Contains("Create a Discussion", header.Markup);
            var list = Render<CsCommunityDiscussionsList>(p => p.Add(x => x.Content, topic));
            list.WaitForAssertion(() => Assert.Contains("Where are the first aid kits?", list.Markup));
            var box = list.Find("input[type=search]");
            // The stub supplies the value the component reads; Change only updates the input
            // element itself.
            JSInterop.Setup<string>("CsTextbox.getValue", _ => true).SetResult("zebra");
            box.Change("zebra");
            box.KeyDown(new KeyboardEventArgs { Key = "Enter" });
            list.WaitForAssertion(() => Assert.Contains("No posts match", list.Markup));

            // With a Member as content the list shows that member's discussions, which include the
            // private swap but not the Safety topic's first aid post.
            var mine = Render<CsCommunityDiscussionsList>(p => p.Add(x => x.Content, State.CurrentUser as Member));
            mine.WaitForAssertion(() => Assert.Contains("Shift swap next week", mine.Markup));
            Assert.DoesNotContain("first aid", mine.Markup);
        }

        [Fact]
        public async Task StartingADiscussionGoesToIt()
        {
            await SignIn("alex", "Learn2024!");
            JSInterop.Setup<string>("CsRichTextEditor.getInnerHtml", _ => true).SetResult("<p>Do we need them by the alarm?</p>");
            var cut = Render<CsCommunityCreateDiscussion>(p => p.Add(x => x.ParentId, Safety));
            cut.WaitForAssertion(() => Assert.Contains("Safety Questions", cut.Markup));
            // The first Save has no title, so the form must show its validation message instead of
            // saving.
            cut.FindAll("[cs-button]").First(b => b.TextContent.Contains("Save")).Click();
            cut.WaitForAssertion(() => Assert.Contains("Give the discussion a title", cut.Markup));

            // Waiting for the Save button to return ensures the form is ready again before the
            // fields are filled.
            cut.WaitForAssertion(() => Assert.Contains(cut.FindAll("[cs-button]"), b => b.TextContent.Trim() == "Save"));
            var title = cut.FindComponents<CsTextbox>().First(t => t.Instance.Label == "Title").Instance;
            await cut.InvokeAsync(() => title.SetValue("Ear defenders?"));
            await cut.InvokeAsync(() => cut.FindComponent<CsRichTextEditor>().Instance.SetValue("<p>Do we need them by the alarm?</p>"));
            cut.FindAll("[cs-button]").First(b => b.TextContent.Contains("Save")).Click();
            // Saving and navigating finish asynchronously, so this check gets a longer timeout of
            // five seconds.
            cut.WaitForAssertion(() => Assert.Contains("/community/discussion/", Uri), TimeSpan.FromSeconds(5));
            // The last path segment of the discussion address is the new post's id.
            var created = await Read(Guid.Parse(Uri.Split('/').Last()));
            Assert.Equal("Ear defenders?", created.Name);
            Assert.Equal(Safety, created.RootContent.Id);
            // No moderation setting is written in this test, so the new discussion is not held.
            Assert.False(created.AwaitingApproval);
        }

        [Fact]
        public async Task DiscussionShowsItsThreadTakesRepliesAndLikes()
        {
            await SignIn("alex", "Learn2024!");
            var discussion = await Read(Introduce);
            var thread = Render<CsCommunityDiscussion>(p => p.Add(x => x.Content, discussion));
            // The thread renders its existing replies inside the .replies element.
            thread.WaitForAssertion(() => Assert.Contains("Welcome, Alex!", thread.Find(".replies").InnerHtml));

            JSInterop.Setup<string>("CsRichTextEditor.getInnerHtml", _ => true).SetResult("<p>Glad to be here.</p>");
            var reply = Render<CsCommunityReply>(p => p.Add(x => x.Content, discussion));
            await reply.InvokeAsync(() => reply.FindComponent<CsRichTextEditor>().Instance.SetValue("<p>Glad to be here.</p>"));
            reply.Find("[cs-button]").Click();
            // A successful reply removes the form's button.
            reply.WaitForAssertion(() => Assert.Empty(reply.FindAll("[cs-button]")));
            // The reply was posted from a separate component, so the thread has to reload before
            // it can show it.
            await thread.InvokeAsync(() => thread.Instance.Refresh(true));
            thread.WaitForAssertion(() => Assert.Contains("Glad to be here.", thread.Markup));

            var post = thread.FindComponents<CsCommunityPost>().First();
            post.WaitForAssertion(() => Assert.NotEmpty(post.FindAll("[cs-like-dislike] a")));
            post.FindAll("[cs-like-dislike] a").First().Click();
            post.WaitForAssertion(() => Assert.Contains("Remove like", post.Markup));
            // Re-reading the post checks that the like was stored by the server, not only shown on
            // the page.
            Assert.Equal(1, (await Read(post.Instance.Content.Id.Value)).Likes);
        }

        [Fact]
        public async Task AReplyTheServerRefusesStaysInItsForm()
        {
            await SignIn("alex", "Learn2024!");
            // A discussion the server no longer holds, as when it is removed while a member types.
            var gone = new Post { Id = Guid.NewGuid(), Name = "Removed discussion" };
            JSInterop.Setup<string>("CsRichTextEditor.getInnerHtml", _ => true).SetResult("<p>Still there?</p>");
            var reply = Render<CsCommunityReply>(p => p.Add(x => x.Content, gone));
            await reply.InvokeAsync(() => reply.FindComponent<CsRichTextEditor>().Instance.SetValue("<p>Still there?</p>"));
            // ClickAsync inside InvokeAsync awaits the click handler, so the refused save has
            // finished before the editor is checked.
            await reply.InvokeAsync(() => reply.Find("[cs-button]").ClickAsync(new MouseEventArgs()));
            // The typed text is still in the editor after the refusal.
            reply.WaitForAssertion(() => Assert.Equal("<p>Still there?</p>", reply.FindComponent<CsRichTextEditor>().Instance.Value));
        }

        [Fact]
        public async Task PendingPostsAreApprovedOrDeclined()
        {
            // Moderation is turned on before alex posts, so both replies are held for approval.
            await Moderation(true);
            await SignIn("alex", "Learn2024!");
            var keep = await Reply(Safety, "<p>Keep me</p>");
            var drop = await Reply(Safety, "<p>Drop me</p>");
            await SignInAsAdministrator();
            var cut = Render<CsPendingPosts>();
            cut.WaitForAssertion(() => Assert.Equal(2, cut.FindAll("[cs-community-post]").Count));
            // The Approve link is taken from the one post containing "Keep me", so only that post
            // is approved.
            cut.FindAll("[cs-community-post]").Single(p => p.TextContent.Contains("Keep me")).QuerySelectorAll("a").First(a => a.TextContent.Contains("Approve")).Click();
            cut.WaitForAssertion(() => Assert.Contains("This post has been approved.", cut.Markup));
            cut.FindAll("[cs-community-post]").Single(p => p.TextContent.Contains("Drop me")).QuerySelectorAll("a").First(a => a.TextContent.Contains("Decline")).Click();
            cut.WaitForAssertion(() => Assert.Contains("This post has been declined.", cut.Markup));

            // Approving and declining both remove a post from the pending list.
            Assert.Empty(await Posts(Routes.ContentUrl(nameof(Post)), Filter("pending")));
            // Checking as Kim shows how an ordinary member sees the result: the approved post is
            // readable and no longer held, while the declined one reads as null.
            await Kim();
            Assert.False((await Read(keep.Id.Value)).AwaitingApproval);
            Assert.Null(await Read(drop.Id.Value));
        }

        // ------------------------------------------------------------ the rules

        [Fact]
        public async Task PrivateDiscussionsAreSeenOnlyByTheirMembers()
        {
            await SignIn("alex", "Learn2024!");
            // The public filter never returns private posts, while the private filter returns only
            // the shift swap discussion, both from all posts and from alex's own list.
            Assert.DoesNotContain(await Posts(Routes.ContentUrl(nameof(Post)), Filter("public")), p => p.IsPrivate);
            Assert.Equal(new[] { ShiftSwap }, (await Posts(Routes.ContentUrl(nameof(Post)), Filter("private"))).Select(p => p.Id.Value));
            Assert.Equal(new[] { ShiftSwap }, (await Posts(Routes.ListUrl(nameof(Member), Alex, "Posts"), Filter("private"))).Select(p => p.Id.Value));

            // Kim belongs to no private discussion, so the private filter returns nothing and the
            // shift swap reads as null.
            await Kim();
            Assert.Empty(await Posts(Routes.ContentUrl(nameof(Post)), Filter("private")));
            Assert.Empty(await Posts(Routes.ListUrl(nameof(Member), Alex, "Posts"), Filter("private")));
            Assert.Null(await Read(ShiftSwap));
            // A post whose parent is the member's own record starts a private discussion.
            var started = (Post)(await Data.PostAsync(Routes.ContentUrl("DataEntity"), new Post { Name = "Kim's", Content = "<p>Hi</p>" }, null, 0, true, State.CurrentUser.Id, "Posts")).Result;
            Assert.True(started.IsPrivate);

            await SignIn("alex", "Learn2024!");
            // Alex is not among the members of Kim's discussion, so he cannot read it.
            Assert.Null(await Read(started.Id.Value));
            var reply = await Reply(ShiftSwap, "<p>Thursday then.</p>");
            Assert.True(reply.IsPrivate);
            // A reply to a private discussion is private too and gets the same member list as the
            // discussion.
            Assert.Equal((await Read(ShiftSwap)).Members.OrderBy(m => m), reply.Members.OrderBy(m => m));
        }

        [Fact]
        public async Task ApprovalIsAskedOnlyWhileModerationRequiresIt()
        {
            await SignIn("alex", "Learn2024!");
            // Before this test turns moderation on, a reply is published at once.
            var free = await Reply(General, "<p>Straight in</p>");
            Assert.False(free.AwaitingApproval);

            await Moderation(true);
            await SignIn("alex", "Learn2024!");
            var held = await Reply(General, "<p>Held back</p>");
            Assert.True(held.AwaitingApproval);
            // The author still sees his own held post in the topic's list.
            Assert.Contains(await Posts(Routes.ListUrl(nameof(Topic), General, "Posts")), p => p.Id == held.Id);

            await Kim();
            var seen = await Posts(Routes.ListUrl(nameof(Topic), General, "Posts"));
            Assert.Contains(seen, p => p.Id == free.Id);
            // Other members only see the post that was not held.
            Assert.DoesNotContain(seen, p => p.Id == held.Id);
            // Kim receives an empty pending list with status 200, not a refusal, because Posts
            // gives null for a refusal.
            Assert.Empty(await Posts(Routes.ContentUrl(nameof(Post)), Filter("pending")));
        }

        [Fact]
        public async Task RepliesNestUnderWhatTheyAnswer()
        {
            await SignIn("alex", "Learn2024!");
            // This reply goes one level deeper, yet RootContent still points to the topic and
            // TopContent to the discussion.
            var deeper = await Reply(Guid.Parse("c8000000-0000-0000-0000-000000000001"), "<p>Third level</p>");
            Assert.Equal(General, deeper.RootContent.Id);
            Assert.Equal(Introduce, deeper.TopContent.Id);

            var discussion = await Read(Introduce);
            // Only one post hangs directly under the discussion, while NumTotalPosts counts all
            // three posts at every level below it, including the reply just added.
            Assert.Equal(1, discussion.NumDirectPosts);
            Assert.Equal(3, discussion.NumTotalPosts);
            var replies = await Posts(Routes.ListUrl(nameof(Post), Introduce, "Posts"));
            var first = replies.Single(p => p.Id == IntroduceReply);
            // The paragraph tags are stripped so only the text of the one nested reply is
            // compared.
            Assert.Equal("Welcome, Alex! I drive the York route.", first.Posts.Single().Content.Replace("<p>", "").Replace("</p>", ""));

            // One level of replies shows under a post; a reply's own replies open as the thread.
            var cut = Render<CsCommunityPost>(p => p.Add(x => x.Content, first).Add(x => x.ReplyLevel, 1).Add(x => x.ViewReplies, (Post _) => { }));
            // ViewReplies only needs to be set, so an empty handler is enough; the nested post
            // renders at Level 1.
            var nested = cut.FindComponents<CsCommunityPost>().Single(c => c.Instance.Level == 1);
            Assert.Contains("Welcome, Alex!", nested.Markup);
            Assert.Contains("View 1 Reply", nested.Markup);
            Assert.DoesNotContain("View", cut.Find(".charms").TextContent);
        }
    }
}
