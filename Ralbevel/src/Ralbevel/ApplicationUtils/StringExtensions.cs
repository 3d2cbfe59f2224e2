/*
 * Extension methods that test strings as web addresses or rooted paths.
 */
using System;
using System.IO;

namespace Ralbevel.ApplicationUtils
{
    public static class StringExtensions
    {
        /// <summary>An absolute http or https address.</summary>
        public static bool IsValidUrl(this string text)
        {
            // The scheme test rejects absolute URIs such as file: or ftp:. A null text fails
            // TryCreate and gives false.
            return Uri.TryCreate(text, UriKind.Absolute, out Uri uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>A rooted path without invalid path characters.</summary>
        public static bool IsValidPath(this string text)
        {
            // A null text throws a NullReferenceException at IndexOfAny.
            return text.IndexOfAny(Path.GetInvalidPathChars()) < 0 && Path.IsPathRooted(text);
        }

        public static bool IsNullOrWhiteSpace(this string text)
        {
            return string.IsNullOrWhiteSpace(text);
        }
    }
}
