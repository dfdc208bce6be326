// Stands in for the platform's REST API server: its JSON (Newtonsoft, with $type) and the object-graph helpers.
using System.Collections;
using System.Reflection;
using Garmerio.Core.Models;
using Newtonsoft.Json;

namespace ApiServer
{
    public static class Json
    {
        /// <summary>Reads and writes entities: $type wherever the runtime type differs from the declared one.</summary>
        public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            DateTimeZoneHandling = DateTimeZoneHandling.Utc
        };

        public static string Write(object value, Type declared = null) => JsonConvert.SerializeObject(value, declared ?? typeof(object), Settings);

        public static object Read(string json, Type type) => JsonConvert.DeserializeObject(json, type, Settings);

        /// <summary>A deep copy of the entity, of the same runtime type.</summary>
        public static T Copy<T>(T entity) where T : DataEntity =>
            entity == null ? null : (T)Read(Write(entity, typeof(DataEntity)), typeof(DataEntity));

        public enum Kind { None, Single, Item, List }

        /// <summary>How a property holds entities: one entity, an EntityItem slot, or a list; elem is the entity type.</summary>
        public static Kind KindOf(Type type, out Type elem)
        {
            elem = null;
            if (typeof(DataEntity).IsAssignableFrom(type)) { elem = type; return Kind.Single; }
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(EntityItem<>))
                {
                    elem = t.GetGenericArguments()[0];
                    return Kind.Item;
                }
            }
            if (typeof(IList).IsAssignableFrom(type) && !type.IsArray)
            {
                Type list = type.GetInterfaces().Append(type).FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IList<>));
                Type arg = list?.GetGenericArguments()[0];
                if (arg != null && (typeof(DataEntity).IsAssignableFrom(arg) || arg.IsAssignableFrom(typeof(DataEntity))))
                {
                    elem = arg;
                    return Kind.List;
                }
            }
            return Kind.None;
        }

        /// <summary>The public read/write properties of a type that hold entities.</summary>
        public static IEnumerable<(PropertyInfo Property, Kind Kind, Type Elem)> EntityProperties(Type type)
        {
            foreach (PropertyInfo p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!p.CanRead || !p.CanWrite || p.GetIndexParameters().Length > 0) { continue; }
                Kind kind = KindOf(p.PropertyType, out Type elem);
                if (kind != Kind.None) { yield return (p, kind, elem); }
            }
        }

        /// <summary>The entities a property value holds (one, a slot's entity, or a list's items).</summary>
        public static IEnumerable<DataEntity> Held(object value, Kind kind)
        {
            if (value == null) { yield break; }
            if (kind == Kind.Single && value is DataEntity single) { yield return single; }
            if (kind == Kind.Item && value.GetType().GetProperty("Entity").GetValue(value) is DataEntity slot) { yield return slot; }
            if (kind == Kind.List) { foreach (object item in (IList)value) { if (item is DataEntity e) { yield return e; } } }
        }

        public static void SetItem(object slot, DataEntity entity) => slot.GetType().GetProperty("Entity").SetValue(slot, entity);

        /// <summary>Visits every entity in the graph under root (root included), each once.</summary>
        public static void Walk(object root, Action<DataEntity> visit)
        {
            var seen = new HashSet<object>(ReferenceEqualityComparer.Instance);
            void Visit(object value)
            {
                if (value is DataEntity entity)
                {
                    if (!seen.Add(entity)) { return; }
                    visit(entity);
                    foreach (var (p, kind, _) in EntityProperties(entity.GetType()))
                    {
                        foreach (DataEntity held in Held(p.GetValue(entity), kind).ToList()) { Visit(held); }
                    }
                }
                else if (value is IEnumerable list && value is not string)
                {
                    foreach (object item in list) { Visit(item); }
                }
                else if (value != null)
                {
                    Kind kind = KindOf(value.GetType(), out _);
                    foreach (DataEntity held in Held(value, kind)) { Visit(held); }
                }
            }
            Visit(root);
        }
    }
}
