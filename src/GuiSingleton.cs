using System;
using UnityEngine;

/// <summary>
/// A GuiPanel of which one copy is live at a time. The panel registers in Singleton&lt;T&gt; when it
/// first initialises (GuiPanel.Init runs from Awake, Show and Hide) and leaves it when destroyed.
/// </summary>
public abstract class GuiSingleton<T> : GuiPanel where T : GuiPanel
{
	public static T Instance
	{
		get { return Singleton<T>.Instance; }
	}

	public static bool HasInstance()
	{
		return Singleton<T>.HasInstance();
	}

	/// <summary>
	/// Runs the callback with the instance now, or once a panel of this type registers.
	/// </summary>
	public static void OnInstance(Action<T> inCallback)
	{
		Singleton<T>.WhenRegistered(inCallback);
	}

	public override void Init()
	{
		T self = this as T;
		if (self != null && !Singleton<T>.IsRegistered(self))
		{
			Singleton<T>.RegisterSingleton(self);
		}
		base.Init();
	}

	/// <summary>
	/// Drops the registration if this panel holds it.
	/// </summary>
	public void Clear()
	{
		Singleton<T>.Unregister(this as T);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		Clear();
	}
}
