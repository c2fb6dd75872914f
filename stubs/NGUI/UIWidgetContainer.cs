// Stand-in for NGUI: UIWidgetContainer, the base of UIGrid and UITable: lays out again on Start, on repositionNow and
// on DelayedReposition (at the next Update, then calls back), over the children that are shown.
using System.Collections.Generic;
using UnityEngine;

public abstract class UIWidgetContainer : MonoBehaviour
{
	public delegate void OnReposition();

	public bool hideInactive = true;
	public OnReposition onReposition;

	protected bool mReposition = false;
	protected int mDelayedFrames = 0;
	protected OnReposition mDelayedCallback;

	public bool repositionNow
	{
		set
		{
			if (value)
			{
				mReposition = true;
				enabled = true;
			}
		}
	}

	protected virtual void Start()
	{
		Reposition();
	}

	protected virtual void Update()
	{
		if (mReposition)
			Reposition();
		if (mDelayedFrames > 0 && --mDelayedFrames == 0)
		{
			OnReposition callback = mDelayedCallback;
			mDelayedCallback = null;
			Reposition();
			if (callback != null)
				callback();
		}
	}

	public void DelayedReposition()
	{
		DelayedReposition(null);
	}

	// Repositions on the next frame's Update, then calls the callback.
	public void DelayedReposition(OnReposition callback)
	{
		mDelayedFrames = 1;
		mDelayedCallback = callback;
		enabled = true;
	}

	public List<Transform> GetChildList()
	{
		Transform t = transform;
		List<Transform> result = new List<Transform>();
		for (int i = 0; i < t.childCount; ++i)
		{
			Transform child = t.GetChild(i);
			if (!hideInactive || child.gameObject.activeSelf)
				result.Add(child);
		}
		Sort(result);
		return result;
	}

	protected abstract void Sort(List<Transform> children);

	public abstract void Reposition();
}
