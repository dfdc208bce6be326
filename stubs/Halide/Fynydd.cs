// Stand-in for the members of the Halide library's older namespace Fynydd.Halide that built files
// still reach (Strings, Storage.MakeCacheBuster, Constants.Placeholders), written from the
// callers; they forward to the Halide namespace.
using System;
using Microsoft.AspNetCore.Http;

namespace Fynydd.Halide
{
    public static class Strings
    {
        public static bool HasValue(this string value) => global::Halide.Strings.HasValue(value);
        public static string GuidToId(this Guid value) => global::Halide.Strings.GuidToId(value);
        public static string PluralizeNoun(string noun, int count = 0) => global::Halide.Strings.PluralizeNoun(noun, count);
    }

    public static class Storage
    {
        public static string MakeCacheBuster(string path, HttpContext httpContext, string defaultValue) =>
            global::Halide.Storage.MakeCacheBuster(path, httpContext, defaultValue);
    }

    public static class Constants
    {
        public static class Placeholders
        {
            private static readonly string[] Paragraphs =
            {
                "Lorem ipsum dolor sit amet, consectetur adipiscing elit. Sed do eiusmod tempor incididunt ut labore et dolore magna aliqua.",
                "Ut enim ad minim veniam, quis nostrud exercitation ullamco laboris nisi ut aliquip ex ea commodo consequat.",
                "Duis aute irure dolor in reprehenderit in voluptate velit esse cillum dolore eu fugiat nulla pariatur.",
                "Excepteur sint occaecat cupidatat non proident, sunt in culpa qui officia deserunt mollit anim id est laborum."
            };

            /// <summary>One lorem ipsum paragraph, picked at random on each read.</summary>
            public static string RandomLoremIpsum => Paragraphs[Random.Shared.Next(Paragraphs.Length)];
        }
    }
}
