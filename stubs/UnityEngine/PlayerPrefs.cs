// Stand-in for the Unity engine: UnityEngine.PlayerPrefs (kept in memory, written to PlayerPrefs.json under Application.persistentDataPath).
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		sealed class Store
		{
			public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
			public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
			public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
		}

		static readonly object s_Lock = new object();
		static Store s_Store;
		static string s_Path;

		static Store Data
		{
			get
			{
				if (s_Store != null)
					return s_Store;
				s_Path = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
				try
				{
					if (File.Exists(s_Path))
						s_Store = JsonSerializer.Deserialize<Store>(File.ReadAllText(s_Path));
				}
				catch (JsonException e)
				{
					Debug.LogWarning("PlayerPrefs file unreadable: " + e.Message);
				}
				if (s_Store == null)
					s_Store = new Store();
				return s_Store;
			}
		}

		// Forgets the loaded values; the next use reads the file again.
		internal static void Unload()
		{
			lock (s_Lock)
			{
				s_Store = null;
				s_Path = null;
			}
		}

		public static void Save()
		{
			lock (s_Lock)
			{
				string json = JsonSerializer.Serialize(Data);
				if (s_Path == null)
					s_Path = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
				File.WriteAllText(s_Path, json);
			}
		}

		static void Remove(Store d, string key)
		{
			d.ints.Remove(key);
			d.floats.Remove(key);
			d.strings.Remove(key);
		}

		public static void SetInt(string key, int value)
		{
			lock (s_Lock)
			{
				Remove(Data, key);
				Data.ints[key] = value;
			}
			// Each setter here, and DeleteKey and DeleteAll too, writes the whole store to disk at
			// once. Unity keeps changes in memory until Save is called or the application quits.
			Save();
		}

		public static void SetFloat(string key, float value)
		{
			lock (s_Lock)
			{
				Remove(Data, key);
				Data.floats[key] = value;
			}
			Save();
		}

		public static void SetString(string key, string value)
		{
			lock (s_Lock)
			{
				Remove(Data, key);
				Data.strings[key] = value ?? "";
			}
			Save();
		}

		public static int GetInt(string key)
		{
			return GetInt(key, 0);
		}

		public static int GetInt(string key, int defaultValue)
		{
			lock (s_Lock)
			{
				int v;
				return Data.ints.TryGetValue(key, out v) ? v : defaultValue;
			}
		}

		public static float GetFloat(string key)
		{
			return GetFloat(key, 0f);
		}

		public static float GetFloat(string key, float defaultValue)
		{
			lock (s_Lock)
			{
				float v;
				return Data.floats.TryGetValue(key, out v) ? v : defaultValue;
			}
		}

		public static string GetString(string key)
		{
			return GetString(key, "");
		}

		public static string GetString(string key, string defaultValue)
		{
			lock (s_Lock)
			{
				string v;
				return Data.strings.TryGetValue(key, out v) ? v : defaultValue;
			}
		}

		public static bool HasKey(string key)
		{
			lock (s_Lock)
			{
				Store d = Data;
				return d.ints.ContainsKey(key) || d.floats.ContainsKey(key) || d.strings.ContainsKey(key);
			}
		}

		public static void DeleteKey(string key)
		{
			lock (s_Lock)
				Remove(Data, key);
			Save();
		}

		public static void DeleteAll()
		{
			lock (s_Lock)
				s_Store = new Store();
			Save();
		}
	}
}
