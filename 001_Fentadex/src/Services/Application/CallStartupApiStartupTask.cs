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
            // Stays MinValue if the settings read yields a default, asking the server for a full
            // user list.
            var lastUserSyncTimestamp = DateTimeOffset.MinValue;
            SettingsStore.DoMultiStepOperation(() =>
            {
                lastUserSyncTimestamp = SettingsStore.DeserializeFromSettings<DateTimeOffset>("Fentadex.LastUserSyncTimestamp");
                // The new timestamp is saved before the request; if the call fails, the next start
                // asks only for changes since this attempt.
                SettingsStore.SerializeToSettings("Fentadex.LastUserSyncTimestamp", DateTimeOffset.UtcNow);
            });

            StartupDataViewModel startupData = await MobileApi.StartupAsync(lastUserSyncTimestamp);

            await UsersManager.UpdateCachedUsers(startupData.Users);
            // Set after the user cache update, so the profile is in place before channel
            // subscription starts.
            FentadexApp.CurrentUserProvider.CurrentUser = startupData.Profile;

            await ChannelManager.SubscribeToChannels(startupData.Channels);
        }
    }
}
