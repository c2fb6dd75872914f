/*
 * Shows a profile panel for the local player, another player or a bot, with stats, league,
 * trophies and actions such as add friend, challenge, report and Facebook login. The static entry
 * points ShowUi and ShowUiForBot first store the profile in the shared static mPlayer. They then
 * load the panel asset and instantiate it in OnProfileLoaded, and OnShown fills the widgets from
 * mPlayer. mPlayer must therefore be set before an instance is shown, because the stats, name, ID
 * and trophy code all read it. A bot is recognised by the bot UUID prefix; its image and stats
 * come from static fields that only ShowUiForBot sets.
 */
using SelneRa;
using SelneRa.Facebook;
using SelneRa.Gameplay.Achievements;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UiProfile : GuiPanel
{
	#region Properties
	/// <summary>
	/// Holds the four labels that SetUpData fills for a single game mode and SetOverAllStats fills
	/// for the overall totals; being Serializable lets the labels be assigned on the panel asset.
	/// </summary>
	[Serializable]
	public class StatsData
	{
		public UILabel	_MatchesPlayed;
		public UILabel	_MatchesWon;
		public UILabel	_WinPercentage;
		public UILabel	_WinStreak;
	}
	
	/// <summary>
	/// Adds the goal and medal labels, which only SetOverAllStats writes.
	/// </summary>
	[Serializable]
	public class OverallData : StatsData
	{
		public UILabel	_TotalGoals;
		public UILabel	_TotalMedalsWon;
	}
	#endregion Properties
	
	#region Public Member Variables
	public CGWidget						_CloseBtn;
	public CGWidget						_GameID;
	public GameObject					_FbButton;
	public GameObject					_PlayerOnlyGroup;
	public GameObject					_OpponetOnlyGroup;
	public GameObject					_OverAllGroup;
	public GameObject					_ModeStatGroup;
	public GameObject					_AddFriendsArrow;
	public GameObject					_ReportViolation;
	
	public UIButton						_ProfilePicBtn;
	public UIButton						_AddFriendBtn;
	public UIButton						_ChallengeBtn;
	public UiChoosePicture				_ChoosePicturePanel;
	
	public OverallData					_OverallData;
	public StatsData					_ModeData;

	public UITexture 					_Nationality;
	public SelneRa.UI.UIProfilePicture2D 	_AvPicture;
	public Anim3D						_Background;
	
	public UILabel						_PlayerMedals;
	public UILabel						_BuddyCode;
	public UILabel						_Cash;
	public UILabel						_MedalCount;
	public UILabel						_ProfileTitle;
	public UILabel						_PlayerLbZone;
	
	public UIToggle						_OverAll;
	public UIToggle						_Global;
	public UIToggle						_Tournament;
	public UIToggle						_VsFriends;
	
	public GameObject					_TrophiesTemplate;
	public UITable						_Table;
	#endregion Public Member Variables

	#region Private Member variables

	/// <summary>
	/// Asset loaded by ShowUi and OnUserDataLoaded before the panel exists, and unloaded again in
	/// OnDestroy.
	/// </summary>
	private const	string				mAssetPath = "profile.unity3d/panel - profile";
	/// <summary>
	/// Static, so it outlives a single panel: reopening the profile of someone just sent a request
	/// keeps the add-friend arrow hidden.
	/// </summary>
	private static	string				mLastBuddyCode;
	/// <summary>
	/// Profile being shown, shared by every instance; it is set by the static loaders before
	/// OnProfileLoaded instantiates the panel.
	/// </summary>
	private static	UserData			mPlayer = null;
	/// <summary>
	/// Most recently instantiated panel, replaced on each OnProfileLoaded and used by HideUi.
	/// </summary>
	private static	UiProfile			mInstance;
	private SelneRa.CGPlayerInfo		mCGPlayer = new SelneRa.CGPlayerInfo();
	/// <summary>
	/// Player IDs reported from this panel object; OnShown hides the report button for them.
	/// </summary>
	private	List<string>				mReportedUsers = new List<string>();
	private	CGTournamentsList			mTournaments;
	
	/// <summary>
	/// Bot picture and stats set by ShowUiForBot and read whenever the shown ID contains the bot
	/// UUID prefix.
	/// </summary>
	private static	Texture				mBotProfileImage;
	private static	KOBotProfileStats	mBotProfileStats;
	#endregion Private Member variables
	
	public event Action OnProfileClose;

	#region Public Functions
	/// <summary>
	/// Wires the close and Facebook buttons, registers for user data updates, and starts the
	/// asynchronous tournament settings load whose callback fills the trophy table.
	/// </summary>
	protected void Start()
	{
		UIEventListener.Get(_CloseBtn.gameObject).onClickBegin += HandleOnClose;
		UIEventListener.Get(_FbButton).onClickBegin += HandleOnFacebookBtnClick;
		SubscribeEvents();
		
		UserData.AddListener(OnUserDataUpdated);
		ResourceManager.Load("tournamentsettings.unity3d/Tournaments", OnTournamentsSettingsLoaded, ResourceManager.ResourceType.Object, null);
	}
	
	private void OnTournamentsSettingsLoaded(ResourceEvent inEvent, string inPath, object inObject, object inUserdata)
	{
		// Only the first successful load builds the trophy widgets; later callbacks are ignored
		// once mTournaments is set.
		if (mTournaments == null)
		{
		    if (inEvent == ResourceEvent.COMPLETE)
		    {
		 		mTournaments = inObject as CGTournamentsList;
				PopulateTrophies();
		    }
		    else if (inEvent == ResourceEvent.FAILED)
		    {
		        SelneRa.CGDebug.LogError("Failed to load tournament settings" + inPath);
		    }
		}
	}
	
	/// <summary>
	/// The picture handlers are attached only while logged in to Facebook; LoginResult calls this
	/// again after a later login.
	/// </summary>
	private void SubscribeEvents()
	{
		if(FacebookManager.pIsLoggedIn)
		{
			if(_ChoosePicturePanel != null)
			{
				_ChoosePicturePanel.OnPlayerPictureChanged += HandleOnPlayerPictureChanged;
			}
			UIEventListener.Get(_ProfilePicBtn.gameObject).onClickBegin += OnPictureClicked;
		}
	}
	
	private void UnSubscribeEvents()
	{
		if(FacebookManager.pIsLoggedIn)
		{
			if(_ChoosePicturePanel != null)
			{
				_ChoosePicturePanel.OnPlayerPictureChanged -= HandleOnPlayerPictureChanged;
			}
			UIEventListener.Get(_ProfilePicBtn.gameObject).onClickBegin -= OnPictureClicked;
		}
	}
	
	/// <summary>
	/// Detaches every handler added in Start and SubscribeEvents, then releases the profile asset
	/// bundle.
	/// </summary>
	protected override void OnDestroy()
	{
		base.OnDestroy();
		UIEventListener.Get(_CloseBtn.gameObject).onClickBegin -= HandleOnClose;
		UIEventListener.Get(_FbButton).onClickBegin -= HandleOnFacebookBtnClick;
		UserData.RemoveListener(OnUserDataUpdated);
		UnSubscribeEvents();
		
		ResourceManager.Unload(mAssetPath, false, true);
		ResourceManager.UnloadUnusedAssets();
	}

	/// <summary>
	/// Hides first, then raises OnProfileClose for any listener.
	/// </summary>
	void HandleOnClose (GameObject inObj)
	{
		Hide();
		if(OnProfileClose != null)
		{
			OnProfileClose();
		}
	}
	
	protected override void OnShown()
    {
		base.OnShown();
		bool isLocalPlayer = Utilities.IsLocalPlayerID(GetPlayerID());
		bool alreadyFriend = FriendManager.IsFriendByUUID(GetPlayerID());
		
		// The report button shows only for another player who has not been reported from this
		// panel, and only while the EnableViolationReporting config flag (default true) is set.
		_ReportViolation.SetActive(!isLocalPlayer && mReportedUsers.Find(e => e == GetPlayerID()) == null && GameDataConfig.GetBool("EnableViolationReporting", true));

		if(isLocalPlayer)
		{
			_ProfileTitle.text = Localization.Get("my_profile");
		}
		else
		{
			_ProfileTitle.text = Localization.Get("player_profile_2");
		}
		
		string []leagueList;
		// LeagueNames is a semicolon list, and position i maps to the key league_name_(i+1),
		// compared without case. For example, "Beginner;Pro" with Zone "pro" matches i=1 and shows
		// league_name_2; with no match the label keeps its old text.
		string tempLeagueList = GameDataConfig.GetString("LeagueNames", "Beginner");
		leagueList =  tempLeagueList.Split(';');
		for(int i = 0; i < leagueList.Length; i++)
		{
			if(mPlayer.Zone.ToUpper() == leagueList[i].ToUpper() )
			{
				_PlayerLbZone.text = Localization.Get("league_name_" + (i + 1)).ToUpper();
				break;
			}
		}
		
		_PlayerOnlyGroup.SetActive(isLocalPlayer);
		_OpponetOnlyGroup.SetActive(!isLocalPlayer);
		_AddFriendBtn.isEnabled = !alreadyFriend;
		// The arrow is hidden if the players are already friends or a request was just sent to
		// this same buddy code.
		_AddFriendsArrow.SetActive(!alreadyFriend && mLastBuddyCode != mPlayer.BuddyCode);
		// Challenging is blocked while in a multiplayer room or while the add-friends panel
		// exists.
		_ChallengeBtn.isEnabled = (!SelneRa.Networking.CGMultiplayerManager.pIsInRoom) && UiAddFriends._Instance == null;
        
		if(!isLocalPlayer)
		{
			_Background.PlayDefaultAnim();
			SetOverAllStats();
		}
		ShowPlayerStats();
	}
	
	/// <summary>
	/// Bot profiles take every figure from mBotProfileStats and others from mPlayer. It also hides
	/// the mode panel, so the overall view replaces any mode view.
	/// </summary>
	void SetOverAllStats ()
	{
        bool isBotProfile = mPlayer.UUID.Contains(MultiplayerBotManager.pInstance.GetBotUUIDPrefix());
		int totalMatches = isBotProfile ? mBotProfileStats.TotalMatchesPlayed : mPlayer.GetPlayersTotalMatches();
        int matchesWon = isBotProfile ? mBotProfileStats.TotalMatchesWon : mPlayer.GetTotalWins();
		// Integer division truncates, so 7 wins from 9 matches gives 700/9 = 77%, and zero matches
		// gives 0% instead of dividing by zero.
		int winPercentage = totalMatches != 0 ? matchesWon * 100 / totalMatches : 0;
		_ModeStatGroup.SetActive(false);
		_OverAllGroup.SetActive(true);
		_OverallData._TotalGoals.text = Utilities.GetNumInUSFormat(isBotProfile ? mBotProfileStats.TotalGoals : mPlayer.TotalGoals);
		_OverallData._TotalMedalsWon.text = (isBotProfile ? mBotProfileStats.TotalMedalsWon : mPlayer.GetTotalMedals()).ToString();
		_OverallData._MatchesWon.text = Utilities.GetNumInUSFormat(matchesWon);
		_OverallData._MatchesPlayed.text = Utilities.GetNumInUSFormat(totalMatches);
		_OverallData._WinPercentage.text = winPercentage + "%";
		_OverallData._WinStreak.text = isBotProfile ? mBotProfileStats.WinningStreak.ToString() : mPlayer.TotalStreak.ToString();
	}
	
	/// <summary>
	/// Runs on a tab toggle change. The overall tab redraws the totals; otherwise that group is
	/// hidden. The first active mode toggle then picks which mode counters go to SetUpData.
	/// </summary>
	public void OnTabChanege()
	{
		if (_OverAll.value)
		{
			SetOverAllStats();
		}
		else
		{
			_OverAllGroup.SetActive(false);
		}
		
		if(_Global.value)
		{
			SetUpData(_ModeData, mPlayer.TotalOnevsXWon, mPlayer.GetPlayersTotalMatchesForMode("OneVsOne"), mPlayer.VsGlobalWinStreak);
		}
		else if(_Tournament.value)
		{
			SetUpData(_ModeData , mPlayer.TotalTournamentsWon , mPlayer.GetPlayersTotalMatchesForMode("KOTournament") ,mPlayer.TournamentWinStreak);
		}
		else if(_VsFriends.value)
		{
			SetUpData(_ModeData , mPlayer.TotalPWFWon , mPlayer.GetPlayersTotalMatchesForMode("ChallengeFriends") ,mPlayer.PWFWinStreak);
		}
	}
	
	/// <summary>
	/// Shows the mode panel and writes one mode's figures, using the same truncating percentage as
	/// the overall view, for example 3 of 4 gives 75%.
	/// </summary>
	void SetUpData(StatsData stats, int totalWins, int totalPlayed, int winStreak)
	{
		int matchesWon = totalWins;
		int winPercentage = totalPlayed != 0 ? matchesWon * 100 / totalPlayed : 0;
		_ModeStatGroup.SetActive(true);
	
		stats._MatchesPlayed.text = Utilities.GetNumInUSFormat(totalPlayed);
		stats._WinPercentage.text = winPercentage + "%";
		stats._MatchesWon.text = Utilities.GetNumInUSFormat(matchesWon);
		stats._WinStreak.text = winStreak.ToString();
	}
	
	/// <summary>
	/// Fills the flag, picture, name, buddy code and Facebook widgets, then the overall stats;
	/// LoginResult calls it again after login so the Facebook-dependent parts update.
	/// </summary>
	void ShowPlayerStats()
	{
		if(_Nationality != null)
			_Nationality.mainTexture = UserData.GetCountryFlag(mPlayer.Country);
	
		if(_AvPicture != null)
		{
			string userID = GetPlayerID();
			// Bots have no fetchable picture, so the stored bot texture is set directly; for
			// anyone else the picture widget gets the resolved player ID.
			if(userID.Contains(MultiplayerBotManager.pInstance.GetBotUUIDPrefix()))
				_AvPicture.SetTexture(mBotProfileImage);
			else
				_AvPicture.UserID = userID;
		}
		
		SetPlayerName();
		
		if(_FbButton != null)
		{
			_FbButton.SetActive(!FacebookManager.pIsLoggedIn);
		}
		_BuddyCode.text = string.Format(Localization.Get("buddy_code"), mPlayer.BuddyCode);
		
		bool isFbUser = FacebookManager.pIsLoggedIn;
		if(_ProfilePicBtn != null)
		{
			_ProfilePicBtn.gameObject.SetActive(isFbUser);
		}
		
		SetOverAllStats();
	}
	
	void OnPlayerPicDone(Texture inPlayerPic)
	{
		if(_AvPicture != null)
		{
			_AvPicture.UserID = GetPlayerID();
		}
	}
	
	void SetPlayerName()
	{
		if(_GameID != null)
		{
			_GameID.SetText(GetPlayerName());
		}
	}
	
	/// <summary>
	/// With no internet it shows the offline popup and stops. Otherwise it shows the loading cursor
	/// and hooks LoginResult before calling Login, so the result is not missed.
	/// </summary>
	void HandleOnFacebookBtnClick(GameObject go)
	{
		if(!ConnectivityMonitor.pIsInternetAvailable)
		{
            GuiManager.ShowNoInternetPopUp();
            return;
		}

		UiLoadingCursor.Show(true);
		if(FacebookManager.Instance != null)
		{
			FacebookManager.Instance.OnLogin += LoginResult;
			FacebookManager.Instance.Login();
		}
		else
		{
			// Without a Facebook manager the cursor is hidden again and a failure popup shown.
			UiLoadingCursor.Show(false);
			if(GuiManager.Instance != null)
				GuiManager.Instance.popupPanel.ShowPanel("facebook_login_failed");
		}
	}
	
	void LoginResult(bool result)
	{
		// Removes itself so each handler added by a button tap runs once per login result.
		FacebookManager.Instance.OnLogin -= LoginResult;
		if(FacebookManager.pIsLoggedIn)
		{
			if(_FbButton != null)
			{
				_FbButton.SetActive(false);
			}
			
			if(FacebookManager.pCurrentUser != null)
			{
				HandleOnUserFBPicDownload(null);
			}
			
			// Now that the player is logged in, attaches the picture-change handlers that Start
			// skipped, then redraws the Facebook-dependent widgets.
			SubscribeEvents();
			ShowPlayerStats();
			GuiManager.ShowConnectedToFBMessage();			
		}
		else
		{
			GuiManager.Instance.popupPanel.ShowPanel(Localization.Get("fb_conn_failed"), "", null, "", null,false, false, true, null, false, Localization.Get("tournament_title_info"));
		}
		UiLoadingCursor.Show(false);
	}
	
	public void OnPictureClicked(GameObject go)
	{
		if(_ChoosePicturePanel != null && FacebookManager.pIsLoggedIn)
		{
			_ChoosePicturePanel.Show(true);
		}
	}
	
	/// <summary>
	/// Saves the avatar-or-Facebook picture choice on the local user data, then refreshes this
	/// panel's picture and the top bar's.
	/// </summary>
	void HandleOnPlayerPictureChanged(bool useAvatarPic)
	{
		if(_AvPicture != null)
		{
			UserData.pInstance.UseAvatarPic = useAvatarPic;
			UserData.pInstance.RefreshData();
			_AvPicture.SetTexture(UserData.pPicture);
			UserData.Save();
			GuiSingleton<UiTopBar>.Instance.OnPlayerPicUpdated();
		}
	}
	
	public void OnClickChange()
	{
		// Does nothing when the state machine is already in Locker Room.
		if(DalvarenFSM.pInstance != null && DalvarenFSM.pInstance.current.name == "Locker Room")
		{
			return;
		}

		if(GuiManager.Instance != null)
		{	
			// Waits for the GuiManager transition delay while the loading panel is shown; without
			// a GuiManager it switches with no delay.
			StartCoroutine(ShowTransition(GuiManager.Instance._TransitionDeay, "Locker Room"));
			GuiManager.ShowTransitionPanel("loading");
		}
		else
		{
			StartCoroutine(ShowTransition(0, "Locker Room"));
		}	
	}
	
	/// <summary>
	/// For other users the profile is fetched with the uuid passed as user data, which
	/// OnUserDataLoaded then writes back as UUID or FBID; the local player's own data is used
	/// directly.
	/// </summary>
	public static void ShowUi(string uuid)
	{
		UiLoadingCursor.Show(true);
		if(uuid != UserData.pInstance.UUID)
		{
			WSBuddySystem.GetUserData(OnUserDataLoaded, uuid, uuid);
		}
		else
		{
			mPlayer = UserData.pInstance;
			ResourceManager.Load(mAssetPath, OnProfileLoaded, ResourceManager.ResourceType.Object, null);
		}
	}

	/// <summary>
	/// Serialises the bot's UserData to JSON and feeds it through OnUserDataLoaded as a completed
	/// response, so a bot goes through the same parse-and-load path as a fetched player.
	/// </summary>
	public static void ShowUiForBot(Texture botImage, UserData botUserdata, KOBotProfileStats profileStats)
	{
		mBotProfileImage = botImage;	
		mBotProfileStats = profileStats;
		OnUserDataLoaded(WebServiceEvent.COMPLETE, botUserdata.ToJson(), botUserdata.UUID);
	}
	
	public static void HideUi(bool animate = true)
	{
		if(mInstance != null)
		{
			mInstance.Hide(animate);
		}
	}

	static void OnUserDataLoaded(WebServiceEvent inEvent, string inData, object inUserData)
	{
		if (inEvent == WebServiceEvent.COMPLETE)
		{
			// A body of "false" is treated as no data, and the loading cursor is hidden with an
			// error popup on that path.
			if(!inData.Equals("false"))
			{
				try
				{
					mPlayer = inData.FromJson<UserData>();
					string userUUID = inUserData as string;
					// A guest ID is stored as the UUID, and any other ID as the FBID, which
					// GetPlayerID prefers for non-local players.
					if(Utilities.IsGuestUser(userUUID))
                    {
                        mPlayer.UUID = userUUID;
                    }
                    else
                    {
                        mPlayer.FBID = userUUID;
                    }
					
					ResourceManager.Load(mAssetPath, OnProfileLoaded, ResourceManager.ResourceType.Object, null);
				}
				catch(Exception ex)
				{
					CGDebug.LogException(ex);
					UiLoadingCursor.Show(false);
					GuiManager.Instance.popupPanel.ShowPanel(Localization.Get("webservice_failed"), "", null, "", null, false, false, true, null, false, Localization.Get("error_title"));
				}
			}
			else
			{
				UiLoadingCursor.Show(false);
				GuiManager.Instance.popupPanel.ShowPanel(Localization.Get("webservice_failed"), "", null, "", null, false, false, true, null, false, Localization.Get("error_title"));
			}
		}
		else
		{
			UiLoadingCursor.Show(false);
			GuiManager.Instance.popupPanel.ShowPanel(Localization.Get("webservice_failed"), "", null, "", null, false, false, true, null, false, Localization.Get("error_title"));
		}
	}
	
	/// <summary>
	/// Each success instantiates a new panel under the GUI root and overwrites mInstance.
	/// </summary>
	static void OnProfileLoaded(ResourceEvent inEvent, string inUrl, object inObject, object inData)
	{
		if (inEvent == ResourceEvent.COMPLETE)
		{
			UiLoadingCursor.Show(false);
			mInstance = Utilities.Instantiate<UiProfile>(inObject, "UiProfile", GuiManager.Instance._Root.transform);
			mInstance.Show();
		}
		else if (inEvent == ResourceEvent.FAILED)
		{
			UiLoadingCursor.Show(false);
			CGDebug.LogError("Profile Panel failed to load");
		}
	}
	
	/// <summary>
	/// After the delay it switches to the given state, or starts a free kick for "FreeKick", then
	/// hides and destroys this panel.
	/// </summary>
	IEnumerator ShowTransition(float inDelay, string inState)
	{
		yield return new WaitForSeconds(inDelay);
		if (inState != "FreeKick")
		{
			DalvarenFSM.pInstance.ChangeState(inState);
		}
		else
		{
			FreeKickManager.Instance.InitializeFreeKick();
		}
		Hide();
		Destroy(gameObject);
	}
	
	/// <summary>
	/// Refreshes cash, medals and picture from mPlayer, not from the updated object passed in.
	/// </summary>
	void OnUserDataUpdated(UserData obj)
	{
		// Update User stats
		_Cash.text = Utilities.GetNumInUSFormat(mPlayer.GetTotalCashWinnings());
		_PlayerMedals.text = mPlayer.CurrentMedals.ToString();
		
		if(_AvPicture != null)
		{
			_AvPicture.UserID = GetPlayerID();
		}
	}
		
	void HandleOnUserFBPicDownload(Texture inPicture)
	{
		if(_AvPicture != null)
		{
			_AvPicture.UserID = GetPlayerID();
		}
	}
	
	/// <summary>
	/// Sends the request by the shown player's buddy code; the cursor is hidden in
	/// OnFriendRequestSent.
	/// </summary>
	public void OnClickAddFriend()
	{
		UiLoadingCursor.Show(true);
		WSBuddySystem.SendBuddyRequest(OnFriendRequestSent, mPlayer.BuddyCode);
	}
	
	public void OnClickShareBuddyCode()
    {
        string message = string.Format(Localization.Get("buddycode_share_msg"), UserData.pInstance.BuddyCode);
        NativeShare.CGSendAppInvite("Share:", message);
    }

	void OnFriendRequestSent(WebServiceEvent inEvent, string inData, object inUserData)
	{
		UiLoadingCursor.Show(false);

		if(inEvent == WebServiceEvent.ERROR)
		{
			GuiManager.Instance.popupPanel.ShowPanel("invalid_buddy_code");
		}
		else if(inEvent == WebServiceEvent.COMPLETE)
		{
			_AddFriendBtn.isEnabled = false;
			_AddFriendsArrow.SetActive(false);
			// Remembering the code stops OnShown from showing the add-friend arrow again for this
			// player.
			mLastBuddyCode = mPlayer.BuddyCode;
			NotificationPanel.ShowUI(Localization.Get("friend_request_sent"));
			
			RecordFriendRequestEvent();
		}
	}
	
	void RecordFriendRequestEvent()
	{
		Dictionary<string, object> analyticData = new Dictionary<string, object>();
       	analyticData.Add(CGAnalyticEventsData.pInstance._FriendRequestInvite_Params, "friend_request sent");
    	CGAnalyticsManager.SendCustomEvent(CGAnalyticEventsData.pInstance._FriendRequestViaBuddyCode_Event, analyticData);		
	}

	/// <summary>
	/// Copies the shown player into mCGPlayer as the opponent, with guest status meaning no FBID.
	/// It then switches to ChallengeFriends, hides the covering menus and deactivates this panel,
	/// and opens stage selection with the select and back callbacks.
	/// </summary>
	public void OnClickChallenge()
	{
		mCGPlayer._Name = mPlayer.PlayerName;
		mCGPlayer._IsGuest = (string.IsNullOrEmpty(mPlayer.FBID));
		mCGPlayer._Country = mPlayer.Country;
		mCGPlayer._UUID = GetPlayerID();
		mCGPlayer._BuddyCode = mPlayer.BuddyCode;
		mCGPlayer._CurrentMedals = mPlayer.CurrentMedals;
		
		DalvarenFSM.pInstance.ChangeState("ChallengeFriends");
		
		if(GuiSingleton<UiPlayWithFriends>.Instance != null)
		{
			GuiSingleton<UiPlayWithFriends>.Instance.Hide();
		}
		UiMainMenu.HideMainMenu();
		UiLeaderboard.HideUI();
		
		if(GuiSingleton<GiftsPanel>.Instance != null)
		{
			GuiSingleton<GiftsPanel>.Instance.Hide();
		}
		
		CGUI.RemoveExclusive(this);
		
		gameObject.SetActive(false);
		
		CGAchievementManager._IsRandomPlayer = true;
		UiStageSelection.ShowStageSelection("ChallengeFriends", mCGPlayer);
		// OnStageSelection is assigned rather than added, replacing any earlier handler, while the
		// back handler is added and removed in the two callbacks below.
		UiStageSelection.OnStageSelection =  OnSelectingStage;
		UiStageSelection.OnBackButtonClicked += OnStageSelectionBack;
	}
	
	/// <summary>
	/// Removes the back handler, closes the menus and starts an async challenge against the single
	/// opponent built in OnClickChallenge.
	/// </summary>
	public void OnSelectingStage(CGMatchArenaSettings.CGMatchAreana arenaSelected)
	{
		UiStageSelection.OnBackButtonClicked -= OnStageSelectionBack;
		
		UiStageSelection.HideStageSelection();
		Hide(false);

		UiMainMenu.HideMainMenu();
		GuiSingleton<UiBottomBar>.Instance.Hide();
		GuiSingleton<UiCommonBackground>.Instance.Hide();
		
		CGPlayerInfo[] cgOpponentInfo = new CGPlayerInfo[]{mCGPlayer};
		if(mCGPlayer != null)
			PWFModeManager.pInstance.OnInitiatingAsyncChallenge(arenaSelected, cgOpponentInfo);
	}

	void OnStageSelectionBack()
	{
		UiStageSelection.OnBackButtonClicked -= OnStageSelectionBack;
		Hide(false);
	}
	
	/// <summary>
	/// For the local player it returns the FBID when logged in to Facebook, otherwise the UUID. For
	/// others it returns the FBID when present, otherwise the UUID.
	/// </summary>
	string GetPlayerID()
	{
		if(Utilities.IsLocalPlayerID(mPlayer.UUID))
		{
			if(FacebookManager.pIsLoggedIn)
				return mPlayer.FBID;
			
			return mPlayer.UUID;
		}
		else
		{
			if(string.IsNullOrEmpty(mPlayer.FBID))
				return mPlayer.UUID;
			
			return mPlayer.FBID;
		}
	}
	
	string GetPlayerName()
	{
		string userId = GetPlayerID();
		// Non-bot guests show "Guest-" plus their buddy code instead of a stored name.
		if(!userId.Contains(MultiplayerBotManager.pInstance.GetBotUUIDPrefix()) && Utilities.IsGuestUser(userId))
			return  "Guest-" + mPlayer.BuddyCode;
		
		return mPlayer.PlayerName; 
	}
	
	void PopulateTrophies()
	{
		if(mTournaments._TournamentIdsHistory.Length > 0)
		{
			List<string> tournamentIdsSorted = new List<string>(mTournaments._TournamentIdsHistory);
			
			// Orders by trophy count, highest first, and breaks ties by tournament ID, so A:2,
			// B:0, C:2 becomes A, C, B; an ID missing from TournamentsWon counts as 0.
			tournamentIdsSorted.Sort(delegate(string t1, string t2)
			{
				int numOfTrophiesForT1 = mPlayer.TournamentsWon.ContainsKey(t1) ? mPlayer.TournamentsWon[t1] : 0;
				int numOfTrophiesForT2 = mPlayer.TournamentsWon.ContainsKey(t2) ? mPlayer.TournamentsWon[t2] : 0;
				
				if (numOfTrophiesForT1 == numOfTrophiesForT2)
					return t1.CompareTo(t2);
				else
					return numOfTrophiesForT2.CompareTo(numOfTrophiesForT1);	
			});
			
			foreach(string tInfo in tournamentIdsSorted)
			{
				TrophiesWidget widgetInst = Utilities.Instantiate<TrophiesWidget>(_TrophiesTemplate, "ProfileTrophies", _Table.transform);
				widgetInst.Init(tInfo, mPlayer);
				widgetInst.gameObject.SetActive(true);
			}
			// Lays out the table after the new trophy widgets have been added.
			_Table.DelayedReposition(null);
		}
	}
	
	/// <summary>
	/// Sends the shown player's identifiers, currencies, medals, zone and names as a JSON report;
	/// the cursor is hidden in OnReportViolation.
	/// </summary>
	public void OnClickReportViolation()
	{
		Dictionary<string, string> violationDetails = new Dictionary<string, string>();
		violationDetails.Add("UUID", mPlayer.UUID);
		violationDetails.Add("FBID", mPlayer.FBID);
		violationDetails.Add("BuddyCode", mPlayer.BuddyCode);
		violationDetails.Add("HardCurrency", mPlayer.HardCurrency.ToString());
		violationDetails.Add("SoftCurrency", mPlayer.SoftCurrency.ToString());
		violationDetails.Add("CurrentMedals", mPlayer.CurrentMedals.ToString());
		violationDetails.Add("Zone", mPlayer.Zone);
		violationDetails.Add("PlayerName", mPlayer.PlayerName);
		violationDetails.Add("PlayerLastName", mPlayer.PlayerLastName);
		
		UiLoadingCursor.Show(true);
		
		WebService.ReportViolation(OnReportViolation, violationDetails.ToJson());
	}

	void OnReportViolation(WebServiceEvent inEvent, string inData, object inUserData)
	{
		if(inEvent == WebServiceEvent.COMPLETE)
		{
			UiLoadingCursor.Show(false);
			
			_ReportViolation.SetActive(false);
			// Recording the ID keeps the report button hidden when OnShown runs again for this
			// player on this panel.
			mReportedUsers.Add(GetPlayerID());
			
			if(GuiManager.Instance != null)
			{
				GuiManager.Instance.popupPanel.ShowPanel("report_user_success", "ok", null, "", null, false, false, true, null, false, "report");
			}
		}
		else if(inEvent == WebServiceEvent.ERROR)
		{
			UiLoadingCursor.Show(false);
			
			if(GuiManager.Instance != null)
			{
				GuiManager.Instance.popupPanel.ShowPanel("report_user_failed", "ok", null, "", null, false, false, true, null, false, "report");
			}
		}
	}
	#endregion Public Functions
}
