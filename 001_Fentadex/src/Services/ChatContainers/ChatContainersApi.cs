/*
 * Static wrappers over ApiBase for chat container endpoints: listing containers, fetching a
 * container's messages, and posting to the suggestion box.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Fentadex.Model;
using Fentadex.Services.Http;
using System.Globalization;

namespace Fentadex.Services.ChatContainers
{
    public static class ChatContainersApi
    {
        public static async Task<ChatContainerContext[]> GetContainersAsync()
        {
            return await ApiBase.GetResponseAsync<ChatContainerContext[]>("/api/chat-containers");
        }

        public static async Task<ChatMessageWithUser[]> GetMessagesAsync(string containerId)
        {
            // Checked before building the URL, since a null id would format into an empty path
            // segment.
            if (containerId == null)
            {
                throw new ArgumentNullException("containerId");
            }
            // Invariant culture keeps formatting independent of the current locale; for id "abc"
            // the path becomes /api/chat-containers/abc/messages.
            var endpoint = String.Format(CultureInfo.InvariantCulture, "/api/chat-containers/{0}/messages", containerId);

            return await ApiBase.GetResponseAsync<ChatMessageWithUser[]>(endpoint);
        }

        public static async Task PostSuggestionBoxAsync(string message, bool anonymous)
        {
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }
            const string endpoint = "/api/chat-containers/suggestion-box";

            // Sent as string pairs; Anonymous becomes "True" or "False" through bool.ToString.
            await ApiBase.PostWithNoResponseAsync(endpoint, new Dictionary<string, string>
            {
                {"Message", message},
                {"Anonymous", anonymous.ToString() }
            });
         }
    }
}
