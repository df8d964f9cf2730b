/*
 * Builds a UTF-8, URL-encoded form body from key/value pairs, or returns null when the dictionary
 * is null or empty.
 */
using System.Collections.Generic;
using System.Text;

namespace Fentadex.Services.Http
{
    public static class HttpHelper
    {
        public static byte[] ProcessPostData(IDictionary<string, string> postData)
        {
            if (postData == null || postData.Count == 0)
            {
                return null;
            }

            StringBuilder postDataBuilder = new StringBuilder();
            foreach (var pair in postData)
            {
                // Pairs with a null or empty value are dropped and get no separator, and keys are
                // not encoded. For example, {a=1, b=empty, c=2} gives "a=1&c=2". If every value is
                // empty, the result is an empty array, not null.
                if (postDataBuilder.Length > 0 && !string.IsNullOrEmpty(pair.Value))
                {
                    postDataBuilder.Append("&");
                }

                if (!string.IsNullOrEmpty(pair.Value))
                {
                    postDataBuilder.AppendFormat("{0}={1}", pair.Key, UrlEncoder.UrlEncode(pair.Value));
                }
            }

            return UTF8Encoding.UTF8.GetBytes(postDataBuilder.ToString());
        }
    }
}
