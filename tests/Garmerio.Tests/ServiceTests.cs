/*
 * Tests pin down how the client state, data and route services turn keys, queries and editor
 * actions into URLs, cache keys and route parameters. Each class inherits a shared test context
 * that supplies State, Data, Prefix and Services. The route tests first move the NavigationManager
 * to a URL and only then ask the route service to match it, since matching reads the current
 * location.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bunit;
using Garmerio.API.Models.Content;
using Garmerio.API.Models.Response;
using Garmerio.API.Models.User;
using Garmerio.Core.Models;
using Garmerio.Services;
using Garmerio.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Garmerio.Tests
{
    public class StateServiceKeyTests : ApiTestContext
    {
        private static readonly Guid Id = Guid.Parse("11111111-2222-3333-4444-555555555555");
        private static readonly Guid RootId = Guid.Parse("66666666-7777-8888-9999-000000000000");

        [Fact]
        public void KeysTurnIntoApiUrls()
        {
            // A key made of type, id and "Children" becomes a list URL, while the item type comes
            // from the generic argument.
            Assert.Equal(Prefix + "list/Course/" + Id + "/Children", State.GetUrl<EntityList<Lesson>>("Course." + Id + ".Children"));
            Assert.Equal(Prefix + "content/Course", State.GetUrl<EntityList<Course>>("Course"));
            // A type-and-id key asked for as a list has no URL, so the result is the empty string.
            Assert.Equal("", State.GetUrl<EntityList<Course>>("Course." + Id));
            // The text after "route:" is URL-encoded into a path query, so the slash becomes %2F;
            // an empty route gives the empty string.
            Assert.Equal(Prefix + "route?path=courses%2Fintro", State.GetUrl<Course>("route:courses/intro"));
            Assert.Equal("", State.GetUrl<Course>("route:"));
            // Two dot-separated ids map to content/{type}/{first}/{second}, with the type taken
            // from the generic argument.
            Assert.Equal(Prefix + "content/Lesson/" + Id + "/" + RootId, State.GetUrl<Lesson>(Id + "." + RootId));
            Assert.Equal(Prefix + "content/Course/" + Id, State.GetUrl<Course>(Id.ToString()));
        }

        [Fact]
        public async Task CacheKeysSeparateUsersAndUnpublished()
        {
            // A cache key is the request path without Prefix, plus the levels query.
            Assert.Equal("content/Course/" + Id + "?levels=1", State.GetCacheKey<Course>(Id.ToString(), 1));
            // Skip and take follow levels, and the true flag adds the "-U" suffix, so these
            // entries stay apart from those built without the flag.
            Assert.Equal("content/Course/" + Id + "?levels=0&skip=10&take=5-U", State.GetCacheKey<Course>(Id.ToString(), 0, true, skip: 10, take: 5));
            var member = new Member { Id = Guid.NewGuid() };
            await Data.SetCurrentUser(member);
            // Once a current user is set, "-M" and the member id are appended, so two members
            // never share an entry.
            Assert.Equal("content/Course/" + Id + "?levels=0-M" + member.Id, State.GetCacheKey<Course>(Id.ToString()));
        }

        [Fact]
        public async Task CachedListAndEntityComeBackWithTheirTypes()
        {
            var lesson = new Lesson { Id = Id, Name = "Intro", LastUpdated = DateTime.UtcNow };
            var list = new EntityList<Lesson> { lesson, new Lesson { Id = RootId, Name = "Next" } };
            // Entries of different generic types go into one cache and must come back typed by the
            // CacheGet type argument.
            await State.CacheAdd("list", new GetResult<EntityList<Lesson>> { ContentItem = list, Response = new APIResponse { Status = new Status { Code = 200 } } });
            await State.CacheAdd("entity", new GetResult<Lesson> { ContentItem = lesson, Response = new APIResponse() });

            var cachedList = await State.CacheGet<EntityList<Lesson>>("list");
            Assert.Equal(new[] { "Intro", "Next" }, cachedList.ContentItem.Select(l => l.Name));
            Assert.Equal(200, cachedList.Response.Status.Code);
            var cachedEntity = await State.CacheGet<Lesson>("entity");
            Assert.Equal(Id, cachedEntity.ContentItem.Id);

            // Adding under a key that already exists keeps the first value, so the name stays
            // "Intro".
            await State.CacheAdd("entity", new GetResult<Lesson> { ContentItem = new Lesson { Name = "Replaced" } });
            Assert.Equal("Intro", (await State.CacheGet<Lesson>("entity")).ContentItem.Name);
            // CacheRemoveAll works by prefix: "ent" drops "entity" but leaves "list".
            await State.CacheRemoveAll("ent");
            Assert.False(await State.CacheExists("entity"));
            Assert.True(await State.CacheExists("list"));
        }
    }

    public class DataServiceUrlTests : ApiTestContext
    {
        [Fact]
        public void QueryStringIsBuiltTheSameWayEveryTime()
        {
            var query = new Dictionary<string, object> { { "filter", "my" }, { "levels", 2 } };
            // Dictionary entries come first in insertion order; the dictionary's levels of 2 is
            // used in place of the argument 99, and paging and sort follow.
            Assert.Equal("http://x/a?filter=my&levels=2&start=0&total=10&sort=Name&sortasc=false", Data.GetUrl("http://x/a", query, 99, 0, 10, "Name", false));
            // A query already in the base URL is kept, and with no dictionary the default levels
            // of 99 is written before skip.
            Assert.Equal("http://x/a?path=b&levels=99&skip=5", Data.GetUrl("http://x/a?path=b", null, skip: 5));
        }
    }

    public class ClientRouteTests : ApiTestContext
    {
        /// <summary>
        /// Editor templates that the route parser matches against; the first one that fits wins, so
        /// order matters.
        /// </summary>
        private static readonly List<string> EditorRoutes = new List<string> { "/add/{contentType}", "/add/{contentType}/{rootContentId}/{parentId}", "/add/{parentProperty}/{contentType}/{rootContentId}/{parentId}",
            "/edit/{rootContentId}", "/edit/{rootContentId}/{parentId}/{contentId}", "/edit/{rootContentId}/{parentId}/{contentId}/{parentProperty}",
            "/delete/{rootContentId}", "/delete/{rootContentId}/{parentId}/{contentId}", "/move/{rootContentId}/{parentId}/{contentId}",
            "/sort/{rootContentId}", "/sort/{rootContentId}/{parentId}/{contentId}", "/versions/{rootContentId}", "/versions/{rootContentId}/{parentId}/{contentId}",
            "/list/{rootContentId}/{parentId}/{parentType}/{parentProperty}", "/list/{contentType}", "/duplicate/{rootContentId}", "/duplicate/{rootContentId}/{parentId}/{contentId}" };

        /// <summary>
        /// Navigates to the URL and returns the matched parameters, or null if no template fits.
        /// </summary>
        private Dictionary<string, string> Parse(string url)
        {
            Services.GetRequiredService<NavigationManager>().NavigateTo(url);
            return Services.GetRequiredService<IClientRouteService>().MatchRoutes(EditorRoutes);
        }

        [Fact]
        public void EditorAddressesParseBack()
        {
            var routes = Services.GetRequiredService<IClientRoutes>();
            Guid root = Guid.NewGuid(), parent = Guid.NewGuid(), content = Guid.NewGuid();

            Assert.Equal(new Dictionary<string, string> { { "contentType", "Course" } }, Parse(routes.AddUrl(typeof(Course))));
            Assert.Equal(new Dictionary<string, string> { { "contentType", "Lesson" }, { "rootContentId", root.ToString() }, { "parentId", parent.ToString() } }, Parse(routes.AddUrl(typeof(Lesson), parent, null, root)));
            // Giving a parent property switches to the four-parameter add template.
            Assert.Equal("Units", Parse(routes.AddUrl(typeof(Lesson), parent, "Units", root))["parentProperty"]);
            Assert.Equal(content.ToString(), Parse(routes.EditUrl(root, parent, content))["contentId"]);
            Assert.Equal("Units", Parse(routes.EditUrl(root, parent, content, "Units"))["parentProperty"]);
            // An entity with no parent yields only the root id, while a child with ParentId and a
            // root id string yields the full edit address.
            Assert.Equal(root.ToString(), Parse(routes.GetEditUrl(new Course { Id = root }))["rootContentId"]);
            Assert.Equal(content.ToString(), Parse(routes.GetEditUrl(new Lesson { Id = content, ParentId = parent }, root.ToString()))["contentId"]);
            Assert.Equal(new Dictionary<string, string> { { "rootContentId", root.ToString() }, { "parentId", parent.ToString() }, { "parentType", "Lesson" }, { "parentProperty", "Units" } }, Parse(routes.ChildListUrl(parent, typeof(Lesson), "Units", root)));
            Assert.Equal("Article", Parse(routes.ListUrl(typeof(Article)))["contentType"]);
            // These five actions share the root/parent/content address shape, so each must give
            // back the content id.
            foreach (var url in new[] { routes.DeleteUrl(root, parent, content), routes.MoveUrl(root, parent, content), routes.SortUrl(root, parent, content), routes.VersionsUrl(root, parent, content), routes.DuplicateUrl(root, parent, content) })
                Assert.Equal(content.ToString(), Parse(url)["contentId"]);
            Assert.Equal(root.ToString(), Parse(routes.DeleteUrl(root))["rootContentId"]);
        }

        [Fact]
        public void MatchRoutesTakesTheFirstFittingTemplate()
        {
            var service = Services.GetRequiredService<IClientRouteService>();
            Services.GetRequiredService<NavigationManager>().NavigateTo("/View/abc?preview=1#top");
            // Matching ignores query and fragment and the case of literal segments;
            // "/view/{id}/extra" has too many segments, so "/view/{id}" wins before
            // "/{type}/{id}".
            Assert.Equal("abc", service.MatchRoutes(new List<string> { "/view/{id}/extra", "/view/{id}", "/{type}/{id}" })["id"]);
            // A path that no template fits gives null, not an empty dictionary.
            Assert.Null(service.MatchRoutes(new List<string> { "/preview/{previewToken}/{id}" }));
            // CurrentRoute strips query and fragment but keeps the original casing.
            Assert.Equal("/View/abc", service.CurrentRoute);
            Assert.Equal("top", service.GetHash(service.FullCurrentRoute));
        }

        [Fact]
        public void QueryHelpersSetReplaceAndRemove()
        {
            var service = Services.GetRequiredService<IClientRouteService>();
            var url = service.SetQueryParam("/list/Course?start=10&search=a%20b#x", "start", "0");
            // The old start value is removed and the new one added at the end; the space is
            // re-encoded as "+", and the fragment survives.
            Assert.Equal("/list/Course?search=a+b&start=0#x", url);
            Assert.Equal("a b", service.GetQueryParam(url, "search"));
            Assert.Null(service.GetQueryParam(url, "ret"));
            // Removing the only other parameter leaves start and the fragment in place.
            Assert.Equal("/list/Course?start=0#x", service.RemoveQueryParam(url, "search"));
        }
    }
}
