using System;
using System.Collections;
using UnityEngine;
using SelneRa;
using DailyRewards;

/// <summary>
/// The main menu screen, in the scene. MainMenuLogic shows it when the "MainMenu" state is entered;
/// mode screens hide it with HideMainMenu. Its buttons open the modes, the daily rewards, the mini-games, the leaderboards and play with friends.
/// </summary>
public class UiMainMenu : GuiSingleton<UiMainMenu>
{
	public ModeUnlockPopUp _ModeUnlockPopUp;
	public UILabel _DailyRewardText;
	public UILabel _SplOffersCount;
	public UIButton _CareerButton;
	public UIButton _VersusButton;
	public UIButton _TournamentButton;
	public UIButton _DailyRewardsButton;
	public UIButton _MiniGamesButton;
	public UIButton _LeaderboardButton;
	public UIButton _PlayWithFriendsButton;
	public UIButton _GiftsButton;

	/// <summary>
	/// Set when the versus or tournament screen is opened from this menu; the stage selection
	/// shows its mode tooltip while set and clears it once an arena is picked.
	/// </summary>
	[HideInInspector]
	public bool _LastShownVsStageUI = false;
	[HideInInspector]
	public bool _LastShownTournamentUI = false;

	/// <summary>
	/// True once the player has left the main menu for another state in this session; the
	/// start-up notices that wait for it (Facebook connect, free spin, sale promo) may show then.
	/// </summary>
	[HideInInspector]
	public bool _ModeChangedInSession = false;

	/// <summary>
	/// Listeners run each time the menu is shown.
	/// </summary>
	private static event Action mOnMainMenuShown;

	public static void AddListener(Action inListener)
	{
		mOnMainMenuShown += inListener;
	}

	public static void RemoveListener(Action inListener)
	{
		mOnMainMenuShown -= inListener;
	}

	public static void ShowMainMenu()
	{
		if (HasInstance())
		{
			Instance.Show(true);
		}
	}

	public static void HideMainMenu(bool animate = true)
	{
		if (HasInstance())
		{
			Instance.Hide(animate);
		}
	}

	protected override void Awake()
	{
		AddClick(_CareerButton, OnClickCareer);
		AddClick(_VersusButton, OnClickVersus);
		AddClick(_TournamentButton, OnClickTournament);
		AddClick(_DailyRewardsButton, OnClickDailyRewards);
		AddClick(_MiniGamesButton, OnClickMiniGames);
		AddClick(_LeaderboardButton, OnClickLeaderboard);
		AddClick(_PlayWithFriendsButton, OnClickPlayWithFriends);
		AddClick(_GiftsButton, OnClickGifts);
		base.Awake();
	}

	private static void AddClick(UIButton inButton, EventDelegate.Callback inCallback)
	{
		if (inButton != null)
		{
			EventDelegate.Add(inButton.onClick, inCallback);
		}
	}

	protected override void OnShown()
	{
		base.OnShown();
		SetDailyRewardText();
		UpdateSplOffersCount();
		if (mOnMainMenuShown != null)
		{
			mOnMainMenuShown();
		}
	}

	/// <summary>
	/// The daily rewards button names what it offers now: the special offer, free cash or the
	/// daily rewards.
	/// </summary>
	public void SetDailyRewardText()
	{
		if (_DailyRewardText != null && DailyRewardsManager.pInstance != null)
		{
			_DailyRewardText.text = DailyRewardsManager.pInstance.GetRewardBannerText();
		}
	}

	/// <summary>
	/// Counts the special offers (cash and bag) not yet bought.
	/// </summary>
	public void UpdateSplOffersCount()
	{
		int count = 0;
		if (PlayerPrefs.GetInt("SOPurchased", 0) == 0)
		{
			count++;
		}
		if (PlayerPrefs.GetInt("SOBPurchased", 0) == 0)
		{
			count++;
		}
		if (_SplOffersCount != null)
		{
			_SplOffersCount.gameObject.SetActive(count > 0);
			_SplOffersCount.text = count.ToString();
		}
	}

	public void OnClickCareer()
	{
		// The career map opens behind the loading panel when a GuiManager is there to show it.
		if (Singleton<GuiManager>.Instance != null)
		{
			GuiManager.ShowTransitionPanel("loading", UiTransitionPanel.TextPriority.Overridable);
			StartCoroutine(ChangeStateAfter("Career Map", Singleton<GuiManager>.Instance._TransitionDeay));
		}
		else
		{
			DalvarenFSM.pInstance.ChangeState("Career Map");
		}
	}

	public void OnClickVersus()
	{
		if (!ConnectivityMonitor.pIsInternetAvailable)
		{
			GuiManager.ShowNoInternetPopUp(null);
			return;
		}
		_LastShownVsStageUI = true;
		DalvarenFSM.pInstance.ChangeState("OneVsOne");
		UiStageSelection.ShowStageSelection("OneVsOne");
	}

	public void OnClickTournament()
	{
		if (!ConnectivityMonitor.pIsInternetAvailable)
		{
			GuiManager.ShowNoInternetPopUp(null);
			return;
		}
		_LastShownTournamentUI = true;
		// The bots' profiles for the seats they fill in the bracket (KOTournamentLogic loads none).
		MultiplayerBotManager.pInstance.Init();
		DalvarenFSM.pInstance.ChangeState("KOTournament");
		UiTournamentSelection.ShowTournamentSelection();
	}

	/// <summary>
	/// The button opens the rewards panel on its offers; a due daily reward is handed out by the
	/// start-up notice (UserNotifyDailyRewards) instead.
	/// </summary>
	public void OnClickDailyRewards()
	{
		if (DailyRewardsManager.pInstance != null)
		{
			DailyRewardsManager.pInstance.pShowingDailyRewards = false;
			DailyRewardsManager.pInstance.HandleOnClickDailyRewards();
		}
	}

	/// <summary>
	/// The mini-games popup offers the free-kick challenge and the prize spinner.
	/// </summary>
	public void OnClickMiniGames()
	{
		MiniGamePopup.ShowMiniGamesPopUp();
	}

	/// <summary>
	/// The leaderboards hide this menu and the bottom bar while open and show them again on back.
	/// </summary>
	public void OnClickLeaderboard()
	{
		UiLeaderboard.ShowUI();
	}

	/// <summary>
	/// Play with friends: the "ChallengeFriends" state with its panel on the world tab.
	/// </summary>
	public void OnClickPlayWithFriends()
	{
		DalvarenFSM.pInstance.ChangeState("ChallengeFriends");
		UiPlayWithFriends.ShowUI();
	}

	/// <summary>
	/// The gifts panel on the main menu deals in cash (GiftsPanel.CanSendGift).
	/// </summary>
	public void OnClickGifts()
	{
		GiftsPanel.ShowUI("CASH");
	}

	private IEnumerator ChangeStateAfter(string inState, float inDelay)
	{
		yield return new WaitForSeconds(inDelay);
		DalvarenFSM.pInstance.ChangeState(inState);
	}
}
