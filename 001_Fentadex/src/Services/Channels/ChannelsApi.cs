/*
 * Thin wrappers over the channels endpoint: GetAsync fetches the channel array, and CreateAsync
 * posts a new channel id under the lowercase "id" key after a null check.
 */
using Fentadex.Model;
using Fentadex.Services.Http;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Fentadex.Services.Channels
{
	public static class ChannelsApi
	{
		public static async Task<Channel[]> GetAsync()
		{
			return await ApiBase.GetResponseAsync<Channel[]>("/api/channels");
		}

		public static async Task CreateAsync(string id)
		{
			if (id == null)
			{
				throw new ArgumentNullException("id");
			}

			await ApiBase.PostWithNoResponseAsync("/api/channels", new Dictionary<string, string>
			{
				["id"] = id
			});
		}
	}
}
