// Stand-in for the Unity engine: which fields the engine serializes, their default values and copying them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Serializer
	{
		const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Dictionary<Type, FieldInfo[]> s_Serialized = new Dictionary<Type, FieldInfo[]>();
		static readonly Dictionary<Type, FieldInfo[]> s_All = new Dictionary<Type, FieldInfo[]>();

		/// <summary>
		/// Attributes are matched by short type name, so one called SerializeField from any
		/// namespace counts, while Unity takes only UnityEngine.SerializeField.
		/// </summary>
		internal static bool HasAttribute(MemberInfo m, string name)
		{
			foreach (object a in m.GetCustomAttributes(true))
			{
				string n = a.GetType().Name;
				if (n == name || n == name + "Attribute")
					return true;
			}
			return false;
		}

		static Type StopType(Type t)
		{
			if (typeof(MonoBehaviour).IsAssignableFrom(t))
				return typeof(MonoBehaviour);
			if (typeof(ScriptableObject).IsAssignableFrom(t))
				return typeof(ScriptableObject);
			if (typeof(Component).IsAssignableFrom(t))
				return typeof(Component);
			return typeof(object);
		}

		/// <summary>
		/// Every value type counts as serializable here, while Unity serializes a custom struct
		/// only when it has [Serializable].
		/// </summary>
		internal static bool IsSerializableType(Type t)
		{
			if (t.IsPointer || typeof(Delegate).IsAssignableFrom(t))
				return false;
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType)
				return true;
			if (typeof(Object).IsAssignableFrom(t))
				return true;
			if (t.IsArray)
				return t.GetArrayRank() == 1 && IsElementType(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
				return IsElementType(t.GetGenericArguments()[0]);
			return IsPlainClass(t);
		}

		static bool IsElementType(Type t)
		{
			return !t.IsArray && !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) && IsSerializableType(t);
		}

		internal static bool IsPlainClass(Type t)
		{
			if (!t.IsClass || t.IsAbstract || typeof(Object).IsAssignableFrom(t) || t == typeof(string))
				return false;
			if (t.Namespace != null && t.Namespace.StartsWith("System"))
				return false;
			if (typeof(IDictionary).IsAssignableFrom(t))
				return false;
			return t.IsDefined(typeof(SerializableAttribute), false);
		}

		// Serialized fields: public or [SerializeField], not static, readonly, const or [NonSerialized].
		internal static FieldInfo[] SerializedFields(Type type)
		{
			FieldInfo[] result;
			if (s_Serialized.TryGetValue(type, out result))
				return result;
			List<FieldInfo> list = new List<FieldInfo>();
			Type stop = StopType(type);
			for (Type t = type; t != null && t != stop && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(Declared))
				{
					if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false))
						continue;
					if (!f.IsPublic && !HasAttribute(f, "SerializeField"))
						continue;
					if (!IsSerializableType(f.FieldType))
						continue;
					list.Add(f);
				}
			result = list.ToArray();
			s_Serialized[type] = result;
			return result;
		}

		internal static FieldInfo[] AllFields(Type type, Type stop)
		{
			FieldInfo[] result;
			if (s_All.TryGetValue(type, out result))
				return result;
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type t = type; t != null && t != stop && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(Declared))
					if (!f.IsLiteral)
						list.Add(f);
			result = list.ToArray();
			s_All[type] = result;
			return result;
		}

		static bool IsScript(object o)
		{
			return o is MonoBehaviour || o is ScriptableObject || !(o is Object);
		}

		// Serialized strings, arrays, lists and plain classes are never null in the engine.
		internal static void InitDefaults(object o)
		{
			InitDefaults(o, 0);
		}

		static void InitDefaults(object o, int depth)
		{
			if (o == null || depth > 7 || !IsScript(o))
				return;
			foreach (FieldInfo f in SerializedFields(o.GetType()))
			{
				if (f.GetValue(o) != null)
					continue;
				object v = DefaultFor(f.FieldType, depth);
				if (v != null)
					f.SetValue(o, v);
			}
		}

		internal static object DefaultFor(Type t, int depth)
		{
			if (t == typeof(string))
				return "";
			if (t.IsArray)
				return Array.CreateInstance(t.GetElementType(), 0);
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
				return Activator.CreateInstance(t);
			if (IsPlainClass(t) && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
			{
				object v = Activator.CreateInstance(t, true);
				InitDefaults(v, depth + 1);
				return v;
			}
			return null;
		}

		// Copies what the engine copies on Instantiate: serialized fields of scripts, every field of engine components.
		internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
		{
			Type type = src.GetType();
			if (IsScript(src))
			{
				foreach (FieldInfo f in SerializedFields(type))
					f.SetValue(dst, Copy(f.GetValue(src), map, 0));
			}
			else
			{
				foreach (FieldInfo f in AllFields(type, StopType(type)))
					if (!f.IsStatic)
						f.SetValue(dst, CopyShallow(f.GetValue(src), map));
			}
		}

		internal static object Remap(object v, Dictionary<Object, Object> map)
		{
			Object o = v as Object;
			Object mapped;
			if (o != null && map != null && map.TryGetValue(o, out mapped))
				return mapped;
			return v;
		}

		internal static object Copy(object v, Dictionary<Object, Object> map, int depth)
		{
			if (v == null || v is string || v.GetType().IsValueType)
				return v;
			if (v is Object)
				return Remap(v, map);
			Type t = v.GetType();
			if (t.IsArray && t.GetArrayRank() == 1)
			{
				Array a = (Array)v;
				Array r = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++)
					r.SetValue(Copy(a.GetValue(i), map, depth + 1), i);
				return r;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList l = (IList)v;
				IList r = (IList)Activator.CreateInstance(t);
				foreach (object e in l)
					r.Add(Copy(e, map, depth + 1));
				return r;
			}
			if (IsPlainClass(t) && depth < 10)
			{
				object r;
				try
				{
					r = Activator.CreateInstance(t, true);
				}
				catch (Exception)
				{
					return v;
				}
				foreach (FieldInfo f in SerializedFields(t))
					f.SetValue(r, Copy(f.GetValue(v), map, depth + 1));
				return r;
			}
			return v;
		}

		static object CopyShallow(object v, Dictionary<Object, Object> map)
		{
			if (v == null)
				return null;
			if (v is Object)
				return Remap(v, map);
			Type t = v.GetType();
			if (t.IsArray && t.GetArrayRank() == 1 && typeof(Object).IsAssignableFrom(t.GetElementType()))
			{
				Array a = (Array)v;
				Array r = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++)
					r.SetValue(Remap(a.GetValue(i), map), i);
				return r;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && typeof(Object).IsAssignableFrom(t.GetGenericArguments()[0]))
			{
				IList r = (IList)Activator.CreateInstance(t);
				foreach (object e in (IList)v)
					r.Add(Remap(e, map));
				return r;
			}
			return v;
		}
	}

	internal static class TypeFinder
	{
		static readonly Dictionary<string, Type> s_Cache = new Dictionary<string, Type>();

		internal static Type Find(string name)
		{
			if (string.IsNullOrEmpty(name))
				return null;
			Type found;
			lock (s_Cache)
				if (s_Cache.TryGetValue(name, out found))
					return found;
			found = Search(name);
			if (found == null)
			{
				LoadReferences();
				found = Search(name);
			}
			if (found != null)
				lock (s_Cache)
					s_Cache[name] = found;
			return found;
		}

		static void LoadReferences()
		{
			foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
				foreach (AssemblyName n in asm.GetReferencedAssemblies())
					try
					{
						Assembly.Load(n);
					}
					catch (Exception)
					{
					}
		}

		static Type Search(string name)
		{
			Type found = null;
			foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type t = asm.GetType(name, false);
				if (t != null)
					return t;
			}
			foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (asm.IsDynamic)
					continue;
				Type[] types;
				try
				{
					types = asm.GetTypes();
				}
				catch (ReflectionTypeLoadException e)
				{
					types = e.Types;
				}
				foreach (Type t in types)
					if (t != null && t.Name == name && (found == null || (found.Assembly == typeof(TypeFinder).Assembly && t.Assembly != found.Assembly)))
						found = t;
			}
			return found;
		}
	}
}
