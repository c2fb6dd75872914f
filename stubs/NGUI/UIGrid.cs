// Stand-in for NGUI: UIGrid lays its active children out in cells of cellWidth x cellHeight, maxPerLine per line.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
	public delegate void OnReposition();

	public enum Arrangement
	{
		Horizontal,
		Vertical,
	}

	public enum Sorting
	{
		None,
		Alphabetic,
		Horizontal,
		Vertical,
	}

	public Arrangement arrangement = Arrangement.Horizontal;
	public Sorting sorting = Sorting.None;
	public int maxPerLine = 0;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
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
		if (sorting == Sorting.Alphabetic)
			result.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
		else if (sorting == Sorting.Horizontal)
			result.Sort((a, b) => a.localPosition.x.CompareTo(b.localPosition.x));
		else if (sorting == Sorting.Vertical)
			result.Sort((a, b) => b.localPosition.y.CompareTo(a.localPosition.y));
		return result;
	}

	public void AddChild(Transform trans)
	{
		if (trans == null)
			return;
		trans.parent = transform;
		Reposition();
	}

	public virtual void Reposition()
	{
		mReposition = false;
		List<Transform> children = GetChildList();
		int x = 0;
		int y = 0;
		foreach (Transform child in children)
		{
			float z = child.localPosition.z;
			if (arrangement == Arrangement.Horizontal)
				child.localPosition = new Vector3(cellWidth * x, -cellHeight * y, z);
			else
				child.localPosition = new Vector3(cellWidth * y, -cellHeight * x, z);
			if (++x >= maxPerLine && maxPerLine > 0)
			{
				x = 0;
				++y;
			}
		}
		if (onReposition != null)
			onReposition();
	}
}
