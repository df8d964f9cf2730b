using System;
using System.Threading.Tasks;
using Fentadex.Model;
using Fentadex.Services.Channels;
using Fentadex.Services.Users;

namespace Fentadex.Services.Application
{
    public static class CallStartupApiStartupTask
    {
        public static async Task RunAsync()
        {
            // MinValue when nothing is stored yet, asking the server for a full user list.
            var lastUserSyncTimestamp = SettingsStore.DeserializeFromSettings<DateTimeOffset>(SettingsStoreKeys.LastUserSyncTimestamp);
            // Taken before the request, so changes made while it runs are asked for again next time.
            var userSyncTimestamp = DateTimeOffset.UtcNow;

            StartupDataViewModel startupData = await MobileApi.StartupAsync(lastUserSyncTimestamp);

            await UsersManager.UpdateCachedUsers(startupData.Users);
            // Saved only once the users are cached; if the call fails, the next start asks for the
            // same changes again.
            SettingsStore.SerializeToSettings(SettingsStoreKeys.LastUserSyncTimestamp, userSyncTimestamp);
            // Set after the user cache update, so the profile is in place before channel
            // subscription starts.
            FentadexApp.CurrentUserProvider.CurrentUser = startupData.Profile;

            await ChannelManager.SubscribeToChannels(startupData.Channels);
        }
    }
}
