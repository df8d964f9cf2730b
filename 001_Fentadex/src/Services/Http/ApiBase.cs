using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Handlers;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Fentadex.Services.Accounts;
using Newtonsoft.Json;

namespace Fentadex.Services.Http
{
    /// <summary>
    /// Calls to the rooted /api/... paths of the server: form posts, JSON bodies and JSON
    /// responses, with the stored bearer token. A non-success status throws
    /// HttpRequestException, whose message names the status, e.g. "... 404 (Not Found).".
    /// </summary>
    public static class ApiBase
    {
        public static async Task<T> GetResponseAsync<T>(string path)
        {
            using (var client = CreateClient())
            using (var response = await client.GetAsync(path))
            {
                return await ReadResponseAsync<T>(response);
            }
        }

        public static async Task GetWithNoResponseAsync(string path)
        {
            using (var client = CreateClient())
            using (var response = await client.GetAsync(path))
            {
                response.EnsureSuccessStatusCode();
            }
        }

        /// <summary>
        /// With returnDefaultOnRejection, a 400 or 401 answer (wrong credentials, wrong code) gives
        /// default(T) instead of throwing, so the caller can tell a refusal from a failure.
        /// </summary>
        public static async Task<T> PostAndGetResponse<T>(string path, Dictionary<string, string> form, bool returnDefaultOnRejection)
        {
            using (var client = CreateClient())
            using (var response = await client.PostAsync(path, CreateFormContent(form)))
            {
                if (returnDefaultOnRejection &&
                    (response.StatusCode == HttpStatusCode.BadRequest || response.StatusCode == HttpStatusCode.Unauthorized))
                {
                    return default(T);
                }

                return await ReadResponseAsync<T>(response);
            }
        }

        public static async Task PostWithNoResponseAsync(string path, Dictionary<string, string> form)
        {
            using (var client = CreateClient())
            using (var response = await client.PostAsync(path, CreateFormContent(form)))
            {
                response.EnsureSuccessStatusCode();
            }
        }

        /// <summary>
        /// Uploads the stream as the multipart file part "file"; onProgress gets the upload
        /// progress.
        /// </summary>
        public static async Task<T> PostWithStreamAsync<T>(string path, Stream stream, string fileName, Action<HttpProgressEventArgs> onProgress, CancellationToken cancellationToken = default(CancellationToken))
        {
            using (var client = HttpClientFactory.CreateProgressReportingClient(onProgress))
            using (var content = new MultipartFormDataContent())
            {
                AddAuthorization(client.DefaultRequestHeaders);
                content.Add(new StreamContent(stream), "file", fileName);

                using (var response = await client.PostAsync(path, content, cancellationToken))
                {
                    return await ReadResponseAsync<T>(response);
                }
            }
        }

        public static async Task PutWithNoResponseAsync<T>(string path, T body)
        {
            using (var client = CreateClient())
            using (var content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json"))
            using (var response = await client.PutAsync(path, content))
            {
                response.EnsureSuccessStatusCode();
            }
        }

        /// <summary>
        /// A client on HttpClientFactory's base address carrying the stored bearer token, if any.
        /// </summary>
        public static HttpClient CreateClient()
        {
            var client = HttpClientFactory.Create();
            AddAuthorization(client.DefaultRequestHeaders);
            return client;
        }

        public static void AddAuthorization(HttpRequestHeaders headers)
        {
            var authToken = SettingsStore.DeserializeFromSettings<AuthToken>(SettingsStoreKeys.AuthToken);
            if (authToken != null)
            {
                headers.Authorization = new AuthenticationHeaderValue("Bearer", authToken.Token);
            }
        }

        static HttpContent CreateFormContent(Dictionary<string, string> form)
        {
            var content = new ByteArrayContent(HttpHelper.ProcessPostData(form) ?? new byte[0]);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
            return content;
        }

        static async Task<T> ReadResponseAsync<T>(HttpResponseMessage response)
        {
            response.EnsureSuccessStatusCode();
            var json = await response.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
