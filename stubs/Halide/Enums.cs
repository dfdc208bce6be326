// Stand-in for the Halide library's enums (DateFormats, TimeFormats, StringCropType, NumberFormats,
// DateDiffComparisonType), written from the callers: only the values they use.
namespace Halide
{
    /// <summary>Date layouts for Temporal.DateFormat; 17 and 18 are also reached by cast.</summary>
    public enum DateFormats
    {
        Short = 0,
        Day = 1,
        MonthNameCapSpaces = 2,
        MonthName3Letter = 3,
        ISODayOfWeek = 4,
        MonthDayYear = 5,
        UnitedKingdom = 6,
        InvariantShortMonth = 7,
        LongDateTime = 8,
        DatesAndTimes = 9,
        MonthDotDayMonthDotDayHoursMinutes = 10,
        LongDate = 17,
        Friendly = 18
    }

    public enum TimeFormats
    {
        Standard
    }

    public enum StringCropType
    {
        Complete,
        WordBefore
    }

    public enum NumberFormats
    {
        PercentMix
    }

    public enum DateDiffComparisonType
    {
        Ticks
    }
}
