using System;
using UnityEngine;

/// <summary>
/// Registry of the one live instance of T, and the base of scene managers that register themselves
/// (RegisterSingleton(this) in Awake). Any MonoBehaviour type can be looked up here, so GuiSingleton
/// panels share the same registry. When none is registered, Instance registers an active object of
/// type T found in the scene; HasInstance only reports a registered one and never searches.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T mInstance;
	private static Action<T> mOnRegistered;

	public static T Instance
	{
		get
		{
			if (mInstance != null)
			{
				return mInstance;
			}

			T found = FindObjectOfType<T>();
			if (found != null)
			{
				RegisterSingleton(found);
			}
			return found;
		}
	}

	public static bool HasInstance()
	{
		return mInstance != null;
	}

	/// <summary>
	/// The latest registration wins. Callbacks waiting for an instance run once, right after it is set.
	/// </summary>
	public static void RegisterSingleton(T inInstance)
	{
		if (inInstance == null)
		{
			return;
		}

		mInstance = inInstance;

		if (mOnRegistered != null)
		{
			Action<T> callbacks = mOnRegistered;
			mOnRegistered = null;
			callbacks(inInstance);
		}
	}

	internal static bool IsRegistered(T inInstance)
	{
		return mInstance != null && ReferenceEquals(mInstance, inInstance);
	}

	internal static void Unregister(T inInstance)
	{
		if (ReferenceEquals(mInstance, inInstance))
		{
			mInstance = null;
		}
	}

	internal static void WhenRegistered(Action<T> inCallback)
	{
		if (inCallback == null)
		{
			return;
		}

		if (HasInstance())
		{
			inCallback(mInstance);
		}
		else
		{
			mOnRegistered += inCallback;
		}
	}
}
