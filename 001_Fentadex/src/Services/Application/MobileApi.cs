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
			// Sent as an invariant round-trip (ISO 8601) text, whatever the device's culture; no
			// value sends an empty parameter.
			var timestamp = !lastUserSyncTimestamp.HasValue ? string.Empty : lastUserSyncTimestamp.Value.ToString ("o", CultureInfo.InvariantCulture);
			// Escaping keeps '+', ':' and spaces in the offset string from corrupting the query.
			timestamp = Uri.EscapeDataString (timestamp);
			var path = string.Format (CultureInfo.InvariantCulture, "/api/mobile/start-up?lastUserSyncTimestamp={0}", timestamp);
			return ApiBase.GetResponseAsync<StartupDataViewModel> (path);
		}
	}
}
