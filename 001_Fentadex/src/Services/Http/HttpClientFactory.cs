/*
 * Builds HttpClient instances on the native message handler, with a shared base address and
 * default headers. One variant inserts a progress handler so callers can follow request uploads.
 * The base address comes from the FENTADEX_SERVER environment variable when it is set, and
 * otherwise from the constant.
 */
using System;
using System.Net.Http;
using System.Net.Http.Handlers;
using System.Net.Http.Headers;

using ModernHttpClient;

namespace Fentadex.Services.Http
{
    /// <summary>Factory class for HttpClient objects</summary>
    public static class HttpClientFactory
    {
        #region Static Properties

        public const string BaseUrl = "https://server.example";

        /// <summary>
        /// Read once when the type is initialized, so a later change to the environment variable
        /// has no effect.
        /// </summary>
        public static Uri BaseAddress { get; } = new Uri(Environment.GetEnvironmentVariable("FENTADEX_SERVER") ?? BaseUrl);

        #endregion

        #region Public Methods

        public static HttpClient Create()
        {
            var client = new HttpClient(new NativeMessageHandler()) { BaseAddress = BaseAddress };
            AddDefaultHeaders(client);

            return client;
        }

        public static HttpClient CreateProgressReportingClient(Action<HttpProgressEventArgs> onProgress)
        {
            var messageHandler = new NativeMessageHandler();
            var progressHandler = new ProgressMessageHandler(messageHandler);
            // Only send progress is forwarded. A null callback is tolerated because of the
            // null-conditional invoke.
            progressHandler.HttpSendProgress += (sender, e) => onProgress?.Invoke(e);
            var client = new HttpClient(progressHandler) { BaseAddress = BaseAddress };

            AddDefaultHeaders(client);

            return client;
        }

        static void AddDefaultHeaders(HttpClient client)
        {
            // The value is added without validation, so it is stored as given rather than parsed.
            // A rejected add returns false silently.
            client.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent",
                                                    "Mozilla/5.0 (compatible; MSIE 10.0; Windows NT 6.2; WOW64; Trident / 6.0)");
            // Clearing first leaves JSON as the only accepted media type.
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        }

        #endregion
    }
}
