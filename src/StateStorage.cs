using JsonFx.Json;
using UnityEngine;

/// <summary>
/// Keeps named objects as JSON in PlayerPrefs, under "StateStorage_" + the name. Members marked
/// [JsonIgnore] are not stored.
/// </summary>
public static class StateStorage
{
	private const string KEY_PREFIX = "StateStorage_";

	/// <summary>
	/// The stored object, or a new one when nothing is stored or the text cannot be read.
	/// </summary>
	public static T LoadData<T>(string inName) where T : new()
	{
		string json = GetData(inName);
		if (!string.IsNullOrEmpty(json))
		{
			try
			{
				T data = JsonReader.Deserialize<T>(json);
				if (data != null)
				{
					return data;
				}
			}
			catch (System.Exception e)
			{
				Debug.LogError("StateStorage : " + inName + " could not be read : " + e.Message);
			}
		}
		return new T();
	}

	/// <summary>
	/// Stores inData; inSaveNow writes PlayerPrefs to disk at once.
	/// </summary>
	public static void SaveData<T>(string inName, T inData, bool inSaveNow)
	{
		PlayerPrefs.SetString(KEY_PREFIX + inName, JsonWriter.Serialize(inData));
		if (inSaveNow)
		{
			PlayerPrefs.Save();
		}
	}

	/// <summary>
	/// The stored JSON text, or an empty string.
	/// </summary>
	public static string GetData(string inName)
	{
		return PlayerPrefs.GetString(KEY_PREFIX + inName, string.Empty);
	}

	public static void ClearData(string inName)
	{
		PlayerPrefs.DeleteKey(KEY_PREFIX + inName);
		PlayerPrefs.Save();
	}
}
