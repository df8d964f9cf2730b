using System;
using System.Net.Http;
using System.Net.Http.Handlers;

namespace Fentadex.Services.Http
{
    public static class HttpRequestFactory
    {
        /// <summary>
        /// The key under which a request carries its upload progress callback; the client that
        /// sends it reports progress to that callback.
        /// </summary>
        public const string ProgressCallbackKey = "Fentadex.Progress";

        /// <summary>
        /// A multipart POST to the path (relative to the base address) with the content as its
        /// file part "file", named fileName, and the stored bearer token.
        /// </summary>
        public static HttpRequestMessage PostRequest(string path, HttpContent content, string fileName, Action<HttpProgressEventArgs> onProgress)
        {
            var multipart = new MultipartFormDataContent();
            multipart.Add(content, "file", fileName);

            var request = new HttpRequestMessage(HttpMethod.Post, path) { Content = multipart };
            ApiBase.AddAuthorization(request.Headers);
            request.Properties[ProgressCallbackKey] = onProgress;
            return request;
        }
    }
}
