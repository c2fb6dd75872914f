/*
 * Redraws the lives panel from EnergyManager when it opens and on every frame while it is shown.
 * The refill cost comes from matching the number of missing lives against the refill ranges. A
 * refill takes hard currency and fills lives, or opens the purchase UI. Free lives come from a
 * rewarded video and are granted when the ad reports that it closed finished.
 */
using System;
using UnityEngine;
using SelneRa;

/// <summary>
/// The buy-lives panel: shows the lives count and the time to the next life, refills every missing
/// life for the hard-currency cost energy_data.xml sets for that many (FullRefillValues), or gives
/// the free lives of a watched video (FreeEnergyOnWatchingVideoAd, MaxEnergyPerDayByVideoAds).
/// </summary>
public class LivesRefillPanel : GuiSingleton<LivesRefillPanel>
{
	public UILabel _LivesText;
	public UILabel _RefillTimerTxt;
	public UILabel _RefillCostTxt;
	public UIButton _RefillButton;
	public UIButton _FreeLivesButton;

	public static void HideEnergyPanel()
	{
		// HasInstance is checked first, so closing never creates a panel that was not there.
		if (HasInstance() && Instance.isShown)
		{
			Instance.Hide(false);
		}
	}

	public override void Update()
	{
		base.Update();
		if (isShown)
		{
			Refresh();
		}
	}

	protected override void OnShown()
	{
		base.OnShown();
		Refresh();
	}

	private void Refresh()
	{
		EnergyManager energy = EnergyManager.GetInstance();
		if (energy == null)
		{
			return;
		}
		// A refill is offered only while lives are missing and unlimited energy is off. The timer
		// label is hidden otherwise.
		bool canRefill = !energy.pHasFullEnergy && !energy.pIsUnlimitedEnergyOn;
		if (_LivesText != null)
		{
			_LivesText.text = energy.EnergyCount + "/" + energy.MaxEnergy;
		}
		if (_RefillTimerTxt != null)
		{
			_RefillTimerTxt.enabled = canRefill;
			// Negative time left is clamped to zero, and only the Minutes and Seconds parts are
			// printed. For example, 125 seconds shows "02:05".
			TimeSpan time = TimeSpan.FromSeconds(Math.Max(0.0, energy.pNextRefillTimeLeft));
			_RefillTimerTxt.text = string.Format("{0:00}:{1:00}", time.Minutes, time.Seconds);
		}
		int cost = GetRefillCost(energy);
		if (_RefillCostTxt != null)
		{
			// A cost of -1 leaves the label empty and, at the next check, disables the refill
			// button.
			_RefillCostTxt.text = cost >= 0 ? cost.ToString() : string.Empty;
		}
		if (_RefillButton != null)
		{
			_RefillButton.isEnabled = canRefill && cost >= 0;
		}
		if (_FreeLivesButton != null)
		{
			_FreeLivesButton.isEnabled = energy.CanShowVideoAd() && energy.CanShowFreeEnergyVideo();
		}
	}

	/// <summary>
	/// The cost of the entry whose energy range holds the number of missing lives; -1 when none
	/// does or when nothing is missing.
	/// </summary>
	private static int GetRefillCost(EnergyManager inEnergy)
	{
		// For example, with 3 lives missing and entries 1-2 at 10 and 3-5 at 25, the cost is 25.
		// When ranges overlap, the first matching entry in list order wins.
		int missing = inEnergy.pEnergyEmpty;
		if (missing <= 0 || inEnergy._FullRefillValues == null)
		{
			return -1;
		}
		foreach (FullRefillSetUp refill in inEnergy._FullRefillValues)
		{
			if (refill != null && refill._EnergyRange != null && missing >= refill._EnergyRange._Min && missing <= refill._EnergyRange._Max)
			{
				return refill._Cost;
			}
		}
		return -1;
	}

	public void OnClickRefill()
	{
		EnergyManager energy = EnergyManager.GetInstance();
		if (energy == null)
		{
			return;
		}
		// The state is checked again because it may have changed since the last Refresh.
		if (energy.pHasFullEnergy || energy.pIsUnlimitedEnergyOn)
		{
			ShowEnergyFull();
			return;
		}
		int cost = GetRefillCost(energy);
		if (cost < 0)
		{
			return;
		}
		// When SubtractCurrency reports failure, the lives stay as they are and the hard-currency
		// purchase UI opens instead.
		if (UserData.pInstance.SubtractCurrency(CurrencyType.HardCurrency, cost))
		{
			energy.SetToFullEnergy();
			Refresh();
		}
		else
		{
			Singleton<PurchaseManager>.Instance.ShowPurchaseUI(CurrencyType.HardCurrency);
		}
	}

	public void OnClickFreeLives()
	{
		EnergyManager energy = EnergyManager.GetInstance();
		if (energy == null)
		{
			return;
		}
		// If the ad cannot be shown, the energy-full popup appears. If the daily video limit is
		// reached, the limit message appears. Only otherwise is the video requested.
		if (!energy.CanShowVideoAd())
		{
			ShowEnergyFull();
		}
		else if (!energy.CanShowFreeEnergyVideo())
		{
			// The reward name is the lower-cased localization of the lower-cased enum name Energy,
			// placed into the limit text.
			Singleton<GuiManager>.Instance.popupPanel.ShowPanel(string.Format(Localization.Get("video_limit_reached"), Localization.Get(VideoRewardTypes.Energy.ToString().ToLower()).ToLower()), string.Empty, null);
		}
		else
		{
			RenbevikAdManager.ShowRewardAds(VideoRewardTypes.Energy, OnVideoAdState, "LivesRefillPanel");
		}
	}

	private void OnVideoAdState(object inSender, AdState inState)
	{
		// Any state other than AdCloseFinish is ignored, so lives are granted only once the ad
		// closes finished.
		if (inState == AdState.AdCloseFinish && EnergyManager.GetInstance() != null)
		{
			EnergyManager.GetInstance().RewardVideoAdEnergy();
			Refresh();
		}
	}

	public void OnClickClose()
	{
		Hide(true);
	}

	private static void ShowEnergyFull()
	{
		Singleton<GuiManager>.Instance.popupPanel.ShowPanel(Localization.Get("energy_full_text"), string.Empty, null, string.Empty, null,
			false, false, true, null, false, Localization.Get("energy_full_title"));
	}
}
