using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Extension helpers used across the game: JSON through Newtonsoft, number formatting, list
/// shuffling and object paths for logs. A JSON object or array read into an object-typed value
/// becomes a Dictionary&lt;string, object&gt; or a List&lt;object&gt; (a whole number in it an int when it fits), as the
/// game's JSON reader gives them.
/// </summary>
public static class ExtensionMethods
{
	private static readonly JsonSerializerSettings mSettings = new JsonSerializerSettings
	{
		ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
		DateParseHandling = DateParseHandling.None,
		Converters = { new PlainObjectConverter() }
	};

	private class PlainObjectConverter : JsonConverter
	{
		public override bool CanConvert(System.Type inType)
		{
			return inType == typeof(object);
		}

		public override bool CanWrite
		{
			get { return false; }
		}

		public override object ReadJson(JsonReader inReader, System.Type inType, object inExisting, JsonSerializer inSerializer)
		{
			return ToPlain(JToken.Load(inReader));
		}

		public override void WriteJson(JsonWriter inWriter, object inValue, JsonSerializer inSerializer)
		{
			throw new System.NotSupportedException();
		}

		private static object ToPlain(JToken inToken)
		{
			JObject obj = inToken as JObject;
			if (obj != null)
			{
				Dictionary<string, object> dictionary = new Dictionary<string, object>();
				foreach (JProperty property in obj.Properties())
				{
					dictionary[property.Name] = ToPlain(property.Value);
				}
				return dictionary;
			}
			JArray array = inToken as JArray;
			if (array != null)
			{
				List<object> list = new List<object>();
				foreach (JToken item in array)
				{
					list.Add(ToPlain(item));
				}
				return list;
			}
			object value = ((JValue)inToken).Value;
			// A whole number that fits an int is read as an int, as the game's casts expect.
			if (value is long && (long)value >= int.MinValue && (long)value <= int.MaxValue)
			{
				return (int)(long)value;
			}
			return value;
		}
	}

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
