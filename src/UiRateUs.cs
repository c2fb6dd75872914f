using System;
using System.Globalization;
using UnityEngine;
using SelneRa;

/// <summary>
/// The rate-us popup. Showing it records the day, level and match count that UserNotifyRateUs
/// checks, so it is not offered again too soon. Rating records the rated version, opens the store
/// page and gives the rate-us reward bag; closing just hides it.
/// </summary>
public class UiRateUs : GuiPanel
{
	private const string RatedKey = "USER_RATING_DONE";
	private const string LevelKey = "RateUsLevelKey";
	private const string ShownTimeKey = "RateUsShownAt";
	private const string TotalMatchesKey = "TotalMatchesTracker";

	public UIButton _RateButton;
	public UIButton _CloseButton;

	public event Action OnClose;
	public event Action OnRateUs;

	protected override void Awake()
	{
		if (_RateButton != null)
		{
			EventDelegate.Add(_RateButton.onClick, OnClickRate);
		}
		if (_CloseButton != null)
		{
			EventDelegate.Add(_CloseButton.onClick, OnClickClose);
		}
		base.Awake();
	}

	protected override void OnShown()
	{
		base.OnShown();
		// Stored as the start of the next day, so the popup is not offered again the same day.
		PlayerPrefs.SetString(ShownTimeKey, ServerTime.pCurrentTime.Date.AddDays(1).ToString(CultureInfo.InvariantCulture));
		if (StageManager.CurrentStageMatchInfo != null)
		{
			PlayerPrefs.SetInt(LevelKey, StageManager.CurrentStageMatchInfo.Length);
		}
		// Matches played so far are used up; the next offer counts from here.
		PlayerPrefs.SetInt(TotalMatchesKey, UserData.pInstance.GetPlayersTotalMatches());
		PlayerPrefs.Save();
	}

	public void OnClickRate()
	{
		PlayerPrefs.SetString(RatedKey, ProductSettings.GetProductVersion());
		PlayerPrefs.Save();

		if (ProductConfig.pInstance != null && ProductConfig.pInstance.PlatformVersions != null)
		{
			VersionUpdateInfo versionInfo = Array.Find<VersionUpdateInfo>(ProductConfig.pInstance.PlatformVersions,
				e => e.PlatformName == PlatformUtilities.GetCurrentPlatform());
			if (versionInfo != null && !string.IsNullOrEmpty(versionInfo.UpdateURL))
			{
				Application.OpenURL(versionInfo.UpdateURL);
			}
		}

		Hide(true);
		RewardPopupPanel.pRateUsReward = true;
		RewardPopupPanel.Show();

		if (OnRateUs != null)
		{
			OnRateUs();
		}
	}

	public void OnClickClose()
	{
		Hide(true);
		if (OnClose != null)
		{
			OnClose();
		}
	}
}
