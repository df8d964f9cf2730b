using System;
using System.Threading.Tasks;
using Fentadex.Model;
using System.Globalization;
using System.Net.Http.Headers;
using Fentadex.Services.Http;

namespace Fentadex.Services.Application
{
	public static class MobileApi
	{
		public static Task<StartupDataViewModel> StartupAsync (DateTimeOffset? lastUserSyncTimestamp)
		{
			// Nullable ToString uses the current culture, so the format sent depends on device
			// settings; no value sends an empty parameter.
			var timestamp = !lastUserSyncTimestamp.HasValue ? string.Empty : lastUserSyncTimestamp.ToString ();
			// Escaping keeps '+', ':' and spaces in the offset string from corrupting the query.
			timestamp = Uri.EscapeDataString (timestamp);
			var path = string.Format (CultureInfo.InvariantCulture, "/api/mobile/start-up?lastUserSyncTimestamp={0}", timestamp);
			return ApiBase.GetResponseAsync<StartupDataViewModel> (path);
		}
	}
}
