// Stand-in for the Unity engine: assets read from the resources folder (text files, prefabs and ScriptableObjects as JSON).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	internal static class Assets
	{
		internal static readonly string[] TextExtensions = { ".txt", ".xml", ".json", ".csv", ".bytes", ".html", ".htm", ".yaml" };
		const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		static string s_Root;
		static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();
		static readonly ConditionalWeakTable<Component, List<KeyValuePair<MemberInfo, object>>> s_Overrides = new ConditionalWeakTable<Component, List<KeyValuePair<MemberInfo, object>>>();

		internal static string Root
		{
			get { return s_Root ?? Path.Combine(AppContext.BaseDirectory, "Resources"); }
			set { s_Root = value; }
		}

		internal static void Clear()
		{
			s_Cache.Clear();
		}

		internal static string Normalize(string path)
		{
			return (path ?? "").Replace('\\', '/').Trim('/');
		}

		static string AssetName(string path)
		{
			string n = Normalize(path);
			int i = n.LastIndexOf('/');
			return i >= 0 ? n.Substring(i + 1) : n;
		}

		internal static bool IsArt(Type type)
		{
			return type != typeof(Object) && !typeof(TextAsset).IsAssignableFrom(type) && !typeof(ScriptableObject).IsAssignableFrom(type)
				&& !typeof(AssetBundle).IsAssignableFrom(type);
		}

		// Loads `<dir>/<path>` as `type`; null when missing and not art.
		internal static Object Load(string dir, string path, Type type, bool blankWhenMissing)
		{
			if (type == null)
				type = typeof(Object);
			path = Normalize(path);
			string basePath = Path.Combine(dir, path);
			Object found = null;
			if (!typeof(TextAsset).IsAssignableFrom(type) || type == typeof(Object))
				found = Convert(LoadAssetFile(basePath + ".asset.json", AssetName(path)), type);
			if (found == null && type.IsAssignableFrom(typeof(TextAsset)))
				foreach (string ext in TextExtensions)
					if (File.Exists(basePath + ext))
					{
						found = LoadText(basePath + ext, AssetName(path));
						break;
					}
			if (found == null && blankWhenMissing && IsArt(type))
				found = Blank(basePath, AssetName(path), type);
			return found;
		}

		static Object Convert(Object asset, Type type)
		{
			if (asset == null)
				return null;
			if (type.IsInstanceOfType(asset))
				return asset;
			GameObject go = asset as GameObject;
			if (go != null && typeof(Component).IsAssignableFrom(type))
				return go.GetComponent(type);
			return null;
		}

		static Object LoadText(string file, string name)
		{
			Object cached;
			if (s_Cache.TryGetValue(file, out cached) && cached)
				return cached;
			TextAsset t = new TextAsset(File.ReadAllBytes(file));
			t.name = name;
			s_Cache[file] = t;
			return t;
		}

		internal static Object Blank(string key, string name, Type type)
		{
			string cacheKey = key + "|" + type.FullName;
			Object cached;
			if (s_Cache.TryGetValue(cacheKey, out cached) && cached)
				return cached;
			Object blank;
			if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
			{
				if (type.IsAbstract)
					return null;
				World.BeginTemplate();
				try
				{
					GameObject go = new GameObject(name);
					blank = type == typeof(GameObject) ? (Object)go : go.AddComponent(type);
				}
				finally
				{
					World.EndTemplate();
				}
			}
			else
			{
				blank = CreateBlank(type, name);
				if (blank == null)
					return null;
			}
			s_Cache[cacheKey] = blank;
			return blank;
		}

		internal static Object CreateBlank(Type type, string name)
		{
			if (type.IsAbstract)
				return null;
			Object o;
			if (typeof(ScriptableObject).IsAssignableFrom(type))
				o = ScriptableObject.CreateInstance(type);
			else
			{
				try
				{
					o = (Object)Activator.CreateInstance(type, true);
				}
				catch (MissingMethodException)
				{
					o = (Object)RuntimeHelpers.GetUninitializedObject(type);
				}
			}
			o.name = name;
			return o;
		}

		// Asset files

		internal static Object LoadAssetFile(string file, string name)
		{
			Object cached;
			if (s_Cache.TryGetValue(file, out cached) && cached)
				return cached;
			if (!File.Exists(file))
				return null;
			JObject json;
			try
			{
				json = JObject.Parse(File.ReadAllText(file));
			}
			catch (JsonException e)
			{
				Debug.LogError("Asset " + file + " is not valid JSON: " + e.Message);
				return null;
			}
			Object asset;
			Type soType = json["components"] == null && json["children"] == null ? TypeFinder.Find((string)json["type"]) : null;
			if (soType != null && typeof(ScriptableObject).IsAssignableFrom(soType))
				asset = BuildScriptable(soType, json, name);
			else if (soType != null && typeof(Object).IsAssignableFrom(soType) && soType != typeof(GameObject) && !typeof(Component).IsAssignableFrom(soType))
				asset = BuildArt(soType, json, name);
			else
				asset = BuildPrefab(json, name);
			if (asset != null)
				s_Cache[file] = asset;
			return asset;
		}

		static ScriptableObject BuildScriptable(Type type, JObject json, string name)
		{
			ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
			Serializer.InitDefaults(so);
			so.name = name;
			World.BeginTemplate();
			try
			{
				HashSet<string> set = ApplyFields(so, json["fields"] as JObject, null, null);
				FillPlaceholders(so, set, null, 1);
			}
			finally
			{
				World.EndTemplate();
			}
			Messages.CallAny(so, "Awake");
			Messages.CallAny(so, "OnEnable");
			return so;
		}

		// An art asset (Material, Texture2D, AudioClip...): a blank one of its type with the fields the file gives.
		static Object BuildArt(Type type, JObject json, string name)
		{
			Object art = CreateBlank(type, name);
			if (art != null)
				ApplyFields(art, json["fields"] as JObject, null, null);
			return art;
		}

		static GameObject BuildPrefab(JObject json, string name)
		{
			List<KeyValuePair<Object, JObject>> pending = new List<KeyValuePair<Object, JObject>>();
			GameObject root;
			World.BeginTemplate();
			try
			{
				root = BuildNode(json, null, name, pending);
				foreach (KeyValuePair<Object, JObject> p in pending)
				{
					HashSet<string> set = ApplyFields(p.Key, p.Value, root, p.Key as Component);
					if (p.Key is MonoBehaviour)
						FillPlaceholders(p.Key, set, ((Component)p.Key).gameObject, 1);
				}
			}
			finally
			{
				World.EndTemplate();
			}
			return root;
		}

		static GameObject BuildNode(JObject json, Transform parent, string defaultName, List<KeyValuePair<Object, JObject>> pending)
		{
			GameObject go = new GameObject((string)json["name"] ?? defaultName);
			if (json["tag"] != null)
				go.tag = (string)json["tag"];
			if (json["layer"] != null)
				go.layer = (int)json["layer"];
			if (json["active"] != null)
				go.m_ActiveSelf = (bool)json["active"];
			if (parent != null)
				go.transform.SetParent(parent, false);
			JArray comps = json["components"] as JArray;
			if (comps != null)
				foreach (JToken entry in comps)
				{
					JObject c = entry as JObject;
					string typeName = c != null ? (string)c["type"] : (string)entry;
					Type t = TypeFinder.Find(typeName);
					if (t == null || !typeof(Component).IsAssignableFrom(t))
					{
						Debug.LogError("Asset " + defaultName + ": unknown component type " + typeName);
						continue;
					}
					Component added = t == typeof(Transform) ? go.transform : go.GetComponent(t) != null && Serializer.HasAttribute(t, "DisallowMultipleComponent") ? go.GetComponent(t) : go.AddComponent(t);
					if (added == null)
						continue;
					if (c != null && c["enabled"] != null && added is Behaviour)
						((Behaviour)added).SetEnabledSilently((bool)c["enabled"]);
					if (c != null && c["fields"] is JObject)
						pending.Add(new KeyValuePair<Object, JObject>(added, (JObject)c["fields"]));
				}
			JArray children = json["children"] as JArray;
			if (children != null)
				foreach (JToken child in children)
					if (child is JObject)
						BuildNode((JObject)child, go.transform, "GameObject", pending);
			return go;
		}

		static MemberInfo FindMember(Type type, string name, out Type memberType)
		{
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, Members);
				if (f != null && !f.IsStatic && !f.IsLiteral)
				{
					memberType = f.FieldType;
					return f;
				}
				PropertyInfo p = t.GetProperty(name, Members);
				if (p != null && p.CanWrite && p.GetIndexParameters().Length == 0)
				{
					memberType = p.PropertyType;
					return p;
				}
			}
			memberType = null;
			return null;
		}

		static HashSet<string> ApplyFields(Object target, JObject fields, GameObject root, Component owner)
		{
			HashSet<string> set = new HashSet<string>();
			if (fields == null)
				return set;
			JsonSerializer serializer = JsonSerializer.Create(new JsonSerializerSettings { Converters = { new RefConverter(root) }, ObjectCreationHandling = ObjectCreationHandling.Replace, ContractResolver = s_Resolver });
			foreach (JProperty prop in fields.Properties())
			{
				Type memberType;
				MemberInfo m = FindMember(target.GetType(), prop.Name, out memberType);
				if (m == null)
				{
					Debug.LogWarning("Asset field " + target.GetType().Name + "." + prop.Name + " does not exist");
					continue;
				}
				set.Add(m.Name);
				try
				{
					object value = prop.Value.Type == JTokenType.Null ? null : prop.Value.ToObject(memberType, serializer);
					FieldInfo f = m as FieldInfo;
					if (f != null)
						f.SetValue(target, value);
					else
						((PropertyInfo)m).SetValue(target, value);
					if (owner != null && (f == null || Array.IndexOf(Serializer.SerializedFields(owner.GetType()), f) < 0))
						s_Overrides.GetOrCreateValue(owner).Add(new KeyValuePair<MemberInfo, object>(m, value));
				}
				catch (Exception e)
				{
					Exception inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
					Debug.LogWarning("Asset field " + target.GetType().Name + "." + prop.Name + ": " + inner.Message);
				}
			}
			return set;
		}

		// Serialized references the file leaves unset get blank placeholders, so views don't fail on missing art.
		static void FillPlaceholders(object target, HashSet<string> set, GameObject owner, int depth)
		{
			foreach (FieldInfo f in Serializer.SerializedFields(target.GetType()))
			{
				Type t = f.FieldType;
				if (!typeof(Object).IsAssignableFrom(t) || t.IsAbstract || (set != null && set.Contains(f.Name)) || (Object)f.GetValue(target) != null)
					continue;
				if (typeof(AssetBundle).IsAssignableFrom(t) || t == typeof(Object))
					continue;
				Object blank = null;
				if (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t))
				{
					GameObject go = new GameObject(f.Name);
					if (owner != null)
						go.transform.SetParent(owner.transform, false);
					if (t == typeof(GameObject))
						blank = go;
					else if (t == typeof(Transform))
						blank = go.transform;
					else
					{
						Component c = go.AddComponent(t);
						blank = c;
						if (c is MonoBehaviour && depth < 2)
							FillPlaceholders(c, null, go, depth + 1);
					}
				}
				else
					blank = CreateBlank(t, f.Name);
				f.SetValue(target, blank);
			}
		}

		internal static void ApplyOverrides(Component src, Component dst, Dictionary<Object, Object> map)
		{
			List<KeyValuePair<MemberInfo, object>> list;
			if (!s_Overrides.TryGetValue(src, out list))
				return;
			foreach (KeyValuePair<MemberInfo, object> o in list)
			{
				object value = Serializer.Copy(o.Value, map, 0);
				try
				{
					FieldInfo f = o.Key as FieldInfo;
					if (f != null)
						f.SetValue(dst, value);
					else
						((PropertyInfo)o.Key).SetValue(dst, value);
				}
				catch (Exception e)
				{
					Exception inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
					Debug.LogWarning("Instantiate: setting " + o.Key.Name + " failed: " + inner.Message);
				}
			}
		}

		static readonly SerializableResolver s_Resolver = new SerializableResolver();

		// As the engine does, a serializable class without a parameterless constructor is made without running one.
		sealed class SerializableResolver : Newtonsoft.Json.Serialization.DefaultContractResolver
		{
			protected override Newtonsoft.Json.Serialization.JsonObjectContract CreateObjectContract(Type objectType)
			{
				Newtonsoft.Json.Serialization.JsonObjectContract contract = base.CreateObjectContract(objectType);
				if (contract.DefaultCreator == null && Serializer.IsPlainClass(objectType))
					contract.DefaultCreator = () => RuntimeHelpers.GetUninitializedObject(objectType);
				return contract;
			}
		}

		sealed class RefConverter : JsonConverter
		{
			readonly GameObject m_Root;

			internal RefConverter(GameObject root)
			{
				m_Root = root;
			}

			public override bool CanConvert(Type objectType)
			{
				return typeof(Object).IsAssignableFrom(objectType);
			}

			public override bool CanWrite
			{
				get { return false; }
			}

			public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
			{
				throw new NotSupportedException();
			}

			public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
			{
				if (reader.TokenType == JsonToken.Null)
					return null;
				string path = JToken.Load(reader).ToString();
				return Resolve(path, objectType, m_Root);
			}
		}

		static Object Resolve(string path, Type type, GameObject root)
		{
			if (path.StartsWith("res:"))
				return Load(Root, path.Substring(4), type, true);
			bool sceneType = type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) || type == typeof(Object);
			if (root == null || !sceneType)
				return Load(Root, path, type, true);
			Transform t = path.Length == 0 ? root.transform : root.transform.Find(path);
			if (t == null)
			{
				Debug.LogWarning("Asset " + root.name + ": no child '" + path + "'");
				return null;
			}
			if (type == typeof(GameObject) || type == typeof(Object))
				return t.gameObject;
			return t.gameObject.GetComponent(type);
		}
	}

	public class TextAsset : Object
	{
		readonly byte[] m_Bytes;

		public TextAsset() : this("")
		{
		}

		public TextAsset(string text)
		{
			m_Bytes = System.Text.Encoding.UTF8.GetBytes(text ?? "");
		}

		internal TextAsset(byte[] bytes)
		{
			m_Bytes = bytes;
		}

		public string text
		{
			get
			{
				int skip = m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF ? 3 : 0;
				return System.Text.Encoding.UTF8.GetString(m_Bytes, skip, m_Bytes.Length - skip);
			}
		}

		public byte[] bytes
		{
			get { return (byte[])m_Bytes.Clone(); }
		}

		public override string ToString()
		{
			return text;
		}
	}

	public static class Resources
	{
		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return (T)Load(path, typeof(T));
		}

		/// <summary>
		/// A missing art asset (any type but Object, TextAsset, ScriptableObject or AssetBundle)
		/// yields a cached blank object of that type here, while Unity's Resources.Load returns
		/// null.
		/// </summary>
		public static Object Load(string path, Type systemTypeInstance)
		{
			return Assets.Load(Assets.Root, path, systemTypeInstance, true);
		}

		public static Object[] FindObjectsOfTypeAll(Type type)
		{
			List<Object> list = new List<Object>(World.FindAll(type));
			Array a = Array.CreateInstance(typeof(Object).IsAssignableFrom(type) ? type : typeof(Object), list.Count);
			for (int i = 0; i < list.Count; i++)
				a.SetValue(list[i], i);
			return (Object[])a;
		}

		public static T[] FindObjectsOfTypeAll<T>() where T : Object
		{
			return (T[])FindObjectsOfTypeAll(typeof(T));
		}

		/// <summary>
		/// This returns an operation that is already complete and unloads nothing; Unity unloads
		/// unused assets over later frames.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets()
		{
			AsyncOperation op = new AsyncOperation();
			op.Complete();
			return op;
		}
	}

	internal static class AssetFolder
	{
		internal static List<string> AssetNames(string dir)
		{
			List<string> names = new List<string>();
			if (!Directory.Exists(dir))
				return names;
			foreach (string file in Directory.GetFiles(dir))
			{
				string n = Path.GetFileName(file);
				string bare = null;
				if (n.EndsWith(".asset.json", StringComparison.OrdinalIgnoreCase))
					bare = n.Substring(0, n.Length - ".asset.json".Length);
				else
					foreach (string ext in Assets.TextExtensions)
						if (n.EndsWith(ext, StringComparison.OrdinalIgnoreCase))
							bare = n.Substring(0, n.Length - ext.Length);
				if (bare != null && !names.Contains(bare))
					names.Add(bare);
			}
			names.Sort(StringComparer.Ordinal);
			return names;
		}

		internal static Object[] LoadAll(string dir, Type type, bool typed)
		{
			List<Object> list = new List<Object>();
			foreach (string n in AssetNames(dir))
			{
				Object o = Assets.Load(dir, n, type, false);
				if (o != null)
					list.Add(o);
			}
			Array a = Array.CreateInstance(typed ? type : typeof(Object), list.Count);
			for (int i = 0; i < list.Count; i++)
				a.SetValue(list[i], i);
			return (Object[])a;
		}
	}
}
