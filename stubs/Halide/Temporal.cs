// Stand-in for the Halide library's Temporal members (date and time formatting, DateDiff,
// FormatTimer...), written from the callers. Output uses the invariant (English) culture.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Halide
{
    public static class Temporal
    {
        private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        public static string DateFormat(this DateTime date, DateFormats format = DateFormats.Short)
        {
            switch (format)
            {
                // The date picker shows MonthNameCapSpaces + "-" + Day, e.g. "WED-JAN-03-2024", and
                // reads that text back by dropping the first segment and parsing "JAN-03-2024".
                case DateFormats.MonthNameCapSpaces: return date.ToString("ddd-MMM", Invariant);
                case DateFormats.Day: return date.ToString("dd-yyyy", Invariant);
                case DateFormats.MonthName3Letter: return date.ToString("MMM", Invariant);
                case DateFormats.ISODayOfWeek: return date.ToString("dddd", Invariant);
                case DateFormats.MonthDayYear: return date.ToString("MM/dd/yyyy", Invariant);
                case DateFormats.UnitedKingdom: return date.ToString("dd/MM/yyyy", Invariant);
                case DateFormats.InvariantShortMonth: return date.ToString("dd-MMM-yyyy", Invariant);
                case DateFormats.LongDate: return date.ToString("MMMM d, yyyy", Invariant);
                case DateFormats.LongDateTime: return date.ToString("MMMM d, yyyy 'at' h:mm tt", Invariant);
                case DateFormats.DatesAndTimes: return date.ToString("M/d/yyyy h:mm tt", Invariant);
                case DateFormats.MonthDotDayMonthDotDayHoursMinutes: return date.ToString("M.d.yyyy h:mm tt", Invariant);
                case DateFormats.Friendly: return FriendlyDate(date);
                default: return date.ToString("M/d/yyyy", Invariant);
            }
        }

        /// <summary>"today", "yesterday", "3 days ago" within a week, otherwise "on January 3, 2024".</summary>
        private static string FriendlyDate(DateTime date)
        {
            DateTime now = date.Kind == DateTimeKind.Utc ? DateTime.UtcNow : DateTime.Now;
            int days = (now.Date - date.Date).Days;
            if (days == 0) return "today";
            if (days == 1) return "yesterday";
            if (days > 1 && days < 7) return days + " days ago";
            return "on " + date.ToString("MMMM d, yyyy", Invariant);
        }

        public static string TimeFormat(this DateTime date, TimeFormats format) => date.ToString("h:mm tt", Invariant);

        public static string GetMonthName(DateTime date, bool abbreviated) => date.ToString(abbreviated ? "MMM" : "MMMM", Invariant);

        /// <summary>Marks a stored date as UTC: Unspecified becomes Utc, Local is converted.</summary>
        public static DateTime DateTimeAsUtc(DateTime date) =>
            date.Kind == DateTimeKind.Local ? date.ToUniversalTime() : DateTime.SpecifyKind(date, DateTimeKind.Utc);

        /// <summary>end - start in the given unit, converted to T; a value outside T's range is clamped to it.</summary>
        public static T DateDiff<T>(DateTime start, DateTime end, DateDiffComparisonType comparisonType)
        {
            long ticks = (end - start).Ticks;
            try
            {
                return (T)Convert.ChangeType(ticks, typeof(T), Invariant);
            }
            catch (OverflowException)
            {
                var limit = typeof(T).GetField(ticks > 0 ? "MaxValue" : "MinValue");
                if (limit == null) throw;
                return (T)limit.GetValue(null);
            }
        }

        /// <summary>A duration in seconds as "1h 5m" (parts joined by delimiter), with seconds when asked; "0m" for none.</summary>
        public static string FormatTimer(this double seconds, string delimiter = " ", bool showSeconds = false)
        {
            long total = (long)Math.Round(Math.Max(0, seconds));
            var parts = new List<string>();
            long hours = total / 3600, minutes = total % 3600 / 60, secs = total % 60;
            if (hours > 0) parts.Add(hours + "h");
            if (minutes > 0 || (!showSeconds && parts.Count == 0)) parts.Add(minutes + "m");
            if (showSeconds && (secs > 0 || parts.Count == 0)) parts.Add(secs + "s");
            return string.Join(delimiter ?? "", parts);
        }

        public static string FormatTimer(this int seconds, string delimiter = " ", bool showSeconds = false) =>
            FormatTimer((double)seconds, delimiter, showSeconds);

        public static string FormatTimer(this long seconds, string delimiter = " ", bool showSeconds = false) =>
            FormatTimer((double)seconds, delimiter, showSeconds);
    }
}
