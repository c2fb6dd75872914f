using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Extension helpers used across the game: JSON through Newtonsoft, number formatting, list
/// shuffling and object paths for logs.
/// </summary>
public static class ExtensionMethods
{
	private static readonly JsonSerializerSettings mSettings = new JsonSerializerSettings
	{
		ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
		DateParseHandling = DateParseHandling.None
	};

	public static string ToJson<T>(this T inObject)
	{
		return JsonConvert.SerializeObject(inObject, mSettings);
	}

	public static T FromJson<T>(this string inJson)
	{
		if (string.IsNullOrEmpty(inJson))
		{
			return default(T);
		}
		return JsonConvert.DeserializeObject<T>(inJson, mSettings);
	}

	public static string GetNumInUSFormat(this int inNumber)
	{
		return Utilities.GetNumInUSFormat(inNumber);
	}

	public static string GetNumInUSFormat(this long inNumber)
	{
		return Utilities.GetNumInUSFormat(inNumber);
	}

	public static string GetNumInUSFormat(this float inNumber)
	{
		return Utilities.GetNumInUSFormat(inNumber);
	}

	public static string GetNumInUSFormat(this double inNumber)
	{
		return Utilities.GetNumInUSFormat(inNumber);
	}

	public static void ShuffleList<T>(this List<T> inList)
	{
		Utilities.ShuffleList(inList);
	}

	/// <summary>
	/// The object's path in the hierarchy, e.g. "[UI]/Anchor/StatePanels".
	/// </summary>
	public static string GetObjectPath(this GameObject inObject)
	{
		if (inObject == null)
		{
			return string.Empty;
		}
		StringBuilder sb = new StringBuilder(inObject.name);
		Transform parent = inObject.transform.parent;
		while (parent != null)
		{
			sb.Insert(0, parent.name + "/");
			parent = parent.parent;
		}
		return sb.ToString();
	}

	public static string GetObjectPath(this Component inComponent)
	{
		return inComponent == null ? string.Empty : inComponent.gameObject.GetObjectPath();
	}
}
