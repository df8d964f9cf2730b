/*
 * Copies every content header to another collection without validation. TryAddWithoutValidation's
 * result is ignored, so a rejected header is skipped silently.
 */
using System.Net.Http.Headers;

namespace Fentadex.Services.Http
{
    public static class HttpHeaderExtensions
    {
        public static void CopyTo(this HttpContentHeaders fromHeaders,
            HttpContentHeaders toHeaders)
        {
            foreach (var header in fromHeaders)
                toHeaders.TryAddWithoutValidation(header.Key, header.Value);
        }
    }
}
