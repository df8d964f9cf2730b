using System;
using System.Globalization;
using System.Threading.Tasks;
using Fentadex.Model;
using Fentadex.Services.Http;

namespace Fentadex.Services.Users
{
    public static class UsersApi
    {
        /// <summary>
        /// Will return users that have been modified since <paramref name="since"/>.
        /// </summary>
        public static async Task<MinimumUserInfo[]> AllUsersAsync(DateTimeOffset? since)
        {
            // A null since sends an empty value, asking for users without a modification filter.
            // The date is sent as an invariant round-trip (ISO 8601) text.
            var offset = since?.ToString("o", CultureInfo.InvariantCulture) ?? String.Empty;
            // Escapes the offset so its '+', ':' and spaces survive in the query string.
            offset = Uri.EscapeDataString(offset);
            var url = string.Format(CultureInfo.InvariantCulture, "/api/users?since={0}", offset);
            return await ApiBase.GetResponseAsync<MinimumUserInfo[]>(url);
        }
        
        /// <summary>
        /// Gets the current user's profile
        /// </summary>
        public static async Task<MinimumUserInfo> ProfileAsync(string userId = null)
        {
            var url = String.Format(
                CultureInfo.InvariantCulture,
                "/api/users/profile?userId={0}",
                userId);
            return await ApiBase.GetResponseAsync<MinimumUserInfo>(url);
        }

        /// <summary>
        /// Performs a PUT against '/api/users/agree-to-terms-of-service'
        /// </summary>
        public static Task AgreeToTermsOfServiceAsync(string userId)
        {
            // Rejects null before any request is made.
            if (userId == null) throw new ArgumentNullException(nameof(userId));
            return ApiBase.PutWithNoResponseAsync("/api/users/agree-to-terms-of-service",
                new AgreeToTermsOfServiceViewModel
                {
                    UserId = userId
                });
        }
    }
}
