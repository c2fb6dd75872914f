/*
 * Keeps the configuration as a static map from key to string and hands out typed values from it.
 * Init subscribes once to UpdateManager for FILE_NAME and loads the file through ResourceManager.
 * OnDataLoaded passes the text on to SetData, which rebuilds the map. The getters parse the
 * strings with the invariant culture and fall back to the caller's default. An update notice for
 * the file calls Init(true), so the values can change while the game runs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;
using UnityEngine;

namespace SelneRa
{
	/// <summary>
	/// Tuning values of the game, read as key/value pairs from the data file game_data_config.xml:
	/// &lt;GameDataConfig&gt;&lt;Variable Key="TournamentCost" Value="5"/&gt;...&lt;/GameDataConfig&gt;.
	/// A key the file does not hold (or any key before the file is loaded) gives the caller's default.
	/// Arrays are comma-separated values.
	/// </summary>
	public static class GameDataConfig
	{
		[XmlRoot("GameDataConfig")]
		public class ConfigData
		{
			[XmlElement("Variable")]
			public List<Variable> _Variables = new List<Variable>();
		}

		public class Variable
		{
			[XmlAttribute("Key")]
			public string _Key;

			[XmlAttribute("Value")]
			public string _Value;
		}

		public const string FILE_NAME = "game_data_config.xml";

		public static event Action OnReady;
		public static event Action OnConfigVariablesUpdated;

		/// <summary>
		/// Stays empty until the first SetData, so every getter returns its default until then.
		/// </summary>
		private static readonly Dictionary<string, string> mValues = new Dictionary<string, string>();
		private static bool mIsReady = false;
		/// <summary>
		/// Blocks overlapping loads; only COMPLETE, FAILED or ERROR events clear it.
		/// </summary>
		private static bool mIsLoading = false;
		private static bool mListeningForUpdates = false;

		/// <summary>
		/// Loads the data file once; with inReload it is loaded again even if already read.
		/// </summary>
		public static void Init(bool inReload)
		{
			// The update listener is added on the first call only, however often Init runs.
			if (!mListeningForUpdates)
			{
				mListeningForUpdates = true;
				UpdateManager.AddUpdateListener(FILE_NAME, OnUpdateAvailable);
			}
			// A reload asked for while a load is running is dropped rather than queued.
			if (mIsLoading || (mIsReady && !inReload))
			{
				return;
			}
			mIsLoading = true;
			ResourceManager.Load(FILE_NAME, OnDataLoaded, ResourceManager.ResourceType.Text);
		}

		/// <summary>
		/// Takes the text of a config file: replaces all values, then raises OnReady (first time)
		/// and OnConfigVariablesUpdated.
		/// </summary>
		public static void SetData(string inXml, string inURL)
		{
			ConfigData data = Utilities.DeserializeFromXml<ConfigData>(inXml, inURL);
			// When deserialising gives null, the old values stay and neither event is raised.
			if (data == null)
			{
				return;
			}
			// Clearing first means a key removed from the file falls back to its default after a
			// reload.
			mValues.Clear();
			if (data._Variables != null)
			{
				foreach (Variable variable in data._Variables)
				{
					if (variable != null && !string.IsNullOrEmpty(variable._Key))
					{
						// For a duplicated key the last entry wins, and a missing Value is stored
						// as an empty string.
						mValues[variable._Key] = variable._Value ?? string.Empty;
					}
				}
			}
			bool firstTime = !mIsReady;
			mIsReady = true;
			if (firstTime && OnReady != null)
			{
				OnReady();
			}
			if (OnConfigVariablesUpdated != null)
			{
				OnConfigVariablesUpdated();
			}
		}

		public static string GetString(string inKey, string inDefault)
		{
			string value;
			if (inKey != null && mValues.TryGetValue(inKey, out value))
			{
				return value;
			}
			return inDefault;
		}

		public static int GetInt(string inKey, int inDefault = 0)
		{
			string value = GetString(inKey, null);
			int result;
			// " 5 " gives 5, while "5.0" or "" fail to parse and give inDefault.
			if (value != null && int.TryParse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
			{
				return result;
			}
			return inDefault;
		}

		public static float GetFloat(string inKey, float inDefault = 0f)
		{
			string value = GetString(inKey, null);
			float result;
			if (value != null && float.TryParse(value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out result))
			{
				return result;
			}
			return inDefault;
		}

		public static bool GetBool(string inKey, bool inDefault = false)
		{
			string value = GetString(inKey, null);
			if (value == null)
			{
				return inDefault;
			}
			value = value.Trim();
			bool result;
			// bool.TryParse takes "true" or "False" in any case; "1" and "0" are accepted as well,
			// and anything else such as "yes" gives inDefault.
			if (bool.TryParse(value, out result))
			{
				return result;
			}
			if (value == "1")
			{
				return true;
			}
			if (value == "0")
			{
				return false;
			}
			return inDefault;
		}

		public static string[] GetStringArray(string inKey, string[] inDefault)
		{
			string value = GetString(inKey, null);
			if (value == null)
			{
				return inDefault;
			}
			// A blank value gives an empty array, not inDefault.
			if (value.Trim().Length == 0)
			{
				return new string[0];
			}
			// Example: "a, b,,c" gives ["a", "b", "", "c"]; empty parts are kept.
			string[] parts = value.Split(',');
			for (int i = 0; i < parts.Length; i++)
			{
				parts[i] = parts[i].Trim();
			}
			return parts;
		}

		public static int[] GetIntArray(string inKey, int[] inDefault)
		{
			string[] parts = GetStringArray(inKey, null);
			if (parts == null)
			{
				return inDefault;
			}
			int[] result = new int[parts.Length];
			for (int i = 0; i < parts.Length; i++)
			{
				// One element that is not a whole number, such as the "x" in "1,x", makes the
				// whole array fall back to inDefault.
				if (!int.TryParse(parts[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out result[i]))
				{
					Debug.LogError("GameDataConfig : " + inKey + " holds a value that is not a whole number: " + parts[i]);
					return inDefault;
				}
			}
			return result;
		}

		private static void OnDataLoaded(ResourceEvent inEvent, string inURL, object inObject, object inUserData)
		{
			if (inEvent == ResourceEvent.COMPLETE)
			{
				mIsLoading = false;
				SetData(inObject as string, inURL);
			}
			else if (inEvent == ResourceEvent.FAILED || inEvent == ResourceEvent.ERROR)
			{
				mIsLoading = false;
				Debug.LogError("GameDataConfig : failed to load " + inURL);
			}
		}

		private static void OnUpdateAvailable(string inFileName)
		{
			Init(true);
		}
	}
}
