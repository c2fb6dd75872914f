// Stand-in for the Unity engine: PlayerPrefs, kept in `<persistentDataPath>/PlayerPrefs.json`.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static readonly object s_Lock = new object();
		static Dictionary<string, JToken> s_Values = new Dictionary<string, JToken>();
		static string s_File;
		static bool s_Dirty;
		static bool s_HookedExit;

		internal static void Open(string folder)
		{
			lock (s_Lock)
			{
				Flush();
				s_Values = new Dictionary<string, JToken>();
				s_File = folder == null ? null : Path.Combine(folder, "PlayerPrefs.json");
				s_Dirty = false;
				if (s_File != null && File.Exists(s_File))
				{
					try
					{
						JObject o = JsonConvert.DeserializeObject<JObject>(File.ReadAllText(s_File), new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
						foreach (JProperty p in o.Properties())
							s_Values[p.Name] = p.Value;
					}
					catch (JsonException e)
					{
						Debug.LogError("PlayerPrefs file is damaged: " + e.Message);
					}
				}
				if (!s_HookedExit)
				{
					s_HookedExit = true;
					AppDomain.CurrentDomain.ProcessExit += (s, e) => Save();
				}
			}
		}

		internal static void Flush()
		{
			lock (s_Lock)
			{
				if (!s_Dirty || s_File == null)
					return;
				JObject o = new JObject();
				foreach (KeyValuePair<string, JToken> p in s_Values)
					o[p.Key] = p.Value;
				Directory.CreateDirectory(Path.GetDirectoryName(s_File));
				File.WriteAllText(s_File, o.ToString(Formatting.Indented));
				s_Dirty = false;
			}
		}

		static void Set(string key, JToken value)
		{
			lock (s_Lock)
			{
				s_Values[key ?? ""] = value;
				s_Dirty = true;
			}
		}

		static JToken Get(string key, JTokenType type)
		{
			lock (s_Lock)
			{
				JToken v;
				if (key != null && s_Values.TryGetValue(key, out v) && v.Type == type)
					return v;
				return null;
			}
		}

		public static void SetInt(string key, int value)
		{
			Set(key, new JValue(value));
		}

		public static int GetInt(string key)
		{
			return GetInt(key, 0);
		}

		public static int GetInt(string key, int defaultValue)
		{
			JToken v = Get(key, JTokenType.Integer);
			return v != null ? (int)v : defaultValue;
		}

		public static void SetFloat(string key, float value)
		{
			Set(key, new JValue((double)value));
		}

		public static float GetFloat(string key, float defaultValue)
		{
			JToken v = Get(key, JTokenType.Float);
			return v != null ? (float)v : defaultValue;
		}

		public static void SetString(string key, string value)
		{
			Set(key, new JValue(value ?? ""));
		}

		public static string GetString(string key)
		{
			return GetString(key, "");
		}

		public static string GetString(string key, string defaultValue)
		{
			JToken v = Get(key, JTokenType.String);
			return v != null ? (string)v : defaultValue;
		}

		public static bool HasKey(string key)
		{
			lock (s_Lock)
				return key != null && s_Values.ContainsKey(key);
		}

		public static void DeleteKey(string key)
		{
			lock (s_Lock)
				if (key != null && s_Values.Remove(key))
					s_Dirty = true;
		}

		public static void Save()
		{
			Flush();
		}
	}
}
