// Stand-in for the members of the Halide library's older namespace Fynydd.Halide that built files
// still reach (Strings.HasValue and Strings.GuidToId, from the dashboard's charts and metrics, and
// the placeholder text of the article prototype), written from the callers; the string members
// forward to the Halide namespace.
using System;

namespace Fynydd.Halide
{
    public static class Strings
    {
        public static bool HasValue(this string value) => global::Halide.Strings.HasValue(value);
        public static string GuidToId(this Guid value) => global::Halide.Strings.GuidToId(value);
    }

    public static class Constants
    {
        public static class Placeholders
        {
            private static readonly string[] LoremIpsum =
            {
                "Lorem ipsum dolor sit amet, consectetur adipiscing elit, sed do eiusmod tempor incididunt ut labore et dolore magna aliqua.",
                "Ut enim ad minim veniam, quis nostrud exercitation ullamco laboris nisi ut aliquip ex ea commodo consequat.",
                "Duis aute irure dolor in reprehenderit in voluptate velit esse cillum dolore eu fugiat nulla pariatur."
            };

            /// <summary>One of the placeholder paragraphs, picked at random on each read.</summary>
            public static string RandomLoremIpsum => LoremIpsum[Random.Shared.Next(LoremIpsum.Length)];
        }
    }
}
