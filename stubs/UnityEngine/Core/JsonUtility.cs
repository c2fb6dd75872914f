// Stand-in for the Unity engine: JsonUtility, handed on to Newtonsoft.Json with the engine's field rules.
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
	/// <summary>
	/// This stub has only ToJson and FromJson, with no FromJsonOverwrite, so engine objects, which
	/// FromJson refuses, cannot be filled from JSON as they can in Unity.
	/// </summary>
	public static class JsonUtility
	{
		sealed class FieldsResolver : DefaultContractResolver
		{
			protected override List<MemberInfo> GetSerializableMembers(Type objectType)
			{
				return new List<MemberInfo>(Serializer.SerializedFields(objectType));
			}

			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				JsonProperty p = base.CreateProperty(member, memberSerialization);
				p.Readable = true;
				p.Writable = true;
				return p;
			}
		}

		static readonly JsonSerializerSettings s_Settings = new JsonSerializerSettings
		{
			ContractResolver = new FieldsResolver(),
			ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
			ObjectCreationHandling = ObjectCreationHandling.Replace
		};

		public static string ToJson(object obj)
		{
			return ToJson(obj, false);
		}

		public static string ToJson(object obj, bool prettyPrint)
		{
			if (obj == null)
				return "";
			return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, s_Settings);
		}

		public static T FromJson<T>(string json)
		{
			return (T)FromJson(json, typeof(T));
		}

		public static object FromJson(string json, Type type)
		{
			if (string.IsNullOrEmpty(json))
				return null;
			if (typeof(Object).IsAssignableFrom(type))
				throw new ArgumentException("FromJson makes no " + type.Name + ": engine objects are only overwritten in place.");
			return JsonConvert.DeserializeObject(json, type, s_Settings);
		}
	}
}
