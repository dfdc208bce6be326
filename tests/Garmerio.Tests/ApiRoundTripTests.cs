/*
 * Round-trips content and sign-in through IDataService and IStateService against the in-process
 * API that ApiTestContext starts for each test. Saved items are read back by id, and lists are
 * paged, counted and searched by weighted fields. The sign-in check is exercised after its
 * client-side cache is cleared, and again for a member who is not an administrator. Unknown ids
 * come back as a 404 with no item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Garmerio.API.Models.Content;
using Garmerio.API.Models.User;
using Garmerio.Core.Models;
using Garmerio.Services;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Garmerio.Tests
{
    public class ApiRoundTripTests : ApiTestContext
    {
        private static readonly Guid CourseId = Guid.Parse("c0000000-0000-0000-0000-000000000001");

        /// <summary>
        /// Creates a super user with SuperAdmin set and signs in. The 200 check holds because each
        /// test gets a fresh API, so the user does not yet exist.
        /// </summary>
        private async Task SignInAdministrator()
        {
            var user = new Garmerio.API.Models.User.User { Username = "admin", Email = "admin@example.com", FirstName = "Ada", LastName = "Admin", Password = "Secret12!", SuperAdmin = true };
            Assert.Equal(200, (await Data.PostAsync(Routes.CreateSuperUserUrl(), user)).Status.Code);
            await SignIn("admin", "Secret12!");
        }

        [Fact]
        public async Task SavedContentReadsBackThroughStateService()
        {
            await SignInAdministrator();
            var progress = new List<int>();
            var saved = await Data.PostAsync(Routes.ContentUrl(nameof(Article)), new Article { Name = "Ladders", Slug = "ladders" }, publish: true, progressDelegateMethod: p => { progress.Add(p); return Task.CompletedTask; });
            Assert.Equal(200, saved.Status.Code);
            Assert.Equal(0, progress.First());
            Assert.Equal(100, progress.Last());

            var id = ((Article)saved.Result).Id.Value;
            var read = await State.Get<Article>(id.ToString());
            Assert.Equal("Ladders", read.ContentItem.Name);
            Assert.True(read.ContentItem.Published);
        }

        [Fact]
        public async Task ListsPageAndCount()
        {
            await SignInAdministrator();
            // Three published articles are added to the seed's, so at least four exist in all.
            for (int i = 0; i < 3; i++) await Data.PostAsync(Routes.ContentUrl(nameof(Article)), new Article { Name = "Page " + i }, publish: true);
            // A take of total: 0 returns no items but still fills Paging.TotalResults, which is
            // used as a count.
            var count = await State.Get<EntityList<Article>>(nameof(Article), total: 0);
            var all = count.Response.Paging.TotalResults;
            Assert.Empty(count.ContentItem);
            Assert.True(all >= 4);

            var page = await State.Get<EntityList<Article>>(nameof(Article), skip: 1, take: 2, sort: "Name", sortasc: true);
            Assert.Equal(2, page.ContentItem.Count);
            Assert.Equal(all, page.Response.Paging.TotalResults);
            var names = (await State.Get<EntityList<Article>>(nameof(Article), sort: "Name", sortasc: true)).ContentItem.Select(a => a.Name).ToList();
            Assert.Equal(names.Skip(1).Take(2), page.ContentItem.Select(a => a.Name));
        }

        [Fact]
        public async Task SearchFindsByWeightedFields()
        {
            // The fields string gives each field a weight after a colon, separated by commas. The
            // search runs without signing in.
            var result = await State.Search<EntityList<Course>>(nameof(Course), "Name:3,Excerpt:2", "safety");
            Assert.Contains(result.ContentItem, c => c.Id == CourseId);
            Assert.Empty((await State.Search<EntityList<Course>>(nameof(Course), "Name:3", "zebra")).ContentItem);
        }

        [Fact]
        public async Task SignInSurvivesThroughTheTokenCheck()
        {
            await SignInAdministrator();
            // Clears the client flag and the cached auth check, so EnsureUserAuthenticated(true)
            // must confirm the token with the API again.
            Data.IsAuthenticated = false;
            await Data.DeleteAuthCheckCache();
            await State.EnsureUserAuthenticated(true);
            Assert.True(State.IsAuthenticated);
            Assert.True(State.IsAdministrator);

            // After SignOut the check finds no user and leaves both the flag and CurrentUser
            // empty.
            await State.SignOut();
            await State.EnsureUserAuthenticated();
            Assert.False(State.IsAuthenticated);
            Assert.Null(State.CurrentUser);
        }

        [Fact]
        public async Task AMembersSignInDoesNotPassTheAdministratorCheck()
        {
            await SignIn("alex", "Learn2024!");
            // A member's sign-in is valid, but the administrator check leaves IsAuthenticated
            // false afterwards.
            await State.EnsureUserAdministrator();
            Assert.False(State.IsAuthenticated);
        }

        [Fact]
        public async Task UnknownIdAnswersNotFound()
        {
            // A fresh random id matches nothing, so the response is a 404 with a null item; the
            // seeded course answers 200.
            var result = await State.Get<Course>(Guid.NewGuid().ToString());
            Assert.Equal(404, result.Response.Status.Code);
            Assert.Null(result.ContentItem);
            Assert.Equal(200, (await State.Get<Course>(CourseId.ToString())).Response.Status.Code);
        }
    }
}
