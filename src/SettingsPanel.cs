/*
 * Runs the settings screen: ShowSettingsPanel loads it from a bundle and parents it under the GUI
 * root. Start sets up the parts that stay fixed: the language button, the Android-only group, the
 * buddy code, the hidden debug buttons, the version text and the social-link reward badges parsed
 * from config. Each OnShown refreshes the audio checkboxes and the Facebook button through
 * UpdateUI, and isBlockingInput stays true until OnHidden. A social-link button opens a page, and
 * WaitForUser then offers that network's reward once, recorded in UserData, which OnCollectRewards
 * grants. OnDestroy unloads the bundle and saves UserData.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using SelneRa;
using SelneRa.Notifications;
using SelneRa.Facebook;
using SelneRa.SoccerHeroes.Gameplay;

public class SettingsPanel : GuiPanel
{
	public const string BUNDLEPATH = "mainmenu.unity3d/Panel - Settings";

	/// <summary>
	/// UserData keys set to 1 once a network's reward offer has been handled; 0 or a missing key
	/// means the badge can still appear.
	/// </summary>
	public const string FBLikeClickedKey = "FBLiked";
	public const string TwitterFollowedKey = "TwitterFollowed";
	public const string InstagramFollowedKey = "InstagramFollowed";

	public GameObject		facebookButton;

	public GameObject _Offset;
	public NotificationsTogglePanel _NotificationPanel;
	public GameObject _GameAudioPanel;
	public UICheckbox _SoundCheckbox;
	public UICheckbox _MusicCheckbox;
	public UICheckbox _VOCheckBox;

	public GameObject _LanguageButton;
	public GameObject _ResetBtn;
	public GameObject _UnlockBtn;
	public GameObject _SkipTutorials;
	public GameObject _RestartTutorials;

	public CGWidget _VersionNo;
	public UITable _Grid;
	public CGWidget _BuddyCode;

	public CGWidget _SelectedLanguageText;
	public CGWidget _FBLikeRewards;
	public CGWidget _TwitterFollowRewards;
	public CGWidget _InstagramFollowRewards;

	public UILabel	_GameAudioPopupTitle;

	public GameObject _iOSGroup;
	public UICheckbox _VibrateCheckBox;
	
	/// <summary>
	/// Static, so it counts opens across every instance; from the fifth open on, the console is
	/// enabled.
	/// </summary>
	private static int mPanelOpenCount;
	public GameObject[] _AndriodOnlyGroup;

	/// <summary>
	/// Static flag that is true from OnShown until OnHidden.
	/// </summary>
	public static bool isBlockingInput = false;

	/// <summary>
	/// Network name of the pending reward popup, set by WaitForUser and read and cleared by
	/// OnCollectRewards.
	/// </summary>
	private string mSocialRewardCollectionKey = string.Empty;

	public static void ShowSettingsPanel()
	{
		// The loading cursor is shown before the load and hidden again on both completion and
		// error.
		UiLoadingCursor.Show(true);

		ResourceManager.Load(SettingsPanel.BUNDLEPATH, (inEvent, inUrl, inObject, inData) =>{
			if (inEvent == ResourceEvent.COMPLETE)
			{
				UiLoadingCursor.Show(false);

				SettingsPanel panel = Utilities.Instantiate<SettingsPanel>(inObject, "SettingsPanel",
					GuiManager.Instance._Root.transform);

				panel.Show(true);
			}
			else if (inEvent == ResourceEvent.ERROR)
			{
				UiLoadingCursor.Show(false);
				CGDebug.LogError("Settings Panel Failed to Load");
			}
		},ResourceManager.ResourceType.Object);
	}

	#region MonoBehaviour Functions
	public void Start()
	{
		if (_LanguageButton != null)
		{
			// The language button stays only when more than one language is known; otherwise it is
			// hidden and the grid is repositioned to close the gap.
			if (Localization.knownLanguages != null && Localization.knownLanguages.Length > 1)
			{
				if (_SelectedLanguageText != null)
				{
					_SelectedLanguageText.SetText(Localization.language,true);
				}
			}
			else
			{
				_LanguageButton.SetActive(false);

				if(_Grid != null)
				{
					_Grid.Reposition();
				}
			}
		}

		EnableAndriodOnlyGroup();

		if (_BuddyCode != null)
		{
			_BuddyCode.SetText(UserData.pInstance.BuddyCode, true);
		}

		// This local is always false here, so the reset, unlock and tutorial buttons stay hidden
		// and the version text gets no build line.
		bool debugMode = false;
		
		if (_ResetBtn != null)
		{
			_ResetBtn.gameObject.SetActive(debugMode);
		}
		if (_UnlockBtn != null)
		{
			_UnlockBtn.gameObject.SetActive(debugMode);
		}
		if (_SkipTutorials != null)
		{
			_SkipTutorials.SetActive(debugMode);
		}
		if (_RestartTutorials != null)
		{
			_RestartTutorials.SetActive(debugMode);
		}

		if (_VersionNo != null)
		{
			_VersionNo.gameObject.SetActive(true);

			string toDisplay = "Version " + ProductSettings.GetProductVersion();
			if (debugMode){
				toDisplay += "\n Build " + ProductSettings.pInstance._BuildNumber + " " + PlatformUtilities.GetBuildServerType();
			}
			
			_VersionNo.SetText(toDisplay, true);

		}

		// Entries are separated by ';' and each holds "name|currency|amount"; every entry needs at
		// least three fields. For example, "FBLike|SoftCurrency|50" shows the Facebook badge with
		// "CashIcon" and "50" if not yet claimed.
		string socialLinkRewards = GameDataConfig.GetString("SocialLinkRewards", string.Empty);
		if (!string.IsNullOrEmpty(socialLinkRewards))
		{
			string[] individualReward = socialLinkRewards.Split(';');
			for (int i = 0; i < individualReward.Length; i++)
			{
				string[] rewardInformation = individualReward[i].Split('|');

				int rewardValue = 0;
				// A value that fails to parse stays 0, which keeps that badge hidden.
				int.TryParse(rewardInformation[2], out rewardValue);

				if (rewardInformation[0] == "FBLike")
				{
					if ((int)UserData.GetData(FBLikeClickedKey, 0) == 0 && rewardValue > 0)
					{
						// Only the exact text "SoftCurrency" selects "CashIcon"; any other
						// currency text uses "CoinIcon 1".
						_FBLikeRewards._Sprite.spriteName = rewardInformation[1] == "SoftCurrency" ? "CashIcon" : "CoinIcon 1";
						_FBLikeRewards._Label.text = rewardInformation[2];
						_FBLikeRewards.gameObject.SetActive(true);
					}
				}
				else if (rewardInformation[0] == "TwitterFollow")
				{
					if ((int)UserData.GetData(TwitterFollowedKey, 0) == 0 && rewardValue > 0)
					{
						_TwitterFollowRewards._Sprite.spriteName = rewardInformation[1] == "SoftCurrency" ? "CashIcon" : "CoinIcon 1";
						_TwitterFollowRewards._Label.text = rewardInformation[2];
						_TwitterFollowRewards.gameObject.SetActive(true);
					}
				}
				else if (rewardInformation[0] == "Instagram")
				{
					if ((int)UserData.GetData(InstagramFollowedKey, 0) == 0 && rewardValue > 0)
					{
						_InstagramFollowRewards._Sprite.spriteName = rewardInformation[1] == "SoftCurrency" ? "CashIcon" : "CoinIcon 1";
						_InstagramFollowRewards._Label.text = rewardInformation[2];
						_InstagramFollowRewards.gameObject.SetActive(true);
					}
				}
			}
		}

		_GameAudioPopupTitle.text = Localization.Get("game_audio").ToUpper();
		// Vibration counts as on when the pref has never been set.
		_VibrateCheckBox.isChecked = Utilities.GetPrefBool("GamePlayVibrate", true);
	}

	protected override void OnShown()
	{
		base.OnShown();
		
		mPanelOpenCount++;
		if(mPanelOpenCount >= 5)
		{
			UiConsole.pEnableConsole = true;
		}
		
		UpdateUI();

		// Read elsewhere through the static field, and cleared in OnHidden.
		isBlockingInput = true;
	}
	#endregion

	#region EventHandlers

	public void OnToggleSound()
	{
		// Ignored while the panel is not interactive.
		if(isInteractive)
		{
			AudioController.ToggleSoundMute();
		}
		
	}

	public void OnToggleMusic()
	{
		if(isInteractive)
		{
			AudioController.ToggleMusicMute();
		}
	}

	public void OnToggleVO()
	{
		if(isInteractive)
		{
			AudioController.ToggleVOMute();
		}
	}

	public void HandleOnToggleLocalNotifications()
	{
		// Flips the stored flag, then cancels all scheduled local notifications whatever the new
		// value is.
		UserData.pInstance.LocalNotificationsEnabled = !UserData.pInstance.LocalNotificationsEnabled;
		LocalNotifications.CancellAll();
	}

	public void CloseSettings()
	{
		Hide(true);
	}

	public void ShowLanguageSelectionPanel()
	{
		UiLoadingCursor.Show(true);

		ResourceManager.Load("languagepanel.unity3d/Panel - LanguageSelect", OnLanguagesLoaded,
			ResourceManager.ResourceType.Object);
	}

	public void ShowGooglePlayAchievements()
	{
		CGSocialPlayServices.ShowAchievementsUI();
	}

	public void ShowGooglePlayLeaderboard()
	{
		CGSocialPlayServices.ShowLeaderboardUI(string.Empty);
	}

	private void OnLanguagesLoaded(ResourceEvent inEvent, string inURL, object inObject, object inData)
	{
		if (inEvent.Equals(ResourceEvent.COMPLETE))
		{
			LanguageSelectPanel languageSelect = Utilities.Instantiate<LanguageSelectPanel>(inObject, "Language Panel",
				transform);

			if (languageSelect != null)
			{
				languageSelect.Show(true);
				// Lets the language panel refresh this panel's label after the user picks a
				// language.
				languageSelect.OnLanguageChanged = OnLanguageChanged;
			}
		}

		// The cursor is hidden whether or not the load completed.
		UiLoadingCursor.Show(false);
	}

	private void OnLanguageChanged()
	{
		_SelectedLanguageText.SetText(Localization.language, true);
	}

	#endregion.

	public void HandleOnFacebookPressed()
	{
		// With no connection, only the no-internet popup is shown and no login is tried.
		if(!ConnectivityMonitor.pIsInternetAvailable)
		{
			GuiManager.ShowNoInternetPopUp(null);	
			return;
		}

		UiLoadingCursor.Show(true);
		
		// Subscribing before Login catches a result raised during the call; LoginResult
		// unsubscribes itself, and OnHidden does too if the panel closes first.
		FacebookManager.Instance.OnLogin += LoginResult;
		FacebookManager.Instance.Login();
	}
	
	private void LoginResult(bool result)
	{
		FacebookManager.Instance.OnLogin -= LoginResult;
		
		// Uses the manager's current login state rather than the result argument.
		if (FacebookManager.pIsLoggedIn)
		{
			UpdateUI();
			GuiManager.ShowConnectedToFBMessage();
		}
		else
		{
			Singleton<GuiManager>.Instance.popupPanel.ShowPanel(Localization.Get("fb_conn_failed"), string.Empty ,
			                                                    null, string.Empty , null, false, false, true, null, false,
			                                                    Localization.Get("tournament_title_info"));
		}
		
		UiLoadingCursor.Show(false);
	}

	private void OnCancelClicked()
	{
		Debug.Log("ON cancel clicked");
		Show(true);
	}

	public void HandleOnCredits()
	{
		UnityEngine.Object prefab = ResourceManager.LoadFromResources("Panel - Credits");
		Utilities.Instantiate<CreditsPanel>(prefab, "Credits", transform).Show(true);
	}

	#region EventHandlers

	protected override void OnHidden()
	{
		base.OnHidden();

		isBlockingInput = false;

		FacebookManager.Instance.OnLogin -= LoginResult;

		// Records a Game Center login in PlayerPrefs each time the panel hides while
		// authenticated.
		if (Social.localUser.authenticated)
		{
			// As player is logged in to GC, we need not show the popup to player for logging into GC at start. Dont remove this code
			PlayerPrefs.SetInt("DidPlayerLoggedIntoGC", 1);
		}
	}

	#endregion.

	#region UI Updation Related Methods

	/// <summary>
	/// Runs on each OnShown and after a successful Facebook login; the Facebook button's parent and
	/// _Offset are shown only while logged out.
	/// </summary>
	public void UpdateUI()
	{
		if (_SoundCheckbox != null)
		{
			_SoundCheckbox.isChecked = !AudioController.SoundMuted;
		}
		
		// Unlike the sound checkbox, these two are used without a null check.
		_MusicCheckbox.isChecked = !AudioController.MusicMuted;
		_VOCheckBox.isChecked = !AudioController.VOMuted;
		
		facebookButton.transform.parent.gameObject.SetActive(!FacebookManager.pIsLoggedIn);

		if (_Offset != null)
		{
			_Offset.SetActive(!FacebookManager.pIsLoggedIn);
		}
		
		if(_Grid != null)
		{
			_Grid.Reposition();
		}
	}

	#endregion.

	#region Facebook Methods

	void ResponseCallback(bool accepted)
	{
		Debug.Log("RESPONSE CALL BACK >>  " + accepted);
	}
	#endregion

	public void OnContactUsClick()
	{
		SupportManager.ShowHelp();
	}
	public void OnShareBuddyCode()
	{
		string message = string.Format(Localization.Get("buddycode_share_msg"), 
		                               UserData.pInstance.BuddyCode);
		NativeShare.CGSendAppInvite("Share:", message);
	}

	public void ToggleNotificationPopup()
	{
		_NotificationPanel.Show();
	}

	public void ToggleGameAudioPopup()
	{
		// Flips the audio popup between shown and hidden.
		_GameAudioPanel.SetActive(!_GameAudioPanel.activeSelf);
	}

	void HandleResetPlayer(GameObject inObj)
	{
		UserData.ResetPlayerData();
	}

	void HandleUnlockLevels(GameObject inObj)
	{
		StageManager.Instance.UnlockAllMatches = true;
	}
	
	void HandleOnSkipTutorials(GameObject inObj)
	{
		TutorialManager._TutorialsComplete = true;
	}
	
	void HandleOnRestartTutorials(GameObject inObj)
	{
		TutorialManager._TutorialsComplete = false;
		UserData.pInstance.tutorialHistory.Clear();
		
		// Hides every still-active panel, then the bars, background and main menu, before the
		// basics tutorials start.
		for(int i = 0; i < GuiPanel.activePanels.Count; i ++)
		{
			if (GuiPanel.activePanels[i] != null && GuiPanel.activePanels[i].gameObject.activeInHierarchy)
			{				
				GuiPanel.activePanels[i].Hide(false);
			}
		}
		
		GuiSingleton<UiTopBar>.Instance.Hide(true);
		GuiSingleton<UiBottomBar>.Instance.Hide(true);
		GuiSingleton<UiCommonBackground>.Instance.Hide(true);
		UiMainMenu.HideMainMenu(true);
		
		SHBasicsTutorialFlowManager.Instance.InitiateBasicsTutorials();
	}

	void EnableAndriodOnlyGroup()
	{
		// When the array is non-empty, _Grid must be set for the repositioning.
		if(_AndriodOnlyGroup.Length > 0)
		{
			for (int i = 0; i < _AndriodOnlyGroup.Length; i++)
			{
				_AndriodOnlyGroup[i].SetActive(true);
			}
			
			_Grid.Reposition();
		}
	}

	#region Unity Disposal
	protected override void OnDestroy ()
	{
		base.OnDestroy();
		// UserData is saved here, so the social claim flags and toggled settings are written when
		// the panel is destroyed.
		ResourceManager.Unload(SettingsPanel.BUNDLEPATH, false);
		UserData.Save();
	}

	#endregion // Unity Disposal

	#region Social Link Rewards
	public void OnClickFBLikeUs()
	{
		Application.OpenURL(GameDataConfig.GetString("FBAppPage", string.Empty));
		_FBLikeRewards.gameObject.SetActive(false);
		// The badge is hidden at once; the reward popup waits for the coroutine.
		StartCoroutine(WaitForUser("FBLike"));
	}

	public void OnClickTwitterFollowUs()
	{
		Application.OpenURL(GameDataConfig.GetString("TwitterPage", string.Empty));
		_TwitterFollowRewards.gameObject.SetActive(false);
		StartCoroutine(WaitForUser("TwitterFollow"));
	}

	public void OnClickInstagramFollowUs()
	{
		Application.OpenURL(GameDataConfig.GetString("InstagramPage", string.Empty));
		_InstagramFollowRewards.gameObject.SetActive(false);
		StartCoroutine(WaitForUser("Instagram"));
	}

	public void OnClickPrivacyPolicy()
	{
		Application.OpenURL(GameDataConfig.GetString("PrivacyPolicy",
			"http://www.studio.example/privacy-policy/"));
	}

	public void HandleOnRateUsClick()
	{
		// Finds the version entry for the current platform; with no match, no page opens.
		var vefsionInfo = Array.Find<VersionUpdateInfo>(ProductConfig.pInstance.PlatformVersions,
			e => e.PlatformName == PlatformUtilities.GetCurrentPlatform());

		if (vefsionInfo != null)
		{
			Application.OpenURL(vefsionInfo.UpdateURL);
		}
	}

	void OnCollectRewards()
	{
		CurrencyType currencyType = CurrencyType.SoftCurrency;
		int rewardValue = 0;
		// Reads the currency and amount from config again at collection time; an empty key, or an
		// amount of 0, grants nothing.
		GetSocialRewardInfo(mSocialRewardCollectionKey, ref currencyType, ref rewardValue);

		if (rewardValue > 0)
		{
			UserData.pInstance.AddCurrency(currencyType, rewardValue);
		}

		mSocialRewardCollectionKey = string.Empty;
	}

	IEnumerator WaitForUser(string socialRewardName)
	{
		// Waits three seconds after the page opens before offering the reward.
		yield return new WaitForSeconds(3.0f);

		CurrencyType rewardCurrencyType = CurrencyType.SoftCurrency;
		int rewardValue = 0;
		if (socialRewardName == "FBLike")
		{
			GetSocialRewardInfo("FBLike", ref rewardCurrencyType, ref rewardValue);
			// The popup appears only while the flag is 0, and the flag is written as 1 afterwards
			// whether or not the popup was shown.
			if ((int)UserData.GetData(FBLikeClickedKey, 0) == 0)
			{
				mSocialRewardCollectionKey = "FBLike";
				// SoftCurrency maps to the Coins popup type, and any other currency maps to Cash.
				VideoRewardTypes rewardType = rewardCurrencyType == CurrencyType.SoftCurrency ?
					VideoRewardTypes.Coins : VideoRewardTypes.Cash;
				GuiManager.Instance._VideoRewardPopupPanel.ShowRewardPopup(rewardType,
					rewardValue, Localization.Get("social_link_reward_msg"), OnCollectRewards);
			}
			UserData.AddData(FBLikeClickedKey, 1);
		}
		else if (socialRewardName == "TwitterFollow")
		{
			GetSocialRewardInfo("TwitterFollow", ref rewardCurrencyType, ref rewardValue);
			if ((int)UserData.GetData(TwitterFollowedKey, 0) == 0)
			{
				mSocialRewardCollectionKey = "TwitterFollow";
				VideoRewardTypes rewardType = rewardCurrencyType == CurrencyType.SoftCurrency ?
					VideoRewardTypes.Coins : VideoRewardTypes.Cash;
				GuiManager.Instance._VideoRewardPopupPanel.ShowRewardPopup(rewardType,
					rewardValue, Localization.Get("social_link_reward_msg"), OnCollectRewards);
			}
			UserData.AddData(TwitterFollowedKey, 1);
		}
		else if (socialRewardName == "Instagram")
		{
			GetSocialRewardInfo("Instagram", ref rewardCurrencyType, ref rewardValue);
			if ((int)UserData.GetData(InstagramFollowedKey, 0) == 0)
			{
				mSocialRewardCollectionKey = "Instagram";
				VideoRewardTypes rewardType = rewardCurrencyType == CurrencyType.SoftCurrency ?
					VideoRewardTypes.Coins : VideoRewardTypes.Cash;
				GuiManager.Instance._VideoRewardPopupPanel.ShowRewardPopup(rewardType,
					rewardValue, Localization.Get("social_link_reward_msg"), OnCollectRewards);
			}
			UserData.AddData(InstagramFollowedKey, 1);
		}
	}

	/// <summary>
	/// The ref outputs stay unchanged when the config is empty or no entry matches; the first
	/// matching entry wins.
	/// </summary>
	private void GetSocialRewardInfo(string socialRewardKey, ref CurrencyType currencyType, ref int rewardValue)
	{
		string socialLinkRewards = GameDataConfig.GetString("SocialLinkRewards", string.Empty);
		if (!string.IsNullOrEmpty(socialLinkRewards))
		{
			string[] individualReward = socialLinkRewards.Split(';');
			foreach (var item in individualReward)
			{
				string[] rewardInformation = item.Split('|');
				if (rewardInformation[0] == socialRewardKey)
				{
					currencyType = rewardInformation[1] ==
						"SoftCurrency" ? CurrencyType.SoftCurrency
						: CurrencyType.HardCurrency;
					// A failed parse sets rewardValue to 0, because out parameters are always
					// assigned.
					int.TryParse(rewardInformation[2], out rewardValue);
					break;
				}
			}
		}
		
	}
	#endregion

	public void OnToggleVibrate()
	{
		// Flips the vibration pref, which counts as on when it has never been set.
		var isOn = Utilities.GetPrefBool("GamePlayVibrate", true);
		Utilities.SetPrefBool("GamePlayVibrate", !isOn);
	}
}
