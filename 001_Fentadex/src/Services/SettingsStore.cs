/*
 * Stores settings as JSON strings in the application's Properties dictionary, guarding each access
 * with one shared lock. A default value is never stored: writing it removes the key, and reading a
 * missing or blank entry yields default(T). Because the lock is re-entrant,
 * SerializeToSettingsIfMissing and DoMultiStepOperation can call the other methods while holding
 * it.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Fentadex.Services
{
	public static class SettingsStore
	{
		private static readonly object sync = new object();

		private static IDictionary<string, object> Settings => Xamarin.Forms.Application.Current.Properties;

		public static void NotifySignOut()
		{
			lock (sync)
			{
				// Only the activation-flow flag survives sign-out; if it was false, the re-save
				// below just removes the key again.
				var activationFlowCompleted = DeserializeFromSettings<bool>(SettingsStoreKeys.ActivationFlowCompleted);

				Settings.Clear();

				SerializeToSettings(SettingsStoreKeys.ActivationFlowCompleted, activationFlowCompleted);
			}
		}

		public static T DeserializeFromSettings<T>(string key)
		{
			object value;
			bool found;

			lock (sync)
			{
				found = Settings.TryGetValue(key, out value);
			}

			if (found)
			{
				var json = value as string;

				if (!string.IsNullOrWhiteSpace(json))
				{
					return JsonConvert.DeserializeObject<T>(json);
				}
			}

			return default(T);
		}

		public static void SerializeToSettingsIfMissing<T>(string key, T value)
		{
			lock (sync)
			{
				var current = DeserializeFromSettings<T>(key);

				if (EqualityComparer<T>.Default.Equals(default(T), current))
				{
					SerializeToSettings(key, value);
				}
			}
		}

		public static void SerializeToSettings<T>(string key, T value)
		{
			if (!EqualityComparer<T>.Default.Equals(default(T), value))
			{
				var json = JsonConvert.SerializeObject(value);

				lock (sync)
				{
					Settings[key] = json;
				}
			}
			else
			{
				lock (sync)
				{
					Settings.Remove(key);
				}
			}
		}

		public static void DoMultiStepOperation(Action action)
		{
			lock (sync)
			{
				action();
			}
		}
	}
}
