/*
 * Keeps an in-memory map from user id to user info, with case-insensitive keys, filled from the
 * local database after syncing users from the API. A lookup can trigger a sync on a miss. A sync
 * reads the last sync time from settings, fetches users since then, writes them to the database,
 * reloads the whole table into the map and then stores the new time. Sign-out empties the map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Fentadex.Model;
using Fentadex.Services.Data;

namespace Fentadex.Services.Users
{
	public static class UsersManager
	{
		static readonly IDictionary<string, MinimumUserInfo> userMap = new Dictionary<string, MinimumUserInfo> (StringComparer.OrdinalIgnoreCase);

		public static IDictionary<string, MinimumUserInfo> UserMap
		{
			get { return userMap; }
		}

		public static Task<MinimumUserInfo> GetCurrentUser()
		{
			return UsersApi.ProfileAsync(null);
		}

		public static async Task<MinimumUserInfo> GetFromMapAsync (string id, bool syncIfMissing = false)
		{
			if (id == null)
				throw new ArgumentNullException ("id");

			MinimumUserInfo info;
			// A miss without syncIfMissing skips the sync, leaves info null and so throws below.
			if (!UserMap.TryGetValue (id, out info) && syncIfMissing) {
				await DownloadAndCacheAllUsers ();
				UserMap.TryGetValue (id, out info);
			}
			if (info == null)
				throw new ArgumentException (String.Format ("The user '{0}' does not exist locally and wasn't found in a sync.", id), "id");
			return info;
		}

		public static async Task DownloadAndCacheAllUsers()
		{
			var lastUserSyncTime = SettingsStore.DeserializeFromSettings<DateTimeOffset> (SettingsStoreKeys.LastUserSyncTimestamp);
			var users = await UsersApi.AllUsersAsync (lastUserSyncTime);
			await UpdateCachedUsers (users);
			// The time is saved only after caching finishes, so a failed download or write keeps
			// the old time and the next sync asks for the same range again.
			SettingsStore.SerializeToSettings (SettingsStoreKeys.LastUserSyncTimestamp, DateTimeOffset.UtcNow);
		}

		public async static Task UpdateCachedUsers (IEnumerable<MinimumUserInfo> users)
		{
			if (users == null)
				throw new ArgumentNullException ("users");

			await FentadexDatabase.RunInTransactionAsync (c => {
				c.InsertOrReplaceAll (users);
				// users is replaced with every stored row, not only the downloaded ones, so the
				// loop below refills the map from the full table.
				users = c.Table<MinimumUserInfo> ().ToArray ();
			});
			foreach (var info in users)
				UserMap[info.Id] = info;
		}

		public static void NotifySignOut()
		{
			UserMap.Clear();
		}
	}
}
