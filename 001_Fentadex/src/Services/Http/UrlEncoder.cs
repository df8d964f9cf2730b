using System;

namespace Fentadex.Services.Http
{
    public static class UrlEncoder
    {
        /// <summary>
        /// Encodes a form value: reserved characters as %XX (UTF-8), e.g. "a b&amp;c" gives
        /// "a%20b%26c".
        /// </summary>
        public static string UrlEncode(string value)
        {
            return Uri.EscapeDataString(value);
        }
    }
}
