// Stand-in for JsonFx (JsonFx.Json and Pathfinding.Serialization.JsonFx): reading and writing handed on to Newtonsoft.Json.
using System;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace JsonFx.Json
{
	/// <summary>
	/// Both JsonFx namespaces hand their reading and writing to JsonFxConvert. It uses one shared
	/// set of Newtonsoft settings: members marked JsonIgnoreAttribute are dropped, reference loops
	/// are skipped and enums are written as names. Null or empty input deserializes to default(T).
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public sealed class JsonIgnoreAttribute : Attribute
	{
	}

	public static class JsonReader
	{
		public static T Deserialize<T>(string value)
		{
			return JsonFxConvert.Deserialize<T>(value);
		}
	}

	public static class JsonWriter
	{
		public static string Serialize(object value)
		{
			return JsonFxConvert.Serialize(value);
		}
	}

	// JsonFx writes enums by name, skips [JsonIgnore] members and fills public fields and properties.
	internal static class JsonFxConvert
	{
		private class Resolver : DefaultContractResolver
		{
			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				JsonProperty property = base.CreateProperty(member, memberSerialization);
				if (member.IsDefined(typeof(JsonIgnoreAttribute), true))
				{
					property.Ignored = true;
				}
				return property;
			}
		}

		private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
		{
			ContractResolver = new Resolver(),
			ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
			Converters = { new StringEnumConverter() }
		};

		public static T Deserialize<T>(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return default(T);
			}
			return JsonConvert.DeserializeObject<T>(value, Settings);
		}

		public static string Serialize(object value)
		{
			return JsonConvert.SerializeObject(value, Settings);
		}
	}
}

namespace Pathfinding.Serialization.JsonFx
{
	public static class JsonReader
	{
		public static T Deserialize<T>(string value)
		{
			return global::JsonFx.Json.JsonReader.Deserialize<T>(value);
		}
	}

	public static class JsonWriter
	{
		public static string Serialize(object value)
		{
			return global::JsonFx.Json.JsonWriter.Serialize(value);
		}
	}
}
