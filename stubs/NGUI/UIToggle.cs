// Stand-in for NGUI: UIToggle holds an on/off value, shows it with its active sprite and raises onChange when it changes.
// Toggles of one group (a view's tabs) are radio buttons: turning one on turns the others off.
using System.Collections.Generic;
using UnityEngine;

public class UIToggle : MonoBehaviour
{
	// The toggle whose onChange is running.
	public static UIToggle current;
	// While set, clicks leave every toggle as it is.
	public static bool pBlockEvents = false;
	// The enabled toggles, for their groups.
	static readonly List<UIToggle> list = new List<UIToggle>();

	// 0 is no group; in a group, a toggle that is on is turned off only by another one turning on.
	public int group = 0;
	public bool optionCanBeNone = false;
	public UIWidget activeSprite;
	// The value before Start; setting value before then only changes this.
	public bool startsActive = false;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	bool mOn = false;
	bool mStarted = false;

	public bool value
	{
		get { return mStarted ? mOn : startsActive; }
		set
		{
			if (!mStarted || group == 0 || value || optionCanBeNone)
				Set(value);
		}
	}

	public void Set(bool state)
	{
		if (!mStarted)
		{
			startsActive = state;
			ShowState(state);
		}
		else if (state != mOn)
		{
			if (group != 0 && state)
				foreach (UIToggle other in list.ToArray())
					if (other != null && other != this && other.group == group)
						other.Set(false);
			Change(state);
		}
	}

	void OnEnable()
	{
		list.Add(this);
	}

	void OnDisable()
	{
		list.Remove(this);
	}

	// Start takes the starting value and reports it once through onChange.
	void Start()
	{
		if (mStarted)
			return;
		mStarted = true;
		mOn = !startsActive;
		Set(startsActive);
	}

	void OnClick()
	{
		if (enabled && !pBlockEvents)
			value = !value;
	}

	void Change(bool state)
	{
		mOn = state;
		ShowState(state);
		UIToggle outer = current;
		current = this;
		try
		{
			EventDelegate.Execute(onChange);
		}
		finally
		{
			current = outer;
		}
	}

	void ShowState(bool state)
	{
		if (activeSprite != null)
			activeSprite.alpha = state ? 1f : 0f;
	}
}
