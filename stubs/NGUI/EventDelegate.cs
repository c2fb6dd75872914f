// Stand-in for NGUI: EventDelegate, a callback held in the lists that buttons, toggles and tweens execute:
// a code callback, or (as a view wires it) a target object and the name of a method of one of its scripts.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[System.Serializable]
public class EventDelegate
{
	public delegate void Callback();

	public bool oneShot = false;
	public MonoBehaviour target;
	public string methodName;

	Callback mCallback;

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
				MethodInfo method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, System.Type.EmptyTypes, null);
				if (method != null)
				{
					method.Invoke(script, null);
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
