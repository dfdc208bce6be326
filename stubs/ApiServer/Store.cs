// Stands in for the platform's REST API server: its in-memory entity store, loaded from the data file at start.
using System.Collections;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Garmerio.API.Models.Attributes;
using Garmerio.API.Models.Content;
using Garmerio.API.Models.Interfaces;
using Garmerio.API.Models.User;
using Garmerio.Core.Models;

namespace ApiServer
{
    /// <summary>What a request sees: unpublished items (administrators only), how deep linked records are filled, the tree's root.</summary>
    public class View
    {
        public bool Unpublished { get; set; }
        public int Depth { get; set; } = 100;
        public Guid? RootId { get; set; }
    }

    /// <summary>The data file: the entities (each with $type) and the codes mailed out but not yet used (purpose, email, code).</summary>
    public class DataFile
    {
        public List<DataEntity> Entities { get; set; } = new List<DataEntity>();
        public Dictionary<string, Dictionary<string, string>> Codes { get; set; } = new Dictionary<string, Dictionary<string, string>>();
    }

    public class SaveOptions
    {
        public bool Publish { get; set; }
        public Guid? ParentId { get; set; }
        public string ParentProperty { get; set; }
        public RelationshipType? Relationship { get; set; }
    }

    /// <summary>
    /// Every entity is a record by id. A child (EditableContent with ParentId and ParentProperty) is its own record
    /// and is put into its parent's property when the parent is read; blocks and other inline entities stay inside
    /// their record. Each save keeps a copy of the version; readers without unpublished see the published version.
    /// </summary>
    public class Store
    {
        public object Sync { get; } = new object();
        private readonly Dictionary<Guid, DataEntity> records = new Dictionary<Guid, DataEntity>();
        private readonly Dictionary<Guid, List<DataEntity>> history = new Dictionary<Guid, List<DataEntity>>();
        private readonly Dictionary<Guid, (Guid User, DateTime Expiration)> tokens = new Dictionary<Guid, (Guid, DateTime)>();
        private Dictionary<string, Dictionary<string, string>> codes = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<Guid, (string Name, byte[] Bytes)> files = new Dictionary<Guid, (string, byte[])>();

        private static readonly Dictionary<string, Type> types = typeof(DataEntity).Assembly.GetTypes()
            .Where(t => typeof(DataEntity).IsAssignableFrom(t) && !t.IsGenericTypeDefinition)
            .GroupBy(t => t.Name, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key, g => g.OrderBy(t => t.Namespace.StartsWith("Garmerio.API.Models") ? 0 : 1).First(), StringComparer.OrdinalIgnoreCase);

        /// <summary>The model type a route names (DataEntity and its subtypes; "User" is the administrator).</summary>
        public static Type FindType(string name) => name != null && types.TryGetValue(name, out Type type) ? type : null;

        /// <summary>The data file, then each area's data.{area}.json beside it.</summary>
        public static Store Load(string path)
        {
            if (!File.Exists(path)) { throw new FileNotFoundException("The API stand-in's data file is missing", path); }
            var file = (DataFile)Json.Read(File.ReadAllText(path), typeof(DataFile));
            foreach (string area in Directory.GetFiles(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path) + ".*.json").OrderBy(f => f))
            {
                var more = (DataFile)Json.Read(File.ReadAllText(area), typeof(DataFile));
                file.Entities.AddRange(more.Entities);
                foreach (var purpose in more.Codes) { file.Codes[purpose.Key] = purpose.Value; }
            }
            var store = new Store();
            foreach (var purpose in file.Codes)
            {
                store.codes[purpose.Key] = new Dictionary<string, string>(purpose.Value, StringComparer.OrdinalIgnoreCase);
            }
            DateTime now = DateTime.UtcNow;
            foreach (DataEntity e in file.Entities)
            {
                e.Id ??= Guid.NewGuid();
                e.DateCreated ??= now;
                e.LastUpdated ??= e.DateCreated;
                e.Version = Math.Max(1, e.Version);
                if (e is not EditableContent) { e.Published = true; }
                if (e.Published && e.PublishedVersion == 0) { e.PublishedVersion = e.Version; }
                e.VersionPublished = e.Published && e.Version == e.PublishedVersion;
                e.VersionEverPublished |= e.VersionPublished;
                store.records[e.Id.Value] = e;
            }
            foreach (EditableContent top in store.records.Values.OfType<EditableContent>().Where(e => store.Find(e.ParentId) == null).ToList())
            {
                store.SetUrls(top);
            }
            foreach (DataEntity e in store.records.Values) { store.history[e.Id.Value] = new List<DataEntity> { Json.Copy(e) }; }
            return store;
        }

        // ---------------------------------------------------------------- reading

        public DataEntity Find(Guid? id) => id.HasValue && records.TryGetValue(id.Value, out DataEntity record) ? record : null;

        public IEnumerable<DataEntity> All => records.Values;

        public IEnumerable<UserBase> Users => records.Values.OfType<UserBase>();

        /// <summary>The child records of a parent (in one property, or all), by SortOrder.</summary>
        public IEnumerable<EditableContent> ChildrenOf(Guid id, string property = null) =>
            records.Values.OfType<EditableContent>()
                .Where(c => c.ParentId == id && c.Id != id && (property == null || string.Equals(c.ParentProperty, property, StringComparison.OrdinalIgnoreCase)))
                .OrderBy(c => c.SortOrder).ThenBy(c => c.DateCreated).ToList();

        /// <summary>The version of a record the view may see: the latest with unpublished, else the published one (null if none).</summary>
        public DataEntity Visible(DataEntity record, View view)
        {
            if (record == null) { return null; }
            if (view.Unpublished || record is not EditableContent) { return record; }
            if (!record.Published) { return null; }
            if (record.Version == record.PublishedVersion) { return record; }
            return history[record.Id.Value].FirstOrDefault(v => v.Version == record.PublishedVersion) ?? record;
        }

        /// <summary>A copy of the version shown, carrying the record's publish state.</summary>
        private static DataEntity Out(DataEntity record, DataEntity shown)
        {
            DataEntity copy = Json.Copy(shown);
            copy.Published = record.Published;
            copy.PublishedVersion = record.PublishedVersion;
            copy.LatestVersion = record.Version;
            copy.VersionPublished = record.Published && copy.Version == record.PublishedVersion;
            if (copy is EditableContent content) { content.PublishedChangesPending = record.Published && record.Version != record.PublishedVersion; }
            return copy;
        }

        /// <summary>The record as stored (its children not filled in), with its counts.</summary>
        public DataEntity Shallow(DataEntity record, View view)
        {
            DataEntity shown = Visible(record, view);
            if (shown == null) { return null; }
            DataEntity copy = Out(record, shown);
            Derive(copy, view, false);
            return copy;
        }

        /// <summary>The record with its children and linked records filled in, depth levels down.</summary>
        public DataEntity Compose(DataEntity record, View view, int depth, HashSet<Guid> path = null)
        {
            DataEntity shown = Visible(record, view);
            if (shown == null) { return null; }
            path ??= new HashSet<Guid>();
            if (depth <= 0 || !path.Add(record.Id.Value)) { return Shallow(record, view); }

            DataEntity copy = Out(record, shown);
            foreach (var (p, kind, elem) in Json.EntityProperties(copy.GetType()))
            {
                List<DataEntity> children = ChildrenOf(record.Id.Value, p.Name).Where(elem.IsInstanceOfType)
                    .Select(c => Compose(c, view, depth - 1, path)).Where(c => c != null).ToList();
                object value = p.GetValue(copy);
                if (kind == Json.Kind.List)
                {
                    var list = (IList)(value ?? Activator.CreateInstance(p.PropertyType));
                    var items = new List<object>();
                    foreach (object item in list)
                    {
                        DataEntity linked = item is DataEntity d ? Find(d.Id) : null;
                        if (linked == null) { items.Add(item); }
                        else if (children.All(c => c.Id != linked.Id) && Compose(linked, view, depth - 1, path) is DataEntity filled && elem.IsInstanceOfType(filled)) { items.Add(filled); }
                    }
                    items.AddRange(children);
                    if (children.Count > 0) { items = items.OrderBy(i => (i as DataEntity)?.SortOrder ?? 0).ToList(); }
                    list.Clear();
                    foreach (object item in items) { list.Add(item); }
                    p.SetValue(copy, list);
                }
                else
                {
                    DataEntity current = Json.Held(value, kind).FirstOrDefault();
                    DataEntity linked = children.FirstOrDefault();
                    if (linked == null && Find(current?.Id) is DataEntity target && target.Id != record.Id)
                    {
                        linked = kind == Json.Kind.Item ? Compose(target, view, depth - 1, path) : Shallow(target, view);
                    }
                    else if (linked == null) { linked = current; }
                    if (linked != null && !elem.IsInstanceOfType(linked)) { linked = current; }
                    if (kind == Json.Kind.Single) { p.SetValue(copy, linked); }
                    else
                    {
                        if (value == null) { value = Activator.CreateInstance(p.PropertyType); p.SetValue(copy, value); }
                        Json.SetItem(value, linked);
                    }
                }
            }
            path.Remove(record.Id.Value);
            Derive(copy, view, true);
            return copy;
        }

        /// <summary>Values computed from the store: unit, post and like counts, and a course page's root, previous and next pages.</summary>
        private void Derive(DataEntity copy, View view, bool full)
        {
            if (copy is Lesson lesson) { lesson.NumUnits = CountUnits(lesson.Units); }
            if (copy is IInteractive interactive)
            {
                List<ContentInteraction> latest = LatestInteractions(copy.Id.Value);
                interactive.Likes = latest.Count(i => i.Liked);
                interactive.Dislikes = latest.Count(i => i.Disliked);
            }
            if (copy is IDiscussable discussable)
            {
                discussable.NumDirectPosts = ChildrenOf(copy.Id.Value, "Posts").Count(p => Visible(p, view) != null);
                discussable.NumTotalPosts = CountPosts(copy.Id.Value, view);
            }
            if (copy is not CourseContent content) { return; }

            CourseContent root = RootOf(copy, view.RootId);
            List<Lesson> pages = root == null ? new List<Lesson>() : Pages(root.Id.Value, view);
            content.TotalUnits = copy is Lesson own ? own.NumUnits : copy is Course ? pages.Sum(p => CountUnits((Visible(p, view) as Lesson)?.Units)) : 0;
            if (!full || root == null) { return; }

            content.RootContent.Entity = (CourseContent)Shallow(root, view);
            int index = pages.FindIndex(p => p.Id == copy.Id);
            DataEntity prev = null, next = null;
            if (copy is Course) { next = pages.FirstOrDefault(); }
            else if (copy is CourseCompletionContent completion)
            {
                prev = pages.LastOrDefault();
                completion.Course = Shallow(root, view) as Course;
            }
            else if (index >= 0)
            {
                prev = index > 0 ? pages[index - 1] : null;
                next = index + 1 < pages.Count ? pages[index + 1] : null;
            }
            content.PrevContent.Entity = prev == null ? null : (CourseContent)Shallow(prev, view);
            content.NextContent.Entity = next == null ? null : (CourseContent)Shallow(next, view);
            content.NextContentAccessible = next != null;
        }

        /// <summary>Each member's latest like or dislike of the content.</summary>
        public List<ContentInteraction> LatestInteractions(Guid contentId) =>
            All.OfType<ContentInteraction>().Where(i => i.ContentId == contentId)
                .GroupBy(i => i.MemberId).Select(g => g.OrderByDescending(i => i.LastUpdated).First()).ToList();

        private static int CountUnits(IEnumerable<UnitBase> units) => units?.Count(u => u != null && !u.IsSection && !u.IsSpacer) ?? 0;

        private int CountPosts(Guid id, View view) =>
            ChildrenOf(id, "Posts").Where(p => Visible(p, view) != null).Sum(p => 1 + CountPosts(p.Id.Value, view));

        /// <summary>The top of the tree the entity is in (stopping at rootId when it is on the way up), when that is course content.</summary>
        private CourseContent RootOf(DataEntity entity, Guid? rootId)
        {
            DataEntity current = Find(entity.Id) ?? entity;
            for (int guard = 0; guard < 100 && current is EditableContent content && current.Id != rootId && Find(content.ParentId) is DataEntity parent; guard++)
            {
                current = parent;
            }
            return current as CourseContent;
        }

        /// <summary>A course's lesson pages in reading order (depth first, by SortOrder), as the view sees them.</summary>
        private List<Lesson> Pages(Guid rootId, View view)
        {
            var pages = new List<Lesson>();
            void Visit(Guid id, int depth)
            {
                if (depth > 50) { return; }
                foreach (EditableContent child in ChildrenOf(id, "Children"))
                {
                    if (child is Lesson lesson && Visible(child, view) != null) { pages.Add(lesson); Visit(child.Id.Value, depth + 1); }
                }
            }
            Visit(rootId, 0);
            return pages;
        }

        // ---------------------------------------------------------------- writing

        /// <summary>Saves a posted entity as a new version: ids, dates, parent link, password hash, publish state, address.</summary>
        public (int Code, string Message, DataEntity Record) Save(DataEntity entity, SaveOptions options, UserBase actor)
        {
            DateTime now = DateTime.UtcNow;
            DataEntity existing = Find(entity.Id);
            entity.Id ??= Guid.NewGuid();
            entity.DateCreated = existing?.DateCreated ?? entity.DateCreated ?? now;
            entity.LastUpdated = now;
            entity.Version = (existing?.Version ?? 0) + 1;
            entity.Published = existing?.Published ?? false;
            entity.PublishedVersion = existing?.PublishedVersion ?? 0;
            entity.VersionPublished = false;
            entity.VersionEverPublished = false;
            entity.VersionSavedByUser = Stub(actor);

            if (entity is EditableContent content)
            {
                var old = existing as EditableContent;
                content.ParentId = options.ParentId ?? content.ParentId ?? old?.ParentId;
                content.ParentProperty = options.ParentProperty ?? content.ParentProperty ?? old?.ParentProperty;
                content.ParentRelationship = options.Relationship ?? content.ParentRelationship ?? old?.ParentRelationship;
                if (content.ParentId.HasValue && Find(content.ParentId) == null) { return (404, "The parent was not found", null); }
                if (existing == null && content.ParentId.HasValue && content.SortOrder == 0) { content.SortOrder = NextSortOrder(content.ParentId.Value, content.ParentProperty); }
            }
            else
            {
                entity.Published = true;
            }

            if (entity is UserBase user)
            {
                if (!string.IsNullOrWhiteSpace(user.Username) && Users.Any(u => u.Id != user.Id && string.Equals(u.Username, user.Username, StringComparison.OrdinalIgnoreCase)))
                {
                    return (409, "That username is already in use", null);
                }
                string password = !string.IsNullOrEmpty(user.NewPassword) ? user.NewPassword : user.Password;
                user.Password = !string.IsNullOrEmpty(password) ? Hash(password) : (existing as UserBase)?.Password;
                user.NewPassword = null;
            }

            Json.Walk(entity, e => { if (e != entity && !e.Id.HasValue) { e.Id = Guid.NewGuid(); } });
            Json.Walk(entity, e => { if (e is Media media && media.FileData != null) { KeepFile(media); } });
            StripChildren(entity);
            if (entity is CourseContent page)
            {
                // Computed when read (see Derive); a stored copy would nest a copy of the course in itself on every save.
                page.RootContent = new PointerItem<CourseContent>();
                page.NextContent = new PointerItem<CourseContent>();
                page.PrevContent = new PointerItem<CourseContent>();
                page.CourseProgress = null;
                if (page is CourseCompletionContent completion) { completion.Course = null; }
            }
            // An article is dated when first saved, as its byline (and its preview) reads the date.
            if (existing == null && entity is Article article) { article.DatePublished ??= now; }
            if (options.Publish) { MarkPublished(entity, now); }
            records[entity.Id.Value] = entity;
            AddVersion(entity);
            if (entity is EditableContent saved) { SetUrls(saved); }
            return (200, null, entity);
        }

        /// <summary>Keeps an uploaded file's bytes, served at the address the media gets in their place (see MediaFile).</summary>
        private void KeepFile(Media media)
        {
            string name = string.IsNullOrWhiteSpace(media.Filename) ? "file" : Path.GetFileName(media.Filename);
            files[media.Id.Value] = (name, media.FileData);
            media.FileSize = media.FileData.Length;
            media.SetUrl("/media/" + media.Id + "/" + Uri.EscapeDataString(name));
            media.FileData = null;
        }

        /// <summary>An uploaded file by its media id.</summary>
        public (string Name, byte[] Bytes)? MediaFile(Guid id) => files.TryGetValue(id, out var file) ? file : null;

        /// <summary>Sort mode: only the SortOrder of the posted entity's child records is saved.</summary>
        public DataEntity SaveSortOrders(DataEntity posted)
        {
            DataEntity record = Find(posted.Id);
            if (record == null) { return null; }
            foreach (var (p, kind, _) in Json.EntityProperties(posted.GetType()))
            {
                foreach (DataEntity item in Json.Held(p.GetValue(posted), kind))
                {
                    if (Find(item.Id) is EditableContent child && child.ParentId == record.Id && string.Equals(child.ParentProperty, p.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        Restructure(child, c => c.SortOrder = item.SortOrder);
                    }
                }
            }
            record.LastUpdated = DateTime.UtcNow;
            return record;
        }

        public DataEntity SetPublished(Guid id, bool publish)
        {
            DataEntity record = Find(id);
            if (record == null) { return null; }
            if (publish) { MarkPublished(record, DateTime.UtcNow); }
            else
            {
                record.Published = false;
                record.VersionPublished = false;
                record.PublishedVersion = 0;
            }
            record.LastUpdated = DateTime.UtcNow;
            return record;
        }

        /// <summary>Removes the record and its child records.</summary>
        public DataEntity Delete(Guid id)
        {
            DataEntity record = Find(id);
            if (record == null) { return null; }
            foreach (EditableContent child in ChildrenOf(id)) { Delete(child.Id.Value); }
            records.Remove(id);
            history.Remove(id);
            foreach (Guid token in tokens.Where(t => t.Value.User == id).Select(t => t.Key).ToList()) { tokens.Remove(token); }
            return record;
        }

        /// <summary>The stored versions, newest first; DateCreated is when the version was saved.</summary>
        public List<DataEntity> Versions(Guid id)
        {
            DataEntity record = Find(id);
            if (record == null) { return null; }
            return history[id].OrderByDescending(v => v.Version).Select(v =>
            {
                DataEntity copy = Out(record, v);
                copy.DateCreated = v.LastUpdated;
                return copy;
            }).ToList();
        }

        /// <summary>Saves a stored version's content as the newest version, in the record's current place.</summary>
        public DataEntity Revert(Guid id, int version, UserBase actor)
        {
            DataEntity record = Find(id);
            DataEntity old = record == null ? null : history[id].FirstOrDefault(v => v.Version == version);
            if (old == null) { return null; }
            DataEntity reverted = Json.Copy(old);
            reverted.Version = record.Version + 1;
            reverted.DateCreated = record.DateCreated;
            reverted.LastUpdated = DateTime.UtcNow;
            reverted.Published = record.Published;
            reverted.PublishedVersion = record.PublishedVersion;
            reverted.VersionPublished = false;
            reverted.VersionEverPublished = false;
            reverted.VersionSavedByUser = Stub(actor);
            if (reverted is EditableContent content && record is EditableContent current)
            {
                content.ParentId = current.ParentId;
                content.ParentProperty = current.ParentProperty;
                content.ParentRelationship = current.ParentRelationship;
                content.SortOrder = current.SortOrder;
            }
            if (reverted is UserBase user) { user.Password = ((UserBase)record).Password; }
            records[id] = reverted;
            AddVersion(reverted);
            if (reverted is EditableContent saved) { SetUrls(saved); }
            return reverted;
        }

        /// <summary>Moves a record under another parent (into the same property, or the new parent's tree property), last in order.</summary>
        public (int Code, string Message, DataEntity Record) Move(Guid id, Guid toId)
        {
            if (Find(id) is not EditableContent item) { return (404, "The item was not found", null); }
            if (Find(toId) is not DataEntity target) { return (404, "The destination was not found", null); }
            for (DataEntity up = target; up is EditableContent step; up = Find(step.ParentId))
            {
                if (up.Id == id) { return (400, "An item cannot be moved into itself", null); }
            }
            string property = item.ParentProperty != null && target.GetType().GetProperty(item.ParentProperty) != null
                ? item.ParentProperty
                : target.GetType().GetProperties().FirstOrDefault(p => p.GetCustomAttribute<TreeView>() != null)?.Name ?? item.ParentProperty;
            int sortOrder = NextSortOrder(toId, property, id);
            Restructure(item, c => { c.ParentId = toId; c.ParentProperty = property; c.SortOrder = sortOrder; });
            item.LastUpdated = DateTime.UtcNow;
            SetUrls(item);
            return (200, null, item);
        }

        /// <summary>Copies a record and its child records with new ids, unpublished; the copy goes last under its parent.</summary>
        public DataEntity Clone(Guid id, Guid? parentId, string parentProperty, RelationshipType? relationship, string name, UserBase actor)
        {
            if (Find(id) is not DataEntity source) { return null; }
            DateTime now = DateTime.UtcNow;
            DataEntity Copy(DataEntity original, Guid? parent, string property, bool top)
            {
                DataEntity copy = Json.Copy(original);
                Json.Walk(copy, e => { if (e == copy || Find(e.Id) == null) { e.Id = Guid.NewGuid(); } });
                copy.DateCreated = now;
                copy.LastUpdated = now;
                copy.Version = 1;
                copy.Published = false;
                copy.PublishedVersion = 0;
                copy.VersionPublished = false;
                copy.VersionEverPublished = false;
                copy.VersionSavedByUser = Stub(actor);
                if (copy is EditableContent content)
                {
                    content.ParentId = parent;
                    content.ParentProperty = property;
                    if (top)
                    {
                        content.Name = name ?? (original.Name == null ? null : original.Name + " (Copy)");
                        content.Slug = null;
                        if (relationship.HasValue) { content.ParentRelationship = relationship; }
                        content.SortOrder = parent.HasValue ? NextSortOrder(parent.Value, property) : content.SortOrder;
                    }
                }
                else if (top && name != null) { copy.Name = name; }
                records[copy.Id.Value] = copy;
                if (copy is EditableContent placed) { SetUrl(placed); }
                AddVersion(copy);
                foreach (EditableContent child in ChildrenOf(original.Id.Value)) { Copy(child, copy.Id, child.ParentProperty, false); }
                return copy;
            }
            var from = source as EditableContent;
            return Copy(source, parentId ?? from?.ParentId, parentProperty ?? from?.ParentProperty, true);
        }

        private int NextSortOrder(Guid parentId, string property, Guid? except = null)
        {
            var siblings = ChildrenOf(parentId, property).Where(c => c.Id != except).ToList();
            return siblings.Count == 0 ? 0 : siblings.Max(c => c.SortOrder) + 1;
        }

        /// <summary>Changes a record's place (parent, order) in the record and every stored version of it.</summary>
        private void Restructure(EditableContent record, Action<EditableContent> change)
        {
            change(record);
            foreach (EditableContent version in history[record.Id.Value].OfType<EditableContent>()) { change(version); }
        }

        /// <summary>Child records live on their own; the posted parent's copies of them are dropped.</summary>
        private void StripChildren(DataEntity entity)
        {
            foreach (var (p, kind, _) in Json.EntityProperties(entity.GetType()))
            {
                bool IsChild(DataEntity d) => d != null && d.Id != entity.Id && Find(d.Id) is EditableContent r && r.ParentId == entity.Id && string.Equals(r.ParentProperty, p.Name, StringComparison.OrdinalIgnoreCase);
                object value = p.GetValue(entity);
                if (kind == Json.Kind.List && value is IList list)
                {
                    for (int i = list.Count - 1; i >= 0; i--) { if (list[i] is DataEntity d && IsChild(d)) { list.RemoveAt(i); } }
                }
                else if (kind == Json.Kind.Item && value != null && IsChild(Json.Held(value, kind).FirstOrDefault())) { Json.SetItem(value, null); }
                else if (kind == Json.Kind.Single && value is DataEntity single && IsChild(single)) { p.SetValue(entity, null); }
            }
        }

        private void MarkPublished(DataEntity record, DateTime now)
        {
            foreach (DataEntity e in new[] { record }.Concat(history.TryGetValue(record.Id.Value, out var versions) ? versions.Where(v => v.Version == record.Version) : Enumerable.Empty<DataEntity>()))
            {
                e.Published = true;
                e.PublishedVersion = record.Version;
                e.VersionPublished = true;
                e.VersionEverPublished = true;
                PropertyInfo datePublished = e.GetType().GetProperty("DatePublished");
                if (datePublished != null && datePublished.PropertyType == typeof(DateTime?) && datePublished.GetValue(e) == null) { datePublished.SetValue(e, now); }
            }
        }

        private void AddVersion(DataEntity record)
        {
            if (!history.TryGetValue(record.Id.Value, out var versions)) { history[record.Id.Value] = versions = new List<DataEntity>(); }
            versions.Add(Json.Copy(record));
        }

        /// <summary>Who saved a version: a copy of the user without password or its own saver.</summary>
        public static DataEntity Stub(UserBase user)
        {
            if (user == null) { return null; }
            UserBase stub = (UserBase)Json.Copy(user);
            stub.Password = null;
            stub.NewPassword = null;
            stub.VersionSavedByUser = null;
            return stub;
        }

        // ---------------------------------------------------------------- addresses

        private static bool InTree(DataEntity e) => e is CourseContent || e.GetType().GetCustomAttribute<TreeRoot>() != null;

        public static string MakeSlug(string text) => Regex.Replace((text ?? string.Empty).ToLowerInvariant(), "[^a-z0-9]+", "-").Trim('-');

        /// <summary>A tree page's address: its parent's address and its slug (a root's slug from its TreeRoot template), made unique.</summary>
        private void SetUrl(EditableContent content)
        {
            if (!InTree(content)) { return; }
            var parent = Find(content.ParentId) as EditableContent;
            TreeRoot root = content.GetType().GetCustomAttribute<TreeRoot>();
            string slug = !string.IsNullOrWhiteSpace(content.Slug) ? content.Slug.Trim().Trim('/')
                : parent == null && root != null ? root.SlugTemplate.Replace("{name}", MakeSlug(content.Name)) : MakeSlug(content.Name);
            if (slug.Length == 0 || slug.EndsWith("/")) { slug += content.Id.Value.ToString("N").Substring(0, 8); }
            string prefix = parent?.Url != null ? parent.Url.TrimEnd('/') + "/" : "/";
            string candidate = slug;
            for (int n = 2; records.Values.OfType<EditableContent>().Any(r => r.Id != content.Id && string.Equals(r.Url, prefix + candidate, StringComparison.OrdinalIgnoreCase)); n++)
            {
                candidate = slug + "-" + n;
            }
            content.Slug = candidate;
            content.Url = prefix + candidate;
        }

        /// <summary>Sets the address of a record and of its child records, in every stored version.</summary>
        private void SetUrls(EditableContent content)
        {
            SetUrl(content);
            if (history.TryGetValue(content.Id.Value, out var versions))
            {
                foreach (EditableContent version in versions.OfType<EditableContent>()) { version.Url = content.Url; }
            }
            foreach (EditableContent child in ChildrenOf(content.Id.Value)) { SetUrls(child); }
        }

        public static string NormalizePath(string path) => (path ?? string.Empty).Split('?', '#')[0].Trim().Trim('/').ToLowerInvariant();

        // ---------------------------------------------------------------- users, tokens and codes

        public static string Hash(string password) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(password))).ToLowerInvariant();

        public UserBase Authenticate(string username, string email, string password)
        {
            if (string.IsNullOrEmpty(password)) { return null; }
            string hash = Hash(password);
            return Users.FirstOrDefault(u => u.Password == hash &&
                ((!string.IsNullOrEmpty(username) && string.Equals(u.Username, username, StringComparison.OrdinalIgnoreCase)) ||
                 (!string.IsNullOrEmpty(email) && string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase))));
        }

        public AccessToken Issue(UserBase user)
        {
            var token = new AccessToken { Token = Guid.NewGuid(), Expiration = DateTime.UtcNow.AddDays(30) };
            tokens[token.Token] = (user.Id.Value, token.Expiration);
            return token;
        }

        /// <summary>The user a "Bearer {token}" header signs in (the token as a Guid, or packaged), if it is current.</summary>
        public UserBase UserOf(string authorization)
        {
            if (string.IsNullOrWhiteSpace(authorization) || !authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)) { return null; }
            string value = authorization.Substring(7).Trim();
            Guid? token = Guid.TryParse(value, out Guid parsed) ? parsed : AccessToken.DecodeAndUnpackage(value)?.Token;
            return token.HasValue && tokens.TryGetValue(token.Value, out var entry) && entry.Expiration > DateTime.UtcNow ? Find(entry.User) as UserBase : null;
        }

        public bool CodeMatches(string purpose, string email, string code) =>
            email != null && code != null && codes.TryGetValue(purpose, out var byEmail) && byEmail.TryGetValue(email, out string held) && held == code.Trim();

        public void RemoveCode(string purpose, string email)
        {
            if (email != null && codes.TryGetValue(purpose, out var byEmail)) { byEmail.Remove(email); }
        }

        /// <summary>The stand-in sends no mail: it writes it to its console.</summary>
        public static void Mail(string to, string subject, string body) => Console.WriteLine($"[mail] to {to}: {subject}{Environment.NewLine}{body}");

        /// <summary>A new six-digit code for this purpose and email, held until it is used.</summary>
        public string IssueCode(string purpose, string email)
        {
            if (!codes.TryGetValue(purpose, out var byEmail)) { codes[purpose] = byEmail = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase); }
            return byEmail[email] = Random.Shared.Next(0, 1000000).ToString("000000");
        }

        // ---------------------------------------------------------------- for a member's learning (Routes.Learning.cs)

        /// <summary>A course's lesson pages in reading order, as the view sees them.</summary>
        public List<Lesson> PagesOf(Guid rootId, View view) => Pages(rootId, view);

        /// <summary>The course content at the top of the tree the entity is in (the entity itself at the top), if any.</summary>
        public CourseContent CourseOf(DataEntity entity) => RootOf(entity, null);

        /// <summary>When the store was loaded: the time of the stand-in's start.</summary>
        public DateTime Loaded { get; } = DateTime.UtcNow;
    }
}
