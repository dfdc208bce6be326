// Stands in for the platform's REST API server (its real back end is not part of this code): the routes that
// APIRouteService builds, answered from an in-memory store loaded from data.json, with Newtonsoft JSON carrying $type.
using System.Reflection;
using ApiServer;
using Garmerio.API.Models.Community;
using Garmerio.API.Models.Content;
using Garmerio.API.Models.Notifications;
using Garmerio.API.Models.Response;
using Garmerio.API.Models.User;
using Garmerio.Core.Models;
using Garmerio.Core.Models.Attributes;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.AspNetCore.WebUtilities;
using Admin = Garmerio.API.Models.User.User;

ApiServerApp.Build(args).Run();

namespace ApiServer
{
    /// <summary>One request: its route values, query, body and signed-in user.</summary>
    public class Call
    {
        public Call(HttpContext http, Store store, string body)
        {
            Http = http;
            Store = store;
            Body = body;
            User = store.UserOf(http.Request.Headers.Authorization.ToString());
        }

        public HttpContext Http { get; }
        public Store Store { get; }
        public string Body { get; }
        public UserBase User { get; }
        public bool Admin => User is Admin;

        public string Route(string key) => Http.Request.RouteValues.TryGetValue(key, out object value) ? value?.ToString() : null;
        public Guid? RouteGuid(string key) => Guid.TryParse(Route(key), out Guid id) ? id : null;
        public IEnumerable<(string Key, string Value)> Query => Http.Request.Query.Select(q => (q.Key, q.Value.ToString()));
        public string Q(string key) => Http.Request.Query.TryGetValue(key, out var value) && value.Count > 0 ? value[0] : null;
        public int? QInt(string key) => int.TryParse(Q(key), out int number) ? number : null;
        public Guid? QGuid(string key) => Guid.TryParse(Q(key), out Guid id) ? id : null;
        public bool QBool(string key) => bool.TryParse(Q(key), out bool flag) && flag;

        /// <summary>Unpublished only for an administrator who asks; levels 0 still fills the first level of links.</summary>
        public View View => new View { Unpublished = QBool("unpublished") && Admin, Depth = (QInt("levels") ?? 99) + 1, RootId = RouteGuid("rootId") };

        /// <summary>What the one who saved sees: the latest version.</summary>
        public View Latest => new View { Unpublished = true, Depth = View.Depth, RootId = View.RootId };
    }

    public record Answer(int Code, object Result = null, Paging Paging = null, string Message = null)
    {
        public static Answer Ok(object result, Paging paging = null) => new Answer(200, result, paging);
        public static Answer Fail(int code, string message) => new Answer(code, null, null, message);
    }

    public static partial class ApiServerApp
    {
        /// <summary>Each area's routes, in a file of its own (Routes.Area.cs).</summary>
        static partial void MapAccount(Action<string, string, Func<Call, Answer>> map);
        static partial void MapEditor(Action<string, string, Func<Call, Answer>> map);
        static partial void MapLearning(Action<string, string, Func<Call, Answer>> map);
        static partial void MapCommunity(Action<string, string, Func<Call, Answer>> map);
        static partial void MapAdministration(Action<string, string, Func<Call, Answer>> map);
        static partial void MapReports(Action<string, string, Func<Call, Answer>> map);

        public static WebApplication Build(string[] args, Action<WebApplicationBuilder> configure = null)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            configure?.Invoke(builder);
            WebApplication app = builder.Build();

            string dataFile = app.Configuration["DataFile"];
            string dataPath = string.IsNullOrWhiteSpace(dataFile) ? Path.Combine(AppContext.BaseDirectory, "data.json") : Path.GetFullPath(dataFile);
            Store store = Store.Load(dataPath);

            void Map(string method, string pattern, Func<Call, Answer> handler) =>
                app.MapMethods("/api/" + pattern, new[] { method }, (RequestDelegate)(http => Run(http, store, handler)));

            Map("GET", "content/{type}/{id:guid?}/{rootId:guid?}", GetContent);
            Map("POST", "content/{type}/{id?}/{rootId?}", Save);
            Map("DELETE", "content/{type}/{id:guid}/{rootId:guid?}", Delete);
            Map("GET", "list/{parentType}/{parentId:guid}/{property?}", ListOfParent);
            Map("GET", "outline/{type}/{id:guid}/{rootId:guid?}", Outline);
            Map("GET", "lineage/{itemId:guid}/{rootId:guid?}", Lineage);
            Map("GET", "route", ByRoute);
            Map("GET", "search/{type}", Search);
            Map("GET", "settings/{section}", Settings);
            Map("GET", "unique/{type}/{field}", Unique);
            Map("GET", "publish/{id:guid}", call => Publish(call, true));
            Map("GET", "unpublish/{id:guid}", call => Publish(call, false));
            Map("GET", "versions/{id:guid}", Versions);
            Map("GET", "versions/{id:guid}/revert/{versionId:int}", Revert);
            Map("GET", "move/{id:guid}/{fromId:guid}/{toId:guid?}", Move);
            Map("GET", "clone/{id:guid}", Clone);
            Map("GET", "auth/authenticate", Authenticate);
            Map("GET", "auth/validate", Self);
            Map("GET", "auth/self", Self);
            Map("GET", "auth/superuser", HasSuperUser);
            Map("POST", "auth/superuser/create", CreateSuperUser);
            Map("POST", "member/signup/2", CompleteSignup);
            MapAccount(Map);
            MapEditor(Map);
            MapLearning(Map);
            MapCommunity(Map);
            MapAdministration(Map);
            MapReports(Map);
            MapJourney(Map);

            // Files: uploads by their media id; the data files' media from the folder media/ beside them.
            string mediaFolder = Path.Combine(Path.GetDirectoryName(dataPath), "media");
            app.MapGet("/media/{id:guid}/{name}", (HttpContext http, Guid id) =>
            {
                (string Name, byte[] Bytes)? file;
                lock (store.Sync) { file = store.MediaFile(id); }
                return file == null ? Results.NotFound() : SendFile(http, file.Value.Name, file.Value.Bytes);
            });
            app.MapGet("/media/{name}", (HttpContext http, string name) =>
            {
                string path = Path.Combine(mediaFolder, Path.GetFileName(name));
                return File.Exists(path) ? SendFile(http, path, File.ReadAllBytes(path)) : Results.NotFound();
            });
            return app;
        }

        private static async Task Run(HttpContext http, Store store, Func<Call, Answer> handler)
        {
            string body = null;
            if (HttpMethods.IsPost(http.Request.Method))
            {
                using var reader = new StreamReader(http.Request.Body);
                body = await reader.ReadToEndAsync();
            }
            Answer answer;
            try
            {
                lock (store.Sync) { answer = handler(new Call(http, store, body)); }
            }
            catch (Newtonsoft.Json.JsonException ex) { answer = Answer.Fail(400, ex.Message); }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                answer = Answer.Fail(500, ex.Message);
            }
            // No password ever leaves the server; media addresses are this server's, so the apps' pages load them from here.
            string origin = http.Request.Scheme + "://" + http.Request.Host;
            Json.Walk(answer.Result is AuthResult<UserBase> auth ? auth.User : answer.Result, e =>
            {
                if (e is UserBase u) { u.Password = null; u.NewPassword = null; }
                if (e is Media media && media.Url != null && media.Url.StartsWith('/')) { media.SetUrl(origin + media.Url); }
            });
            var response = new APIResponse
            {
                Status = new Status { Code = answer.Code, Message = answer.Message ?? ReasonPhrases.GetReasonPhrase(answer.Code) },
                Result = answer.Result,
                Paging = answer.Paging
            };
            http.Response.StatusCode = answer.Code;
            http.Response.ContentType = "application/json; charset=utf-8";
            await http.Response.WriteAsync(Json.Write(response, typeof(APIResponse)));
        }

        /// <summary>A file's bytes; a download unless asked to open (?open=true). Every size (?size=) is the file as uploaded.</summary>
        private static IResult SendFile(HttpContext http, string name, byte[] bytes)
        {
            if (!new FileExtensionContentTypeProvider().TryGetContentType(name, out string type)) { type = "application/octet-stream"; }
            bool open = http.Request.Query["open"] == "true" || type.StartsWith("image/");
            return Results.File(bytes, type, open ? null : Path.GetFileName(name));
        }

        private static Answer NotFound(string what = "The item was not found") => Answer.Fail(404, what);

        private static Answer AdminOnly(Call call) =>
            call.User == null ? Answer.Fail(401, "Sign in first") : !call.Admin ? Answer.Fail(403, "Administrators only") : null;

        /// <summary>Records of a type (with subtypes), as the view sees them, filtered, sorted and paged, each filled in.</summary>
        private static Answer Page(Call call, Type type, IEnumerable<DataEntity> records)
        {
            View view = call.View;
            var shown = records.Where(type.IsInstanceOfType).Select(r => call.Store.Visible(r, view)).Where(s => s != null);
            var (page, paging) = Lists.Slice(call, Lists.Sort(call, Lists.Filter(call, type, shown)));
            return Answer.Ok(page.Select(s => call.Store.Compose(call.Store.Find(s.Id), view, view.Depth)).ToList(), paging);
        }

        // ------------------------------------------------------------ content

        private static Answer GetContent(Call call)
        {
            Guid? id = call.RouteGuid("id");
            if (!id.HasValue)
            {
                Type type = Store.FindType(call.Route("type"));
                return type == null ? NotFound("Unknown type " + call.Route("type")) : Page(call, type, call.Store.All);
            }
            DataEntity record = call.Store.Find(id);
            DataEntity content = record == null ? null : call.Store.Compose(record, call.View, call.View.Depth);
            return content == null ? NotFound() : Answer.Ok(content);
        }

        private static Answer Save(Call call)
        {
            if (call.User == null) { return Answer.Fail(401, "Sign in first"); }
            var entity = (DataEntity)Json.Read(call.Body ?? string.Empty, typeof(DataEntity));
            Type named = Store.FindType(call.Route("type"));
            if (entity != null && entity.GetType() == typeof(DataEntity) && named != null && !named.IsAbstract && named != typeof(DataEntity))
            {
                entity = (DataEntity)Json.Read(call.Body, named);
            }
            if (entity == null) { return Answer.Fail(400, "No entity was posted"); }
            DataEntity existing = call.Store.Find(entity.Id);
            if (!call.Admin && !MemberMaySave(call.User, entity, existing)) { return Answer.Fail(403, "Not allowed"); }
            if (entity is Post post && post.Member.Entity == null && existing == null) { post.Member.Entity = (UserBase)Store.Stub(call.User); }

            if (call.QBool("sortmode"))
            {
                DataEntity sorted = call.Store.SaveSortOrders(entity);
                return sorted == null ? NotFound() : Answer.Ok(call.Store.Compose(sorted, call.Latest, call.View.Depth));
            }
            var options = new SaveOptions
            {
                Publish = call.QBool("publish"),
                ParentId = call.QGuid("parentid"),
                ParentProperty = string.IsNullOrWhiteSpace(call.Q("parentproperty")) ? null : call.Q("parentproperty"),
                Relationship = Enum.TryParse(call.Q("parentrelationship"), true, out RelationshipType relationship) ? relationship : null
            };
            var (code, message, record) = call.Store.Save(entity, options, call.User);
            return code != 200 ? Answer.Fail(code, message) : Answer.Ok(call.Store.Compose(record, call.Latest, call.View.Depth));
        }

        /// <summary>Members save their own posts, likes, progress, notifications read, sessions and profile.</summary>
        private static bool MemberMaySave(UserBase user, DataEntity entity, DataEntity existing) => entity switch
        {
            Post => existing == null || (existing as Post)?.Member.Entity?.Id == user.Id,
            ContentInteraction or CourseProgress or UserNotification or Session => true,
            Member => entity.Id == user.Id && existing is Member,
            _ => false
        };

        private static Answer Delete(Call call)
        {
            if (call.User == null) { return Answer.Fail(401, "Sign in first"); }
            DataEntity record = call.Store.Find(call.RouteGuid("id"));
            if (record == null) { return NotFound(); }
            if (!call.Admin && (record as Post)?.Member.Entity?.Id != call.User.Id) { return Answer.Fail(403, "Not allowed"); }
            call.Store.Delete(record.Id.Value);
            return Answer.Ok(null);
        }

        /// <summary>A parent's property: its items as the parent holds them, or the child records linked to that property.</summary>
        private static Answer ListOfParent(Call call)
        {
            DataEntity parent = call.Store.Find(call.RouteGuid("parentId"));
            View view = call.View;
            DataEntity filled = parent == null ? null : call.Store.Compose(parent, view, view.Depth + 1);
            if (filled == null) { return NotFound("The parent was not found"); }
            string name = call.Route("property");
            PropertyInfo property = name == null ? null : Lists.Property(filled.GetType(), name);
            Json.Kind kind = property == null ? Json.Kind.None : Json.KindOf(property.PropertyType, out _);
            Json.KindOf(property?.PropertyType ?? typeof(object), out Type elem);
            List<DataEntity> items = kind != Json.Kind.None
                ? Json.Held(property.GetValue(filled), kind).ToList()
                : call.Store.ChildrenOf(parent.Id.Value, name).Select(c => call.Store.Compose(c, view, view.Depth)).Where(c => c != null).ToList();
            var (page, paging) = Lists.Slice(call, Lists.Sort(call, Lists.Filter(call, elem ?? typeof(DataEntity), items)));
            return Answer.Ok(page, paging);
        }

        /// <summary>The children of a tree node (the "property" query, else its tree property) for the navigation tree.</summary>
        private static Answer Outline(Call call)
        {
            DataEntity parent = call.Store.Find(call.RouteGuid("id"));
            if (parent == null) { return NotFound(); }
            string property = call.Q("property")
                ?? parent.GetType().GetProperties().FirstOrDefault(p => p.GetCustomAttribute<Garmerio.API.Models.Attributes.TreeView>() != null)?.Name
                ?? "Children";
            return Page(call, typeof(DataEntity), call.Store.ChildrenOf(parent.Id.Value, property));
        }

        /// <summary>The chain of items from the root (or the top) down to the item.</summary>
        private static Answer Lineage(Call call)
        {
            DataEntity item = call.Store.Find(call.RouteGuid("itemId"));
            if (item == null) { return NotFound(); }
            Guid? rootId = call.RouteGuid("rootId");
            var chain = new List<DataEntity>();
            for (DataEntity step = item; step != null && chain.Count < 100; step = step.Id == rootId ? null : call.Store.Find((step as EditableContent)?.ParentId))
            {
                chain.Insert(0, step);
            }
            return Answer.Ok(chain.Select(c => call.Store.Shallow(c, call.View)).Where(c => c != null).ToList());
        }

        /// <summary>The content whose address (or slug) is the path; a trailing /preview is ignored.</summary>
        private static Answer ByRoute(Call call)
        {
            string path = Store.NormalizePath(call.Q("path"));
            if (path.Length == 0) { return NotFound(); }
            View view = call.View;
            var pages = call.Store.All.OfType<EditableContent>().Select(r => (Record: r, Shown: call.Store.Visible(r, view) as EditableContent)).Where(x => x.Shown != null).ToList();
            string bare = path.EndsWith("/preview") ? path.Substring(0, path.Length - "/preview".Length) : path;
            var match = pages.FirstOrDefault(x => Store.NormalizePath(x.Shown.Url) == path);
            if (match.Record == null) { match = pages.FirstOrDefault(x => Store.NormalizePath(x.Shown.Url) == bare); }
            if (match.Record == null) { match = pages.FirstOrDefault(x => x.Shown.Slug != null && Store.NormalizePath(x.Shown.Slug) == bare); }
            return match.Record == null ? NotFound() : ForMember(call, Answer.Ok(call.Store.Compose(match.Record, view, view.Depth)));
        }

        /// <summary>Entities of a type scored by the weighted fields against the query, as SearchResults.</summary>
        private static Answer Search(Call call)
        {
            Type type = Store.FindType(call.Route("type"));
            return type == null ? NotFound("Unknown type " + call.Route("type")) : SearchAmong(call, type, call.Store.All);
        }

        /// <summary>The records of the type scored by the weighted fields against the query: best first unless sorted, paged, each filled in.</summary>
        private static Answer SearchAmong(Call call, Type type, IEnumerable<DataEntity> records)
        {
            View view = call.View;
            var fields = Lists.ParseFields(call.Q("fields") ?? type.GetCustomAttribute<Garmerio.API.Models.Attributes.ListGrid>()?.SearchFields ?? "Name:1");
            string query = call.Q("query") ?? string.Empty;
            var shown = records.Where(type.IsInstanceOfType).Select(r => call.Store.Visible(r, view)).Where(s => s != null);
            var hits = Lists.Filter(call, type, shown).Select(s => new SearchResult
            {
                Id = s.Id, Name = s.Name, DateCreated = s.DateCreated, LastUpdated = s.LastUpdated, SortOrder = s.SortOrder,
                Entity = s, Score = Lists.Score(s, fields, query)
            }).Where(h => h.Score > 0 || query.Trim().Length == 0);
            var ordered = string.IsNullOrWhiteSpace(call.Q("sort"))
                ? hits.OrderByDescending(h => h.Score).ThenBy(h => h.Name).ToList()
                : Lists.Sort(call, hits, h => h.Entity);
            var (page, paging) = Lists.Slice(call, ordered);
            foreach (SearchResult hit in page) { hit.Entity = call.Store.Compose(call.Store.Find(hit.Id), view, view.Depth); }
            return Answer.Ok(new EntityList<SearchResult>(page), paging);
        }

        /// <summary>The settings objects of a section, in their order; a class with no stored object answers a new one.</summary>
        private static Answer Settings(Call call)
        {
            string section = call.Route("section");
            var settingsTypes = Assemblies.GetSettingsTypes()
                .Where(t => string.Equals(t.GetCustomAttribute<SettingsObject>().Section, section, StringComparison.OrdinalIgnoreCase))
                .OrderBy(t => t.GetCustomAttribute<SettingsObject>().SortOrder).ToList();
            if (settingsTypes.Count == 0) { return NotFound("Unknown settings section " + section); }
            var result = new EntityList<DataEntity>();
            foreach (Type type in settingsTypes)
            {
                DataEntity record = call.Store.All.Where(r => r.GetType() == type).OrderBy(r => r.DateCreated).FirstOrDefault();
                result.Add(record == null ? (DataEntity)Activator.CreateInstance(type) : call.Store.Compose(record, call.View, call.View.Depth));
            }
            return Answer.Ok(result);
        }

        /// <summary>The distinct values of a field over a type's entities (a list field's items one by one), containing "search".</summary>
        private static Answer Unique(Call call)
        {
            Type type = Store.FindType(call.Route("type"));
            if (type == null) { return NotFound("Unknown type " + call.Route("type")); }
            string field = call.Route("field");
            if (Lists.Property(type, field) == null) { return Answer.Fail(400, "Unknown field " + field); }
            string search = call.Q("search") ?? string.Empty;
            View view = call.View;
            var values = call.Store.All.Where(type.IsInstanceOfType).Select(r => call.Store.Visible(r, view)).Where(s => s != null)
                .SelectMany(s => Lists.Value(s, field) switch { string one => new[] { one }, IEnumerable<string> many => many, _ => Enumerable.Empty<string>() })
                .Where(v => !string.IsNullOrWhiteSpace(v)).Select(v => v.Trim())
                .Where(v => v.Contains(search, StringComparison.OrdinalIgnoreCase))
                .Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(v => v, StringComparer.InvariantCultureIgnoreCase)
                .Select(v => new UniqueValue<string> { Name = v, Value = v }).ToList();
            var (page, paging) = Lists.Slice(call, values);
            return Answer.Ok(new EntityList<UniqueValue<string>>(page), paging);
        }

        // ------------------------------------------------------------ publishing, versions, structure

        private static Answer Publish(Call call, bool publish)
        {
            if (AdminOnly(call) is Answer denied) { return denied; }
            DataEntity record = call.Store.SetPublished(call.RouteGuid("id").Value, publish);
            return record == null ? NotFound() : Answer.Ok(call.Store.Compose(record, call.Latest, call.View.Depth));
        }

        private static Answer Versions(Call call)
        {
            if (AdminOnly(call) is Answer denied) { return denied; }
            List<DataEntity> versions = call.Store.Versions(call.RouteGuid("id").Value);
            if (versions == null) { return NotFound(); }
            var (page, paging) = Lists.Slice(call, versions);
            return Answer.Ok(page, paging);
        }

        private static Answer Revert(Call call)
        {
            if (AdminOnly(call) is Answer denied) { return denied; }
            DataEntity record = call.Store.Revert(call.RouteGuid("id").Value, int.Parse(call.Route("versionId")), call.User);
            return record == null ? NotFound("The version was not found") : Answer.Ok(call.Store.Compose(record, call.Latest, call.View.Depth));
        }

        /// <summary>move/{id}/{fromId}/{toId}; with an empty fromId the URL has only move/{id}/{toId}.</summary>
        private static Answer Move(Call call)
        {
            if (AdminOnly(call) is Answer denied) { return denied; }
            Guid toId = call.RouteGuid("toId") ?? call.RouteGuid("fromId").Value;
            var (code, message, record) = call.Store.Move(call.RouteGuid("id").Value, toId);
            return code != 200 ? Answer.Fail(code, message) : Answer.Ok(call.Store.Compose(record, call.Latest, call.View.Depth));
        }

        private static Answer Clone(Call call)
        {
            if (AdminOnly(call) is Answer denied) { return denied; }
            RelationshipType? relationship = Enum.TryParse(call.Q("relationship"), true, out RelationshipType r) ? r : null;
            string parentProperty = string.IsNullOrWhiteSpace(call.Q("parentproperty")) ? null : call.Q("parentproperty");
            DataEntity copy = call.Store.Clone(call.RouteGuid("id").Value, call.QGuid("parentid"), parentProperty, relationship, call.Q("name"), call.User);
            return copy == null ? NotFound() : Answer.Ok(call.Store.Compose(copy, call.Latest, call.View.Depth));
        }

        // ------------------------------------------------------------ sign-in

        private static Answer SignedIn(Call call, UserBase user) => Answer.Ok(new AuthResult<UserBase>
        {
            User = (UserBase)call.Store.Compose(user, call.Latest, call.View.Depth),
            AccessToken = call.Store.Issue(user)
        });

        /// <summary>Username or email, and password, in the query.</summary>
        private static Answer Authenticate(Call call)
        {
            UserBase user = call.Store.Authenticate(call.Q("username"), call.Q("email"), call.Q("password"));
            if (user is Member) { call.Store.Save(new SignIn { MemberId = user.Id }, new SaveOptions(), user); }
            return user == null ? Answer.Fail(401, "The username or password is not right") : SignedIn(call, user);
        }

        private static Answer Self(Call call) =>
            call.User == null ? Answer.Fail(401, "The sign-in has expired") : Answer.Ok(call.Store.Compose(call.User, call.Latest, call.View.Depth));

        private static bool SuperUserExists(Store store) => store.Users.OfType<Admin>().Any(u => u.SuperAdmin);

        private static Answer HasSuperUser(Call call) => SuperUserExists(call.Store) ? Answer.Ok(true) : NotFound("There is no super user yet");

        private static Answer CreateSuperUser(Call call)
        {
            if (SuperUserExists(call.Store)) { return Answer.Fail(409, "A super user already exists"); }
            if (Json.Read(call.Body ?? string.Empty, typeof(DataEntity)) is not Admin user) { return Answer.Fail(400, "Post an administrator"); }
            if (string.IsNullOrWhiteSpace(user.Username) || string.IsNullOrWhiteSpace(user.Email) || string.IsNullOrEmpty(user.Password)) { return Answer.Fail(400, "Username, email and password are required"); }
            user.Id = Guid.NewGuid();
            user.SuperAdmin = true;
            var (code, message, record) = call.Store.Save(user, new SaveOptions(), user);
            if (code != 200) { return Answer.Fail(code, message); }
            Store.Mail(user.Email, "Your administrator account", $"The super user {user.Username} was created.");
            return Answer.Ok(call.Store.Compose(record, call.Latest, call.View.Depth));
        }

        /// <summary>Completes a member's signup with the code mailed to their email: the member is saved and signed in.</summary>
        private static Answer CompleteSignup(Call call)
        {
            if (Json.Read(call.Body ?? string.Empty, typeof(DataEntity)) is not Member member) { return Answer.Fail(400, "Post a member"); }
            if (!call.Store.CodeMatches("signup", member.Email, call.Q("code"))) { return Answer.Fail(400, "That code is not valid for this email address"); }
            if (string.IsNullOrEmpty(member.Password)) { return Answer.Fail(400, "A password is required"); }
            Member invited = call.Store.Users.OfType<Member>().FirstOrDefault(m => string.Equals(m.Email, member.Email, StringComparison.OrdinalIgnoreCase));
            if (invited != null)
            {
                member.Id = invited.Id;
                member.JobTitle ??= invited.JobTitle;
                member.Location ??= invited.Location;
                if (member.Avatar.Entity == null) { member.Avatar = invited.Avatar; }
                if (member.Roles.Count == 0) { member.Roles = invited.Roles; }
            }
            member.Id ??= Guid.NewGuid();
            var (code, message, record) = call.Store.Save(member, new SaveOptions(), member);
            if (code != 200) { return Answer.Fail(code, message); }
            call.Store.RemoveCode("signup", member.Email);
            Store.Mail(member.Email, "Welcome", $"Your signup is complete. Your username is {member.Username}.");
            return SignedIn(call, (UserBase)record);
        }
    }
}
