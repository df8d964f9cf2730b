using System;
using System.Net.Http;
using System.Net.Http.Handlers;
using Fentadex.Services.Http;
using ModernHttpClient;

namespace Fentadex.Services.UserImages
{
    /// <summary>
    /// The shared client that sends image uploads to the server; each request's progress goes to
    /// the callback HttpRequestFactory stored in it.
    /// </summary>
    public static class HttpClient
    {
        static readonly Lazy<System.Net.Http.HttpClient> client = new Lazy<System.Net.Http.HttpClient>(() =>
        {
            var progressHandler = new ProgressMessageHandler(new NativeMessageHandler());
            progressHandler.HttpSendProgress += (sender, e) =>
            {
                object onProgress;
                if (((HttpRequestMessage)sender).Properties.TryGetValue(HttpRequestFactory.ProgressCallbackKey, out onProgress))
                {
                    (onProgress as Action<HttpProgressEventArgs>)?.Invoke(e);
                }
            };
            return new System.Net.Http.HttpClient(progressHandler) { BaseAddress = Http.HttpClientFactory.BaseAddress };
        });

        public static System.Net.Http.HttpClient Default => client.Value;
    }
}
