// Stand-in for NGUI: EventDelegate, a callback held in the lists that buttons, toggles and tweens execute:
// a code callback, or (as a view wires it) a target object and the name of a method of one of its scripts,
// with the method's arguments as parameters: an object, or a field or property of it (of one of its components).
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// An EventDelegate holds either a code callback, which Execute runs first, or a target and a
/// methodName. A named method is looked up on every call: each MonoBehaviour on the target and its
/// base types is searched for a method with that name and as many parameters as are set, and
/// Parameter.GetValue fills each argument. The static Execute walks the list while callbacks may
/// change it, dropping null entries and one-shot delegates that are still in place after running.
/// Add skips a delegate whose callback is already in the list.
/// </summary>
[System.Serializable]
public class EventDelegate
{
	public delegate void Callback();

	public bool oneShot = false;
	public MonoBehaviour target;
	public string methodName;
	public Parameter[] parameters;

	Callback mCallback;

	[System.Serializable]
	public class Parameter
	{
		public Object obj;
		public string field;

		// The argument for a parameter of the given type.
		public object GetValue(System.Type type)
		{
			if (string.IsNullOrEmpty(field))
				return Convert(obj, type);
			foreach (object source in Sources())
			{
				FieldInfo f = source.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (f != null)
					return f.GetValue(source);
				PropertyInfo p = source.GetType().GetProperty(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (p != null)
					return p.GetValue(source, null);
			}
			return null;
		}

		System.Collections.Generic.IEnumerable<object> Sources()
		{
			if (obj == null)
				yield break;
			yield return obj;
			GameObject go = obj as GameObject ?? (obj is Component ? ((Component)obj).gameObject : null);
			if (go != null)
				foreach (Component c in go.GetComponents<Component>())
					yield return c;
		}

		static object Convert(Object value, System.Type type)
		{
			if (value == null || type.IsInstanceOfType(value))
				return value;
			GameObject go = value as GameObject ?? (value is Component ? ((Component)value).gameObject : null);
			if (go != null && typeof(Component).IsAssignableFrom(type))
				return go.GetComponent(type);
			return value;
		}
	}

	public EventDelegate()
	{
	}

	public EventDelegate(Callback call)
	{
		mCallback = call;
	}

	public bool Execute()
	{
		if (mCallback != null)
		{
			mCallback();
			return true;
		}
		if (target == null || string.IsNullOrEmpty(methodName))
			return false;
		foreach (MonoBehaviour script in target.GetComponents<MonoBehaviour>())
		{
			for (System.Type type = script.GetType(); type != null; type = type.BaseType)
			{
				foreach (MethodInfo method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					ParameterInfo[] args = method.GetParameters();
					if (method.Name != methodName || args.Length != (parameters == null ? 0 : parameters.Length))
						continue;
					object[] values = new object[args.Length];
					for (int i = 0; i < args.Length; i++)
						values[i] = parameters[i].GetValue(args[i].ParameterType);
					method.Invoke(script, values);
					return true;
				}
			}
		}
		Debug.LogWarning("EventDelegate: no method " + methodName + " on " + target.name);
		return false;
	}

	public override bool Equals(object obj)
	{
		if (obj == null)
			return mCallback == null;
		Callback call = obj as Callback;
		if (call != null)
			return call.Equals(mCallback);
		EventDelegate other = obj as EventDelegate;
		if (other != null)
			return ReferenceEquals(this, other) || (mCallback != null && mCallback.Equals(other.mCallback));
		return false;
	}

	public override int GetHashCode()
	{
		return mCallback != null ? mCallback.GetHashCode() : 0;
	}

	public static void Execute(List<EventDelegate> list)
	{
		if (list == null)
			return;
		for (int i = 0; i < list.Count;)
		{
			EventDelegate del = list[i];
			if (del == null)
			{
				list.RemoveAt(i);
				continue;
			}
			del.Execute();
			if (i >= list.Count || list[i] != del)
				continue;
			if (del.oneShot)
			{
				list.RemoveAt(i);
				continue;
			}
			++i;
		}
	}

	public static EventDelegate Add(List<EventDelegate> list, Callback callback)
	{
		return Add(list, callback, false);
	}

	public static EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot)
	{
		if (list == null)
			return null;
		foreach (EventDelegate existing in list)
		{
			if (existing != null && existing.Equals(callback))
				return existing;
		}
		EventDelegate del = new EventDelegate(callback);
		del.oneShot = oneShot;
		list.Add(del);
		return del;
	}

	public static void Add(List<EventDelegate> list, EventDelegate ev)
	{
		Add(list, ev, ev != null && ev.oneShot);
	}

	public static void Add(List<EventDelegate> list, EventDelegate ev, bool oneShot)
	{
		if (list == null || ev == null)
			return;
		foreach (EventDelegate existing in list)
		{
			if (existing != null && existing.Equals(ev))
				return;
		}
		ev.oneShot = oneShot;
		list.Add(ev);
	}
}
