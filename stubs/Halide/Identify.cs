// Stand-in for the Halide library's Identify members (IsEmail, IsGuid, IsDate, IsPureNumeric,
// MatchesPattern), written from the callers.
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Halide
{
    public static class Identify
    {
        private static readonly Regex Email = new(@"^[^@\s]+@[^@\s]+\.[^@\s.]{2,}$", RegexOptions.Compiled);

        public static bool IsEmail(string value) => !string.IsNullOrWhiteSpace(value) && Email.IsMatch(value.Trim());

        /// <summary>True when the text is one or more digits 0-9 and nothing else.</summary>
        public static bool IsPureNumeric(string value) => !string.IsNullOrEmpty(value) && Regex.IsMatch(value, "^[0-9]+$");

        public static bool MatchesPattern(string value, string pattern) =>
            value != null && !string.IsNullOrEmpty(pattern) && Regex.IsMatch(value, pattern);

        public static bool IsGuid(this string value) => !string.IsNullOrWhiteSpace(value) && Guid.TryParse(value.Trim(), out _);

        /// <summary>True when the text parses as a date in the current culture or the invariant one.</summary>
        public static bool IsDate(this string value) =>
            !string.IsNullOrWhiteSpace(value) &&
            (DateTime.TryParse(value, out _) || DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out _));
    }
}
