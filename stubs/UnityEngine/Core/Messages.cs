// Stand-in for the Unity engine: calling script messages (Awake, Update, OnClick...) by name, as the engine does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Messages
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Dictionary<(Type, string), MethodInfo[]> s_Cache = new Dictionary<(Type, string), MethodInfo[]>();

		static MethodInfo[] Lookup(Type type, string name)
		{
			(Type, string) key = (type, name);
			MethodInfo[] found;
			if (s_Cache.TryGetValue(key, out found))
				return found;
			List<MethodInfo> list = new List<MethodInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(Flags))
					if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1)
						list.Add(m);
			found = list.ToArray();
			s_Cache[key] = found;
			return found;
		}

		internal static bool Has(object target, string name)
		{
			foreach (MethodInfo m in Lookup(target.GetType(), name))
				if (m.GetParameters().Length == 0)
					return true;
			return false;
		}

		static MethodInfo Pick(object target, string name, object value, out object[] args)
		{
			MethodInfo none = null;
			foreach (MethodInfo m in Lookup(target.GetType(), name))
			{
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Length == 0)
				{
					if (none == null)
						none = m;
					continue;
				}
				Type pt = ps[0].ParameterType;
				if (value == null ? !pt.IsValueType || Nullable.GetUnderlyingType(pt) != null : pt.IsInstanceOfType(value))
				{
					args = new object[] { value };
					return m;
				}
			}
			args = null;
			return none;
		}

		static object Run(MethodInfo m, object target, object[] args)
		{
			try
			{
				return m.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
				return null;
			}
		}

		internal static void Call(MonoBehaviour mb, string name)
		{
			CallAny(mb, name);
		}

		internal static object CallAny(object target, string name)
		{
			object[] args;
			MethodInfo m = Pick(target, name, null, out args);
			if (m == null || args != null)
				return null;
			object result = Run(m, target, null);
			MonoBehaviour mb = target as MonoBehaviour;
			IEnumerator routine = result as IEnumerator;
			if (mb != null && routine != null && !mb.m_Destroyed)
				mb.StartCoroutine(routine);
			return result;
		}

		internal static bool SendTo(GameObject go, string name, object value)
		{
			bool received = false;
			foreach (Component c in go.m_Components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.m_Destroyed)
					continue;
				object[] args;
				MethodInfo m = Pick(mb, name, value, out args);
				if (m == null)
					continue;
				received = true;
				object result = Run(m, mb, args);
				IEnumerator routine = result as IEnumerator;
				if (routine != null && !mb.m_Destroyed)
					mb.StartCoroutine(routine);
			}
			return received;
		}

		internal static IEnumerator InvokeForEnumerator(MonoBehaviour mb, string name, object value)
		{
			object[] args;
			MethodInfo m = Pick(mb, name, value, out args);
			if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
				return null;
			return Run(m, mb, args) as IEnumerator;
		}

		internal static bool Invoke(MonoBehaviour mb, string name)
		{
			object[] args;
			MethodInfo m = Pick(mb, name, null, out args);
			if (m == null || args != null)
				return false;
			Run(m, mb, null);
			return true;
		}
	}
}
