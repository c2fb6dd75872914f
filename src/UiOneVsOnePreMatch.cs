/*
 * Drives the pre-match lobby panel shown while opponents are gathered for a one-on-one or
 * four-player match. ShowPreMatch loads the panel asset on first use, or reuses the existing
 * instance, and Show resets every player slot, fills slot 0 with the local user and picks a two-
 * or four-player layout from the selected arena. Each time an opponent's data arrives,
 * SetPlayerData fills the next free slot. A "Found" animation then calls OnFoundAnimComplete,
 * which places that opponent's 3D model on a screen-specific marker. Update runs three timers: the
 * private-match wait for a friend, a short pause before the "prep match" header, and the
 * bet-collection animation that moves stakes into the reward label.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using SelneRa;
using SelneRa.Networking;
using SelneRa.Gameplay;
using SelneRa.SoccerHeroes.Gameplay.Avatar;
using SelneRa.SoccerHeroes.Gameplay.MedalSystem;
using SelneRa.SoccerHeroes.UI;
using GameObject = UnityEngine.GameObject;
using AnimationEvent = UnityEngine.AnimationEvent;

public class UiOneVsOnePreMatch : GuiSingleton<UiOneVsOnePreMatch>
{
    /// <summary>
    /// Raised from OnBackPanelHidden after the panel has finished hiding through the back button,
    /// once the stage-selection screen has been shown again.
    /// </summary>
    public static Action OnBackClicked;

    /// <summary>
    /// Slot layout used when the arena's _PlayersPerMatch is 2; Show uses _4PlayersMatchInfo for
    /// every other value.
    /// </summary>
    public PreMatchPlayersInfo _2PlayersMatchInfo;
    public PreMatchPlayersInfo _4PlayersMatchInfo;
    public UILabel _Header;
    public UILabel _WaitCountdown;

    /// <summary>
    /// Layout currently active. Show swaps it and toggles the two _ParentGO objects, so exactly one
    /// layout is visible after Show.
    /// </summary>
    private PreMatchPlayersInfo mCurrentPlayersInfo;
    /// <summary>
    /// Number of opponent slots filled, not counting the local player. All players are present when
    /// this plus one equals _PlayersPerMatch, e.g. 3 in a four-player arena.
    /// </summary>
    private int mOpponentsInfoSet;
    private CGMatchArenaSettings.CGMatchAreana mArenaSelected;
    
    public static Action OnChallengeOffline;
    /// <summary>
    /// Buddy codes of the friends expected in a private match, or null for public matchmaking. It
    /// is static so ShowPreMatch can set it before the panel asset has loaded. Show,
    /// SetDataForPlayers and Update all read it, and only element 0 is used to look up a name.
    /// </summary>
    private static string[] mExpectingUsersList;
    private AudioSource mVSLoopCommon;
    /// <summary>
    /// Seconds left to wait for the invited friend. Update counts it down only while
    /// mExpectingUsersList is non-null.
    /// </summary>
    private float mWaitCountdown;

    //These to waits are for players and UI, we are forcing it to wait for two seconds before
    //actual match starts
    private float mPrematchWaitWaitCountdown;
    //for kitty deduction
    private float mPlayKittyCollectAnimDuration = 0;

    /// <summary>
    /// Rate in currency per second at which the bet labels fall during the collection animation,
    /// set in OnKittyCollectionAnimStart.
    /// </summary>
    private float mKittyDeductionDelta = 0;

    private float mPlayerKittyBetAmount;
    private float mMatchRewardAmount = 0;

    /// <summary>
    /// Only appended to in SetDataForPlayers and never read in this class.
    /// </summary>
    private List<KOTournamentPlayer> mPlayers = new List<KOTournamentPlayer>();

    public static Action OnPreMatchHidden = null;

    /// <summary>
    /// Stores the expected-users list first, because Show reads it on both paths. On first use the
    /// arena travels as load user data to OnPreMatchLoadEvent. Otherwise the arena is updated in
    /// place and Show runs only if the panel is hidden, so a panel that is already visible keeps
    /// its current slots.
    /// </summary>
    public static void ShowPreMatch(CGMatchArenaSettings.CGMatchAreana arenaSelected, string[] expectingUsersList=null)
    {
        mExpectingUsersList = expectingUsersList;
        if (GuiSingleton<UiOneVsOnePreMatch>.Instance == null) 
        {
            GuiManager.ShowTransitionPanel("loading", UiTransitionPanel.TextPriority.Overridable);
            ResourceManager.Load("onevsoneui.unity3d/Panel - OneVsOnePreMatch", OnPreMatchLoadEvent, ResourceManager.ResourceType.Object, arenaSelected);
        }
        else{
            if(GuiSingleton<UiOneVsOnePreMatch>.Instance.mArenaSelected!=arenaSelected)
                GuiSingleton<UiOneVsOnePreMatch>.Instance.mArenaSelected = arenaSelected;
            if(!GuiSingleton<UiOneVsOnePreMatch>.Instance.isShown)
                GuiSingleton<UiOneVsOnePreMatch>.Instance.Show();
        }
    }

    /// <summary>
    /// Closes any open popup so it does not cover the lobby.
    /// </summary>
    protected override void OnShown()
    {
        base.OnShown();
        if (Singleton<GuiManager>.Instance.Popup.isShown)
            Singleton<GuiManager>.Instance.Popup.Hide(true);
    }
    public static void HidePreMatch()
    {
        if (GuiSingleton<UiOneVsOnePreMatch>.Instance != null)
            GuiSingleton<UiOneVsOnePreMatch>.Instance.Hide();
    }

    /// <summary>
    /// Hides the local avatar and every opponent model. The loop starts at 1 because slot 0 is
    /// always the local player, whose model is AvatarManager.pCurrentPlayer. OnPanelHidden
    /// subscribes here and removes itself when it fires, so each Hide gets one notification.
    /// </summary>
    public override void Hide(bool animate=true) 
    {
        base.Hide();
        AvatarManager.pCurrentPlayer.gameObject.SetActive(false);
        OnDidHide += OnPanelHidden;
        AudioController.Stop("Versus_Searching_For_Opponent_Loop");

        for (int a = 1; a < mCurrentPlayersInfo._Players.Length; a++)
        {
            if (mCurrentPlayersInfo._Players[a]._Player != null)
            {
                string pUserID = mCurrentPlayersInfo._Players[a]._Player.UserID;
                PrototypeChallenger challenger = Singleton<ChallengerMannequin>.Instance.GetChallenger(pUserID);
                challenger.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Runs once the hide finishes, then notifies OnPreMatchHidden listeners and closes the profile
    /// UI.
    /// </summary>
    private void OnPanelHidden(GuiPanel panel)
    {
        OnDidHide -= OnPanelHidden;
        if(OnPreMatchHidden!=null)
            OnPreMatchHidden();
        UiProfile.HideUi(true);
    }


    /// <summary>
    /// Completion handler for the asynchronous asset load. The arena comes back as user data and is
    /// assigned before Show, because Show returns early when mArenaSelected is null. On error only
    /// a log line is written and the loading transition panel stays up.
    /// </summary>
    private static void OnPreMatchLoadEvent(ResourceEvent inEvent, string inPath, object inObject, object inUserdata)
    {
        if (inEvent == ResourceEvent.COMPLETE)
        {
            Utilities.Instantiate<UiOneVsOnePreMatch>(inObject, "UiOneVsOnePreMatch", Singleton<GuiManager>.Instance._Root.transform);
            GuiSingleton<UiOneVsOnePreMatch>.Instance.mArenaSelected = inUserdata as CGMatchArenaSettings.CGMatchAreana;
            GuiSingleton<UiOneVsOnePreMatch>.Instance.Show();
            GuiManager.HideTransitionPanel();
        }
        else if (inEvent == ResourceEvent.ERROR)
        {
            CGDebug.LogError("Failed to load the setting" + inPath);
        }
    }

    /// <summary>
    /// Each frame handles three independent timers: the friend-wait countdown, the pre-match header
    /// pause, and the bet-to-reward animation.
    /// </summary>
    public override void Update()
    {
        base.Update();
        // Private-match timeout. When the countdown crosses zero, the room is hidden and closed so
        // nobody else can join, and the user can either send a challenge or go back.
        if (mExpectingUsersList != null && mWaitCountdown > 0)
        {
            mWaitCountdown -= Time.deltaTime;
            if (mWaitCountdown < 0)
            {
                mWaitCountdown = 0;
                //Request user says can't play this mode, show challange button
                PhotonNetwork.room.IsVisible = false;
                PhotonNetwork.room.IsOpen = false;
                Singleton<GuiManager>.Instance.Popup.ShowPanel(Localization.Get("challenge_offline_msg"), Localization.Get("send_challenge"),
                    OnSendChallenge, Localization.Get("return_back"),OnReturnBack, true,
                    false, true, null, false, Localization.Get("challenge_offline_title"));
                AudioController.Stop("Versus_Searching_For_Opponent_Loop");
            }

            // The "00" format rounds to whole seconds with two digits, so 7.6 shows as "08" and 0
            // shows as "00".
            _WaitCountdown.text = string.Format("{0:00}", mWaitCountdown);
        }

        // The two-second pause starts only after every seat is filled. When it ends, the header
        // switches to the "prep match" text.
        if (mArenaSelected != null && mOpponentsInfoSet + 1 == mArenaSelected._PlayersPerMatch)
        {
            if (mPrematchWaitWaitCountdown > 0)
            {
                mPrematchWaitWaitCountdown -= Time.deltaTime;
                if (mPrematchWaitWaitCountdown < 0)
                {
                    mPrematchWaitWaitCountdown = 0;
                    _Header.text = Localization.Get("prep_match");
                }
            }
        }
        
        // Bet-collection animation. Every slot's bet label counts down from the stake while the
        // reward grows by the sum of all stakes. For example, a stake of 1000 over 4 seconds gives
        // a delta of 250 per second; in a two-player layout the reward rises by 500 per second
        // toward 2000 and is capped at _WinnerAmount. Both values are clamped so rounding past the
        // end does not overshoot.
        if (mPlayKittyCollectAnimDuration > 0)
        {
            mPlayerKittyBetAmount -= mKittyDeductionDelta*Time.deltaTime;
            if (mPlayerKittyBetAmount < 0)
            {
                mPlayerKittyBetAmount = 0;
            }

            for (int a = 0; a < mCurrentPlayersInfo._Players.Length; a++)
            {
                mCurrentPlayersInfo._Players[a]._BetAmount.text = Utilities.GetNumInUSFormat((int)mPlayerKittyBetAmount);
            }
            mMatchRewardAmount += mCurrentPlayersInfo._Players.Length*mKittyDeductionDelta*Time.deltaTime;
            
            if (mMatchRewardAmount > mArenaSelected._WinnerAmount)
            {
                mMatchRewardAmount = mArenaSelected._WinnerAmount;
            }
            mCurrentPlayersInfo._Reward.text = Utilities.GetNumInUSFormat((int)mMatchRewardAmount);
            
            mPlayKittyCollectAnimDuration -= Time.deltaTime;
        }
        else
        {
            // Once the animation timer has run out, the cash sound is stopped every frame, but
            // only after the audio system reports it is ready.
            if(AudioController.pIsReady)
                AudioController.Stop("Get_Cash_Loop");
        }
    }
    
    /// <summary>
    /// Rebuilds the lobby from scratch for the selected arena. It does nothing beyond the base Show
    /// until an arena is set.
    /// </summary>
    public override void Show(bool animate=true) 
    {
        base.Show(animate);
        if (mArenaSelected == null)
            return;
        
        // Public matchmaking. In a knockout tournament the header shows the stage name, with any
        // stage other than quarter- or semifinal treated as the final. The back button appears
        // only after the bot tutorial is complete.
        if (mExpectingUsersList == null)
        {
            bool isKOTournament = DalvarenFSM.pInstance != null && DalvarenFSM.pInstance.current.name == "KOTournament";
            if (isKOTournament)
            {
                KOTournamentPlayer playerKoTournament = PlayerManager.GetLocalPlayer<KOTournamentPlayer>();
                string stage = "final";
                if (playerKoTournament.pCurrentStage == TournamentStages.QuarterFinal)
                {
                    stage = "quarterfinal";
                }
                else if(playerKoTournament.pCurrentStage == TournamentStages.SemiFinal)
                {
                    stage = "semifinal";
                }

                _Header.text = Localization.Get(stage).ToUpper();
            }
            else
            {
                _Header.text = Localization.Get("searching_opponent");

            }
            bool isTutorialComplete = Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialvsBot");
            _BackButton.gameObject.SetActive(isTutorialComplete);
            _WaitCountdown.gameObject.SetActive(false);
        }
        else
        {
            // Private match: there is no back button, and the header names the friend found for
            // the first buddy code. The wait time comes from game config and is counted down by
            // Update.
            _BackButton.gameObject.SetActive(false);
            _WaitCountdown.gameObject.SetActive(true);
            CGPlayerInfo playerInfo = FriendManager.GetFriendByBuddyCode(mExpectingUsersList[0]);
            _Header.text = string.Format(Localization.Get("waiting_for_friend"), playerInfo.Name);
            mWaitCountdown = GameDataConfig.GetInt("PrivateMatchWaitDuration");
        }

        // Any _PlayersPerMatch other than 2 uses the four-player layout.
        PreMatchPlayersInfo requiredInfo = mArenaSelected._PlayersPerMatch == 2 ? _2PlayersMatchInfo : _4PlayersMatchInfo;
        
        if (mCurrentPlayersInfo != requiredInfo)
        {
            if(mCurrentPlayersInfo!=null)
                mCurrentPlayersInfo._ParentGO.SetActive(false);
            
            requiredInfo._ParentGO.SetActive(true);
            mCurrentPlayersInfo = requiredInfo;
        }

        // Clears every slot, including slot 0, which is refilled below. This lets
        // SetDataForPlayers find empty opponent slots by their null _Player.
        foreach (UiPreMatchPlayerInfo info in mCurrentPlayersInfo._Players)
        {
            info._Parent.SetActive(false);
            info._Player = null;

            if (info._SearchAnim != null)
            {
                info._SearchAnim.Play("Idle");
            }
        }

        mCurrentPlayersInfo._Reward.text = "0";

        // Resetting the count here lets a reused panel start matchmaking again from zero
        // opponents.
        mOpponentsInfoSet = 0;
        
        if (GuiSingleton<UiCommonBackground>.Instance != null)
        {
            GuiSingleton<UiCommonBackground>.Instance.Show();
        }

        // PlacePlayersOnMarkers reads mCurrentPlayersInfo, so it has to run after the layout has
        // been chosen above.
        PlacePlayersOnMarkers();
        StartCoroutine(WaitAndPlaySearchSFX());

        //Set ourdata
        mCurrentPlayersInfo._Players[0]._Parent.SetActive(true);
        mCurrentPlayersInfo._Players[0]._Name.text = Localization.Get("you");
        mCurrentPlayersInfo._Players[0]._PlayerPic.ProfilePic.SetTexture(UserData.pPicture);
        mCurrentPlayersInfo._Players[0]._BetAmount.transform.parent.gameObject.SetActive(true);
        mCurrentPlayersInfo._Players[0]._Level.text =MedalSystemManager.GetCurrentMedalCount().ToString();
        mCurrentPlayersInfo._Players[0]._Country.mainTexture = UserData.GetCountryFlag();
        mCurrentPlayersInfo._Reward.transform.parent.gameObject.SetActive(true);
        mCurrentPlayersInfo._Players[0]._BetAmount.text = Utilities.GetNumInUSFormat(mArenaSelected._BetAmount);

        int totalMatches = UserData.pInstance.GetPlayersTotalMatches();
        // Funnel event for a player's early matchmaking. When the stored total is 1, the event
        // name is built with 2.
        if (totalMatches == 1)
        {
            totalMatches++;
            string eventName = string.Format(CGAnalyticEventsData.pInstance._MatchMakingStarts, totalMatches.ToString());
            CGAnalyticsManager.SendFunnelEvent(CGAnalyticEventsData.pInstance._GameProgressFunnel, eventName);
        }

        // The match length is shown only while the bot-match tutorial flow is unfinished.
        if (mCurrentPlayersInfo._MatchDuration != null && !SHBasicsTutorialFlowManager.FinishedBotMatches())
        {
            mCurrentPlayersInfo._MatchDuration.transform.parent.gameObject.SetActive(true);
            mCurrentPlayersInfo._MatchDuration.text = mArenaSelected._PlayDuration+"s";
        }
    }

    /// <summary>
    /// Starts the searching loop after half a second, unless either the loop or the match-found
    /// sound is already playing. The handle is kept so OnFoundAnimStarted can stop this exact
    /// sound.
    /// </summary>
    private IEnumerator WaitAndPlaySearchSFX()
    {
        yield return new WaitForSeconds(0.5f);
        if (!AudioController.IsPlayingSound("Versus_Searching_For_Opponent_Loop") && !AudioController.IsPlayingSound("Tournament_Match_Found"))
        {
            mVSLoopCommon = AudioController.PlaySFX("Versus_Searching_For_Opponent_Loop", true, "SFX");
        }
    }

    /// <summary>
    /// Hides the back button as soon as any player is reported. Slots are filled by a coroutine,
    /// because the player's avatar data may not be available yet.
    /// </summary>
    public void SetPlayerData(KOTournamentPlayer player, bool showBetAmount=true)
    {
        _BackButton.gameObject.SetActive(false);
        StartCoroutine(SetDataForPlayers(player, showBetAmount));
    }

    /// <summary>
    /// Waits until both the customised avatar data and the picture have loaded, so the slot never
    /// shows a partial player.
    /// </summary>
    private IEnumerator SetDataForPlayers(KOTournamentPlayer inPlayer, bool showBet)
    {
        yield return new WaitUntil(()=>
        {
            return inPlayer.CustomisedAvatarData != null && inPlayer.pAvatarPicture!=null;
        });
        int idx = 0;
        // Opponents take the first slot from 1 upward whose _Player is null. If no slot is empty,
        // idx keeps the incremented count, and a slot is written only when that count is below the
        // slot array length. The local player fills no slot but still goes on to the completion
        // check.
        if (!inPlayer.IsLocal)
        {
            mOpponentsInfoSet++;
            idx = mOpponentsInfoSet;
            for (int a = 1; a < mCurrentPlayersInfo._Players.Length; a++)
            {
                if (mCurrentPlayersInfo._Players[a]._Player == null)
                {
                    idx = a;
                    break;
                }
            }
            if (idx < mCurrentPlayersInfo._Players.Length)
            {
                mPlayers.Add(inPlayer);
                mCurrentPlayersInfo._Players[idx]._Player = inPlayer;
                mCurrentPlayersInfo._Players[idx]._Name.text = inPlayer.IsLocal ? Localization.Get("you") : inPlayer.Name;
                mCurrentPlayersInfo._Players[idx]._BetAmount.transform.parent.gameObject.SetActive(showBet);
                mCurrentPlayersInfo._Players[idx]._Level.text = inPlayer.CurrentMedal.ToString();
                mCurrentPlayersInfo._Players[idx]._Country.mainTexture = inPlayer.GetCountry();
                mCurrentPlayersInfo._Reward.transform.parent.gameObject.SetActive(showBet);
                mCurrentPlayersInfo._Players[idx]._BetAmount.text = Utilities.GetNumInUSFormat(mArenaSelected._BetAmount);
                mCurrentPlayersInfo._Players[idx]._PlayerPic.Set(inPlayer);
                // Plays the "Found" animation on this slot. OnFoundAnimComplete later matches the
                // animation back to the slot in order to show the 3D model.
                mCurrentPlayersInfo._Players[idx]._SearchAnim.Play("Found");
            }

        }
        // Runs once the last seat is filled: it sends the matchmaking-complete funnel event for a
        // player's first two matches, updates the header, stops the friend wait, and starts the
        // two-second pause outside tournaments.
        if (mOpponentsInfoSet + 1 == mArenaSelected._PlayersPerMatch)
        {
            int totalMatches = UserData.pInstance.GetPlayersTotalMatches();

            if (totalMatches <= 2)
            {
                string eventName = string.Format(CGAnalyticEventsData.pInstance._MatchMakingComplete, totalMatches.ToString());
                CGAnalyticsManager.SendFunnelEvent(CGAnalyticEventsData.pInstance._GameProgressFunnel, eventName);
            }

            // Unlike in Show, DalvarenFSM.pInstance is read here without a null check.
            bool isKOTournament = DalvarenFSM.pInstance.current.name == "KOTournament";
            if (mExpectingUsersList == null)
            {
                if (!isKOTournament)
                {
                    _Header.text = Localization.Get("opponentFound");
                }
            }
            else
            {
                CGPlayerInfo playerInfo = FriendManager.GetFriendByBuddyCode(mExpectingUsersList[0]);
                _Header.text = string.Format(Localization.Get("friend_joined"), playerInfo.Name);
            }
            _WaitCountdown.gameObject.SetActive(false);
            mWaitCountdown = 0;
            if (!isKOTournament)
            {
                mPrematchWaitWaitCountdown = 2;
            }
        }
    }

    /// <summary>
    /// Called when a slot's search animation finishes. It finds the slot whose _SearchAnim is the
    /// animation that finished, then shows that opponent's model without its ball. The model goes
    /// on the marker for the current screen shape: 3:4, the iPhone X ratio, or the default 9:16.
    /// </summary>
    public void OnFoundAnimComplete(Anim3D anim3D)
    {
        AudioController.PlaySFX("Tournament_Match_Found", false, "SFX");
        for (int a = 0; a < mCurrentPlayersInfo._Players.Length; a++)
        {
            if (mCurrentPlayersInfo._Players[a]._SearchAnim == anim3D)
            {
                string pUserID = mCurrentPlayersInfo._Players[a]._Player.UserID;
                PrototypeChallenger challenger = Singleton<ChallengerMannequin>.Instance.GetChallenger(pUserID);
                challenger.ballRenderer.enabled = false;
                challenger.gameObject.SetActive(true);

                if (MobileUtilities.IsScreen3_4())
                {
                    Singleton<ChallengerMannequin>.Instance.PlaceChallengerOnMarker(mCurrentPlayersInfo._Players[a]._Marker3_4,
                        pUserID, mCurrentPlayersInfo._Players[a]._Player.CustomisedAvatarData._Gender);
                }
                else if (MobileUtilities.IsIPhoneX())
                {
                    Singleton<ChallengerMannequin>.Instance.PlaceChallengerOnMarker(mCurrentPlayersInfo._Players[a]._Marker9_19,
                        pUserID, mCurrentPlayersInfo._Players[a]._Player.CustomisedAvatarData._Gender);
                }
                else
                {
                    Singleton<ChallengerMannequin>.Instance.PlaceChallengerOnMarker(mCurrentPlayersInfo._Players[a]._Marker9_16,
                        pUserID, mCurrentPlayersInfo._Players[a]._Player.CustomisedAvatarData._Gender);
                }
                
                // Even slots face in from the left and odd slots from the right. In a two-player
                // layout, slot 0 (the local user) is on the left and slot 1 on the right.
                if(a%2 == 0)
                    challenger.SetPositionMode(PositionMode.ChallengeAcceptedFromLeft); 
                else
                    challenger.SetPositionMode(PositionMode.ChallengeAcceptedFromRight); 
                
                mCurrentPlayersInfo._Players[a].RepositionSearchWidget();
                mCurrentPlayersInfo._Players[a]._Parent.SetActive(true);
                break;
            }
        }
    }

    /// <summary>
    /// Puts the local avatar on slot 0's marker for the current screen shape and hides its ball.
    /// </summary>
    private void PlacePlayersOnMarkers()
    {
        AvatarManager.pCurrentPlayer.gameObject.SetActive(true);
        Singleton<PlayerModelAligner>.Instance.SetPositionMode(PositionMode.ChallengeAcceptedFromLeft);
        Singleton<Mannequin>.Instance.ballRenderer.gameObject.SetActive(false);

        if (MobileUtilities.IsScreen3_4())
        {
            Singleton<Mannequin>.Instance.player.transform.position = mCurrentPlayersInfo._Players[0]._Marker3_4.position;
            Singleton<Mannequin>.Instance.player.transform.rotation = mCurrentPlayersInfo._Players[0]._Marker3_4.rotation;
        }
        else if (MobileUtilities.IsIPhoneX())
        {
            Singleton<Mannequin>.Instance.player.transform.position = mCurrentPlayersInfo._Players[0]._Marker9_19.position;
            Singleton<Mannequin>.Instance.player.transform.rotation = mCurrentPlayersInfo._Players[0]._Marker9_19.rotation;
        }
        else
        {
            Singleton<Mannequin>.Instance.player.transform.position = mCurrentPlayersInfo._Players[0]._Marker9_16.position;
            Singleton<Mannequin>.Instance.player.transform.rotation = mCurrentPlayersInfo._Players[0]._Marker9_16.rotation;     
        }
    }

    /// <summary>
    /// Subscribes before hiding so OnBackPanelHidden runs once the hide finishes. The room is
    /// closed when nobody else is in it, and left otherwise.
    /// </summary>
    public void OnBackButton()
    {
        OnDidHide += OnBackPanelHidden;
        Hide();
        if (PhotonNetwork.otherPlayers.Length == 0)
        {
            CGMultiplayerManager.CloseRoom();
        }
        else
        {
            CGMultiplayerManager.LeaveRoom();
        }
    }

    /// <summary>
    /// Returns to one-on-one stage selection, re-enables friend notifications, and clears every
    /// challenger model before notifying OnBackClicked listeners.
    /// </summary>
    private void OnBackPanelHidden(GuiPanel obj)
    {
        OnDidHide -= OnBackPanelHidden;
        FriendManager.pCanShowNotification = true;
        UiStageSelection.ShowStageSelection("OneVsOne", null);
        GuiSingleton<UiCommonBackground>.Instance.Show();
        Singleton<ChallengerMannequin>.Instance.ResetChallengers();
        if (OnBackClicked != null)
        {
            OnBackClicked();
        }
    }

    /// <summary>
    /// Handler for the "send challenge" button of the friend-timeout popup. It only forwards to
    /// OnChallengeOffline.
    /// </summary>
    private void OnSendChallenge()
    {
        if (OnChallengeOffline != null)
            OnChallengeOffline();
    }

    /// <summary>
    /// Handler for the "return back" button of the timeout popup. It adds the arena stake back as
    /// soft currency, closes the room, and moves to the friends screen.
    /// </summary>
    private void OnReturnBack()
    {
        UserData.pInstance.AddCurrency(CurrencyType.SoftCurrency, mArenaSelected._BetAmount);
        CGMultiplayerManager.CloseRoom();
        Hide(true);
        DalvarenFSM.pInstance.ChangeState("ChallengeFriends");
        UiPlayWithFriends.ShowUI("Friends");
    }

    /// <summary>
    /// Stops the cash loop when the app loses focus, so it does not keep playing in the background.
    /// </summary>
    private void OnApplicationFocus(bool hasFocus)
    {
        if (!hasFocus)
        {
            if (AudioController.IsPlayingSound("Get_Cash_Loop"))
                AudioController.Stop("Get_Cash_Loop");
        }
    }

    /// <summary>
    /// Returns the first opponent slot, from 1 upward, whose root is inactive in the hierarchy. It
    /// returns 0 when every opponent slot is active or no layout is set.
    /// </summary>
    private int GetCurrentInfoSet()
    {
        if (mCurrentPlayersInfo != null)
        {
            for (int a = 1; a < mCurrentPlayersInfo._Players.Length; a++)
            {
                if (!mCurrentPlayersInfo._Players[a]._Parent.activeInHierarchy)
                    return a;
            }
        }

        return 0;
    }

    /// <summary>
    /// Frees the first slot whose player has a buddy code and has exited, removing that model and
    /// lowering the opponent count. One exited player is handled per call because of the break.
    /// </summary>
    public void OnPlayerDisconnect()
    {
        if (mCurrentPlayersInfo != null)
        {
            for (int a = 0; a < mCurrentPlayersInfo._Players.Length; a++)
            {
                if (mCurrentPlayersInfo._Players[a]._Player != null && 
                    !string.IsNullOrEmpty(mCurrentPlayersInfo._Players[a]._Player.BuddyCode) && 
                    mCurrentPlayersInfo._Players[a]._Player.pStatus == Player.Status.Exited)
                {
                    Singleton<ChallengerMannequin>.Instance.RemoveChallenger(mCurrentPlayersInfo._Players[a]._Player.BuddyCode);
                    mCurrentPlayersInfo._Players[a]._Parent.SetActive(false);
                    mCurrentPlayersInfo._Players[a]._Player = null;
                    mOpponentsInfoSet--;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Starts the bet-collection animation that Update plays. The duration is the first slot's
    /// particle duration, or 4 seconds when that slot has no particle system. For example, a stake
    /// of 500 over 2 seconds gives a delta of 250 per second.
    /// </summary>
    public void OnKittyCollectionAnimStart()
    {
        AudioController.PlaySFX("Get_Cash_Loop", true, "SFX");
        for (int a = 0; a < mCurrentPlayersInfo._Players.Length; a++)
        {
            mCurrentPlayersInfo._Players[a]._AmountBettingParticles.gameObject.SetActive(true);
        }
        mPlayKittyCollectAnimDuration = mCurrentPlayersInfo._Players[0]._AmountBettingParticles == null ? 4:mCurrentPlayersInfo._Players[0]._AmountBettingParticles.main.duration;
        mPlayerKittyBetAmount = mArenaSelected._BetAmount;

        mKittyDeductionDelta = mPlayerKittyBetAmount/mPlayKittyCollectAnimDuration;

        mMatchRewardAmount = 0;
    }

    /// <summary>
    /// Stops the searching loop started by WaitAndPlaySearchSFX, using the saved handle.
    /// </summary>
    public void OnFoundAnimStarted()
    {
        AudioController.Stop(mVSLoopCommon);
    }

    #region PlayersInfoConfigs
    /// <summary>
    /// Inspector-configured set of widgets for one layout: its root, the shared reward and duration
    /// labels, and one entry per seat.
    /// </summary>
    [System.Serializable]
    public class PreMatchPlayersInfo
    {
        public GameObject _ParentGO;
        public UILabel _Reward;
        public UILabel _MatchDuration;
        public UiPreMatchPlayerInfo[] _Players;
    }

    /// <summary>
    /// Inspector-configured widgets and 3D markers for one seat. _Player is null while the seat is
    /// empty.
    /// </summary>
    [System.Serializable]
    public class UiPreMatchPlayerInfo
    {
        public GameObject _Parent;
        public UIHUDPlayerPic _PlayerPic;
        public UILabel _Name;
        public UILabel _Level;
        public UILabel _BetAmount;
        public UITexture _Country;
        public Transform _Marker3_4;
        public Transform _Marker9_16;
        public Transform _Marker9_19;
        public KOTournamentPlayer _Player;
        public ParticleSystem _AmountBettingParticles;
        public Anim3D _SearchAnim;
        public Anim3D _RepositionAnim;

        private bool mIsTweeningDone;
        private bool mIsRepositionAnimDone;

        /// <summary>
        /// Moves the search widget onto the player picture, and reparents it once both the tween
        /// and the reposition animation have reported done.
        /// </summary>
        public void RepositionSearchWidget()
        {
            _RepositionAnim._OnAnimationDone.AddListener(OnAnimDone);
            var tween = TweenPosition.Begin(_RepositionAnim.gameObject, _RepositionAnim._Anims[0]._ScaleDuration, _PlayerPic.transform.position);
            tween.AddOnFinished( OnSearchWidgetRepositioned);
            UtBehaviour.RunCoroutine(SetParent(0.5f));
        }

        private void OnSearchWidgetRepositioned()
        {
            mIsTweeningDone = true;
        }

        private void OnAnimDone(Anim3D anim3D, string animName)
        {
            mIsRepositionAnimDone = true;
        }

        /// <summary>
        /// Checks every `duration` seconds until both completion flags are set, then waits one more
        /// second before moving the widget under the name label's parent.
        /// </summary>
        private IEnumerator SetParent(float duration)
        {
            WaitForSeconds wait = new WaitForSeconds(duration);
            while (!mIsTweeningDone || !mIsRepositionAnimDone)
            {
                yield return wait;
            }
            yield return new WaitForSeconds(1);
            _RepositionAnim.transform.parent = _Name.transform.parent;
        }
    }
    #endregion
}
