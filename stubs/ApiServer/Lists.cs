// Stands in for the platform's REST API server: filtering, sorting, paging and search scoring of lists.
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using Garmerio.API.Models.Response;
using Garmerio.Core.Models;

namespace ApiServer
{
    public static class Lists
    {
        /// <summary>Query keys that steer the answer; every other key that names a property of the listed type filters by it.</summary>
        private static readonly HashSet<string> control = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "levels", "start", "total", "sort", "sortasc", "skip", "take", "unpublished", "publishdates", "publishcount",
            "exclude", "fields", "query", "path", "property", "search"
        };

        public static PropertyInfo Property(Type type, string name) =>
            type.GetProperties(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(p => p.GetIndexParameters().Length == 0 && string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));

        public static object Value(object item, string name) => item == null ? null : Property(item.GetType(), name)?.GetValue(item);

        /// <summary>Keeps the items whose property matches each filter key (a comma-separated value matches any of its parts), less "exclude" ids.</summary>
        public static List<T> Filter<T>(Call call, Type type, IEnumerable<T> items) where T : DataEntity
        {
            foreach (var (key, value) in call.Query)
            {
                if (control.Contains(key) || Property(type, key) == null) { continue; }
                string[] alternatives = (value ?? string.Empty).Split(',').Select(a => a.Trim()).ToArray();
                items = items.Where(i => alternatives.Any(a => Matches(Value(i, key), a))).ToList();
            }
            var excluded = (call.Q("exclude") ?? string.Empty).Split(',').Select(x => Guid.TryParse(x.Trim(), out Guid g) ? g : Guid.Empty).ToHashSet();
            return items.Where(i => !i.Id.HasValue || !excluded.Contains(i.Id.Value)).ToList();
        }

        private static bool Matches(object value, string filter)
        {
            switch (value)
            {
                case null: return filter.Length == 0 || filter.Equals("null", StringComparison.OrdinalIgnoreCase);
                case string text: return string.Equals(text, filter, StringComparison.OrdinalIgnoreCase);
                case DataEntity entity: return string.Equals(entity.Id?.ToString(), filter, StringComparison.OrdinalIgnoreCase);
                case bool flag: return bool.TryParse(filter, out bool b) && b == flag;
                case Guid id: return Guid.TryParse(filter, out Guid g) && g == id;
                case Enum option: return string.Equals(option.ToString(), filter, StringComparison.OrdinalIgnoreCase) || Convert.ToInt64(option).ToString() == filter;
                case DateTime date: return DateTime.TryParse(filter, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out DateTime d) && (d == date || (d.TimeOfDay == TimeSpan.Zero && d.Date == date.Date));
                case IEnumerable list: return list.Cast<object>().Any(item => Matches(item, filter));
            }
            if (Json.KindOf(value.GetType(), out _) == Json.Kind.Item) { return Matches(Json.Held(value, Json.Kind.Item).FirstOrDefault(), filter); }
            return string.Equals(Convert.ToString(value, CultureInfo.InvariantCulture), filter, StringComparison.OrdinalIgnoreCase);
        }

        private static object SortKey(object value) => value switch
        {
            string text => text,
            DataEntity entity => entity.Name,
            IEnumerable list => list.Cast<object>().Select(SortKey).FirstOrDefault(),
            null => null,
            _ when Json.KindOf(value.GetType(), out _) == Json.Kind.Item => SortKey(Json.Held(value, Json.Kind.Item).FirstOrDefault()),
            _ => value
        };

        private static readonly Comparer<object> order = Comparer<object>.Create((a, b) =>
        {
            if (a == null || b == null) { return a == null ? (b == null ? 0 : -1) : 1; }
            if (a is string x && b is string y) { return string.Compare(x, y, StringComparison.InvariantCultureIgnoreCase); }
            if (a.GetType() == b.GetType() && a is IComparable comparable) { return comparable.CompareTo(b); }
            return string.Compare(Convert.ToString(a, CultureInfo.InvariantCulture), Convert.ToString(b, CultureInfo.InvariantCulture), StringComparison.InvariantCultureIgnoreCase);
        });

        /// <summary>By the "sort" property ("sortasc" false for descending), else by SortOrder; ties by SortOrder and age.</summary>
        public static List<T> Sort<T>(Call call, IEnumerable<T> items, Func<T, DataEntity> entityOf = null)
        {
            entityOf ??= i => i as DataEntity;
            string sort = call.Q("sort");
            bool ascending = !string.Equals(call.Q("sortasc"), "false", StringComparison.OrdinalIgnoreCase);
            IOrderedEnumerable<T> ordered = string.IsNullOrWhiteSpace(sort)
                ? items.OrderBy(i => entityOf(i)?.SortOrder ?? 0)
                : ascending ? items.OrderBy(i => SortKey(Value(entityOf(i), sort)), order) : items.OrderByDescending(i => SortKey(Value(entityOf(i), sort)), order);
            return ordered.ThenBy(i => entityOf(i)?.SortOrder ?? 0).ThenBy(i => entityOf(i)?.DateCreated).ToList();
        }

        /// <summary>The page asked for: from start (or skip), total (or take) items; total 0 counts only; start -1 is the last page.</summary>
        public static (List<T> Page, Paging Paging) Slice<T>(Call call, List<T> items)
        {
            int count = items.Count;
            int start = call.QInt("start") ?? call.QInt("skip") ?? 0;
            int? take = call.QInt("total") ?? call.QInt("take");
            if (take == 0) { return (new List<T>(), new Paging { StartIndex = Math.Max(0, start), PageSize = 0, ReturnedResults = 0, TotalResults = count }); }
            if (take < 0) { take = null; }
            if (start < 0) { start = take.HasValue && count > 0 ? (count - 1) / take.Value * take.Value : 0; }
            List<T> page = items.Skip(start).Take(take ?? count).ToList();
            return (page, new Paging { StartIndex = start, PageSize = take ?? count, ReturnedResults = page.Count, TotalResults = count });
        }

        /// <summary>A field's text for search: strings (markup stripped), lists of them, other values as text.</summary>
        public static string Text(object value) => value switch
        {
            null => string.Empty,
            string text => Regex.Replace(text, "<[^>]+>", " "),
            IEnumerable list => string.Join(" ", list.Cast<object>().Select(Text)),
            _ => Convert.ToString(value, CultureInfo.InvariantCulture)
        };

        /// <summary>fields "Name:3,Excerpt:2": each field adds its weight for the whole query and for each query word it holds.</summary>
        public static double Score(DataEntity item, IEnumerable<(string Field, double Weight)> fields, string query)
        {
            string phrase = (query ?? string.Empty).Trim().ToLowerInvariant();
            string[] words = Regex.Split(phrase, "[^\\p{L}\\p{N}]+").Where(w => w.Length > 0).Distinct().ToArray();
            double score = 0;
            foreach (var (field, weight) in fields)
            {
                string text = Text(Value(item, field)).ToLowerInvariant();
                if (text.Length == 0) { continue; }
                if (phrase.Length > 0 && text.Contains(phrase)) { score += weight; }
                score += words.Count(w => text.Contains(w)) * weight;
            }
            return score;
        }

        public static List<(string Field, double Weight)> ParseFields(string fields) =>
            (fields ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries).Select(f =>
            {
                string[] parts = f.Split(':');
                return (parts[0].Trim(), parts.Length > 1 && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double w) ? w : 1d);
            }).Where(f => f.Item1.Length > 0).ToList();

        /// <summary>The order the sort uses: nulls first, text without case, then the values' own order.</summary>
        public static IComparer<object> Order => order;
    }
}
