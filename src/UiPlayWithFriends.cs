/*
 * Drives the play-with-friends panel. ShowUI hides the main menu and bottom bar, loads the panel
 * bundle on first use and calls Show. Show makes the panel exclusive, picks the default tab and
 * requests two batches of players by location. A selected friend, a rechallenge by UUID, or a
 * random nearby player all set mFriendSelectedToPlay and open stage selection. That callback,
 * OnSelectingStage, starts either a live private tournament or an asynchronous challenge. Back
 * tweens out, unloads the bundle, destroys the panel and switches the state machine to MainMenu.
 */
using UnityEngine;

using System.Collections.Generic;using UnityEngine.UI;

using SelneRa;
using SelneRa.Gameplay.Achievements;

using SelneRa.SoccerHeroes.UI;


public class UiPlayWithFriends : GuiSingleton<UiPlayWithFriends>
{
	public const string FriendsTab = "Friends";
	public const string InboxTab = "Inbox";
	/// <summary>
	/// ShowUI defaults to "World", which matches this tab name in SetDefaultState.
	/// </summary>
	public const string SendChallenges = "World";

	public const string _AssetBundleBasePath = "playwithfriendsgroup.unity3d/";
	public const string _AssetBundlePath = "playwithfriendsgroup.unity3d/Panel-PlayWithFriends";


	public UiFriends _FriendsUI;
	public UiChallenges _ChallengesUI;
	public UiWorldChallenges _WorldChallenges;

	public GameObject _FriendsNotification;
	public CGWidget _ChallengeNotification;

	public UITable _FriendTabTable;

	public UIToggle _WorldChallengesBtn;
	public UIToggle _FriendsBtn;
	public UIToggle _ChallengesBtn;

	CGPlayerInfo mFriendSelectedToPlay;

	/// <summary>
	/// Static so a rechallenge request made while the panel is hidden survives until Show consumes
	/// it.
	/// </summary>
	static string mRechallengingUUID;

	bool mIsRechallengingOffline;

	public static bool pIsPlayingNearbyMatch = false;

	public static bool pShowInterstitials;

	static UiPlayWithFriends mInstance;

	/// <summary>
	/// Each read shuffles the stored list in place and returns that same list, so every reader sees
	/// and shares the new order.
	/// </summary>
	public List<CGPlayerInfo> pRandomPlayers 
	{
		get
		{
			if (mRandomPlayers == null)
				return null;

			mRandomPlayers.ShuffleList();
			return mRandomPlayers;
		}
	}
	List<CGPlayerInfo> mRandomPlayers = new List<CGPlayerInfo>();
	/// <summary>
	/// Counts outstanding random-player requests; Merge filters the list only when this reaches
	/// zero.
	/// </summary>
	int mLoadCount = 2;

	private void Start()
	{
		OnFriendListUpdated();
		OnChallengesUpdated(UiBottomBar.Instance.pChallengesCount);
		FriendManager.OnFriendStatusChangedEvent += OnFriendListUpdated;
	}

	private void OnFriendListUpdated()
    {
		if(_FriendsNotification != null)
        {
			// The badge appears only when friends are online and the Friends tab is not already
			// selected.
			_FriendsNotification.SetActive(FriendManager.pInstance.pOnlineFriends > 0 && !_FriendsBtn.value);
			if (FriendManager.pInstance.pOnlineFriends > 0 && !_FriendsBtn.value)
            {
				_FriendTabTable.Reposition();
			}
		}
	
    }

	public void OnChallengesUpdated(int count)
    {
        if(_ChallengeNotification != null)
        {
            _ChallengeNotification.gameObject.SetActive(count > 0 ? true : false);
            _ChallengeNotification.SetText(count.ToString());
        }
    }

	public override void Show(bool animate = true)
	{
		mIsRechallengingOffline = false;
		// A pending rechallenge skips the normal panel show and goes straight to stage selection.
		if(string.IsNullOrEmpty(mRechallengingUUID))
        {
			base.Show(animate);
		}
		else
        {
			OnChallengingAgainOffline();
        }

        if(pShowInterstitials)
        {
            // Cleared before showing, so each time the flag is set yields one interstitial.
            pShowInterstitials = false;
			RenbevikAdManager.ShowInterstitials(SelneRa.AdsPlacementType.ChallengeFriends);
		}
        pIsPlayingNearbyMatch = false;
		CGUI.SetExclusive(this);
		// Stage selection reports the chosen arena back to OnSelectingStage.
		UiStageSelection.OnStageSelection = OnSelectingStage;
		SetDefaultState();
		GuiSingleton<UiTopBar>.Instance.Show(true);

		// Reset before the two requests below, which differ only in their last argument; each
		// response lowers the count by one.
		mLoadCount = 2;
		mRandomPlayers.Clear();
		int len = GameDataConfig.GetInt("RandomPlayersToLoadByLocation", 25);
		WSBuddySystem.GetRandomPlayersByLocation(OnGetRandomPlayers, len);
		WSBuddySystem.GetRandomPlayersByLocation(OnGetRandomPlayers, len, false);
	}

	private void SetDefaultState()
	{
		if(mDefaultTab == InboxTab)
		{
			// An unknown tab name leaves every toggle's starting state untouched.
			_ChallengesBtn.startsActive = true;
		}
		else if(mDefaultTab == FriendsTab)
		{
			_FriendsBtn.startsActive = true;
		}
        else if(mDefaultTab == SendChallenges)
        {
			_WorldChallengesBtn.startsActive = true;
        }
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		CGUI.RemoveExclusive(this);
		FriendManager.OnFriendStatusChangedEvent -= OnFriendListUpdated;
	}

	void HandleOnTweenComplete()
	{
		// Unsubscribed first so the teardown runs once per back press.
		OnTweenOutComplete -= HandleOnTweenComplete;
		ResourceManager.Unload(_AssetBundlePath);
		Object.Destroy(gameObject);
		DalvarenFSM.pInstance.ChangeState("MainMenu");
	}

	public void OnClickBack()
	{
		OnTweenOutComplete += HandleOnTweenComplete;
		Hide();
		GuiSingleton<UiBottomBar>.Instance._BackButton.gameObject.SetActive(false);
	}

	public void OnTabChange()
	{
		_FriendsUI.gameObject.SetActive(_FriendsBtn.value);
		_ChallengesUI.gameObject.SetActive(_ChallengesBtn.value);
		_WorldChallenges.gameObject.SetActive(_WorldChallengesBtn.value);

		OnChallengesUpdated(GuiSingleton<UiBottomBar>.Instance.pChallengesCount);
		OnFriendListUpdated();
	}
	
	public static void ShowUI(string defaultTab = "World")
	{

		UiMainMenu.HideMainMenu();
		GuiSingleton<UiBottomBar>.Instance.Hide();		

		mDefaultTab = defaultTab;

		// mInstance stays null until the bundle load completes.
		if(mInstance == null)
		{
			UiLoadingCursor.Show();
			ResourceManager.Load(_AssetBundlePath, OnPlayFriendsLoaded,
					                     ResourceManager.ResourceType.Object);
		}
		else
		{
			GuiSingleton<UiPlayWithFriends>.Instance.Show();
		}
	}

	static void OnPlayFriendsLoaded(ResourceEvent inEvent, string inURL, object inObject, object inUserData)
	{
		if (inEvent == ResourceEvent.COMPLETE)
		{
			// mDefaultTab is already set, so this Show selects the requested tab.
			mInstance = Utilities.Instantiate<UiPlayWithFriends>(inObject, "Panel-PlayWithFriends", Singleton<GuiManager>.Instance._Root.transform);
			mInstance.Show();
			UiLoadingCursor.Show(false);
		}
		else if (inEvent == ResourceEvent.FAILED)
		{
			CGDebug.LogError("Failed to load : " + inURL,
					                          CGDebug.Mask.None, CGDebug.Priority.High);
			UiLoadingCursor.Show(false);
		}
	}


	public void OnChallengeFriends(UiFriendItem selectedFriendItem)
	{
		mFriendSelectedToPlay = selectedFriendItem.pFriendInfo;
		if(mFriendSelectedToPlay != null)
        {
			UiMainMenu.HideMainMenu();
			Hide();
			UiStageSelection.ShowStageSelection("ChallengeFriends", mFriendSelectedToPlay);
		}
	}

	public void OnChallengingAgainOffline()
    {
		UiMainMenu.HideMainMenu();
		Hide();
		// If the UUID is not a known friend, the player's data is fetched from the server instead.
		mFriendSelectedToPlay = FriendManager.GetFriendByUUID(mRechallengingUUID);
		if(mFriendSelectedToPlay == null)
        {
			UiLoadingCursor.Show();
			WSBuddySystem.GetUserData(OnUserDataLoaded, mRechallengingUUID);
		}
        else
        {
			UiStageSelection.ShowStageSelection("ChallengeFriends", mFriendSelectedToPlay);
		}
		// Cleared so later Show calls open the panel normally. The flag makes OnSelectingStage
		// take the asynchronous path.
		mRechallengingUUID = string.Empty;
		mIsRechallengingOffline = true;
	}

	void OnUserDataLoaded(WebServiceEvent inEvent, string inData, object inUserData)
    {
		if(inEvent == WebServiceEvent.COMPLETE)
        {
			UiLoadingCursor.Show(false);
			// The service answers the text "false" when there is no data; nothing opens in that
			// case.
			if (Utilities.Equals(inData, "false") == false)
            {
				var data = inData.FromJson<UserData>();
				mFriendSelectedToPlay = new CGPlayerInfo();
				
				mFriendSelectedToPlay._Name = data.PlayerName;
				mFriendSelectedToPlay._BuddyCode = data.BuddyCode;
				mFriendSelectedToPlay._Country = data.Country;
				mFriendSelectedToPlay._IsOnline = false;
				// Uses the FBID when present, otherwise the UUID, and that value decides the guest
				// check.
				mFriendSelectedToPlay._UUID = string.IsNullOrEmpty(data.FBID) ? data.UUID : data.FBID;
				mFriendSelectedToPlay._IsGuest = Utilities.IsGuestUser(mFriendSelectedToPlay._UUID);
				mFriendSelectedToPlay._UseAvatarPic = data.UseAvatarPic;
				mFriendSelectedToPlay._Name = data.PlayerName;
				// Guests are named "Guest-" plus their buddy code, for example "Guest-1234".
				mFriendSelectedToPlay._Name = mFriendSelectedToPlay._IsGuest ? "Guest-" + mFriendSelectedToPlay._BuddyCode : data.PlayerName;

				UiStageSelection.ShowStageSelection("ChallengeFriends", mFriendSelectedToPlay);
			}
		}
		else
        {
			UiLoadingCursor.Show(false);
			CGDebug.LogError("Failed to load the user data of a random challenged friend in UiPlayWithFriends",
					CGDebug.Mask.None, CGDebug.Priority.High);
		}
    }

	public void OnSelectingStage(CGMatchArenaSettings.CGMatchAreana arenaSelected)
	{
		
		UiStageSelection.HideStageSelection();
		Hide();
		// Holds only the selected player.
		CGPlayerInfo[] playersToChallenge = new CGPlayerInfo[] { mFriendSelectedToPlay}; // or more friends, not supported for now

		if (CGAchievementManager._IsRandomPlayer)
        {			
			CGAchievementManager.SetAchievement(AchievementType.ChallengeRandomPlayer, 1);
		}
		// Cleared after every selection, so the achievement counts only when OnChallengeNearby set
		// the flag.
		CGAchievementManager._IsRandomPlayer = false;

		// A live match needs the opponent online and not busy, and it must not be an offline
		// rechallenge; every other case goes asynchronous.
		if (mFriendSelectedToPlay != null && mFriendSelectedToPlay._IsOnline
			&& mFriendSelectedToPlay._IsBusy == false && mIsRechallengingOffline == false)
		{
			GuiSingleton<UiCommonBackground>.Instance.Hide();
			// The tournament name joins both buddy codes and the Photon time with semicolons.
			PWFModeManager.pInstance.CreatePrivateTournament(arenaSelected, UserData.pInstance.BuddyCode + ";" + mFriendSelectedToPlay._BuddyCode + ";" + PhotonNetwork.time, playersToChallenge);
		}
		else
		{
            GuiManager.ShowTransitionPanel("loading",
						UiTransitionPanel.TextPriority.Overridable);
            PWFModeManager.pInstance.OnInitiatingAsyncChallenge(arenaSelected, playersToChallenge);
		}
	}

	static string mDefaultTab = null;
	public static void ChallengeOfflineAgain(string uuid)
    {
		mRechallengingUUID = uuid;
		// If the panel is not shown, the UUID waits for the next Show.
		if (HasInstance() && mInstance.isShown)
        {
			GuiSingleton<UiPlayWithFriends>.Instance.OnChallengingAgainOffline();
		}
	}

	void OnGetRandomPlayers(WebServiceEvent inEvent, string inData, object inUserData)
	{
		// Progress events neither count as finished nor touch the list.
		if (inEvent == WebServiceEvent.PROGRESS)
		{
			return;
		}

		if (inEvent == WebServiceEvent.COMPLETE)
		{
			try
			{
				if (Utilities.Equals(inData, "false") == false)
				{
					mRandomPlayers.AddRange(inData.FromJson<CGPlayerInfo[]>());
				}
			}
			catch (System.Exception e)
			{
				CGDebug.LogException(e, CGDebug.Priority.High);
			}
		}
		// Also counted down on failure, so Merge still runs once both requests have ended.
		mLoadCount--;
		Merge();
	}

	void Merge()
	{
		
		if (mLoadCount <= 0 && mRandomPlayers.Count > 0)
		{
			// Remove the list of friends.
			mRandomPlayers = mRandomPlayers.FindAll(e => FriendManager.IsFriendByBuddyCode(e._BuddyCode) == false);
			// Drops the local player so they cannot be picked as an opponent.
			mRandomPlayers.RemoveAll(e=>(e._UUID == UserData.GetPlayerID()));
		}
	}

	public void OnClickShareBuddyCode()
	{		
		string message = string.Format(Localization.Get("buddycode_share_msg"), UserData.pInstance.BuddyCode);
		NativeShare.CGSendAppInvite("Share:", message);
	}

	public void OnChallengeNearby()
    {
		if (mRandomPlayers.Count == 0)
			return;

		// The integer Range excludes its upper bound, so idx always indexes the list.
		int idx = UnityEngine.Random.Range(0, mRandomPlayers.Count);
		mFriendSelectedToPlay = mRandomPlayers[idx];

		CGAchievementManager._IsRandomPlayer = true;
		UiMainMenu.HideMainMenu();
		Hide();
		pIsPlayingNearbyMatch = true;
		UiStageSelection.ShowStageSelection("ChallengeFriends", mFriendSelectedToPlay);
	}
}
