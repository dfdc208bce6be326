// Stand-in for the Halide library's Strings members, written from the callers. These are plain
// static methods (callers also reach them through `using static Halide.Strings`); the extension
// forms are in StringExtensions.cs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace Halide
{
    public static class Strings
    {
        public static bool HasValue(string value) => !string.IsNullOrWhiteSpace(value);

        public static bool IsEmpty(string value) => string.IsNullOrWhiteSpace(value);

        /// <summary>A compact element id for a Guid: "w" plus its 32 hex digits ("N" format).</summary>
        public static string GuidToId(Guid value) => "w" + value.ToString("N");

        public static string GuidToId(Guid? value) => value.HasValue ? GuidToId(value.Value) : "";

        public static string Left(string value, int length)
        {
            if (value == null || length <= 0) return "";
            return value.Length <= length ? value : value.Substring(0, length);
        }

        /// <summary>The text after the first occurrence of delimiter, or the whole text.</summary>
        public static string Right(string value, string delimiter)
        {
            if (value == null) return "";
            if (string.IsNullOrEmpty(delimiter)) return value;
            int index = value.IndexOf(delimiter, StringComparison.Ordinal);
            return index < 0 ? value : value.Substring(index + delimiter.Length);
        }

        /// <summary>Lowercase, every character that is not a-z, 0-9 or in allowedChars becomes a dash.</summary>
        public static string MakeSlug(string value, string allowedChars = "")
        {
            if (string.IsNullOrWhiteSpace(value)) return "";
            allowedChars ??= "";
            var slug = new StringBuilder();
            foreach (char c in value.Trim().ToLowerInvariant())
            {
                if ((c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || allowedChars.IndexOf(c) >= 0) slug.Append(c);
                else if (slug.Length > 0 && slug[slug.Length - 1] != '-') slug.Append('-');
            }
            string result = slug.ToString();
            foreach (char c in allowedChars) result = result.Replace("-" + c, c.ToString()).Replace(c + "-", c.ToString());
            return result.Trim('-');
        }

        private static readonly Dictionary<string, string> IrregularPlurals = new(StringComparer.OrdinalIgnoreCase)
        {
            { "person", "people" }, { "child", "children" }, { "man", "men" }, { "woman", "women" }
        };

        /// <summary>The plural of the noun (its last word) unless count is 1 or -1.</summary>
        public static string PluralizeNoun(string noun, int count = 0)
        {
            if (string.IsNullOrWhiteSpace(noun) || Math.Abs(count) == 1) return noun;
            int start = noun.LastIndexOf(' ') + 1;
            string head = noun.Substring(0, start), word = noun.Substring(start);
            bool upper = word.Length > 1 && word == word.ToUpperInvariant() && word != word.ToLowerInvariant();
            string lower = word.ToLowerInvariant();
            string plural;
            if (IrregularPlurals.TryGetValue(lower, out var irregular))
                plural = char.IsUpper(word[0]) ? char.ToUpperInvariant(irregular[0]) + irregular.Substring(1) : irregular;
            else if (lower.EndsWith("y") && lower.Length > 1 && "aeiou".IndexOf(lower[^2]) < 0)
                plural = word.Substring(0, word.Length - 1) + "ies";
            else if (lower.EndsWith("z") && lower.Length > 2 && "aeiou".IndexOf(lower[^2]) >= 0)
                plural = word + "zes";
            else if (lower.EndsWith("s") || lower.EndsWith("x") || lower.EndsWith("z") || lower.EndsWith("ch") || lower.EndsWith("sh"))
                plural = word + "es";
            else
                plural = word + "s";
            return head + (upper ? plural.ToUpperInvariant() : plural);
        }

        private static readonly HashSet<string> MinorWords = new(StringComparer.OrdinalIgnoreCase)
        {
            "a", "an", "and", "at", "but", "by", "for", "in", "nor", "of", "on", "or", "so", "the", "to", "up", "yet"
        };

        /// <summary>AP-style title case: words capitalized except short minor words inside the title.</summary>
        public static string ApTitleCase(string value, bool lowerCaseFirst = false)
        {
            if (string.IsNullOrWhiteSpace(value)) return value ?? "";
            string[] words = value.Split(' ');
            int first = Array.FindIndex(words, w => w.Length > 0), last = Array.FindLastIndex(words, w => w.Length > 0);
            for (int i = 0; i < words.Length; i++)
            {
                string word = lowerCaseFirst ? words[i].ToLowerInvariant() : words[i];
                if (word.Length == 0) continue;
                if (i != first && i != last && MinorWords.Contains(word)) words[i] = word.ToLowerInvariant();
                else words[i] = char.ToUpperInvariant(word[0]) + word.Substring(1);
            }
            return string.Join(" ", words);
        }

        /// <summary>Cuts at length characters (Complete: after that word; WordBefore: before it), adding trailing if cut.</summary>
        public static string Crop(string value, int length, StringCropType cropType, string delimiters = " ", string trailing = "")
        {
            if (value == null) return "";
            if (length < 0) length = 0;
            if (value.Length <= length) return value;
            char[] breaks = string.IsNullOrEmpty(delimiters) ? new[] { ' ' } : delimiters.ToCharArray();
            int cut = length;
            if (cropType == StringCropType.Complete)
            {
                while (cut < value.Length && Array.IndexOf(breaks, value[cut]) < 0) cut++;
            }
            else
            {
                int back = cut;
                while (back > 0 && Array.IndexOf(breaks, value[back]) < 0) back--;
                if (back > 0) cut = back;
            }
            if (value.Substring(cut).Trim(breaks).Length == 0) return value;
            return value.Substring(0, cut).TrimEnd(breaks) + trailing;
        }

        private static readonly Regex HtmlTag = new("<[^>]*>", RegexOptions.Compiled);

        /// <summary>Removes tags; optionally a space per tag, entity decoding and whitespace collapsing.</summary>
        public static string StripHtml(string value, bool addSpaces = false, bool decodeEntities = false, bool collapseWhitespace = false)
        {
            if (string.IsNullOrEmpty(value)) return value ?? "";
            string text = HtmlTag.Replace(value, addSpaces ? " " : "");
            if (decodeEntities) text = WebUtility.HtmlDecode(text);
            if (collapseWhitespace) text = Regex.Replace(text, @"\s+", " ").Trim();
            return text;
        }

        /// <summary>Removes the opening and closing tags of one element name, keeping their content.</summary>
        public static string StripSpecificTag(string value, string tag)
        {
            if (string.IsNullOrEmpty(value) || string.IsNullOrWhiteSpace(tag)) return value ?? "";
            return Regex.Replace(value, "</?" + Regex.Escape(tag.Trim()) + @"(\s[^>]*)?/?>", "", RegexOptions.IgnoreCase);
        }

        /// <summary>Keeps only the pipe-separated tags (without attributes); other tags are removed, their text kept.</summary>
        public static string CleanRteContent(string html, string allowedTags)
        {
            if (string.IsNullOrEmpty(html)) return html ?? "";
            var allowed = new HashSet<string>((allowedTags ?? "").Split('|', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries), StringComparer.OrdinalIgnoreCase);
            string text = Regex.Replace(html, "<!--.*?-->", "", RegexOptions.Singleline);
            text = Regex.Replace(text, @"<(script|style)\b[^>]*>.*?</\1\s*>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            return Regex.Replace(text, @"<\s*(/?)\s*([a-zA-Z][a-zA-Z0-9]*)[^>]*>", m =>
                allowed.Contains(m.Groups[2].Value) ? "<" + m.Groups[1].Value + m.Groups[2].Value.ToLowerInvariant() + ">" : "");
        }

        /// <summary>The query part of a URL, without the "?" and any fragment; "" when there is none.</summary>
        public static string QueryString(string url)
        {
            if (string.IsNullOrEmpty(url)) return "";
            int start = url.IndexOf('?');
            if (start < 0) return "";
            string query = url.Substring(start + 1);
            int hash = query.IndexOf('#');
            return hash < 0 ? query : query.Substring(0, hash);
        }

        public static string RemovePunctuation(string value) =>
            value == null ? "" : new string(value.Where(c => !char.IsPunctuation(c)).ToArray());

        /// <summary>The file name's extension, lowercase and without the dot.</summary>
        public static string FileExtension(string fileName)
        {
            if (string.IsNullOrEmpty(fileName)) return "";
            string name = fileName.Split('?', '#')[0];
            return Path.GetExtension(name).TrimStart('.').ToLowerInvariant();
        }

        private static readonly Dictionary<string, string[]> FileKinds = new()
        {
            { "image", new[] { "jpg", "jpeg", "png", "gif", "bmp", "svg", "webp", "tif", "tiff", "ico", "heic" } },
            { "video", new[] { "mp4", "m4v", "mov", "avi", "wmv", "webm", "mkv", "mpg", "mpeg" } },
            { "audio", new[] { "mp3", "wav", "ogg", "m4a", "aac", "flac", "wma" } },
            { "archive", new[] { "zip", "rar", "7z", "gz", "tar", "tgz", "bz2" } },
            { "document", new[] { "pdf", "doc", "docx", "dot", "dotx", "docm", "dotm", "docb", "wbk", "rtf", "txt", "odt",
                "xls", "xlsx", "xlt", "xlm", "xlsm", "xltx", "xltm", "xlsb", "xla", "xlam", "xlw", "csv", "ods",
                "ppt", "pptx", "pot", "pps", "pptm", "potx", "potm", "ppam", "ppsx", "ppsm", "sldx", "sldm", "odp" } }
        };

        /// <summary>A readable type for a file name, e.g. "PDF document", "PNG image", "ZIP archive".</summary>
        public static string GetFileTypeName(string fileName)
        {
            string ext = FileExtension(fileName);
            if (ext.Length == 0) return "file";
            string kind = FileKinds.FirstOrDefault(k => k.Value.Contains(ext)).Key ?? "file";
            return ext.ToUpperInvariant() + " " + kind;
        }

        /// <summary>A byte count in binary units (1 KB = 1024 bytes), e.g. "1.5 MB" or, without decimals, "2 MB".</summary>
        public static string FormatBytes(long bytes, bool showDecimals = true)
        {
            string[] units = { "bytes", "KB", "MB", "GB", "TB", "PB" };
            double size = bytes;
            int unit = 0;
            while (Math.Abs(size) >= 1024 && unit < units.Length - 1)
            {
                size /= 1024;
                unit++;
            }
            if (unit == 0) return bytes.ToString("#,##0", CultureInfo.InvariantCulture) + " " + (Math.Abs(bytes) == 1 ? "byte" : "bytes");
            return size.ToString(showDecimals ? "#,##0.#" : "#,##0", CultureInfo.InvariantCulture) + " " + units[unit];
        }

        /// <summary>PercentMix: a 0-100 value shown with at most one decimal and a percent sign.</summary>
        public static string FormatNumber(decimal value, NumberFormats format) =>
            value.ToString("#,##0.#", CultureInfo.InvariantCulture) + "%";
    }
}
