/*
 * Runs the leaderboard screen and a static check for whether the player has moved up in rank.
 * ShowUI loads the panel bundle once and keeps the instance in mInstance. Tab switches change
 * which league panel is visible, and Back destroys the panel and unloads the bundle. The rank
 * check is a chain of web calls. The weekly zoned rank is compared with the rank stored in
 * PlayerPrefs, and a better rank shows the MyLeague popup; the friends leaderboard is then fetched
 * and compared the same way, after that popup hides or straight away if there was no rank-up.
 * UpdatePreviousRanks refreshes those stored baselines, and the mIsFetchingRank flag lets only one
 * check run at a time.
 */
using System;
using UnityEngine;
using SelneRa;
using SelneRa.Facebook;
using Pathfinding.Serialization.JsonFx;
using System.Collections.Generic;

public class UiLeaderboard : GuiPanel
{
    /// <summary>
    /// Asset bundle path used by ResourceManager.Load. OnBackClicked unloads the same path, so both
    /// calls depend on this one value.
    /// </summary>
    public const string BundlePath = "leaderboard.unity3d/Panel-Leaderboard";

    /// <summary>
    /// PlayerPrefs key for the last weekly zoned rank the player saw. OnPlayerRankFetched reads it
    /// with int.MaxValue as the default, and UiLeagueResultsPopup resets it to int.MaxValue.
    /// </summary>
    public const string PlayerLBRankKey = "PlayerLBRank";
    /// <summary>
    /// PlayerPrefs key for the player's 1-based position among friends. Reading int.MaxValue means
    /// there is no baseline, and then the friends popup is not shown.
    /// </summary>
    public const string PlayerLBRankWithFriendsKey = "PlayerLBFriendsRank";

    public UiMyLeague _MyLeague;
    public UiFriendsLeague _FriendsLeague;
    public UiGlobalLeague _GlobalLeague;
    public GameObject _AddWidget;
    public GameObject _GooglePlayLBGroup;
    public GameObject _GameCenterLB;
    
    /// <summary>
    /// Panel of the active tab. It is null until the first OnTabSwitched, and OnLoadRules does
    /// nothing while it is null.
    /// </summary>
    private GuiPanel mPanelVisible;

    /// <summary>
    /// Set when a check starts. It is cleared at the end of the friends step or on any failure, so
    /// calls to CheckPlayerRankedUpOrNot made while a chain runs are ignored.
    /// </summary>
    private static bool mIsFetchingRank;
    /// <summary>
    /// Raised when a check ends without showing a popup: on web errors, on a failed parse, and when
    /// the friends position did not improve or has no baseline.
    /// </summary>
    public static System.Action OnFetchingRankFailed;

    /// <summary>
    /// Rank shown in the MyLeague popup. It is saved as the new baseline only when that popup
    /// hides.
    /// </summary>
    private static int mCurrentMyLeagueRankFetched;
    private static int mCurrentFriendsRankFetched;

    /// <summary>
    /// Assigned only in OnUILoaded. After Destroy, Unity's overloaded null check makes this compare
    /// equal to null, so the next ShowUI loads the bundle again.
    /// </summary>
    private static UiLeaderboard mInstance = null;
    public static UiLeaderboard pInstance { get { return mInstance; } }

    #region STATIC_METHODS

    public static void ShowUI()
    {
        // The first call loads the bundle asynchronously and finishes in OnUILoaded. Later calls
        // reuse the existing panel.
        if (mInstance == null)
        {
            UiLoadingCursor.Show();
            ResourceManager.Load(BundlePath, OnUILoaded, ResourceManager.ResourceType.Object);
        }
        else
        {
            mInstance.Show();
        }
    }

    public static void HideUI()
    {
        if (mInstance != null)
        {
            mInstance.Hide();
        }
    }

    private static void OnUILoaded(ResourceEvent inEvent, string inURL, object inObject, object inUserData)
    {
        if (inEvent == ResourceEvent.COMPLETE)
        {
            mInstance = Utilities.Instantiate<UiLeaderboard>(inObject, "Panel-Leaderboard", Singleton<GuiManager>.Instance._Root.transform);
            UiMainMenu.HideMainMenu();
            UiBottomBar.Instance.Hide();
            mInstance.Show();
        }
        else if (inEvent == ResourceEvent.ERROR)
        {
            CGDebug.LogError("Failed to load : " + inURL);
            // On error only the cursor is cleared. mInstance stays null, so the next ShowUI tries
            // the load again.
            UiLoadingCursor.Show(false);
        }
    }
    #endregion

    #region UNITY_CALLBACKS

    void Start()
    {
        //Always enabled for now
        _GooglePlayLBGroup.SetActive(true);
    }
    #endregion

    #region PUBLIC_METHODS

    void HandleOnTweenComplete()
    {
        OnTweenOutComplete -= HandleOnTweenComplete;

        Destroy(gameObject);
    }


    public void OnBackClicked()
    {
        // Subscribed before Hide so the end of the tween-out is not missed. The panel then
        // destroys itself.
        OnTweenOutComplete += HandleOnTweenComplete;
        Hide();

        UiMainMenu.ShowMainMenu();
        UiBottomBar.Instance.Show();

        ResourceManager.Unload(BundlePath, false);
    }

    public void OnClickFBInvite()
    {
        if (FacebookManager.pIsLoggedIn)
        {
            // Subscribed before sending so the result reaches OnInviteFriendsEvent, which then
            // unsubscribes itself.
            FacebookManager.Instance.OnSendAppInvites += OnInviteFriendsEvent;
            FacebookManager.Instance.InviteFriends(FacebookManager.Instance.InvitableFriends);
            FacebookManager.Instance.SendAppInviteToFriends();
        }
        else
        {
            // Without a login, this call only starts the login and sends no invite.
            UiLoadingCursor.Show();
            FacebookManager.Instance.Login();
        }
    }
	
	public void OnClickWhatsAppInvite() 
    {
        // The localized text is a format string that is filled in with the player's buddy code.
        // The store link comes from GameDataConfig, with a fallback value.
        string shareMessage = string.Format(Localization.Get("buddycode_share_msg"), UserData.pInstance.BuddyCode);
        NativeShare.CGShare(NativeShare.App.WhatsApp, null, shareMessage, GameDataConfig.GetString("NativeAppStoreURL","www.gamestudio.example"));
    }

    private void OnInviteFriendsEvent(bool success)
    {
        // Detaches first, so each invite click handles exactly one result. Nothing is shown on
        // failure.
        FacebookManager.Instance.OnSendAppInvites -= OnInviteFriendsEvent;
        if (success)
        {
            NotificationPanel.ShowUI(Localization.Get("invite_friends_success"));
        }
    }

    #endregion
    #region PUBLIC_CALLBACK_METHODS
    public void OnLoadRules()
    {
        if (mPanelVisible != null)
        {
            var rulesBuilder = GetComponent<BigDialogBoxBuilder>();

            // The rules page is chosen from the active tab: 1 for friends, 2 for global, and 0 for
            // any other panel.
            if (mPanelVisible is UiFriendsLeague)
                rulesBuilder._CurrentPage = 1;
            else if (mPanelVisible is UiGlobalLeague)
                rulesBuilder._CurrentPage = 2;
            else
                rulesBuilder._CurrentPage = 0;

            rulesBuilder.BuildDialogBox();
        }
    }

    public void OnTabSwitched(GuiPanel panelAssosiated, bool isTabEnabled)
    {
        // Events for a tab being turned off are ignored. The tab being turned on hides the old
        // panel and then shows its own.
        if (isTabEnabled == true)
        {
            if (mPanelVisible != null)
            {
                mPanelVisible.Hide();
            }
            mPanelVisible = panelAssosiated;
            mPanelVisible.Show();
            // Unity's implicit bool conversion on components makes this true when the new panel
            // has no UiMyLeague. The add widget therefore shows on every tab except the one that
            // carries UiMyLeague.
            _AddWidget.SetActive(!mPanelVisible.GetComponent<UiMyLeague>());
        }
    }
    #endregion
    #region RANK_UP_METHODS

    /// <summary>
    /// call this method to check the rank of the player and inturn get a request for his/her rank up for current week.
    /// </summary>
    public static void CheckPlayerRankedUpOrNot()
    {
        // A second call while a chain is running is dropped. The loading cursor stays up until one
        // of the callbacks clears it.
        if (!mIsFetchingRank)
        {
            mIsFetchingRank = true;
            UiLoadingCursor.Show();

            //Shows how he ranked up in the zone
            WSLeague.GetZonedLeaderboardRank(new WebServiceEventHandler(OnPlayerRankFetched), WSLeague.pWeeklyLeaderboard, UserData.pInstance.Zone, null);
        }
    }

    /// <summary>
    /// Refreshes the stored baselines without showing any popup. The zoned rank is fetched first,
    /// then OnUpdateZonePreviousRank fetches the friends position.
    /// </summary>
    public static void UpdatePreviousRanks()
    {
        WSLeague.GetZonedLeaderboardRank(new WebServiceEventHandler(OnUpdateZonePreviousRank), WSLeague.pWeeklyLeaderboard, UserData.pInstance.Zone);
    }

    private static void OnUpdateZonePreviousRank(WebServiceEvent inEvent, string inData, object inUserData)
    {
        if (inEvent == WebServiceEvent.COMPLETE)
        {
            // Empty data stops the chain here, so the friends baseline is not refreshed either.
            if (String.IsNullOrEmpty(inData))
            {
                CGDebug.LogError("[UiLeaderboard] -> inData is null from webservice callback for GetZonedLeaderboardRank");
                return;
            }
            int rank = -1;
            // A failed TryParse leaves rank at 0, and that 0 is still written as the baseline.
            if ((Int32.TryParse(Utilities.DecryptAndDecode(inData), out rank)) == false)
            {
                CGDebug.LogError("[UiLeaderboard] -> Failed to parse rank");
            }

            PlayerPrefs.SetInt(PlayerLBRankKey, rank);

            // The friends step runs after both success and error of the zoned step.
            WSLeague.GetFriendsGlobalLeaderboard(new WebServiceEventHandler(OnUpdateLBFriendsPreviousRank), WSLeague.pAllTimeLeaderboard);
        }
        else if (inEvent == WebServiceEvent.ERROR)
        {
            CGDebug.LogError("UiLeadboard - Error while loading the user rank");
            WSLeague.GetFriendsGlobalLeaderboard(new WebServiceEventHandler(OnUpdateLBFriendsPreviousRank), WSLeague.pAllTimeLeaderboard);
        }
    }

    private static void OnUpdateLBFriendsPreviousRank(WebServiceEvent inEvent, string inData, object inUserData)
    {
        if (inEvent == WebServiceEvent.COMPLETE)
        {
            if (string.IsNullOrEmpty(inData) == true)
            {
                CGDebug.LogError("LBFriendsPreviousRank Data is empty");
                return;
            }
         
            List<LBEntry> leaderboardData = JsonReader.Deserialize<List<LBEntry>>(inData);
            // A list with one entry or none is skipped, and the stored friends position stays as
            // it was.
            if (leaderboardData.Count > 1)
            {
                // Sorting by server rank turns the list index into a position among friends. For
                // example, ranks 40, 7 and 15 sort to 7, 15, 40, so a player with rank 15 gets
                // position 2.
                leaderboardData.Sort((LBEntry a, LBEntry b) =>
                {
                    return a.rank.CompareTo(b.rank);
                });

                int currentPlayerFriendsRankIndex = 0;
                for (int rankCount = 0; rankCount < leaderboardData.Count; rankCount++)
                {
                    if (Utilities.IsLocalPlayerID(leaderboardData[rankCount].member) == true)
                    {
                        currentPlayerFriendsRankIndex = rankCount + 1;
                        Debug.LogError("CurrentRankIndex: " + rankCount);
                        PlayerPrefs.SetInt(PlayerLBRankWithFriendsKey, currentPlayerFriendsRankIndex);
                        break;
                    }
                }
            }
        }
        else if (inEvent == WebServiceEvent.ERROR)
        {
            CGDebug.LogError("UiLeadboard - Error while loading the user rank for friendsLB");
        }
    }

    private static void OnPlayerRankFetched(WebServiceEvent inEvent, string inData, object inUserData)
    {
        if (inEvent == WebServiceEvent.COMPLETE)
        {
            // Defaults to int.MaxValue, so with no baseline any parsed rank counts as better. For
            // example, stored 12 and fetched 8 shows the popup; fetched 12 or 15 goes on to the
            // friends check.
            int previousPlayerRank = PlayerPrefs.GetInt(PlayerLBRankKey, int.MaxValue);
           
            int currentPlayerRank = -1;

            if ((Int32.TryParse(Utilities.DecryptAndDecode(inData), out currentPlayerRank)) == false)
            {
                CGDebug.LogError("[UiLeaderboard] -> Failed to parse rank" + (OnFetchingRankFailed == null));
                UiLoadingCursor.Show(false);
                mIsFetchingRank = false;
                if (OnFetchingRankFailed != null)
                {
                    OnFetchingRankFailed();
                }
            }
            else
            {
                //Rank comparison here , so that we know whether his ranking has gone up
                //Show Leaderboard progressions here only if the player has ranked up
                if (currentPlayerRank < previousPlayerRank)
                {
                    // The friends check waits for OnHidingLBProgressPopup, so the friends popup
                    // can only appear after this one hides. mIsFetchingRank stays set until that
                    // later step finishes.
                    UiLBProgressPopup.OnHiding += OnHidingLBProgressPopup;
                    UiLBProgressPopup.ShowPopUp(UiLBProgressPopup.LBType.MyLeague);
                    mCurrentMyLeagueRankFetched = currentPlayerRank;
                    UiLoadingCursor.Show(false);
                    AudioController.PlaySFX("Stage_Win");
                }
                else//Show Friends progression here
                {
                    // There was no zoned rank-up, so the friends comparison runs at once.
                    WSLeague.GetFriendsGlobalLeaderboard(new WebServiceEventHandler(OnPlayerRankInFriendsFetched), WSLeague.pAllTimeLeaderboard);
                }
            }
        }
        else if (inEvent == WebServiceEvent.ERROR)
        {
            CGDebug.LogError("Failed to load the player rank of zoned leaderboard" + inData);
            mIsFetchingRank = false;
            if (OnFetchingRankFailed != null)
            {
                OnFetchingRankFailed();
            }
            UiLoadingCursor.Show(false);
        }
    }

    private static void OnPlayerRankInFriendsFetched(WebServiceEvent inEvent, string inData, object inUserData)
    {
        if (inEvent == WebServiceEvent.COMPLETE)
        {
            // The flag is cleared here and on each error path, so a later check can start again.
            mIsFetchingRank = false;

            List<LBEntry> leaderboardData = JsonReader.Deserialize<List<LBEntry>>(inData);
            if (leaderboardData != null && leaderboardData.Count > 1)
            {
                // Removes the MyLeague hide handler that OnPlayerRankFetched attached, so a later
                // popup hide does not start this step again.
                UiLBProgressPopup.OnHiding -= OnHidingLBProgressPopup;

                leaderboardData.Sort((LBEntry a, LBEntry b) =>
                {
                    return a.rank.CompareTo(b.rank);
                });

                // Stays 0 if the local player is not found in the list.
                int currentPlayerFriendsRank = 0;
                for (int rankCount = 0; rankCount < leaderboardData.Count; rankCount++)
                {
                    if (Utilities.IsLocalPlayerID(leaderboardData[rankCount].member) == true)
                    {
                        currentPlayerFriendsRank = rankCount + 1;
                        break;
                    }

                }

                // The position is found with the same sort-and-index rule as in
                // OnUpdateLBFriendsPreviousRank, so it can be compared with the stored value.
                int previousPlayerFriendsRank = PlayerPrefs.GetInt(PlayerLBRankWithFriendsKey, int.MaxValue);
                if (previousPlayerFriendsRank != int.MaxValue)
                {
                    // Lower is better. For example, stored 5 and current 3 shows the friends
                    // popup, while an equal or higher position raises OnFetchingRankFailed
                    // instead.
                    if (currentPlayerFriendsRank < previousPlayerFriendsRank)
                    {
                        UiLBProgressPopup.ShowPopUp(UiLBProgressPopup.LBType.FriendsLeague);
                        mCurrentFriendsRankFetched = currentPlayerFriendsRank;
                        // The new position is saved as the baseline when this popup hides.
                        UiLBProgressPopup.OnHiding += OnHidingFriendLBProgressPopup;
                        AudioController.PlaySFX("Stage_Win");
                    }
                    else if (OnFetchingRankFailed != null)
                    {
                        OnFetchingRankFailed();
                    }
                }
                else
                {
                    if (OnFetchingRankFailed != null)
                    {
                        OnFetchingRankFailed();
                    }
                }
            }
            else
            {
                if (OnFetchingRankFailed != null)
                {
                    OnFetchingRankFailed();
                }
            }

            UiLoadingCursor.Show(false);
        }
        else if (inEvent == WebServiceEvent.ERROR)
        {
            CGDebug.LogError("Failed to load the player rank of zoned leaderboard" + inData);
            UiLoadingCursor.Show(false);
            mIsFetchingRank = false;
            if (OnFetchingRankFailed != null)
            {
                OnFetchingRankFailed();
            }
        }
    }

    private static void OnHidingLBProgressPopup()
    {
        // Saves the MyLeague rank now that the player has seen it, then continues with the friends
        // comparison.
        PlayerPrefs.SetInt(PlayerLBRankKey, mCurrentMyLeagueRankFetched);
        //If MyLeage is shown popup , only then we should show FriendLeague Popup , only if friendsLB ranking has gone up
        WSLeague.GetFriendsGlobalLeaderboard(new WebServiceEventHandler(OnPlayerRankInFriendsFetched), WSLeague.pAllTimeLeaderboard);
    }

    private static void OnHidingFriendLBProgressPopup()
    {
        PlayerPrefs.SetInt(PlayerLBRankWithFriendsKey, mCurrentFriendsRankFetched);

        // Unsubscribes on hide, so this handler does not stay attached to later popups.
        UiLBProgressPopup.OnHiding -= OnHidingFriendLBProgressPopup;
    }

    public void ShowGooglePlayServicesLeaderboard()
    {
        CGSocialPlayServices.ShowLeaderboardUI(string.Empty);
    }
    #endregion //RANK_UP_METHODS
}
