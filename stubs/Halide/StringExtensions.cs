// Stand-in for the Halide library's string and Guid extension methods, written from the callers
// (`name.HasValue()`, `guid.GuidToId()`...). They forward to Strings, whose plain static forms
// `using static Halide.Strings` callers need (C# does not import extension methods as plain names).
using System;

namespace Halide
{
    /// <summary>
    /// Extension forms that hand each argument unchanged to the Strings method of the same name.
    /// The one exception is TrimStart, which does its own work and cuts off every repeat of the
    /// prefix, so "--a" with "-" gives "a".
    /// </summary>
    public static class StringExtensions
    {
        public static bool HasValue(this string value) => Strings.HasValue(value);
        public static bool IsEmpty(this string value) => Strings.IsEmpty(value);
        public static string GuidToId(this Guid value) => Strings.GuidToId(value);
        public static string GuidToId(this Guid? value) => Strings.GuidToId(value);
        public static string Left(this string value, int length) => Strings.Left(value, length);
        /// <summary>Removes every leading repetition of prefix (string.TrimStart only takes chars).</summary>
        public static string TrimStart(this string value, string prefix)
        {
            if (string.IsNullOrEmpty(value) || string.IsNullOrEmpty(prefix)) return value;
            int start = 0;
            while (value.Length - start >= prefix.Length && string.CompareOrdinal(value, start, prefix, 0, prefix.Length) == 0) start += prefix.Length;
            return value.Substring(start);
        }
        public static string Right(this string value, string delimiter) => Strings.Right(value, delimiter);
        public static string PluralizeNoun(this string noun, int count = 0) => Strings.PluralizeNoun(noun, count);
        public static string ApTitleCase(this string value, bool lowerCaseFirst = false) => Strings.ApTitleCase(value, lowerCaseFirst);
        public static string Crop(this string value, int length, StringCropType cropType, string delimiters = " ", string trailing = "") =>
            Strings.Crop(value, length, cropType, delimiters, trailing);
        public static string StripHtml(this string value, bool addSpaces = false, bool decodeEntities = false, bool collapseWhitespace = false) =>
            Strings.StripHtml(value, addSpaces, decodeEntities, collapseWhitespace);
        public static string RemovePunctuation(this string value) => Strings.RemovePunctuation(value);
        public static string FileExtension(this string fileName) => Strings.FileExtension(fileName);
        public static string GetFileTypeName(this string fileName) => Strings.GetFileTypeName(fileName);
        public static string FormatBytes(this long bytes, bool showDecimals = true) => Strings.FormatBytes(bytes, showDecimals);
        public static string FormatBytes(this int bytes, bool showDecimals = true) => Strings.FormatBytes(bytes, showDecimals);
        public static string FormatNumber(this decimal value, NumberFormats format) => Strings.FormatNumber(value, format);
    }
}
