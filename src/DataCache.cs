/*
 * A persistent key-value store kept as one JSON file under the app's persistent data path. Every
 * call reloads the whole file and each write rewrites it, so nothing is held in memory between
 * calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace AlreNor.Services.DevTools.Cache
{
	public static class DataCache
	{
		// key: [value, expiry in Unix seconds or -1]
		private static string FilePath => Path.Combine(Application.persistentDataPath, "DataCache.json");
		private static double Now => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 1000.0;

		public static T GetValue<T>(string key, T defaultValue)
		{
			if (!Load().TryGetValue(key, out JsonElement[] entry)) return defaultValue;
			double expiry = entry[1].GetDouble();
			// An expired entry yields the default but stays in the file until that key is written
			// again.
			return expiry < 0 || expiry > Now ? entry[0].Deserialize<T>() : defaultValue;
		}

		public static void CacheValue<T>(string key, T value, float lifetimeSeconds)
		{
			Dictionary<string, JsonElement[]> entries = Load();
			// A negative lifetime stores -1, which never expires; a lifetime of 0 stores the
			// current time, which GetValue already treats as expired.
			double expiry = lifetimeSeconds < 0 ? -1 : Now + lifetimeSeconds;
			entries[key] = new[] { JsonSerializer.SerializeToElement(value), JsonSerializer.SerializeToElement(expiry) };
			File.WriteAllText(FilePath, JsonSerializer.Serialize(entries));
		}

		private static Dictionary<string, JsonElement[]> Load() => File.Exists(FilePath)
			? JsonSerializer.Deserialize<Dictionary<string, JsonElement[]>>(File.ReadAllText(FilePath))
			: new Dictionary<string, JsonElement[]>();
	}
}
