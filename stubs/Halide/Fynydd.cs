// Stand-in for the members of the Halide library's older namespace Fynydd.Halide that built files
// still reach (Strings.HasValue and Strings.GuidToId, from the dashboard's charts and metrics),
// written from the callers; they forward to the Halide namespace.
using System;

namespace Fynydd.Halide
{
    public static class Strings
    {
        public static bool HasValue(this string value) => global::Halide.Strings.HasValue(value);
        public static string GuidToId(this Guid value) => global::Halide.Strings.GuidToId(value);
    }
}
