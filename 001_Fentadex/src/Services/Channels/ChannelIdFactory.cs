/*
 * Builds channel identifiers from the signed-in user's company id or user id. Each method first
 * awaits the shared one-time startup, so the current user is read only after startup has
 * completed.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Fentadex.Services.Application;

namespace Fentadex.Services.Channels
{
    public static class ChannelIdFactory
    {
        public static async Task<string> MakeIdForCompanyNews()
        {
            await EnsureAppStarted();

            // The invariant culture keeps the id independent of device locale; for example, a
            // company id of 42 yields "news-company-42".
            return String.Format(
                CultureInfo.InvariantCulture,
                "news-company-{0}",
                FentadexApp.CurrentUserProvider.CurrentUser.CompanyId);
        }

        public static async Task<string> MakeIdForUserNotifications()
        {
            await EnsureAppStarted();

            return String.Format(
                CultureInfo.InvariantCulture,
                "notifications-user-{0}",
                FentadexApp.CurrentUserProvider.CurrentUser.Id);
        }

        /// <summary>
        /// Uses the same user id as the notifications channel; only the prefix keeps the two
        /// channels apart.
        /// </summary>
        public static async Task<string> MakeIdForChat()
        {
            await EnsureAppStarted();

            return String.Format(
                CultureInfo.InvariantCulture,
                "chat-{0}",
                FentadexApp.CurrentUserProvider.CurrentUser.Id);
        }

        private static async Task EnsureAppStarted()
        {
            await FentadexApp.StartUpOnceAsync();
        }
    }
}
