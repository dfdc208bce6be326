// The platform's model types, written from how their callers use them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;

namespace Garmerio.Core.Models
{
    /// <summary>Base of every stored entity: identity, timestamps, ordering, publish and version state.</summary>
    public class DataEntity
    {
        public Guid? Id { get; set; }
        public DateTime? DateCreated { get; set; }
        public DateTime? LastUpdated { get; set; }
        public int SortOrder { get; set; }

        public bool Published { get; set; }
        public bool VersionPublished { get; set; }
        public bool VersionEverPublished { get; set; }
        public int Version { get; set; }
        public int PublishedVersion { get; set; }
        public int LatestVersion { get; set; }
        public DataEntity VersionSavedByUser { get; set; }
        public virtual string Name { get; set; }
        /// <summary>Removed, but kept so what hangs off it still shows (a deleted post's replies).</summary>
        public bool Deleted { get; set; }

        internal static readonly JsonSerializerSettings CloneSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Objects,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };

        /// <summary>A deep copy of the entity and everything it holds, of the same runtime type.</summary>
        public DataEntity Clone()
        {
            string json = JsonConvert.SerializeObject(this, typeof(DataEntity), CloneSettings);
            return (DataEntity)JsonConvert.DeserializeObject(json, GetType(), CloneSettings);
        }

        /// <summary>
        /// Copies this entity's values (e.g. the server's copy after a save) into other, property by property over
        /// the public read/write properties both share. Entities, entity slots and entity lists are merged by Id into
        /// the objects other already holds, so references to them (such as an editor's blocks) stay valid.
        /// </summary>
        public void SynchronizeTo(DataEntity other)
        {
            SynchronizeTo(other, new HashSet<object>(ReferenceEqualityComparer.Instance));
        }

        private void SynchronizeTo(DataEntity other, HashSet<object> visited)
        {
            if (other == null || ReferenceEquals(other, this) || !visited.Add(this)) { return; }

            Type otherType = other.GetType();
            foreach (PropertyInfo property in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                MethodInfo getter = property.GetGetMethod();
                if (getter == null || property.GetIndexParameters().Length > 0) { continue; }
                // Where the property is first declared (overrides count as their base), so both entities have it.
                if (!getter.GetBaseDefinition().DeclaringType.IsAssignableFrom(otherType)) { continue; }
                PropertyInfo targetProperty = otherType.GetProperties(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(p => p.Name == property.Name && p.GetIndexParameters().Length == 0);
                if (targetProperty == null || targetProperty.GetSetMethod() == null || property.GetSetMethod() == null) { continue; }
                object source = property.GetValue(this);
                object target = targetProperty.GetValue(other);
                targetProperty.SetValue(other, Merge(source, target, visited));
            }
        }

        /// <summary>The value to keep in the target: the target itself, updated from source, when both are the same entity, slot or list.</summary>
        private static object Merge(object source, object target, HashSet<object> visited)
        {
            if (source == null || target == null || ReferenceEquals(source, target) || source.GetType() != target.GetType()) { return source; }

            if (source is DataEntity sourceEntity && target is DataEntity targetEntity)
            {
                if (targetEntity.Id.HasValue && targetEntity.Id != sourceEntity.Id) { return source; }
                sourceEntity.SynchronizeTo(targetEntity, visited);
                return target;
            }

            Type type = source.GetType();
            if (type.IsGenericType && type.GetGenericTypeDefinition().IsSubclassOfGeneric(typeof(EntityItem<>)))
            {
                PropertyInfo entity = type.GetProperty("Entity");
                entity.SetValue(target, Merge(entity.GetValue(source), entity.GetValue(target), visited));
                return target;
            }

            if (source is System.Collections.IList sourceList && target is System.Collections.IList targetList && !type.IsArray)
            {
                var existing = targetList.OfType<DataEntity>().Where(e => e.Id.HasValue).GroupBy(e => e.Id.Value).ToDictionary(g => g.Key, g => g.First());
                var merged = new List<object>();
                foreach (object item in sourceList)
                {
                    merged.Add(item is DataEntity e && e.Id.HasValue && existing.TryGetValue(e.Id.Value, out DataEntity kept) ? Merge(item, kept, visited) : item);
                }
                targetList.Clear();
                foreach (object item in merged) { targetList.Add(item); }
                return target;
            }

            return source;
        }
    }

    internal static class TypeExtensions
    {
        /// <summary>Whether this generic type definition is, or derives from, the given one.</summary>
        public static bool IsSubclassOfGeneric(this Type definition, Type baseDefinition)
        {
            for (Type t = definition; t != null; t = t.BaseType)
            {
                if ((t.IsGenericType ? t.GetGenericTypeDefinition() : t) == baseDefinition) { return true; }
            }
            return false;
        }
    }

    /// <summary>Named content.</summary>
    public class Content : DataEntity
    {
    }

    /// <summary>A stored file.</summary>
    public class Media : DataEntity
    {
        public string Filename { get; set; }
        public long FileSize { get; set; }
        public string Url { get; set; }
        public int[] ImageCrop { get; set; }
        public byte[] FileData { get; set; }

        public void SetUrl(string url)
        {
            Url = url;
        }
    }

    /// <summary>A list of entities.</summary>
    public class EntityList<T> : List<T>
    {
        public EntityList() { }
        public EntityList(IEnumerable<T> items) : base(items) { }

        /// <summary>Adds the item; with setSortOrder, a DataEntity item is first numbered after the last one.</summary>
        public void Add(T item, bool setSortOrder)
        {
            if (setSortOrder && item is DataEntity entity)
            {
                var ordered = this.OfType<DataEntity>().ToList();
                entity.SortOrder = ordered.Count == 0 ? 0 : ordered.Max(e => e.SortOrder) + 1;
            }
            base.Add(item);
        }
    }

    /// <summary>Entities held inside their parent.</summary>
    public class PropertyList<T> : EntityList<T>
    {
    }

    /// <summary>References to entities stored elsewhere.</summary>
    public class PointerList<T> : EntityList<T>
    {
    }

    /// <summary>A single entity slot; the slot itself is never null, its Entity may be.</summary>
    public class EntityItem<T>
    {
        public EntityItem() { }
        public EntityItem(T entity) { Entity = entity; }

        public T Entity { get; set; }
    }

    /// <summary>An entity held inside its parent.</summary>
    public class PropertyItem<T> : EntityItem<T>
    {
        public PropertyItem() { }
        public PropertyItem(T entity) : base(entity) { }
    }

    /// <summary>A reference to an entity stored elsewhere.</summary>
    public class PointerItem<T> : EntityItem<T>
    {
        public PointerItem() { }
        public PointerItem(T entity) : base(entity) { }
    }

    /// <summary>One distinct value of a field.</summary>
    public class UniqueValue<T> : DataEntity
    {
        public T Value { get; set; }
    }

    /// <summary>How a child is attached to its parent.</summary>
    public enum RelationshipType
    {
        Self,
        Property,
        Pointer,
        OneToOne,
        Paragraph,
        Manual,
        Copy
    }

    public enum ActivityInterval
    {
        Day,
        Week,
        Month
    }

    /// <summary>A sign-in token and when it expires.</summary>
    public class AccessToken
    {
        public Guid Token { get; set; }
        public DateTime Expiration { get; set; }

        /// <summary>The token's JSON, base64url encoded.</summary>
        public string PackageAndEncode()
        {
            string json = JsonConvert.SerializeObject(this);
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(json)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        /// <summary>Reverses PackageAndEncode; null when the text is not a packaged token.</summary>
        public static AccessToken DecodeAndUnpackage(string encoded)
        {
            if (string.IsNullOrEmpty(encoded)) { return null; }
            try
            {
                string base64 = encoded.Replace('-', '+').Replace('_', '/');
                base64 = base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '=');
                return JsonConvert.DeserializeObject<AccessToken>(Encoding.UTF8.GetString(Convert.FromBase64String(base64)));
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    /// <summary>A signed-in person (member or administrator).</summary>
    public class User : Garmerio.API.Models.User.UserBase
    {
    }

    /// <summary>The result of a sign-in: the user and their token.</summary>
    public class AuthResult<T>
    {
        public T User { get; set; }
        public AccessToken AccessToken { get; set; }
    }

    /// <summary>One search hit.</summary>
    public class SearchResult : DataEntity
    {
        public DataEntity Entity { get; set; }
        public double Score { get; set; }
    }

    /// <summary>A course or article created in one step from a short form.</summary>
    public class QuickItem : DataEntity
    {
        public Type ItemType { get; set; }
        public string Excerpt { get; set; }
        public string Description { get; set; }
        public string IntroText { get; set; }
        public string[] Category { get; set; }
        public string[] Instructor { get; set; }
        public PropertyItem<Garmerio.API.Models.Content.ContentImage> Thumbnail { get; set; } = new PropertyItem<Garmerio.API.Models.Content.ContentImage>();
        public PropertyItem<Garmerio.API.Models.Content.ContentImage> CardThumbnail { get; set; } = new PropertyItem<Garmerio.API.Models.Content.ContentImage>();
        public PropertyItem<Garmerio.API.Models.Content.ContentFile> File { get; set; } = new PropertyItem<Garmerio.API.Models.Content.ContentFile>();
    }

    /// <summary>Finds the model types in the loaded model assemblies.</summary>
    public static class Assemblies
    {
        public const string ModelsAssemblyName = "Garmerio.API.Models";

        /// <summary>The model assembly and every loaded assembly that references it.</summary>
        public static IEnumerable<Assembly> GetAssemblies()
        {
            Assembly models = typeof(DataEntity).Assembly;
            var result = new List<Assembly> { models };
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly == models || assembly.IsDynamic) { continue; }
                if (assembly.GetReferencedAssemblies().Any(a => a.Name == ModelsAssemblyName))
                {
                    result.Add(assembly);
                }
            }
            return result;
        }

        /// <summary>Every concrete DataEntity type in the given assemblies (the model assembly when null).</summary>
        public static IEnumerable<Type> GetDataTypes(IEnumerable<Assembly> assemblies = null)
        {
            assemblies ??= new[] { typeof(DataEntity).Assembly };
            return assemblies.SelectMany(SafeTypes)
                .Where(t => t.IsClass && !t.IsAbstract && !t.IsGenericTypeDefinition && typeof(DataEntity).IsAssignableFrom(t))
                .Distinct()
                .ToList();
        }

        /// <summary>Every type carrying SettingsObject in the given assemblies (the model assembly when null).</summary>
        public static IEnumerable<Type> GetSettingsTypes(IEnumerable<Assembly> assemblies = null)
        {
            return GetDataTypes(assemblies)
                .Where(t => t.GetCustomAttribute<Garmerio.Core.Models.Attributes.SettingsObject>() != null)
                .ToList();
        }

        private static IEnumerable<Type> SafeTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(t => t != null);
            }
        }
    }

    /// <summary>Profile helpers; the profile screens import it statically and use nothing from it yet.</summary>
    public static class UserProfile
    {
    }
}

namespace Garmerio.Core.Models.Attributes
{
    /// <summary>Marks an entity as a settings object, shown in its section.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class SettingsObject : Attribute
    {
        public SettingsObject() { }
        public SettingsObject(string section, string title, int sortOrder = 0)
        {
            Section = section;
            Title = title;
            SortOrder = sortOrder;
        }

        public string Section { get; set; }
        public string Title { get; set; }
        public int SortOrder { get; set; }
    }

    /// <summary>Marks a report row type, with how often the report is refreshed and its detail page size.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class Report : Attribute
    {
        public Report() { }
        public Report(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
        public string Description { get; set; }
        public string Icon { get; set; }
        /// <summary>Whether the report offers a CSV download.</summary>
        public bool Exportable { get; set; }
        /// <summary>Whether the report has its own page with more rows.</summary>
        public bool HasDetailPage { get; set; }
        public int RefreshDays { get; set; }
        public int RefreshHours { get; set; }
        public int RefreshMinutes { get; set; }
        public bool RefreshNightly { get; set; }
        public int DetailedPageSize { get; set; } = 25;
    }
}

namespace Garmerio.Core.Structs
{
    /// <summary>Activity types logged against content.</summary>
    public static class Outcomes
    {
        public const int ContentView = 1;
    }
}
