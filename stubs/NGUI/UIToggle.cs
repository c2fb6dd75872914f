// Stand-in for NGUI: UIToggle holds an on/off value; toggles sharing a group keep at most one on and raise onChange.
using System.Collections.Generic;
using UnityEngine;

public class UIToggle : MonoBehaviour
{
	public static List<UIToggle> list = new List<UIToggle>();
	public static UIToggle current;
	public static bool pBlockEvents = false;

	public int group = 0;
	public UIWidget activeSprite;
	public bool startsActive = false;
	public bool optionCanBeNone = false;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	bool mIsActive = true;
	bool mStarted = false;

	public bool value
	{
		get { return mStarted ? mIsActive : startsActive; }
		set
		{
			if (!mStarted)
				startsActive = value;
			else if (group == 0 || value || optionCanBeNone)
				Set(value);
		}
	}

	public static UIToggle GetActiveToggle(int group)
	{
		foreach (UIToggle toggle in list)
		{
			if (toggle != null && toggle.group == group && toggle.mIsActive)
				return toggle;
		}
		return null;
	}

	protected virtual void OnEnable()
	{
		if (!list.Contains(this))
			list.Add(this);
	}

	protected virtual void OnDisable()
	{
		list.Remove(this);
	}

	protected virtual void Start()
	{
		if (mStarted)
			return;
		mIsActive = !startsActive;
		mStarted = true;
		Set(startsActive);
	}

	protected virtual void OnClick()
	{
		if (enabled && !pBlockEvents)
			value = !value;
	}

	public void Set(bool state)
	{
		if (!mStarted)
		{
			mIsActive = state;
			startsActive = state;
			if (activeSprite != null)
				activeSprite.alpha = state ? 1f : 0f;
			return;
		}
		if (mIsActive == state)
			return;
		if (group != 0 && state)
		{
			foreach (UIToggle other in list.ToArray())
			{
				if (other != this && other != null && other.group == group)
					other.Set(false);
			}
		}
		mIsActive = state;
		if (activeSprite != null)
			activeSprite.alpha = state ? 1f : 0f;
		if (current == null)
		{
			UIToggle previous = current;
			current = this;
			try
			{
				EventDelegate.Execute(onChange);
			}
			finally
			{
				current = previous;
			}
		}
	}
}
