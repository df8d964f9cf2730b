/*
 * Builds image URLs on a fixed CDN host and uploads image streams. PostAsync sends the stream
 * through the shared request factory and default client. On success it returns a UserImage holding
 * only the server-assigned id and the given file name.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using Fentadex.Model;
using Fentadex.Services.Http;
using System.Net.Http;
using System.Net.Http.Handlers;
using System.Net.Http.Headers;

namespace Fentadex.Services.UserImages
{
    public static class UserImagesApi
    {
        public static string GetUrlForImageRequest(string fileName, int? width = null)
        {
            var uri = new UriBuilder("https://images-cdn.example");
            uri.Path = "user-images/" + fileName;
            if (width != null)
            {
                // For example, width 300 sets the query to autorotate=true&scale=both&width=300;
                // with no width the URL carries no query.
                uri.Query = "autorotate=true&scale=both&width=" + width.Value;
            }
            return uri.ToString();
        }

        public static async Task<UserImage> PostAsync(Stream stream, string fileName, Action<HttpProgressEventArgs> onProgress = null)
        {
            using (var content = new StreamContent(stream))
            {
                var request = HttpRequestFactory.PostRequest("media", content, fileName, onProgress);
                var response = await HttpClient.Default.SendAsync(request);

                if (response.IsSuccessStatusCode)
                {
                    var userImage = new UserImage();
                    // The id comes from the first x-zumo-id response header; GetValues throws if
                    // the header is absent.
                    userImage.Id = response.Headers.GetValues("x-zumo-id").First();
                    userImage.FileName = fileName;
                    return userImage;
                }
                else
                {
                    // A failed status gives null rather than an exception, so callers must check
                    // the result.
                    return null;
                }
            }
        }
    }
}
