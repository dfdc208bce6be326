// Stand-in for the Halide library's Objects members (PackageAndEncode, DecodeAndUnPackage),
// written from the callers: an object travels in a URL as base64url of its JSON.
using System;
using System.Text;
using Newtonsoft.Json;

namespace Halide
{
    public static class Objects
    {
        public static string PackageAndEncode<T>(this T value) =>
            Encoders.Base64UrlEncode(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value)));

        /// <summary>The inverse of PackageAndEncode (URL-unescaping first when urlDecode); default(T) for bad input.</summary>
        public static T DecodeAndUnPackage<T>(string value, bool urlDecode = false)
        {
            if (string.IsNullOrWhiteSpace(value)) return default;
            try
            {
                string text = urlDecode ? Uri.UnescapeDataString(value) : value;
                return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(Encoders.Base64UrlDecode(text)));
            }
            catch (Exception e) when (e is FormatException || e is JsonException || e is ArgumentException)
            {
                return default;
            }
        }
    }
}
