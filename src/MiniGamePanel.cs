/*
 * Shows the free-kick mini game's entry panel. Start subscribes to FreeKickManager's timer and
 * activation events, and OnEnable fills in the description and the maximum cash reward. The play
 * and close buttons raise OnClickPlay and OnClickClosed for the owner to handle.
 */
using UnityEngine;
using System;
using SelneRa;
using SelneRa.SoccerHeroes.UI.Bag;
using SelneRa.SoccerHeroes.Gameplay.MedalSystem;

public class MiniGamePanel : GuiPanel
{
	public CGWidget _FreeKickCostWidget, _FreekickTimer, _SpinnerPlayBtn, _SpinnerDetailWidget, _DescriptionWidget, _CashRewardWidget;

	public event Action OnClickClosed;
	public event Action OnClickPlay;

	public void Start()
	{
		// Cost and timer start hidden until FreeKickManager reports activation.
		HandleOnActivateMiniGame(false);

		FreeKickManager.Instance.onMiniGameTimerUpdate += HandleOnMiniGameTimerUpdate;
		FreeKickManager.Instance.OnActivateMiniGame += HandleOnActivateMiniGame;

		if(_FreeKickCostWidget != null)
		{
			_FreeKickCostWidget.SetText(FreeKickManager.Instance.GetRetryCost().ToString());
		}
	}

	void OnEnable()
	{
		int cashReward = 0;
		// The reward falls back to 0 when the manager has not been created yet.
		if(FreeKickManager.Instance != null)
		{
			cashReward = FreeKickManager.Instance.GetMaximumReward();
		}

		if(_DescriptionWidget != null)
		{
			_DescriptionWidget.SetText(Localization.Get("freeKick_desc_challenge"));
		}

		if(_CashRewardWidget != null)
		{
			_CashRewardWidget.SetText(Utilities.GetNumInUSFormat(cashReward));
		}
	}

	/// <summary>
	/// The cost and timer widgets share one visibility flag, which comes from the manager's
	/// activation event.
	/// </summary>
	void HandleOnActivateMiniGame(bool inStatus)
	{
		if(_FreeKickCostWidget != null)
		{
			_FreeKickCostWidget.gameObject.SetActive(inStatus);
		}

		if(_FreekickTimer != null)
		{
			_FreekickTimer.gameObject.SetActive(inStatus);
		}
	}

	public void HandleOnFreeKickPlayClicked()
	{
		if(OnClickPlay != null)
		{
			OnClickPlay();
		}
	}

	public void HandleOnCloseClicked()
	{
		if(OnClickClosed != null)
		{
			OnClickClosed();
		}
	}

	void HandleOnMiniGameTimerUpdate(double inTimer)
	{
		if(_FreekickTimer != null)
		{
			// Formats the seconds as hh:mm:ss, so 3725 seconds shows as 01:02:05.
			TimeSpan intervalCoolDown = TimeSpan.FromSeconds(inTimer);
			_FreekickTimer.SetText(Localization.Get("next_freekick_ready") + " " + string.Format("{0:00}:{1:00}:{2:00}", intervalCoolDown.Hours, intervalCoolDown.Minutes, intervalCoolDown.Seconds));
		}
	}
}
