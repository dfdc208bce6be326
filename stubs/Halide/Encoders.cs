// Stand-in for the Halide library's Encoders.ShrinkGuid, written from the callers, with the
// base64url helpers the stand-in's Objects also uses.
using System;

namespace Halide
{
    public static class Encoders
    {
        /// <summary>A 22-character base64url form of the Guid's bytes.</summary>
        public static string ShrinkGuid(Guid value) => Base64UrlEncode(value.ToByteArray());

        internal static string Base64UrlEncode(byte[] bytes) =>
            Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        internal static byte[] Base64UrlDecode(string value)
        {
            string text = value.Trim().Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(text.PadRight(text.Length + (4 - text.Length % 4) % 4, '='));
        }
    }
}
