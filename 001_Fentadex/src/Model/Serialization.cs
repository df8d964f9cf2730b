/*
 * Wraps Json.NET: serializing rejects a null value, while deserializing null, empty or
 * whitespace-only text returns default(T) instead of calling the parser.
 */
using System;
using Newtonsoft.Json;

namespace Fentadex.Model
{
	public static class Serialization
	{
		public static string Serialize<T> (T content)
		{
			if (content == null)
				throw new ArgumentNullException ("content");
			return JsonConvert.SerializeObject (content);
		}


		public static T Deserialize<T> (string content)
		{
			if (String.IsNullOrWhiteSpace (content))
				return default(T);
			return JsonConvert.DeserializeObject<T> (content);
		}

	}
}
