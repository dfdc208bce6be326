// Stands in for the platform's REST API server: the community. Posts as each member may see them (a private discussion
// only to those taking part, a post awaiting approval only to its author; administrators see all), the public, private
// and pending lists, search within a topic, likes counted from the members' interactions, and new posts placed in their
// discussion with the moderation settings applied.
using Garmerio.API.Models.Community;
using Garmerio.API.Models.Content;
using Garmerio.API.Models.Interfaces;
using Garmerio.API.Models.Settings;
using Garmerio.API.Models.User;
using Garmerio.Core.Models;

namespace ApiServer
{
    public static partial class ApiServerApp
    {
        static partial void MapCommunity(Action<string, string, Func<Call, Answer>> map)
        {
            // Literal segments take precedence over the general routes' parameters.
            map("GET", "content/Post/{id:guid?}/{rootId:guid?}", GetPosts);
            map("GET", "list/{parentType}/{parentId:guid}/Posts", PostsOf);
            map("GET", "search/Post", SearchPosts);
            // Posts are saved through content/DataEntity too; any other entity goes on to the general save.
            map("POST", "content/Post/{id?}/{rootId?}", SavePost);
            map("POST", "content/DataEntity/{id?}/{rootId?}", SavePost);
        }

        /// <summary>Whether the caller may see the post (as stored).</summary>
        private static bool PostSeenBy(Call call, Post post) =>
            call.Admin || ((!post.IsPrivate || PostTakesPart(post, call.User)) && (!post.AwaitingApproval || (call.User != null && post.Member.Entity?.Id == call.User.Id)));

        /// <summary>Whether the user is one of the post's members (its author is always one).</summary>
        private static bool PostTakesPart(Post post, DataEntity user) =>
            user?.Id != null && ((post.Members?.Contains(user.Id.Value) ?? false) || post.Member.Entity?.Id == user.Id || post.PrivateMembers.Any(m => m?.Id == user.Id));

        /// <summary>A private discussion: a post started in a member's own space.</summary>
        private static bool PrivateDiscussion(Store store, Post post) => post.IsPrivate && store.Find(post.ParentId) is UserBase;

        /// <summary>The "filter" query: public posts (not private, pending or removed), private discussions, or posts awaiting approval.</summary>
        private static bool PostFilter(Call call, Post post) => (call.Q("filter") ?? string.Empty).ToLowerInvariant() switch
        {
            "public" => !post.IsPrivate && !post.AwaitingApproval && !post.Deleted,
            "private" => PrivateDiscussion(call.Store, post),
            "pending" => post.AwaitingApproval,
            _ => true
        };

        private static T CommunitySetting<T>(Store store) where T : DataEntity, new() =>
            store.All.Where(r => r.GetType() == typeof(T)).OrderBy(r => r.DateCreated).Cast<T>().FirstOrDefault() ?? new T();

        /// <summary>The posts the caller may see among the records, that pass the filter.</summary>
        private static IEnumerable<DataEntity> PostsShown(Call call, IEnumerable<DataEntity> records) =>
            records.OfType<Post>().Where(p => PostSeenBy(call, p) && PostFilter(call, p));

        /// <summary>The published posts right under a record that the caller may see.</summary>
        private static List<Post> PostsSeen(Call call, Guid id) =>
            call.Store.ChildrenOf(id, "Posts").OfType<Post>().Where(p => p.Published && PostSeenBy(call, p)).ToList();

        private static int PostsCounted(Call call, Guid id) => PostsSeen(call, id).Sum(p => 1 + PostsCounted(call, p.Id.Value));

        /// <summary>
        /// On every post in the answer: where it sits, the caller's own interaction, and whether the dislike threshold (over
        /// the dislikes the store counts on reading) removed it; on all that holds posts, the posts the caller may
        /// see, counted, and no others.
        /// </summary>
        private static Answer FillPosts(Call call, Answer answer)
        {
            if (answer.Code != 200) { return answer; }
            var moderation = CommunitySetting<CommunityModerationSettings>(call.Store);
            var answered = new List<DataEntity>();
            Json.Walk(answer.Result, answered.Add);
            foreach (DataEntity entity in answered)
            {
                foreach (var (property, kind, elem) in Json.EntityProperties(entity.GetType()))
                {
                    if (kind == Json.Kind.List && elem == typeof(Post) && property.GetValue(entity) is EntityList<Post> replies)
                    {
                        replies.RemoveAll(r => call.Store.Find(r.Id) is not Post stored || !PostSeenBy(call, stored));
                    }
                }
                if (entity is IDiscussable discussable && entity.Id.HasValue)
                {
                    discussable.NumDirectPosts = PostsSeen(call, entity.Id.Value).Count;
                    discussable.NumTotalPosts = PostsCounted(call, entity.Id.Value);
                }
                if (entity is not Post post || !post.Id.HasValue) { continue; }
                List<DataEntity> chain = PostChain(call.Store, post.ParentId);
                if (chain.Count > 0)
                {
                    // The top post of a discussion is the discussion's own first post; for that post itself, the root.
                    post.Parent = call.Store.Shallow(chain[0], call.View) ?? post.Parent;
                    post.RootContent = call.Store.Shallow(chain[^1], call.View) ?? post.RootContent;
                    post.TopContent = call.Store.Shallow(chain.OfType<Post>().LastOrDefault() ?? chain[^1], call.View) ?? post.TopContent;
                }
                post.Interaction = call.User == null ? null : call.Store.LatestInteractions(post.Id.Value).FirstOrDefault(i => i.MemberId == call.User.Id);
                if (moderation.DislikeThreshold > 0 && post.Dislikes >= moderation.DislikeThreshold)
                {
                    post.Deleted = true;
                    post.DislikeThresholdReached = true;
                }
            }
            return answer;
        }

        /// <summary>One post (404 if the caller may not see it), or the posts the caller may see, filtered, sorted and paged.</summary>
        private static Answer GetPosts(Call call)
        {
            Guid? id = call.RouteGuid("id");
            if (id.HasValue && (call.Store.Find(id) is not Post post || !PostSeenBy(call, post))) { return NotFound(); }
            return FillPosts(call, id.HasValue ? GetContent(call) : Page(call, typeof(Post), PostsShown(call, call.Store.All)));
        }

        /// <summary>The posts in a topic, an article or a post; for a member with filter=private, the private discussions the member takes part in.</summary>
        private static IEnumerable<DataEntity> PostsUnder(Call call, DataEntity parent) =>
            parent is UserBase member && string.Equals(call.Q("filter"), "private", StringComparison.OrdinalIgnoreCase)
                ? call.Store.All.OfType<Post>().Where(p => PrivateDiscussion(call.Store, p) && PostTakesPart(p, member))
                : call.Store.ChildrenOf(parent.Id.Value, "Posts").Cast<DataEntity>();

        private static Answer PostsOf(Call call)
        {
            DataEntity parent = call.Store.Find(call.RouteGuid("parentId"));
            if (parent == null) { return NotFound("The parent was not found"); }
            return FillPosts(call, Page(call, typeof(Post), PostsShown(call, PostsUnder(call, parent))));
        }

        /// <summary>Posts (under the parentid, if given) scored by the weighted fields against the query, as SearchResults.</summary>
        private static Answer SearchPosts(Call call)
        {
            View view = call.View;
            DataEntity parent = call.Store.Find(call.QGuid("parentid"));
            if (call.QGuid("parentid").HasValue && parent == null) { return NotFound("The parent was not found"); }
            var fields = Lists.ParseFields(call.Q("fields") ?? "Name:2,Content:1");
            string query = call.Q("query") ?? string.Empty;
            var hits = PostsShown(call, parent == null ? call.Store.All : PostsUnder(call, parent))
                .Select(p => call.Store.Visible(p, view)).Where(s => s != null)
                .Select(s => new SearchResult { Id = s.Id, Name = s.Name, DateCreated = s.DateCreated, LastUpdated = s.LastUpdated, SortOrder = s.SortOrder, Entity = s, Score = Lists.Score(s, fields, query) })
                .Where(h => h.Score > 0 || query.Trim().Length == 0);
            var ordered = string.IsNullOrWhiteSpace(call.Q("sort")) ? hits.OrderByDescending(h => h.Score).ThenBy(h => h.Name).ToList() : Lists.Sort(call, hits, h => h.Entity);
            var (page, paging) = Lists.Slice(call, ordered);
            foreach (SearchResult hit in page) { hit.Entity = call.Store.Compose(call.Store.Find(hit.Id), view, view.Depth); }
            return FillPosts(call, Answer.Ok(new EntityList<SearchResult>(page), paging));
        }

        /// <summary>What a post with this parent sits in: the parent, the posts above it, and last the root (a topic, an article or a member).</summary>
        private static List<DataEntity> PostChain(Store store, Guid? parentId)
        {
            var chain = new List<DataEntity>();
            for (DataEntity step = store.Find(parentId); step != null && chain.Count < 100; step = step is Post above ? store.Find(above.ParentId) : null)
            {
                chain.Add(step);
            }
            return chain;
        }

        /// <summary>A reference to a record, of its type, by id and name.</summary>
        private static DataEntity PostRef(DataEntity record)
        {
            var reference = (DataEntity)Activator.CreateInstance(record.GetType());
            reference.Id = record.Id;
            reference.Name = record.Name;
            return reference;
        }

        /// <summary>
        /// Saves a post. The server keeps what it owns: the author, where the post sits (its parent, the discussion's
        /// root and top post), who takes part (a private discussion's chosen members and its author; in a private
        /// thread, the discussion's members), and whether it awaits approval (a new post from a member while the
        /// moderation settings require approval; only an administrator changes it later). Posts have no drafts: each
        /// save is published. The author joins the members of every post and topic above.
        /// </summary>
        private static Answer SavePost(Call call)
        {
            if (call.User == null || Json.Read(call.Body ?? string.Empty, typeof(DataEntity)) is not Post post) { return Save(call); }
            var existing = call.Store.Find(post.Id) as Post;

            List<DataEntity> chain = PostChain(call.Store, existing?.ParentId ?? call.QGuid("parentid") ?? post.ParentId);
            if (chain.Count == 0 || chain[^1] is not IDiscussable) { return Answer.Fail(400, "A post goes in a topic, an article, a member's private discussions or another post"); }
            DataEntity root = chain[^1];
            Post top = chain.OfType<Post>().LastOrDefault();
            Post privateThread = chain.OfType<Post>().LastOrDefault(p => p.IsPrivate);

            post.Id ??= Guid.NewGuid();
            UserBase named = call.Admin ? call.Store.Find(post.Member.Entity?.Id) as UserBase : null;
            post.Member.Entity = existing?.Member.Entity ?? (UserBase)Store.Stub(named ?? call.User);
            post.Parent = PostRef(chain[0]);
            post.RootContent = PostRef(root);
            post.TopContent = PostRef((DataEntity)top ?? root);
            var chosen = post.PrivateMembers.Select(m => call.Store.Find(m?.Id) as Member).Where(m => m != null).Select(m => (Member)Store.Stub(m)).ToList();
            post.PrivateMembers = new PointerList<Member>();
            post.PrivateMembers.AddRange(chosen);
            if (privateThread != null)
            {
                post.IsPrivate = true;
                post.Members = privateThread.Members;
            }
            else if (existing != null)
            {
                post.IsPrivate = existing.IsPrivate;
                post.Members = existing.Members;
            }
            else
            {
                post.IsPrivate |= root is UserBase;
                // A private discussion's members: those chosen, the author and the member whose space it is in.
                post.Members = (post.IsPrivate ? post.PrivateMembers.Select(m => m.Id.Value) : Enumerable.Empty<Guid>())
                    .Append(call.User.Id.Value).Concat(root is UserBase owner ? new[] { owner.Id.Value } : new Guid[0]).Distinct().ToArray();
            }
            if (existing == null) { post.AwaitingApproval = !call.Admin && CommunitySetting<CommunityModerationSettings>(call.Store).RequireApproval; }
            else if (!call.Admin) { post.AwaitingApproval = existing.AwaitingApproval; }

            string body = Json.Write(post, typeof(DataEntity));
            Answer saved = Save(new Call(call.Http, call.Store, body));
            if (saved.Code != 200) { return saved; }
            DataEntity record = call.Store.SetPublished(post.Id.Value, true);

            foreach (DataEntity above in chain)
            {
                // The record, and the version readers see if that is another.
                foreach (IDiscussable held in new[] { above, call.Store.Visible(above, new View()) }.OfType<IDiscussable>().Distinct())
                {
                    held.Members = (held.Members ?? new Guid[0]).Union(post.Members).ToArray();
                }
            }
            return FillPosts(call, Answer.Ok(call.Store.Compose(record, call.Latest, call.View.Depth)));
        }
    }
}
