/*
 * Popup that fills its title and description from localized strings when shown and closes itself
 * _LifeTime seconds later, raising OnCityUnlocked before it hides.
 */
using UnityEngine;
using System;

public class CityUnlockPanel : GuiPanel
{
	public CGWidget _TitleWidget;
	public CGWidget _DescriptionWidget;
	public float _LifeTime = 2f;
	
	private float mLifeTime;
	private bool mIsShown;

    public event Action OnCityUnlocked;

	protected override void OnShown()
	{
		base.OnShown();
		
		if(_TitleWidget != null)
		{
			_TitleWidget.SetText(Localization.Get("unlockCityTitle"));
		}
		
		if(_DescriptionWidget != null)
		{
			// Semicolons in the localized text are shown as commas.
			_DescriptionWidget.SetText(Localization.Get("unlockCityText").Replace(";", ","));
		}
		
		// Start time: shown at 10 s with the default 2 s lifetime, Update closes it at 12 s.
		mLifeTime = Time.time;
		mIsShown = true;
	}

    public void OnClose()
    {
        // Cleared first so Update does not call OnClose again.
        mIsShown = false;
        if (OnCityUnlocked != null)
        {
            OnCityUnlocked();
        }
        Hide();
    }
	
	public override void Update()
	{
		base.Update();
		
		if(mIsShown)
		{
			if(Time.time >= (mLifeTime + _LifeTime))
			{
				OnClose();
			}
		}
	}
}
