/*
 * A popup that offers the free-kick and spinner mini games. ShowMiniGamesPopUp reuses the
 * singleton, or else loads its asset bundle and instantiates it under the GUI root.
 * FreeKickManager's activation event sets the cooldown flag, which chooses between a free play and
 * a paid retry. A free play may first run a reward video, and a paid retry is charged in hard
 * currency after a half-second loading transition. The spinner button hands off to
 * UISpinController, and Update refreshes the spinner cooldown every frame.
 */
using UnityEngine;
using UnityEngine.Events;
using System;
using SelneRa;
using SelneRa.SoccerHeroes.UI.Bag;
using SelneRa.SoccerHeroes.Gameplay.MedalSystem;
using SelneRa.Spinner.XML;

public class MiniGamePopup : GuiSingleton<MiniGamePopup>
{
	public CGWidget _FreeKickCostWidget, _FreekickTimer, _SpinnerPlayBtn, _SpinnerTimer;
	public GameObject _VideoIcon;
	public CGWidget _FreeKickDescriptionWidget;
	public UILabel _FreekickPlay;
	public CGWidget _SpinnerDescriptionWidget;

	private bool mFreekickOnCooldown;
	/// <summary>
	/// Id of the spin rule whose cooldown the spinner timer shows.
	/// </summary>
	private string mSpinID = "Free";

	public void Start()
	{
		HandleOnActivateMiniGame(false);

		FreeKickManager.Instance.onMiniGameTimerUpdate += HandleOnMiniGameTimerUpdate;
		FreeKickManager.Instance.OnActivateMiniGame += HandleOnActivateMiniGame;

		if(_FreeKickCostWidget != null)
		{
			_FreeKickCostWidget.SetText(FreeKickManager.Instance.GetRetryCost().ToString());
		}
	}

	public static void ShowMiniGamesPopUp()
	{
		if(HasInstance())
		{
			Instance.Show();
		}
		else
		{
			ResourceManager.Load("minigamespopup.unity3d/Panel-MiniGamesPopup", OnMiniGamesLoaded, ResourceManager.ResourceType.Object);
		}
	}

	void HandleOnActivateMiniGame(bool inStatus)
	{
		// A true status means the free kick is on cooldown, so the retry cost and timer appear and
		// the plain play label is hidden.
		mFreekickOnCooldown	= inStatus;

		if(_FreeKickCostWidget != null)
		{
			_FreeKickCostWidget.gameObject.SetActive(inStatus);
		}

		_FreekickPlay.gameObject.SetActive(!mFreekickOnCooldown);
		// The video icon needs a non-paying user, a finished aim tutorial and no cooldown.
		// HandleOnFreeKickPlayClicked uses the same test to decide whether to show an ad.
		bool videoIconVisible = !UserData.IsPayingUser() && Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialFKAimCard") && !mFreekickOnCooldown;
		_VideoIcon.SetActive(videoIconVisible);

		if(!videoIconVisible)
		{
			// Without the icon, the play label is centered horizontally.
			_FreekickPlay.transform.localPosition = new Vector3(0, _FreekickPlay.transform.localPosition.y, _FreekickPlay.transform.localPosition.z);
		}

		if(_FreekickTimer != null)
		{
			_FreekickTimer.gameObject.SetActive(inStatus);
		}

		if(_FreeKickDescriptionWidget != null)
		{
			_FreeKickDescriptionWidget.SetText(Localization.Get("freeKick_desc_challenge"));
		}

	}

	void HandleOnMiniGameTimerUpdate(double inTimer)
	{
		if(_FreekickTimer != null)
		{
			TimeSpan intervalCoolDown = TimeSpan.FromSeconds(inTimer);
			// TotalHours keeps whole days in the hour count, so 93784 seconds shows as 26h 03m
			// 04s.
			_FreekickTimer.SetText(string.Format("{0:00}h {1:00}m {2:00}s", Mathf.Floor((float)intervalCoolDown.TotalHours), intervalCoolDown.Minutes, intervalCoolDown.Seconds));
		}
	}

	public void HandleOnCloseClicked()
	{
		Hide();
	}

	public void HandleOnFreeKickPlayClicked()
	{
		if(!UserData.IsPayingUser() && Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialFKAimCard") && !mFreekickOnCooldown
			&& !Application.isEditor)
		{
			RenbevikAdManager.ShowRewardAds(VideoRewardTypes.FreeKick, StartFreeKick, "MiniGamePopup");
		}
		else
		{
			// In the editor, and for users who are not offered the video, the flow goes straight
			// to the finished-ad path.
			StartFreeKick(null, AdState.AdCloseFinish);
		}
	}

	void StartFreeKick (object inSender, AdState inState)
	{
		if(inState == AdState.AdCloseFinish)
		{
			FriendManager.pCanShowNotification = false;
			FreeKickManager.pIsMiniGame = true;
			GuiManager.ShowTransitionPanel("loading", UiTransitionPanel.TextPriority.Overridable);
			// Invoke finds ShowTransition by name, so renaming that method stops the free kick
			// from starting.
			Invoke("ShowTransition", 0.5f);
		}
		else if(inState == AdState.AdFailedToLoad)
		{
			CGDebug.LogError("Ad failed to load in MiniGamesPopup For FreeKick", CGDebug.Mask.Ads, CGDebug.Priority.High);
		}
	}

	private void ShowTransition()
	{
		// Thanks to short-circuiting, currency is subtracted only when on cooldown. A failed
		// charge hides the transition and opens the mini store.
		if(!mFreekickOnCooldown || UserData.pInstance.SubtractCurrency(CurrencyType.HardCurrency, FreeKickManager.Instance.GetRetryCost()))
		{
			if(mFreekickOnCooldown)
			{
				CGAnalyticEventsData.pInstance.RecordCurrencySpentEvent(CurrencyType.HardCurrency, 
					FreeKickManager.Instance.GetRetryCost(), "MiniGamePopPanel");
			}

			// The play counts as free only when not on cooldown, which matches whether the retry
			// cost was charged.
			FreeKickManager.Instance.pPlayingForFree = !mFreekickOnCooldown;
			FreeKickManager.Instance.InitializeFreeKick(true);
			FreeKickManager.Instance.VideoAdStateHandler(null, AdState.AdCloseFinish);
			GuiSingleton<UiMainMenu>.Instance.Hide();
			GuiSingleton<UiTopBar>.Instance.Hide();
			if(GuiSingleton<UiBottomBar>.Instance != null)
			{
				GuiSingleton<UiBottomBar>.Instance.Hide();
			}

			Hide();
		}
		else
		{
			GuiManager.HideTransitionPanel();
			UiMiniStore.ShowUi();
		}
	}

	public void HandleOnSpinPlayClicked()
	{
		if(!SpinManager.pIsReady)
		{
			CGDebug.LogError("SpinManager not ready, xml must have failed to load");
			return;
		}

		if(SelneRa.UI.UISpinController.pInstance != null)
		{
			SelneRa.UI.UISpinController.pInstance.OnShowClick();
		}

		Hide();
	}

	public override void Update()
	{
		base.Update();

		if(_SpinnerTimer != null)
		{
			if( SpinManager.pIsReady )
			{
				// This runs every frame, and the cooldown is looked up separately for each of the
				// three parts.
				_SpinnerTimer.SetText(string.Format("{0:00}h {1:00}m {2:00}s", Mathf.Floor((float)GetCoolDown(mSpinID).TotalHours), GetCoolDown( mSpinID ).Minutes, GetCoolDown( mSpinID ).Seconds));
			}
		}
	}

	TimeSpan GetCoolDown(string id)
	{
		XMLSpinRuleSet.Spin spinSet = SpinManager.GetSpinWithID(id);
		return SpinManager.GetCoolDownLeft(spinSet);
	}

	protected override void OnShown()
	{
		base.OnShown();

		// The timer shows only when spin data is ready and the Seconds part of the cooldown is
		// above zero.
		_SpinnerTimer.gameObject.SetActive(SpinManager.pIsReady && GetCoolDown(mSpinID).Seconds > 0);
		_SpinnerDescriptionWidget.SetText(Localization.Get("spinner_desc_challenge"));

		if(!SpinManager.pIsReady)
		{
			CGDebug.LogError("SpinManager not ready, xml must have failed to load");
			return;
		}
	}

	#region ASSET_LOADING

	static void OnMiniGamesLoaded(ResourceEvent inEvent, string inPath, object inObj, object inData)
	{
		if (inEvent == ResourceEvent.COMPLETE)
		{
			// The new instance is parented under the GUI root and shown at once.
			MiniGamePopup popup = Utilities.Instantiate<MiniGamePopup>(inObj, "Panel-MiniGamesPopup", Singleton<GuiManager>.Instance._Root.transform);
			popup.Show();
		}
		else if (inEvent == ResourceEvent.ERROR)
		{
			CGDebug.LogError("Failed to load Panel-MiniGamesPopup for bundle " + inPath);
			UiLoadingCursor.Show(false);
		}
	}
	
	#endregion
}
