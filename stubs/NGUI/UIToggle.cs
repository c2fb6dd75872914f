// Stand-in for NGUI: UIToggle holds an on/off value, shows it with its active sprite and raises onChange when it changes.
using System.Collections.Generic;
using UnityEngine;

public class UIToggle : MonoBehaviour
{
	// The toggle whose onChange is running.
	public static UIToggle current;
	// While set, clicks leave every toggle as it is.
	public static bool pBlockEvents = false;

	public UIWidget activeSprite;
	// The value before Start; setting value before then only changes this.
	public bool startsActive = false;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	bool mOn = false;
	bool mStarted = false;

	public bool value
	{
		get { return mStarted ? mOn : startsActive; }
		set { Set(value); }
	}

	public void Set(bool state)
	{
		if (!mStarted)
		{
			startsActive = state;
			ShowState(state);
		}
		else if (state != mOn)
			Change(state);
	}

	// Start takes the starting value and reports it once through onChange.
	void Start()
	{
		if (mStarted)
			return;
		mStarted = true;
		Change(startsActive);
	}

	void OnClick()
	{
		if (enabled && !pBlockEvents)
			Set(!value);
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
