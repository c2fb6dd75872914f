/*
 * Runs the client side of a knockout-style soccer match session: joining a networked room,
 * charging the entry bet and medals, driving each match from pre-match cutscene to countdown,
 * play, time-out and post-match screens, then settling rewards, achievements and analytics. The
 * manager works through base-class callbacks from CGGameManagerBase in roughly this order: room
 * join, players added, local player entering gameplay, countdown done, match started, match ended
 * or tied or aborted, and optionally a rematch that loops back to the pre-match stage. Player
 * readiness is signalled by moving each player's pStatus forward, and several steps wait in
 * coroutines until a cutscene, UI panel or network connection is available. Shared state includes
 * the cached local player, the room hash key kept in sync through room properties, medals taken at
 * join for later refund, and counters used by achievements across rematches.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Fabric.Crashlytics;

using SelneRa;
using SelneRa.UI;
using SelneRa.Networking;
using SelneRa.Gameplay;
using SelneRa.Gameplay.KOTournament;
using SelneRa.Gameplay.Achievements;
using SelneRa.SoccerHeroes.Gameplay.MedalSystem;
using SelneRa.SoccerHeroes.Gameplay;
using SelneRa.SoccerHeroes.Cutscene;
using SelneRa.SoccerHeroes.Cutscene.MatchStart;
using SelneRa.SoccerHeroes.Gameplay.Avatar;

public class KOTournamentManager : CGGameManagerBase
{
    /// <summary>
    /// Crashlytics custom-key names; they are filled in when the local player enters gameplay and
    /// reset to "-" once the post-match cutscene ends.
    /// </summary>
    public const string CRASH_KEY_BOT_COUNT = "Bots in match";
    public const string CRASH_KEY_PLAYER_COUNT = "Players in match";
    public const string CRASH_KEY_GAMETYPE = "Game Type";

    /// <summary>
    /// Value written to the popup's _SubState while a remote rematch invitation is pending, so
    /// HandleShopHidden can reopen the invitation after the shop closes.
    /// </summary>
    public const string REMATCH_INVITATION = "RematchInvitaion";
    /// <summary>
    /// PlayerPrefs key counting matches recorded as lost; it is raised when the bet is taken at
    /// join and lowered again on a final-stage win.
    /// </summary>
    public const string MATCH_LOST = "MatchLost";
    /// <summary>
    /// Room property key under which the master client publishes the shared room hash key for all
    /// clients.
    /// </summary>
    public const string Room_Hash_Key = "room_hash_key";
    /// <summary>
    /// Room property holding a running average of real players' medal counts, updated as each local
    /// player is added.
    /// </summary>
    public const string REAL_PLAYERS_AVG_MEDALS = "realPlayersAvgMedals";
    /// <summary>
    /// Mode of the current session; it selects bet charging, medal deduction, achievements and
    /// which analytics events are sent.
    /// </summary>
    public static GameType CurrentGameType;
    public static Action OnLocalMatchEnded;

    /// <summary>
    /// Shared key for the room; replaced by the master's generated value or by the room property
    /// once the local player is added to a match.
    /// </summary>
    protected string mRoomHashKey = "abcd1234";
    protected MatchLogic mMatchLogic;
    protected KOTournamentStageMatch mStageMatch;
    /// <summary>
    /// True when no kick is in flight. Cleared on kick and set again when the scenario completes,
    /// so Update can delay wrapping up a timed-out match until the current shot resolves.
    /// </summary>
    private bool mIsLocalPlayerShotCompleted = true;
    /// <summary>
    /// Distinguishes the first OnJoinedRoom after JoinTournament from later rejoins; only the first
    /// one initialises the player manager.
    /// </summary>
    protected bool mIsFirstJoin = true;
    /// <summary>
    /// Guards the one-time charge of bet, medals and loss counters in AddPlayersToMatch; cleared on
    /// a fresh first join and when a rematch is accepted so the next match charges again.
    /// </summary>
    protected bool mIsStatsUpdated;

    private KOTournamentPlayer mLocPlayer;

    /// <summary>
    /// Lazily caches the local player from PlayerManager; while no local player exists it keeps
    /// returning null and retries on the next access.
    /// </summary>
    protected KOTournamentPlayer pLocalPlayer
    {
        get
        {
            if (mLocPlayer == null)
            {
                mLocPlayer = PlayerManager.GetLocalPlayer<KOTournamentPlayer>();
            }
            return mLocPlayer;
        }
    }

    /// <summary>
    /// Set by the stage match's time-over callback; Update reads it to trigger the end-of-match
    /// sequence.
    /// </summary>
    private bool mIsLocalMatchTimeOver;

    /// <summary>
    /// Seconds left to answer a rematch request. Update counts it down each frame and marks the
    /// local player RematchRejected when it reaches zero; setting it to 0 stops the countdown.
    /// </summary>
    private float mWaitCountDown;
    private bool mIsLocalRequestedRematch;
    private SelectGearsPanel mSelectGearsPanel;
    private bool mMatchAborted;
    private bool mLostAMatch;
    /// <summary>
    /// Final-stage wins since the last JoinTournament, which spans rematches against the same room;
    /// reaching 3 unlocks the "triple vs the same" achievement.
    /// </summary>
    private int mMatchesWonWithSameOpponent;
    /// <summary>
    /// Ties the local player went through before the current win; reset when the local player is
    /// added to a match and checked for the extra-time achievement.
    /// </summary>
    private int mMatchTiedCountBeforeWinning;
    /// <summary>
    /// Kept after a match ends so the post-match cutscene and UI can still refer to it; copied into
    /// mStageMatch when the post-match UI opens.
    /// </summary>
    private KOTournamentStageMatch mPreviousMatchEnded;
    /// <summary>
    /// Medals actually removed when the local player joined, measured as before-minus-after so a
    /// deduction capped by a low balance is recorded at its real size.
    /// </summary>
    private int mMedalsDeductedOnJoin;
    /// <summary>
    /// Tier of the current session, used for medal amounts and won-match stats; -1 means unset and
    /// DeInit restores it.
    /// </summary>
    public static int CurrentTier = -1;

    /// <summary>
    /// Wires the manager to the scene's MatchLogic and its scenario and player events. A MatchLogic
    /// must already be in the scene, since the next lines dereference it at once.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        mMatchLogic = FindObjectOfType<MatchLogic>();
        ScenarioLogic.OnScenarioStart += OnScenarioReady;

        // Marks that a shot is in flight; the scenario-complete handler below clears it again.
        ScenarioLogic.OnKick += () => { mIsLocalPlayerShotCompleted = false; };

        mMatchLogic.scenarioLogic.player.OnApproachAnimationStart += OnApproachAnimStarts;
        mMatchLogic.scenarioLogic.player.OnApproachAnimationComplete += OnPlayerApproachAnimEnds;

        mMatchLogic.scenarioLogic.OnScenarioComplete += (ScenarioLogic arg1, bool arg2, bool agr2) => { mIsLocalPlayerShotCompleted = true; };

    }

    /// <summary>
    /// Tears down a session: hides HUD and pre/post-match screens, resets challengers, stops any
    /// movie, and unsubscribes the handlers added in Start, on countdown and on connectivity. Also
    /// called from OnLocalPlayerMatchAborted.
    /// </summary>
    public override void DeInit()
    {
        base.DeInit();
        CurrentTier = -1;
        UiHudOneVsOne.HideHud();
        mMatchLogic.DeInitialize();
        if (GuiSingleton<UiOneVsOnePreMatch>.Instance != null && GuiSingleton<UiOneVsOnePreMatch>.Instance.isShown)
        {
            UiOneVsOnePreMatch.HidePreMatch();
        }

        if (GuiSingleton<UiOneVsOnePostMatch>.Instance != null && GuiSingleton<UiOneVsOnePostMatch>.Instance.isShown)
        {
            UiOneVsOnePostMatch.HidePostmatch(true);
        }
        ChallengerMannequin.Instance.ResetChallengers();

        ScenarioLogic.OnScenarioStart -= OnScenarioReady;
        mMatchLogic.scenarioLogic.player.OnApproachAnimationStart -= OnApproachAnimStarts;
        mMatchLogic.scenarioLogic.player.OnApproachAnimationComplete -= OnPlayerApproachAnimEnds;
        ConnectivityMonitor.RemoveListener(OnInternetStateChange);
        HeaderTextManager.HideUi();
        if (mSelectGearsPanel != null)
        {
            mSelectGearsPanel.Hide(false);
        }
        if (CutsceneManager.IsMovieAlive)
        {
            CutsceneManager.StopMovie();
        }
        mMatchLogic.scenarioLogic._Countdown.OnCountDownDone -= OnCountDownDone;
        mMatchLogic.scenarioLogic.RemovePlayerPlatform(true);
    }

    /// <summary>
    /// Starts a new tournament join; the resets here scope mIsFirstJoin and the same-opponent win
    /// tracking to this join and any rematches that follow it.
    /// </summary>
    public override void JoinTournament(CGMatchArenaSettings.CGMatchAreana settings)
    {
        base.JoinTournament(settings);
        mIsFirstJoin = true;

        mMatchesWonWithSameOpponent = 0;
        mLostAMatch = false;
    }

    /// <summary>
    /// Per-frame work: the rematch answer timeout and the deferred end of a timed-out match.
    /// </summary>
    protected override void Update()
    {
        base.Update();

        // Example: with RematchWaitDuration at its default of 15, about 15 seconds after the
        // request the local player is marked RematchRejected unless an answer has set the
        // countdown to 0 first.
        if (mWaitCountDown > 0 && pLocalPlayer != null)
        {
            mWaitCountDown -= Time.deltaTime;
            if (mWaitCountDown <= 0)
            {
                pLocalPlayer.pStatus = Player.Status.RematchRejected;
            }
        }

        // All three conditions must hold: time is over, no kick is mid-flight, and MatchLogic is
        // not already ending the match. A time-out during a kick waits here until
        // OnScenarioComplete sets the shot flag back to true.
        if (mIsLocalMatchTimeOver && mIsLocalPlayerShotCompleted && !MatchLogic.pIsMatchingEndingNow)
        {
            WrapUpLocalMatch();
        }
    }


    /// <summary>
    /// Always builds a KOTournamentStageMatch whatever T is, initialises it with the arena, then
    /// casts through object. A T that the stage match cannot be cast to throws
    /// InvalidCastException.
    /// </summary>
    protected override T CreateStageMatch<T>(TournamentStages stage, int groupAllowed)
    {
        var stageMatch = base.CreateStageMatch<KOTournamentStageMatch>(stage, groupAllowed);
        stageMatch.Init(mArena);
        return (T)(object)stageMatch;
    }

    /// <summary>
    /// In public rooms, if any other player is inactive, this returns right after the base call,
    /// skipping player-manager init and the bot join timer for this join.
    /// </summary>
    public override void OnJoinedRoom()
    {
        base.OnJoinedRoom();
        if (!pIsPrivateTournament)
        {
            PhotonPlayer[] players = PhotonNetwork.otherPlayers;
            foreach (PhotonPlayer player in players)
            {
                if (player.IsInactive)
                {
                    return;
                }
            }
        }

        // On the first join, the SHPlayerManager is initialised and the base join runs a second
        // time. Later joins only refresh the bot join timer.
        if (mIsFirstJoin)
        {
            mIsStatsUpdated = false;
            PlayerManager.Init<SHPlayerManager>();
            base.OnJoinedRoom();
        }
        else
        {
            RefreshBotJoinTimer();
        }
        mIsFirstJoin = false;
    }

    /// <summary>
    /// For the local player only, before the base adds it, this stores score and medal stats on the
    /// player and folds its medals into the room's real-player average.
    /// </summary>
    protected override void OnPlayersAddingToRoom(Player player)
    {
        if (player.IsLocal)
        {
            ConnectivityMonitor.AddListener(OnInternetStateChange);
            if (UserData.pInstance != null)
            {
                pLocalPlayer.AvgScore = UserData.pInstance.GetMultiplayerAvgScore(mArena._Name);
                pLocalPlayer.CurrentMedal = MedalSystemManager.GetCurrentMedalCount();
                // Example: a room average of 400 and a local count of 600 with two players present
                // gives (400 + 600) / 2 = 500 using integer division. When the local player is
                // alone, the average becomes its own count.
                int averageMedals = CGMultiplayerManager.GetRoomProperty(REAL_PLAYERS_AVG_MEDALS, 0);
                if (PlayerManager.Players.Count > 1)
                {
                    averageMedals = (averageMedals + MedalSystemManager.GetCurrentMedalCount()) / 2;
                }
                else
                {
                    averageMedals = MedalSystemManager.GetCurrentMedalCount();
                }
                CGMultiplayerManager.SetRoomProperty(REAL_PLAYERS_AVG_MEDALS, averageMedals);
            }
        }
        base.OnPlayersAddingToRoom(player);
    }

    /// <summary>
    /// After the base places a player into a stage match, the local player's entry is charged once
    /// per match and the shared room hash key is settled. Then the avatar-dependent setup runs in
    /// OnPlayersAdded.
    /// </summary>
    protected override void AddPlayersToMatch(CGKOTournamentPlayer player, TournamentStages stage)
    {
        base.AddPlayersToMatch(player, stage);
        if (CGMatch.pCurrentMatch != null)
        {
            List<Player> players = CGMatch.pCurrentMatch.GetPlayersInMatch<Player>();
            if (player.IsLocal && !mIsStatsUpdated)
            {
                // The match is booked as a loss up front: a lost-match stat, the MATCH_LOST pref,
                // the bet and the lose-amount of medals. The win path in
                // WaitAndUpdateMatchEndStats reverses the loss counters and refunds the medals, so
                // an abandoned match stays counted as lost.
                if (players.Count >= 1)
                {
                    UserData.pInstance.AddTieredMatchesLostForMode(mArena._Id, 1, CurrentGameType);
                    PlayerPrefs.SetInt(MATCH_LOST, PlayerPrefs.GetInt(MATCH_LOST, 0) + 1);
                    // The bet is charged here only after the bot tutorial, and never for
                    // WithFriends. That mode pays its bet in OnLocalPlayerEnteringGamePlay
                    // instead.
                    if (Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialvsBot"))
                    {
                        if (CurrentGameType != GameType.WithFriends)
                        {
                            UserData.pInstance.SubtractCurrency(CurrencyType.SoftCurrency, mArena._BetAmount);
                        }
                        if (CurrentGameType == GameType.OneVsOne || CurrentGameType == GameType.OneVsThree)
                        {
                            CGAnalyticEventsData.pInstance.RecordCurrencySpentEvent(CurrencyType.SoftCurrency, mArena._BetAmount, CurrentGameType.ToString());
                        }
                    }
                    mMedalsDeductedOnJoin = 0;
                    if (CurrentGameType == GameType.OneVsOne || CurrentGameType == GameType.OneVsThree)
                    {
                        // Medals are measured before and after the deduction so
                        // mMedalsDeductedOnJoin holds what was really taken. Other modes leave it
                        // at 0, so a win refunds nothing.
                        int medalsBeforeDeduction = MedalSystemManager.GetCurrentMedalCount();
                        MedalSystemManager.AddOrDeductCurrentAmount(MedalSystemManager.GetAmountOnLoseForMode(CurrentGameType, CurrentTier), false);
                        mMedalsDeductedOnJoin = medalsBeforeDeduction - MedalSystemManager.GetCurrentMedalCount();
                    }
                    UserData.pInstance.AddTieredMatchesCompleatedForMode(mArena._Id, 1, CurrentGameType);
                    mIsStatsUpdated = true;
                }
                // The master builds the key from a unique key plus the local user id and publishes
                // it. Other clients read the room property, fall back to the default, and are
                // later updated through OnPhotonCustomRoomPropertiesChanged.
                if (CGMultiplayerManager.pIsMaster)
                {
                    mRoomHashKey = Utilities.GetUniqueKey(false) + player.UserID;
                    CGMultiplayerManager.SetRoomProperty(Room_Hash_Key, mRoomHashKey);
                }
                else
                {
                    mRoomHashKey = CGMultiplayerManager.GetRoomProperty(Room_Hash_Key, "abcd1234");
                }
            }

            // For WithFriends, the currency-spent analytics event fires when the match's player
            // list holds exactly two players, on every client's call that sees that count.
            if (CurrentGameType == GameType.WithFriends)
            {
                if (players.Count == 2)
                {
                    CGAnalyticEventsData.pInstance.RecordCurrencySpentEvent(CurrencyType.SoftCurrency, mArena._BetAmount, CurrentGameType.ToString());
                }
            }
        }
        StartCoroutine(OnPlayersAdded(player));
    }

    /// <summary>
    /// Waits, with no timeout, until the player's avatar data arrives. Remote players then get a
    /// mannequin and outfit, while the local player's tie counter is reset for the new match.
    /// </summary>
    private IEnumerator OnPlayersAdded(CGKOTournamentPlayer player)
    {
        KOTournamentPlayer koPlayer = player as KOTournamentPlayer;
        yield return new WaitUntil(() => koPlayer.CustomisedAvatarData != null);
        if (!player.IsLocal)
        {
            ChallengerMannequin.Instance.CreateNewChallenger(koPlayer.UserID, koPlayer.CustomisedAvatarData._Gender);
            OnPlayerDataLoaded(koPlayer);
        }
        else
        {
            mMatchTiedCountBeforeWinning = 0;
        }
    }

    /// <summary>
    /// Builds an outfit from catalogue ids, resolves it, and loads it onto the opponent's
    /// mannequin, then chooses where the profile picture comes from.
    /// </summary>
    private void OnPlayerDataLoaded(KOTournamentPlayer koPlayer)
    {
        OutfitData outfit = new OutfitData();
        outfit.shirt = CatalogueManager.GetArticleByID(koPlayer.CustomisedAvatarData._ShirtId) as Shirt;
        outfit.shorts = CatalogueManager.GetArticleByID(koPlayer.CustomisedAvatarData._ShortsId) as Shorts;
        outfit.socks = CatalogueManager.GetArticleByID(koPlayer.CustomisedAvatarData._SocksId) as Socks;
        outfit.hair = CatalogueManager.GetArticleByID(koPlayer.CustomisedAvatarData._HairId) as Hair;
        outfit.skin = CatalogueManager.GetArticleByID(koPlayer.CustomisedAvatarData._SkinId) as Skin;
        outfit.shoes = CatalogueManager.GetArticleByID(koPlayer.CustomisedAvatarData._ShoesId) as Shoes;
        outfit._Gender = koPlayer.CustomisedAvatarData._Gender;

        string ballId = koPlayer.pNewEquippedBallID;
        // A newly equipped ball id wins over the saved avatar ball; an empty or null id falls back
        // to the saved one.
        string playerBallId = string.IsNullOrEmpty(ballId) ? koPlayer.CustomisedAvatarData._BallId : ballId;
        outfit.Ball = CatalogueManager.GetArticleByID(playerBallId) as BallData;
        outfit.Face = CatalogueManager.GetArticleByID(koPlayer.CustomisedAvatarData._FaceId) as Face;

        outfit = CatalogueManager.GetResolveOutfit(outfit);

        // Bots get their picture from an avatar photo taken once the outfit is ready. Real players
        // load their outfit without a callback and fetch a picture by URL, or through
        // FriendManager for guests and users set to use their avatar picture.
        if (koPlayer.IsBot)
        {
            koPlayer.PicSource = PicSource.AvPhotoManager;
            ChallengerMannequin.Instance.LoadChallengerOutfit(koPlayer.UserID, outfit, OnOpponentOutfitReady);
        }
        else
        {
            ChallengerMannequin.Instance.LoadChallengerOutfit(koPlayer.UserID, outfit, null);

            if (!Utilities.IsGuestUser(koPlayer.UserID) && !Utilities.UseAvatarPic(koPlayer.UserID))
            {
                koPlayer.PicSource = PicSource.ResourceManager;
                ResourceManager.LoadURL(UIProfilePictureBase.Facebook.GetQuery(koPlayer.UserID,
                    UIProfilePictureBase.Facebook.PictureType.normal), OnImageLoaded, ResourceManager.ResourceType.Texture, koPlayer.UserID, false);
            }
            else
            {
                koPlayer.PicSource = PicSource.FriendManager;
                FriendManager.LoadFriendPic(koPlayer.UserID, OnFriendPicLoaded);
            }
        }
    }

    /// <summary>
    /// Loads an opponent outfit and plays the "Looking" sound effect once the challenger reports it
    /// is loaded.
    /// </summary>
    private void LoadOpponentOutfit(KOTournamentPlayer koPlayer, OutfitData outfit)
    {
        ChallengerMannequin.Instance.LoadChallengerOutfit(koPlayer.UserID, outfit, (PrototypeChallenger challenger) =>
        {
            AudioController.PlaySFX("Looking");
        });
    }

    /// <summary>
    /// Finds the player whose UserID matches the challenger and gives it a picture. After the bot
    /// tutorial and bot matches are done, an avatar photo is taken, with "DynamicTex" added to the
    /// texture name; before that, a fixed tutorial texture is chosen by the player's name.
    /// </summary>
    private void OnOpponentOutfitReady(PrototypeChallenger challenger)
    {
        List<Player> players = PlayerManager.Players;
        for (int i = 0; i < players.Count; i++)
        {
            KOTournamentPlayer koPlayer = players[i] as KOTournamentPlayer;
            // Each player is cast with as; a list entry that is not a KOTournamentPlayer would
            // give null and throw on UserID.
            if (koPlayer.UserID == challenger.mChallengerID)
            {
                if (Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialvsBot") && SHBasicsTutorialFlowManager.FinishedBotMatches())
                {
                    Singleton<AvPhotoManager>.Instance.TakeAvatarPic(challenger, (Texture inPicture) =>
                    {
                        koPlayer.pAvatarPicture = inPicture;
                        koPlayer.pAvatarPicture.name += "DynamicTex";
                    });
                }
                else
                {
                    koPlayer.pAvatarPicture = SHBasicsTutorialFlowManager.GetBotTextureFor(koPlayer.Name);
                }
            }
        }
    }

    /// <summary>
    /// Callback from the URL load of a profile picture. A completed load with a texture assigns it
    /// to the matching player; a null texture or an UNKNOWN event falls back to an avatar photo
    /// through OnFailedDownloadPic.
    /// </summary>
    private void OnImageLoaded(ResourceEvent inEvent, string inURL, object inObject, object inUserData)
    {
        // Unity's overloaded equality makes a destroyed manager compare equal to null, so a late
        // callback after teardown exits here.
        if (this == null)
        {
            return;
        }

        if (inEvent == ResourceEvent.COMPLETE)
        {
            Texture tex = (Texture)inObject;
            string userID = (string)inUserData;
            if (tex == null)
            {
                OnFailedDownloadPic(userID);
                return;
            }

            for (int i = 0; i < PlayerManager.Players.Count; i++)
            {
                KOTournamentPlayer koPlayer = PlayerManager.Players[i] as KOTournamentPlayer;
                if (koPlayer.UserID == userID)
                {
                    koPlayer.pAvatarPicture = tex;
                    break;
                }
            }
        }
        else if (inEvent == ResourceEvent.UNKNOWN)
        {
            CGDebug.LogError(string.Format("{0}: Profile Picture, {1} not loaded", "KOTournamentManager", inURL), CGDebug.Mask.None, CGDebug.Priority.High);
            string userID = (string)inUserData;
            OnFailedDownloadPic(userID);
        }
    }

    /// <summary>
    /// Same handling as OnImageLoaded for pictures obtained through FriendManager: a null texture
    /// falls back to the avatar photo, otherwise the first player with that id gets the texture.
    /// </summary>
    private void OnFriendPicLoaded(string uuid, Texture inTex)
    {
        if (inTex == null)
        {
            OnFailedDownloadPic(uuid);
            return;
        }

        for (int i = 0; i < PlayerManager.Players.Count; i++)
        {
            KOTournamentPlayer koPlayer = PlayerManager.Players[i] as KOTournamentPlayer;
            if (koPlayer.UserID == uuid)
            {
                koPlayer.pAvatarPicture = inTex;
                break;
            }
        }
    }

    /// <summary>
    /// Falls back to a generated avatar photo. If the mannequin is already dressed, the photo is
    /// taken now; otherwise OnOpponentOutfitReady is set as the outfit-ready callback, replacing
    /// any earlier one. GetChallenger is expected to return a challenger for this id, as the next
    /// line dereferences it.
    /// </summary>
    private void OnFailedDownloadPic(string userId)
    {
        PrototypeChallenger challenger = ChallengerMannequin.Instance.GetChallenger(userId);
        if (challenger.pIsOutfitReady)
        {
            OnOpponentOutfitReady(challenger);
        }
        else
        {
            challenger.OnChallengerOutfitReady = OnOpponentOutfitReady;
        }
    }

    /// <summary>
    /// Prepares the local match scene: crash keys, bet charge for friends, opponent outfits,
    /// cutscene choice and MatchLogic setup. It then moves readiness forward along one of three
    /// paths: extra time, the normal booster-panel flow, or the tutorial flow.
    /// </summary>
    protected override void OnLocalPlayerEnteringGamePlay(CGKOTournamentStageMatch match)
    {
        KOTournamentStageMatch localMatch = match as KOTournamentStageMatch;

        Crashlytics.SetKeyValue(CRASH_KEY_GAMETYPE, CurrentGameType.ToString());
        Crashlytics.SetKeyValue(CRASH_KEY_PLAYER_COUNT, localMatch.GetPlayersInMatch<Player>().Count.ToString());
        Crashlytics.SetKeyValue(CRASH_KEY_BOT_COUNT, localMatch.GetPlayersInMatch<Player>().FindAll((x) => { return x.IsBot; }).Count.ToString());

        base.OnLocalPlayerEnteringGamePlay(match);

        StageManager.shouldIntroduceStage = false;

        // WithFriends pays its bet here, at match entry, instead of in AddPlayersToMatch.
        if (CurrentGameType == GameType.WithFriends)
        {
            UserData.pInstance.SubtractCurrency(CurrencyType.SoftCurrency, mArena._BetAmount);
        }

        // A failure building opponent outfits is only logged, leaving _DefenderOutfitdata as it
        // was, so match setup goes on.
        try
        {
            mMatchLogic._DefenderOutfitdata = GetOpponentsOutfit();
        }
        catch (System.Exception ex)
        {
            CGDebug.Log(ex.Message);
        }

        string cutsceneName = "cutscenes.unity3d/PfPlayer_Cutscene";
        // The warm-up cutscene replaces the full player cutscene during extra time and until the
        // bot tutorial and bot matches are finished; in those cases the powerup panel is hidden.
        if (localMatch.IsPlayingUnderExtraTime() || !Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialvsBot") || !SHBasicsTutorialFlowManager.FinishedBotMatches())
        {
            cutsceneName = "cutscenes.unity3d/PfPlayer_Warmup";
            if (GuiSingleton<UiHudOneVsOne>.HasInstance())
            {
                GuiSingleton<UiHudOneVsOne>.Instance.HidePowerupPanel();
            }
        }
        // Moves the local avatar far from the origin before MatchLogic places the scene. The last
        // Initialize argument is false under extra time.
        AvatarManager.pCurrentPlayer.transform.position = new Vector3(1000, 1000, 1000);
        mMatchLogic.Initialize(((KOTournamentStageMatch)mLocalMatch).GetMatchDataToSetup(), cutsceneName, !localMatch.IsPlayingUnderExtraTime());


        // Extra time skips gear selection: the header shows a tie result, and OnTextShown then
        // chains the extra-time text and marks the local player ready.
        if (localMatch.IsPlayingUnderExtraTime())
        {
            HeaderTextManager.ShowText("MatchResults", MultiplayerMatchResult.Tie.ToString(), OnTextShown);
        }
        else
        {
            QuestManager.Instance.pCurrentQuest = null;
            if (Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialvsBot") && SHBasicsTutorialFlowManager.FinishedBotMatches())
            {
                // The master may mark bots ready now, and the gear panel is loaded. Its load
                // callback hides the pre-match screen, and minimising the panel marks the local
                // player ready.
                DecideSkipStatusOfBots();
                ResourceManager.Load("ingameboosterpanel.unity3d/Panel- SelectGears", OnBoosterPanelLoaded);
            }
            else
            {
                // Tutorial path, only when the local status is exactly EnteringGamePlay: the local
                // player is marked ready at once, the bot after 2 seconds once TutorialvsBot is
                // complete or 5 seconds before, and booster selection is treated as skipped after
                // 2 seconds.
                if (pLocalPlayer.pStatus == Player.Status.EnteringGamePlay)
                {
                    SetStatusReadyToPlay(pLocalPlayer);
                    StartCoroutine(SetStatusReadyForBot(Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialvsBot") ? 2f : 5f,
                        match.GetPlayersInMatch<Player>().Find(p => p.IsBot)));

                    StartCoroutine(WaitAndHidePreMatch());
                    Invoke("HandleOnBoosterSelectionSkipped", 2f);
                }
            }
        }
    }

    /// <summary>
    /// Once the base reports everyone ready, the countdown starts; OnCountDownDone runs when it
    /// finishes.
    /// </summary>
    protected override void OnLocalMatchPlayersReadyToPlay(CGKOTournamentStageMatch match)
    {
        base.OnLocalMatchPlayersReadyToPlay(match);

        QuestManager.Instance.pCurrentQuest = null;
        mMatchLogic.scenarioLogic._Countdown.OnCountDownDone += OnCountDownDone;
        mMatchLogic.scenarioLogic.ShowCountDown();
    }

    /// <summary>
    /// Ends the countdown phase: it unsubscribes itself so it runs once per countdown, shows the
    /// HUD with exit and back buttons, moves the local status to PlayerCountDownDone, and hands
    /// control from the cutscene to gameplay.
    /// </summary>
    public virtual void OnCountDownDone()
    {
        mMatchLogic.scenarioLogic._Countdown.OnCountDownDone -= OnCountDownDone;
        int totalMatches = UserData.pInstance.GetPlayersTotalMatches();
        // Funnel analytics cover only a player's first two matches; the count is formatted into
        // the event name.
        if (totalMatches <= 2)
        {
            string eventName = string.Format(CGAnalyticEventsData.pInstance._MatchCountDownDone, totalMatches.ToString());
            CGAnalyticsManager.SendFunnelEvent(CGAnalyticEventsData.pInstance._GameProgressFunnel, eventName);
        }

        KOTournamentStageMatch localMatch = mLocalMatch as KOTournamentStageMatch;
        UiHudOneVsOne.ShowHud(localMatch);
        UiHudOneVsOne.OnExitGameButtonCallback = OnQuitGame;
        GuiSingleton<PauseGroup>.Instance._BackButton.isEnabled = true;

        SetStatusCountDownDone();

        CutsceneManager.StopMovie();
        mMatchLogic.OnCutsceneFinished();
        HeaderTextManager.HideUi();
        if (mSelectGearsPanel != null)
        {
            mSelectGearsPanel.Hide(true);
        }
    }

    /// <summary>
    /// Every tournament match receives the room property changes. A new room hash key published by
    /// the master replaces the local copy, which keeps non-master clients in step.
    /// </summary>
    public override void OnPhotonCustomRoomPropertiesChanged(ExitGames.Client.Photon.Hashtable propertiesThatChanged)
    {
        base.OnPhotonCustomRoomPropertiesChanged(propertiesThatChanged);

        foreach (CGKOTournamentStageMatch match in mTournamentMatches)
        {
            match.OnRoomPropertiesUpdated(propertiesThatChanged);
        }

        if (propertiesThatChanged.ContainsKey(Room_Hash_Key))
        {
            mRoomHashKey = (string)propertiesThatChanged[Room_Hash_Key];
        }
    }

    /// <summary>
    /// When the local match starts, the time-over callback, StartedPlaying status and per-shot
    /// reporting are hooked up. Shot and time-over flags reset so Update does not end the new match
    /// at once.
    /// </summary>
    protected override void OnLocalPlayerMatchStarted(CGMatch match)
    {
        base.OnLocalPlayerMatchStarted(match);
        EnableNoInternetWifiIconNotification(true);
        mStageMatch = match as KOTournamentStageMatch;

        mStageMatch.OnMatchTimeOver = OnLocalPlayersMatchTimeOver;
        pLocalPlayer.pStatus = Player.Status.StartedPlaying;
        StageManager.matchStateData.OnChange += OnShotEnd;
        mIsLocalPlayerShotCompleted = true;
        mIsLocalMatchTimeOver = false;
        UiLoadingCursor.Show(false);
    }

    /// <summary>
    /// Shared end-of-match handling runs first: streak pref, gear panel, the static event,
    /// connectivity UI and ending MatchLogic. A match with no winner then stops here, since ties
    /// are handled in OnLocalMatchTied. Otherwise stats settle in a coroutine and, for multi-player
    /// arenas, the post-match cutscene plays.
    /// </summary>
    protected override void OnLocalPlayerMatchEnded(CGMatch match)
    {
        base.OnLocalPlayerMatchEnded(match);
        if (mLocalMatch.pStage == TournamentStages.Final)
        {
            Utilities.SetPrefBool("TotalStreakKey", false);
        }
        if (mSelectGearsPanel != null)
        {
            mSelectGearsPanel.Hide(false);
        }
        if (OnLocalMatchEnded != null)
        {
            OnLocalMatchEnded();
        }

        if (Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialvsBot"))
        {
            GuiSingleton<UiBottomBar>.Instance._MatchPlayed = true;
        }

        EnableNoInternetWifiIconNotification(false);

        // Avoids asking MatchLogic to end a match it is already ending, for example after
        // WrapUpLocalMatch.
        if (!MatchLogic.pIsMatchingEndingNow)
        {
            mMatchLogic.EndMatchWithDelay(0f);
        }
        mIsLocalMatchTimeOver = false;

        if (match.GetWinner() == null)
        {
            return;
        }
        StartCoroutine(WaitAndUpdateMatchEndStats(match));
        UiHudOneVsOne.HideHud();
        UiHudOneVsOne.OnExitGameButtonCallback -= OnQuitGame;

        // The post-match cutscene gets the local avatar, each remote player's mannequin and the
        // winner. OnPostMatchCutSceneEnd runs when the movie finishes.
        if (mArena._PlayersPerMatch > 1)
        {
            mPreviousMatchEnded = match as KOTournamentStageMatch;
            mMatchLogic.scenarioLogic.player.ResetKickState();
            List<KOTournamentPlayer> players = mPreviousMatchEnded.GetPlayersInMatch<KOTournamentPlayer>();
            List<PrototypeChallenger> challengers = new List<PrototypeChallenger>();
            for (int i = 0; i < players.Count; i++)
            {
                if (!players[i].IsLocal)
                {
                    challengers.Add(ChallengerMannequin.Instance.GetChallenger(players[i].UserID));
                }
            }
            int totalMatches = UserData.pInstance.GetPlayersTotalMatches();
            if (totalMatches <= 2)
            {
                string eventName = string.Format(CGAnalyticEventsData.pInstance._MatchResultCutscene, totalMatches.ToString());
                CGAnalyticsManager.SendFunnelEvent(CGAnalyticEventsData.pInstance._GameProgressFunnel, eventName);
            }
            CutsceneManager.StartMovie("cutscenes.unity3d/PfCutScenePostMatch", gameObject, StageManager.currentStage,
                AvatarManager.pCurrentPlayer, challengers.ToArray(), mPreviousMatchEnded.GetWinner() as KOTournamentPlayer, false, mMatchLogic.scenarioLogic.pPlayerPlatformParent);
            CutsceneManager.OnMovieFinished = OnPostMatchCutSceneEnd;
            mMatchLogic.DisableNPCnPlayer();
        }
    }

    /// <summary>
    /// Settles rewards after the post-match cutscene is running plus half a second. Final-stage
    /// wins reverse the loss booked at join and pay out; final-stage losses pay the runner-up
    /// amount and record friend and streak data. Non-final stages only show the result.
    /// </summary>
    private IEnumerator WaitAndUpdateMatchEndStats(CGMatch match)
    {
        yield return new WaitUntil(() => CutsceneManager.IsMovieAlive);
        yield return new WaitForSeconds(0.5f);
        int current_medals = MedalSystemManager.GetCurrentMedalCount();
        int medals_on_lose = MedalSystemManager.GetAmountOnLoseForMode(CurrentGameType, CurrentTier);
        int medal_deducted = 0;
        List<KOTournamentPlayer> players = match.GetPlayersInMatch<KOTournamentPlayer>();
        // The medals that can be refunded are those taken at join, which were capped by the count
        // then: with 30 medals and a loss amount of 50, 30 were deducted.
        if (mMedalsDeductedOnJoin >= medals_on_lose)
        {
            medal_deducted = medals_on_lose;
        }
        else
        {
            medal_deducted = mMedalsDeductedOnJoin;
        }
        int tier = KOTournamentManager.CurrentTier;
        // Reward steps run only when the local match is the Final stage and its status is Ended.
        // The result text and voice-over play for any stage.
        if (match.GetWinner().IsLocal)
        {
            if (mLocalMatch.pStage == TournamentStages.Final && mLocalMatch.GetStatus() == CGMatch.Status.Ended)
            {
                if (!PlayerPrefs.HasKey("PlayersFirstWin"))
                {
                    PlayerPrefs.SetInt("PlayersFirstWin", 1);
                    PlayerPrefs.Save();
                }

                if (UserData.pInstance != null)
                {
                    UserData.pInstance.AddCurrency(CurrencyType.SoftCurrency, mArena._WinnerAmount);
                    if (pIsPrivateTournament)
                    {
                        UpdateTotalWinningsOf(ref UserData.pInstance.TotalSCWinningsFM, mArena._WinnerAmount);
                    }
                    else
                    {
                        UpdateTotalWinningsOf(ref UserData.pInstance.TotalSCWinningsMM, mArena._WinnerAmount);
                        CGSocialPlayServices.PostLeadboardScore("LEADERBOARD_ID_PLACEHOLDER", UserData.pInstance.TotalSCWinningsMM);
                    }
                }

                // These two lines and the pref decrement undo the loss booked in
                // AddPlayersToMatch, so a won match ends up as won and not lost.
                UserData.pInstance.AddTieredMatchesWonForMode(tier, 1, CurrentGameType);
                UserData.pInstance.AddTieredMatchesLostForMode(mArena._Id, -1, CurrentGameType);
                PlayerPrefs.SetInt(MATCH_LOST, PlayerPrefs.GetInt(MATCH_LOST, 0) - 1);
                if (CurrentGameType != GameType.WithFriends)
                {
                    MedalSystemManager.AddAmountForTier(tier, CurrentGameType);
                    MedalSystemManager.AddTotalAmount(MedalSystemManager.GetAmountOnWinForMode(CurrentGameType, tier));
                    // The current balance gets the win amount plus the join deduction back.
                    // Example: a win amount of 40 with 20 taken at join adds 60, leaving the
                    // balance 40 above its pre-join value.
                    MedalSystemManager.AddOrDeductCurrentAmount(MedalSystemManager.GetAmountOnWinForMode(CurrentGameType, tier) + medal_deducted, true);

                    Dictionary<string, object> parameters = new Dictionary<string, object>();
                    string gameModeParam = "vs_global";
                    if (DalvarenFSM.pInstance.current.name == "KOTournament")
                    {
                        gameModeParam = "tournaments";
                    }
                    parameters.Add(CGAnalyticEventsData.pInstance._GameType_Params, CurrentGameType.ToString());
                    parameters.Add(CGAnalyticEventsData.pInstance._Tier_Selected_Params, mArena._Name);
                    parameters.Add(CGAnalyticEventsData.pInstance._GameMode_Params, gameModeParam);
                    parameters.Add(CGAnalyticEventsData.pInstance._MedalCount_Params, MedalSystemManager.GetAmountOnWinForMode(CurrentGameType, mArena._Id));
                    CGAnalyticsManager.SendCustomEvent(CGAnalyticEventsData.pInstance._MedalsEarned_Event, parameters);
                    if (CurrentGameType == GameType.OneVsOne)
                    {
                        CGGooglePlayAchievementManager.Instance.IncrementAchievement(GPGSIds.achievement_big_hero, 1);

                        // The 1v1 win streak grows only while below the achievement's maximum; it
                        // is saved to PlayerPrefs under "Achievement_" plus the achievement's
                        // numeric id.
                        if (CGAchievementManager.GetMaxCountFor((int)AchievementType.Unstoppable) != CGAchievementManager.pInstance._OneVsOneWinStreak)
                        {
                            CGAchievementManager.pInstance._OneVsOneWinStreak++;
                            PlayerPrefs.SetString("Achievement_" + (int)AchievementType.Unstoppable, CGAchievementManager.pInstance._OneVsOneWinStreak.ToString());
                            CGAchievementManager.SetAchievement(AchievementType.Unstoppable, 1);
                        }
                    }
                    else if (CurrentGameType == GameType.OneVsThree)
                    {
                        CGGooglePlayAchievementManager.Instance.IncrementAchievement(GPGSIds.achievement_last_minute_winner, 1);
                    }
                }

                // The counter resets only in JoinTournament, so wins through successive rematches
                // add up; exactly 3 triggers the achievement below.
                mMatchesWonWithSameOpponent++;
                CGAchievementManager.SetAchievement(AchievementType.FirstWin, 1);
                CGAchievementManager.SetAchievement(AchievementType.WinLiveMatches, 1);

                // The loop includes the local player for the GetEven check; domination is recorded
                // only for opponents.
                for (int i = 0; i < players.Count; i++)
                {
                    if (CGAchievementManager.pInstance._FriendsLostTo.Contains(players[i].BuddyCode))
                    {
                        CGAchievementManager.SetAchievement(AchievementType.GetEven, 1);
                    }

                    if (!players[i].IsLocal)
                    {
                        CGAchievementManager.pInstance.SetDominationAchievement(players[i].BuddyCode, true);
                    }
                }

                if (mLostAMatch && mMatchesWonWithSameOpponent > 0)
                {
                    CGAchievementManager.SetAchievement(AchievementType.LoseMatchAndWinRematch, 1);
                }

                if (mMatchesWonWithSameOpponent == 3)
                {
                    CGGooglePlayAchievementManager.Instance.IncrementAchievement(GPGSIds.achievement_triple_vs_the_same, 1);
                }

                if (mMatchTiedCountBeforeWinning > 0)
                {
                    CGGooglePlayAchievementManager.Instance.IncrementAchievement(GPGSIds.achievement_after_extra_time, 1);
                }
            }

            HeaderTextManager.ShowText("MatchResults", Localization.Get("youWin"));
            AudioController.PlayVO(Sounds.MatchWonVOs);
        }
        else
        {
            // Losing the final: opponents who are friends are remembered for a later GetEven,
            // domination is recorded as lost, the runner-up amount is paid, and mLostAMatch
            // enables the rematch-win achievement.
            if (mLocalMatch.pStage == TournamentStages.Final)
            {
                for (int i = 0; i < players.Count; i++)
                {
                    if (!players[i].IsLocal)
                    {
                        if (FriendManager.IsFriendByBuddyCode(players[i].BuddyCode))
                        {
                            CGAchievementManager.pInstance.SetFriendLostTo(players[i].BuddyCode);
                        }
                        CGAchievementManager.pInstance.SetDominationAchievement(players[i].BuddyCode, false);
                    }
                }

                if (UserData.pInstance != null)
                {
                    UserData.pInstance.AddSoftCurrency(mArena._RunnerUpAmount);
                }
                if (pIsPrivateTournament)
                {
                    UpdateTotalWinningsOf(ref UserData.pInstance.TotalSCWinningsFM, mArena._RunnerUpAmount);
                }
                else
                {
                    UpdateTotalWinningsOf(ref UserData.pInstance.TotalSCWinningsMM, mArena._RunnerUpAmount);
                    CGSocialPlayServices.PostLeadboardScore("LEADERBOARD_ID_PLACEHOLDER", UserData.pInstance.TotalSCWinningsMM);
                }
                // The streak is cleared on a 1v1 final loss only while it is below its maximum, so
                // a completed streak is kept.
                if (CurrentGameType == GameType.OneVsOne && CGAchievementManager.GetMaxCountFor((int)AchievementType.Unstoppable) != CGAchievementManager.pInstance._OneVsOneWinStreak)
                {
                    CGAchievementManager.ClearAchievement((int)AchievementType.Unstoppable);
                    CGAchievementManager.pInstance._OneVsOneWinStreak = 0;
                    PlayerPrefs.SetString("Achievement_" + (int)AchievementType.Unstoppable, CGAchievementManager.pInstance._OneVsOneWinStreak.ToString());
                }
                mLostAMatch = true;
            }

            HeaderTextManager.ShowText("MatchResults", Localization.Get("you_lose"));
            AudioController.PlayVO(Sounds.MatchLoseVOs);
            // An outOfCurrency event fires when soft currency is at or below the configured
            // threshold, which defaults to 550.
            if (UserData.pInstance.SoftCurrency <= GameDataConfig.GetInt("MinThresholdValueToConsiderOutOfCash", 550))
            {
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                parameters.Add("currency_type", CurrencyType.SoftCurrency);
                CGAnalyticsManager.SendCustomEvent("outOfCurrency", parameters);
            }
        }
    }

    /// <summary>
    /// An aborted final still pays the runner-up amount and updates totals. After the base
    /// handling, the session is torn down and the stage-selection screen is shown.
    /// </summary>
    protected override void OnLocalPlayerMatchAborted(CGKOTournamentStageMatch abortedMatch)
    {
        EnableNoInternetWifiIconNotification(false);

        if (mLocalMatch.pStage == TournamentStages.Final)
        {
            if (UserData.pInstance != null)
            {
                UserData.pInstance.AddSoftCurrency(mArena._RunnerUpAmount);
            }
            if (pIsPrivateTournament)
            {
                UpdateTotalWinningsOf(ref UserData.pInstance.TotalSCWinningsFM, mArena._RunnerUpAmount);
            }
            else
            {
                UpdateTotalWinningsOf(ref UserData.pInstance.TotalSCWinningsMM, mArena._RunnerUpAmount);
                CGSocialPlayServices.PostLeadboardScore("LEADERBOARD_ID_PLACEHOLDER", UserData.pInstance.TotalSCWinningsMM);
            }
        }
        base.OnLocalPlayerMatchAborted(abortedMatch);
        UiHudOneVsOne.OnExitGameButtonCallback -= OnQuitGame;
        DeInit();
        UiStageSelection.ShowStageSelection("OneVsOne");
        GuiSingleton<UiCommonBackground>.Instance.Show(true);
        GuiSingleton<UiTopBar>.Instance.Show(true);
    }

    protected override void MatchStarted(CGMatch matchStarted)
    {
        base.MatchStarted(matchStarted);
        RecordRealMatchEvent(CGMatch.Status.Started);
        CGAchievementManager.SetAchievement(AchievementType.PlayLiveMatch, 1);
    }

    /// <summary>
    /// Sets a flag that MatchEnded reads to tag its analytics as aborted; MatchEnded clears it.
    /// </summary>
    protected override void MatchAborted(CGKOTournamentStageMatch abortedMatch)
    {
        base.MatchAborted(abortedMatch);
        mMatchAborted = true;
    }

    /// <summary>
    /// Detailed match analytics are recorded only when more than one player is in the manager. A
    /// real-match event is recorded every time, as Aborted if MatchAborted ran first, else Ended.
    /// </summary>
    protected override void MatchEnded(CGMatch matchEnded)
    {
        base.MatchEnded(matchEnded);
        UiStageSelection.pShowInterstitials = true;
        if (SelneRa.Gameplay.PlayerManager.Players.Count > 1)
        {
            RecordEvents(matchEnded);
        }
        if (mMatchAborted)
        {
            RecordRealMatchEvent(CGMatch.Status.Aborted, matchEnded);
        }
        else
        {
            RecordRealMatchEvent(CGMatch.Status.Ended, matchEnded);
        }
        mMatchAborted = false;
    }

    /// <summary>
    /// Only the master sends these, so a match is counted once, and round-based modes are skipped.
    /// Mode is read from the current state machine state: "KOTournament" gives tournaments,
    /// "ChallengeFriends" gives vs_friends, and anything else gives vs_global.
    /// </summary>
    private void RecordRealMatchEvent(CGMatch.Status inStatus, CGMatch inMatch = null)
    {
        if (CGMultiplayerManager.pIsMaster)
        {
            if (CurrentGameType != GameType.ThreeRounds && CurrentGameType != GameType.TwoRounds)
            {
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                parameters.Add(CGAnalyticEventsData.pInstance._RealMatchStatusParam, inStatus.ToString());
                string gameModeParam = "vs_global";
                if (DalvarenFSM.pInstance.current.name == "KOTournament")
                {
                    gameModeParam = "tournaments";
                }
                else if (DalvarenFSM.pInstance.current.name == "ChallengeFriends")
                {
                    gameModeParam = "vs_friends";
                }

                parameters.Add(CGAnalyticEventsData.pInstance._RealMatchModeParam, gameModeParam);

                CGAnalyticsManager.SendCustomEvent(CGAnalyticEventsData.pInstance._RealMatchEvent, parameters);

                // Extra reporting for a player's first two matches in the OneVsOne state, and only
                // when a match is passed in, which is not the case at match start.
                if (DalvarenFSM.pInstance.current.name == "OneVsOne" && inMatch != null)
                {
                    int totalMatches = UserData.pInstance.GetPlayersTotalMatches();
                    if (totalMatches <= 2)
                    {
                        parameters = new Dictionary<string, object>();
                        string eventName = string.Format(CGAnalyticEventsData.pInstance._MatchNumberParam, totalMatches);
                        parameters.Add(CGAnalyticEventsData.pInstance._MatchPlayerParam, eventName);
                        List<CGKOTournamentPlayer> players = inMatch.GetPlayersInMatch<CGKOTournamentPlayer>();
                        if (players.Count > 0)
                        {
                            parameters.Add("player_1_score", players[0].Score);
                        }

                        if (players.Count > 1)
                        {
                            parameters.Add("player_2_score", players[1].Score);
                        }

                        int realPlayerCount = 0;
                        foreach (CGKOTournamentPlayer player in players)
                        {
                            if (!player.IsBot)
                            {
                                realPlayerCount++;
                            }
                        }

                        if (inMatch.GetWinner() != null)
                        {
                            parameters.Add(CGAnalyticEventsData.pInstance._Bot_Won_Params, inMatch.GetWinner().IsBot);
                        }

                        // Example: 2 players with 1 real one gives bots_and_realplayers, 0 real
                        // gives only_bots, and 2 real gives only_realplayers. An empty list also
                        // counts as only_realplayers, since 0 equals 0.
                        string playerType = "only_bots";
                        if (realPlayerCount == players.Count)
                        {
                            playerType = "only_realplayers";
                        }
                        else if (realPlayerCount != 0 && realPlayerCount < players.Count)
                        {
                            playerType = "bots_and_realplayers";
                        }
                        parameters.Add(CGAnalyticEventsData.pInstance._PlayersType_Params, playerType);
                        CGAnalyticsManager.SendCustomEvent(CGAnalyticEventsData.pInstance._First2MatchesEvent, parameters);

                        // The first and second completed matches each log a level-achieved event
                        // with level 1 or 2 and send the matching attribution event.
                        if (totalMatches == 1)
                        {
                            Dictionary<string, object> eventParams = new Dictionary<string, object>();
                            eventParams["fb_level"] = 1;
                            Facebook.Unity.FB.LogAppEvent("fb_mobile_level_achieved", null, eventParams);
                            CGAdjustAnalytics.SendCustomEvent("ADJUST_EVENT_TOKEN_1");
                        }
                        else if (totalMatches == 2)
                        {
                            Dictionary<string, object> eventParams = new Dictionary<string, object>();
                            eventParams["fb_level"] = 2;
                            Facebook.Unity.FB.LogAppEvent("fb_mobile_level_achieved", null, eventParams);
                            CGAdjustAnalytics.SendCustomEvent("ADJUST_EVENT_TOKEN_2");
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Builds the Matches Played event: mode, tier, bot count, player mix and stage; final-stage
    /// scores and pot; per-powerup usage counts; and a hash made of the real players' ids followed
    /// by the room hash key.
    /// </summary>
    private void RecordEvents(CGMatch matchEnded)
    {
        if (CurrentGameType != GameType.ThreeRounds && CurrentGameType != GameType.TwoRounds)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            string gameModeParam = "vs_global";
            if (DalvarenFSM.pInstance.current.name == "KOTournament")
            {
                gameModeParam = "tournaments";
            }
            CGKOTournamentStageMatch match = matchEnded as CGKOTournamentStageMatch;
            parameters.Add(CGAnalyticEventsData.pInstance._GameType_Params, CurrentGameType.ToString());
            parameters.Add(CGAnalyticEventsData.pInstance._Tier_Selected_Params, mArena._Name);
            parameters.Add(CGAnalyticEventsData.pInstance._GameMode_Params, gameModeParam);
            List<CGKOTournamentPlayer> players = matchEnded.GetPlayersInMatch<CGKOTournamentPlayer>();
            int maxScore = 0;
            int agrScore = 0;
            int realPlayerCount = 0;
            string roomHashKey = string.Empty;
            foreach (CGKOTournamentPlayer player in players)
            {
                if (player.Score > maxScore)
                {
                    maxScore = player.Score;
                }

                if (!player.IsBot)
                {
                    realPlayerCount++;
                    agrScore += player.Score;
                    roomHashKey += player.UserID;
                }
            }

            if (matchEnded.GetWinner() != null)
            {
                parameters.Add(CGAnalyticEventsData.pInstance._Bot_Won_Params, matchEnded.GetWinner().IsBot);
            }

            string playerType = "only_bots";
            if (realPlayerCount == players.Count)
            {
                playerType = "only_realplayers";
            }
            else if (realPlayerCount != 0 && realPlayerCount < players.Count)
            {
                playerType = "bots_and_realplayers";
            }

            parameters.Add(CGAnalyticEventsData.pInstance._BotsCount_Params, players.Count - realPlayerCount);
            parameters.Add(CGAnalyticEventsData.pInstance._PlayersType_Params, playerType);
            parameters.Add(CGAnalyticEventsData.pInstance._StageType_Params, match.pStage);

            if (match.pStage == TournamentStages.Final)
            {
                parameters.Add(CGAnalyticEventsData.pInstance._Cash_Reward_Params, mArena._WinnerAmount);
                parameters.Add(CGAnalyticEventsData.pInstance._MaxScore_Params, maxScore);
                // Average over real players only, with integer division, and skipped when their
                // total is 0. Example: scores 250 and 301 give 551 / 2 = 275.
                if (agrScore > 0)
                {
                    parameters.Add(CGAnalyticEventsData.pInstance._AverageScore_Params, agrScore / realPlayerCount);
                }
                // Total pot is the arena player count times the bet, for example 4 × 100 = 400.
                parameters.Add(CGAnalyticEventsData.pInstance._TotalCashBet_Params, mArena._PlayersCount * mArena._BetAmount);
            }

            if (StageManager.matchStateData != null && StageManager.matchStateData.matchScoreRecord != null)
            {
                Dictionary<PowerupType, int> powerupsData = StageManager.matchStateData.matchScoreRecord.UsedPowerupCount;
                // Each powerup type becomes its own lower-cased parameter name; a powerup name
                // equal to a parameter key already added would make Dictionary.Add throw.
                foreach (KeyValuePair<PowerupType, int> pair in powerupsData)
                {
                    parameters.Add(pair.Key.ToString().ToLower(), pair.Value);
                }
            }

            roomHashKey += CGMultiplayerManager.GetRoomProperty<string>(Room_Hash_Key, string.Empty);
            parameters.Add(Room_Hash_Key, roomHashKey);
            if (matchEnded.GetWinner() != null)
            {
                parameters.Add(CGAnalyticEventsData.pInstance._Player_Won_Params, matchEnded.GetWinner().IsLocal.ToString());
            }
            CGAnalyticsManager.SendCustomEvent(CGAnalyticEventsData.pInstance._Matches_Played_Event, parameters);
        }
    }

    /// <summary>
    /// After the post-match movie: the cutscene platform is removed, the callback cleared so it
    /// cannot fire twice, the avatar and mannequins moved back, and the post-match UI shown. The
    /// crash keys are then reset to "-".
    /// </summary>
    private void OnPostMatchCutSceneEnd()
    {
        mMatchLogic.scenarioLogic.RemovePlayerPlatform(true);
        CutsceneManager.OnMovieFinished = null;
        AvatarManager.pCurrentPlayer.transform.position = new Vector3(100, 100, 1000);
        ChallengerMannequin.Instance.ResetAllChallengerPosition();
        UiHudOneVsOne.HideHud();
        UiHudOneVsOne.OnExitGameButtonCallback -= OnQuitGame;
        ShowPostMatchUI(false);

        mStageMatch = mPreviousMatchEnded;
        Crashlytics.SetKeyValue(CRASH_KEY_GAMETYPE, "-");
        Crashlytics.SetKeyValue(CRASH_KEY_BOT_COUNT, "-");
        Crashlytics.SetKeyValue(CRASH_KEY_PLAYER_COUNT, "-");

        EnableNoInternetWifiIconNotification(false);
    }

    /// <summary>
    /// Shows the post-match screen and connects its callbacks: the kitty animation enables bot
    /// chat, rematch clicks go to RequestRematch, and the first UI-shown event deinitialises
    /// MatchLogic.
    /// </summary>
    protected virtual void ShowPostMatchUI(bool showPlayerCeleb)
    {
        UiOneVsOnePreMatch.HidePreMatch();
        mStageMatch = mPreviousMatchEnded;
        UiOneVsOnePostMatch.OnPostMatchKittyGroupAnimEnd = OnPostMatchKittyAnimEnd;
        UiOneVsOnePostMatch.OnUiShownCallback += OnPostMatchUiShown;
        UiOneVsOnePostMatch.ShowPostMatch(showPlayerCeleb);
        UiOneVsOnePostMatch.OnRematchButtonClicked = OnRematchButtonClicked;
        HeaderTextManager.HideUi();
    }

    /// <summary>
    /// Unsubscribes itself, so MatchLogic is deinitialised once per post-match screen.
    /// </summary>
    protected void OnPostMatchUiShown()
    {
        UiOneVsOnePostMatch.OnUiShownCallback -= OnPostMatchUiShown;
        DeInitializeMatch();
    }

    /// <summary>
    /// Each bot gets post-match chat turned on, with a flag telling whether that bot won the match.
    /// </summary>
    private void OnPostMatchKittyAnimEnd()
    {
        List<KOTournamentPlayer> players = mLocalMatch.GetPlayersInMatch<KOTournamentPlayer>();
        for (int i = 0; i < players.Count; i++)
        {
            if (players [i].IsBot)
            {
                KOTournamentBotPlayer player = players [i] as KOTournamentBotPlayer;
                player.EnablePostMatchChat(mLocalMatch.GetWinner().UserID == players [i].UserID);
            }
        }
    }

    private void OnRematchButtonClicked()
    {
        RequestRematch();
    }

    /// <summary>
    /// Runs when the shop closes during a rematch flow. If the invitation is still pending, its
    /// popup is shown again; the handler always unsubscribes itself.
    /// </summary>
    private void HandleShopHidden()
    {
        if (Singleton<GuiManager>.Instance.Popup._SubState == REMATCH_INVITATION)
        {
            Singleton<GuiManager>.Instance.Popup.ShowPanel(Localization.Get("rematchRequest"), Localization.Get("accept").ToUpper(), OnRematchAccepted, Localization.Get("reject").ToUpper(), OnRematchRejected, true, false, true, null, false, Localization.Get("rematch"));
        }

        UiShop.OnClose -= HandleShopHidden;
    }

    /// <summary>
    /// Handles a rematch request from any player. The answer timer starts, the master lets finished
    /// bots respond, and the local player sees either a waiting popup (as requester) or an
    /// accept/reject invitation (as receiver). Exceptions are logged rather than passed on.
    /// </summary>
    protected override void OnRequestingRematch(CGKOTournamentPlayer playerRequested)
    {
        base.OnRequestingRematch(playerRequested);
        try
        {
            // Requests are ignored when this client has left the room or the requester has
            // disconnected.
            if (!CGMultiplayerManager.pIsInRoom || playerRequested.pAppStatus == Player.AppStatus.Disconnected)
            {
                return;
            }
            GuiSingleton<UiOneVsOnePostMatch>.Instance._SentRematch = playerRequested.IsLocal;
            if (CGMultiplayerManager.pIsMaster)
            {
                foreach (Player player in PlayerManager.Players)
                {
                    if (player.IsBot && player.pStatus == Player.Status.Ended)
                    {
                        KOTournamentBotPlayer botPlayer = player as KOTournamentBotPlayer;
                        botPlayer.OnPlayerRequestingForRematch();
                    }
                }
            }

            mWaitCountDown = GameDataConfig.GetInt("RematchWaitDuration", 15);
            mIsLocalRequestedRematch = playerRequested.IsLocal;
            if (playerRequested.IsLocal)
            {
                Singleton<GuiManager>.Instance.Popup.ShowPanel(Localization.Get("opponentResponse"), string.Empty, null, string.Empty, null, false, false, false, null, false, Localization.Get("rematch"));
            }
            else
            {
                Singleton<GuiManager>.Instance.Popup._SubState = REMATCH_INVITATION;
                // With the shop open, the invitation is shown only after the shop closes, through
                // HandleShopHidden.
                if (GuiSingleton<UiShop>.Instance == null)
                {
                    Singleton<GuiManager>.Instance.Popup.ShowPanel(Localization.Get("rematchRequest"), Localization.Get("accept").ToUpper(), OnRematchAccepted, Localization.Get("reject").ToUpper(), OnRematchRejected, true, false, true, null, false, Localization.Get("rematch"));
                }
                else
                {
                    UiShop.OnClose += HandleShopHidden;
                }
            }
        }
        catch (System.Exception e)
        {
            CGDebug.LogError(e.Message, CGDebug.Mask.None, CGDebug.Priority.High);
        }
    }

    /// <summary>
    /// Everyone accepted: the answer timer stops, and mIsStatsUpdated is cleared so
    /// AddPlayersToMatch charges the bet and medals again. The post-match screen gives way to the
    /// pre-match one; the base handling waits in OnPreMatchShown until the pre-match UI exists.
    /// </summary>
    protected override void OnPlayersReadyForRematch()
    {
        mWaitCountDown = 0f;
        mIsStatsUpdated = false;
        if (mIsLocalRequestedRematch)
        {
            Singleton<GuiManager>.Instance.Popup.ShowPanel(Localization.Get("rematch_accepted"), string.Empty, null, string.Empty, null, false, false, false, null, false, Localization.Get("rematch"));
            Invoke("HideRematchFeedback", 1.5f);
        }
        UiOneVsOnePostMatch.HidePostmatch();
        UiOneVsOnePreMatch.ShowPreMatch(mArena);
        StartCoroutine(OnPreMatchShown());
    }

    private IEnumerator OnPreMatchShown()
    {
        yield return new WaitUntil(() => GuiSingleton<UiOneVsOnePreMatch>.Instance != null);
        base.OnPlayersReadyForRematch();
    }

    /// <summary>
    /// After the base handling, the requester's rematch button is disabled and a rejected message
    /// shown. The feedback popup is hidden 1.5 seconds later on every client.
    /// </summary>
    protected override void OnPlayersRejectingRematch()
    {
        base.OnPlayersRejectingRematch();
        if (GuiSingleton<UiOneVsOnePostMatch>.Instance != null && GuiSingleton<UiOneVsOnePostMatch>.Instance._SentRematch)
        {
            GuiSingleton<UiOneVsOnePostMatch>.Instance.SetRematchButtonState(false);
            Singleton<GuiManager>.Instance.Popup.ShowPanel(Localization.Get("rematch_rejected"), string.Empty, null, string.Empty, null, false, false, false, null, false, Localization.Get("rematch"));
        }
        Invoke("HideRematchFeedback", 1.5f);
    }

    private void HideRematchFeedback()
    {
        Singleton<GuiManager>.Instance.Popup._SubState = string.Empty;
        Singleton<GuiManager>.Instance.Popup.HidePanel();
    }

    /// <summary>
    /// Accepting needs at least the arena bet in soft currency. Without it the shop opens, and
    /// HandleShopHidden reshows the invitation when the shop closes.
    /// </summary>
    private void OnRematchAccepted()
    {
        if (UserData.pInstance.pSoftCurrency >= mArena._BetAmount)
        {
            pLocalPlayer.pStatus = Player.Status.RematchAccepted;
            // With more than two players, a waiting popup stays up while the other players answer.
            if (mArena._PlayersCount > 2)
            {
                Singleton<GuiManager>.Instance.Popup.ShowPanel(Localization.Get("opponentResponse"), string.Empty, null, string.Empty, null, false, false, false, null, false, Localization.Get("rematch"));
            }
            mWaitCountDown = 0f;
        }
        else
        {
            UiShop.LoadStoreWithType(CurrencyType.SoftCurrency, false);
            UiShop.OnClose += HandleShopHidden;
        }
    }

    private void OnRematchRejected()
    {
        pLocalPlayer.pStatus = Player.Status.RematchRejected;
        mWaitCountDown = 0f;
    }

    protected void DeInitializeMatch()
    {
        mMatchLogic.DeInitialize();
    }

    /// <summary>
    /// When the local player is among the tied players, the scoring resets and the status returns
    /// to GamePlaySetupDone, so the next entry into gameplay runs the extra-time path. Other ties,
    /// where the local player is not involved, show the four-player tie popup.
    /// </summary>
    protected override void OnLocalMatchTied(CGMatch matchTied)
    {
        base.OnLocalMatchTied(matchTied);
        if (matchTied.IsLocalPlayerTied())
        {
            mMatchLogic.scenarioLogic.ResetScoringSystem();
            mIsLocalMatchTimeOver = false;
            pLocalPlayer.pStatus = Player.Status.GamePlaySetupDone;
            mMatchLogic.DisableNPCnPlayer();
            GuiSingleton<UiHudOneVsOne>.Instance.OnShowingMatchResults();
            mMatchTiedCountBeforeWinning++;
        }
        else
        {
            FourPlayersMatchTie.ShowPopUp(matchTied as KOTournamentStageMatch);
        }
    }

    /// <summary>
    /// Chains header texts for extra time. The tie result text leads to the extra-time text with
    /// the arena's extra seconds, and that text finishing marks the local player ready.
    /// </summary>
    private void OnTextShown(string type)
    {
        Debug.Log("On match results shown" + type + "\t" + ((KOTournamentStageMatch)mLocalMatch).IsPlayingUnderExtraTime());
        if (type == "MatchResults" && ((KOTournamentStageMatch)mLocalMatch).IsPlayingUnderExtraTime())
        {
            HeaderTextManager.ShowText("ExtraTime", string.Format(Localization.Get("extra_time"), mArena._ExtraTimeOnMatchTie), OnTextShown);
        }
        else if (type == "ExtraTime")
        {
            SetStatusReadyToPlay(pLocalPlayer);
        }
    }

    private void OnLocalPlayersMatchTimeOver()
    {
        mIsLocalMatchTimeOver = true;
    }

    /// <summary>
    /// If time ran out before the local player reached StartedPlaying, that status change
    /// immediately starts the end-status step.
    /// </summary>
    protected override void OnPlayerStatusChanged(Player player)
    {
        base.OnPlayerStatusChanged(player);
        if (player.IsLocal)
        {
            if (player.pStatus == Player.Status.StartedPlaying && mIsLocalMatchTimeOver)
            {
                StartCoroutine(WaitAndSetEndStatus());
            }
        }
    }

    /// <summary>
    /// One-shot handler after the times-up banner; it unsubscribes before setting the end status.
    /// </summary>
    private void OnTimesUpShown()
    {
        GuiSingleton<UiHudOneVsOne>.Instance.OnTimesUpShown -= OnTimesUpShown;
        StartCoroutine(WaitAndSetEndStatus());
    }

    /// <summary>
    /// After connectivity is available, the local status moves to PlayerCountDownDone, but only
    /// from ReadyToPlay or an earlier status in enum order, so a later status is never moved back.
    /// </summary>
    private void SetStatusCountDownDone()
    {
        StartCoroutine(WaitAndDoWhenConnectionIsAvailable(0.5f, x =>
        {
            if (pLocalPlayer.pStatus <= Player.Status.ReadyToPlay)
            {
                pLocalPlayer.pStatus = (Player.Status)x[0];
            }
        }, Player.Status.PlayerCountDownDone));
    }

    /// <summary>
    /// Waits until all players in the match can be reached and the connection is up, then marks the
    /// player ready unless already past entering gameplay.
    /// </summary>
    private void SetStatusReadyToPlay(Player player)
    {
        Action wait_and_do_when_connection_is_available = () =>
        {
            StartCoroutine(WaitAndDoWhenConnectionIsAvailable(0.5f, x =>
            {
                // The null check covers a tutorial match without a bot, where List.Find returns
                // null for the bot passed in.
                if (player != null && player.pStatus <= Player.Status.EnteringGamePlay)
                {
                    player.pStatus = (Player.Status)x[0];
                }
            }, Player.Status.ReadyToPlay));
        };

        // Two waiting stages: first until every match player is reachable, checked every 0.25
        // seconds, then until the connection is up, checked every 0.5 seconds, before the status
        // is written.
        StartCoroutine(WaitAndDoWhenAllPlayersInMatchAreReachable(
            updateEvery: 0.25f,
            function: x => wait_and_do_when_connection_is_available()));
    }

    /// <summary>
    /// Delays a bot's readiness so the tutorial flow has time to play, then ends any active
    /// tutorial.
    /// </summary>
    private IEnumerator SetStatusReadyForBot(float inDelay, Player inBot)
    {
        yield return new WaitForSeconds(inDelay);
        SetStatusReadyToPlay(inBot);
        if (Singleton<TutorialManager>.Instance.IsTutorialActive)
        {
            Singleton<TutorialManager>.Instance.FinishTutorial();
        }
    }

    /// <summary>
    /// Waits until internet, server connection and room membership are all present, so the Ended
    /// status and updated average score are sent over the network.
    /// </summary>
    private IEnumerator WaitAndSetEndStatus()
    {
        yield return new WaitUntil(() => ConnectivityMonitor.pIsInternetAvailable && CGMultiplayerManager.pIsConnected && CGMultiplayerManager.pIsInRoom);
        if (pLocalPlayer != null)
        {
            pLocalPlayer.AvgScore = UserData.pInstance.UpdateMultiplayerAvgScore(mArena._Name, mArena._Id, pLocalPlayer.Score);
            pLocalPlayer.pStatus = Player.Status.Ended;
        }
    }

    /// <summary>
    /// Once the local player has Ended, a new scenario stops accepting swipes, so no further shots
    /// are taken.
    /// </summary>
    private void OnScenarioReady(string scenarioName, bool isClimaxShot)
    {
        if (pLocalPlayer.pStatus == Player.Status.Ended)
        {
            mMatchLogic.scenarioLogic.AcceptingSwipes = false;
        }
    }


    /// <summary>
    /// The gear panel is created on the first successful load and reused afterwards. On a failed
    /// load the error is logged and the loading cursor hidden, and the pre-match screen is not
    /// hidden by this path.
    /// </summary>
    private void OnBoosterPanelLoaded(ResourceEvent inEvent, string inPath, object inObj, object inData)
    {
        if (inEvent == ResourceEvent.COMPLETE)
        {
            if (mSelectGearsPanel == null)
            {
                mSelectGearsPanel = Utilities.Instantiate<SelectGearsPanel>(inObj, "Panel- SelectGears", Singleton<GuiManager>.Instance._Root.transform);
            }
            StartCoroutine(WaitAndHidePreMatch());
        }
        else if (inEvent == ResourceEvent.UNKNOWN)
        {
            CGDebug.LogError("Failed to load Panel-InGameBoosterPanel for bundle " + inPath, CGDebug.Mask.None, CGDebug.Priority.High);
            UiLoadingCursor.Show(false);
        }
    }

    /// <summary>
    /// Waits until the match cutscene is running before removing the background and pre-match
    /// screen. With no pre-match instance, the hidden step runs directly.
    /// </summary>
    private IEnumerator WaitAndHidePreMatch()
    {
        yield return new WaitUntil(() => CutsceneManager.IsMovieAlive);
        GuiSingleton<UiCommonBackground>.Instance.Hide(true);
        if (GuiSingleton<UiOneVsOnePreMatch>.Instance != null)
        {
            UiOneVsOnePreMatch.OnPreMatchHidden += OnPrematchHidden;
            UiOneVsOnePreMatch.HidePreMatch();
            AudioController.StopCategory("MainMenu");
        }
        else
        {
            OnPrematchHidden();
        }
    }
    /// <summary>
    /// Runs once after the pre-match screen hides. It refreshes the gear panel, makes minimising it
    /// count as skipping selection, and starts the match instructions tutorial for players who
    /// haven't finished the bot tutorial.
    /// </summary>
    protected void OnPrematchHidden()
    {
        UiOneVsOnePreMatch.OnPreMatchHidden -= OnPrematchHidden;
        HeaderTextManager.ShowText("TopTicker", string.Empty);
        if (mSelectGearsPanel != null)
        {
            mSelectGearsPanel.UpdateGearsPanel();
            mSelectGearsPanel.OnGearsPanelMinimised = HandleOnBoosterSelectionSkipped;
        }

        if (!Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialvsBot"))
        {
            Singleton<TutorialManager>.Instance.StartTutorial("TutorialMatchInstructions");
        }
    }

    /// <summary>
    /// Marks the local player ready. If the current movie is exactly a CutsceneMatchStart
    /// (subclasses do not match the type check), its warm-up part is started.
    /// </summary>
    private void HandleOnBoosterSelectionSkipped()
    {
        QuestManager.Instance.pCurrentQuest = null;

        SetStatusReadyToPlay(pLocalPlayer);
        CutSceneBase cutSceneBase = CutsceneManager.GetCurrentMovie<CutSceneBase>();
        if (cutSceneBase != null && cutSceneBase.GetType() == typeof(CutsceneMatchStart))
        {
            (cutSceneBase as CutsceneMatchStart).RunWarmUpScene();
        }
    }

    /// <summary>
    /// The master decides which bots skip the cutscene by becoming ready at once. In a two-player
    /// match one roll, true above 0.5 or always before the bot tutorial is complete, covers the
    /// bot. In larger matches each player gets a fresh roll that is true above 0.3, so about 70
    /// percent of bots skip.
    /// </summary>
    private void DecideSkipStatusOfBots()
    {
        if (CGMultiplayerManager.pIsMaster)
        {
            List<Player> players = PlayerManager.Players;
            if (players != null)
            {
                bool skip_cutscene = UnityEngine.Random.value > 0.5f || !Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialvsBot") ? true : false;

                if (players.Count == 2)
                {
                    players.ForEach((Player p) =>
                        {
                            if (p.IsBot && skip_cutscene)
                            {
                                SetStatusReadyToPlay(p);
                            }
                        });
                }
                else
                {
                    players.ForEach((Player p) =>
                        {
                            skip_cutscene = UnityEngine.Random.value > 0.3f ? true : false;
                            if (p.IsBot && skip_cutscene)
                            {
                                SetStatusReadyToPlay(p);
                            }
                        });
                }
            }
        }
    }

    /// <summary>
    /// Sets the local status to Exited; used as the HUD exit-button callback.
    /// </summary>
    protected void OnQuitGame()
    {
        pLocalPlayer.pStatus = Player.Status.Exited;
    }

    /// <summary>
    /// Reports each finished shot's score and the current multiplier and its progress to the local
    /// player whenever the match state changes.
    /// </summary>
    protected virtual void OnShotEnd(MatchChangeType type)
    {
        pLocalPlayer.OnShotEnd(StageManager.matchStateData.GetLastShotScore(), mMatchLogic.scenarioLogic.pMultiplier, mMatchLogic.scenarioLogic.GetMultiplierProgressValue());
    }

    /// <summary>
    /// Ends play and shows the times-up banner; OnTimesUpShown then sets the end status once the
    /// banner has shown.
    /// </summary>
    private void WrapUpLocalMatch()
    {
        mMatchLogic.EndMatchWithDelay(0f);
        GuiSingleton<UiHudOneVsOne>.Instance.OnTimesUpShown += OnTimesUpShown;
        GuiSingleton<UiHudOneVsOne>.Instance.ShowTimesUp();
    }

    /// <summary>
    /// True during a match turns on the in-match connectivity icon and suppresses the global
    /// no-internet and retry popups; false reverses both.
    /// </summary>
    private void EnableNoInternetWifiIconNotification(bool state)
    {
        UIPlayerConnectivityIssue.Enable(state);
        GuiManager.AllowNoInternetPopUp(!state);
        CGMultiplayerManager.AllowRetryConnectionPopUp(!state);
    }



    /// <summary>
    /// Builds outfits for the opponents in the local match. Tied players are used when there are
    /// any, as in extra time, otherwise every match player, and the local player is removed from
    /// the list before building.
    /// </summary>
    private OutfitData[] GetOpponentsOutfit()
    {
        List<OutfitData> opponentOutFits = new List<OutfitData>();
        if (mLocalMatch != null)
        {
            List<KOTournamentPlayer> players = mLocalMatch.GetTiedPlayersInMatch<KOTournamentPlayer>();
            if (players.Count == 0)
            {
                players = mLocalMatch.GetPlayersInMatch<KOTournamentPlayer>();
            }
            players.Remove(pLocalPlayer);
            for (int i = 0; i < players.Count; i++)
            {
                OutfitData outfit = new OutfitData();
                KOTournamentPlayer player = players[i];
                outfit.ID = player.UserID;
                outfit.shirt = CatalogueManager.GetArticleByID(player.CustomisedAvatarData._ShirtId) as Shirt;
                outfit.shorts = CatalogueManager.GetArticleByID(player.CustomisedAvatarData._ShortsId) as Shorts;
                outfit.socks = CatalogueManager.GetArticleByID(player.CustomisedAvatarData._SocksId) as Socks;
                outfit.hair = CatalogueManager.GetArticleByID(player.CustomisedAvatarData._HairId) as Hair;
                outfit.skin = CatalogueManager.GetArticleByID(player.CustomisedAvatarData._SkinId) as Skin;
                outfit.shoes = CatalogueManager.GetArticleByID(player.CustomisedAvatarData._ShoesId) as Shoes;

                string ballId = player.pNewEquippedBallID;
                string playerBallId = string.IsNullOrEmpty(ballId) ? player.CustomisedAvatarData._BallId : ballId;
                outfit.Ball = CatalogueManager.GetArticleByID(playerBallId) as BallData;
                outfit.Face = CatalogueManager.GetArticleByID(player.CustomisedAvatarData._FaceId) as Face;
                outfit._Gender = player.CustomisedAvatarData._Gender;
                outfit = CatalogueManager.GetResolveOutfit(outfit);
                opponentOutFits.Add(outfit);
            }
        }

        return opponentOutFits.ToArray();
    }


    /// <summary>
    /// Adds to the private or matchmaking total passed by reference. For non-private tournaments it
    /// also adds to the weekly leaderboard total and posts it when the stored reset check is -1
    /// (the default) or the server's weekly reset time is earlier than the stored time.
    /// </summary>
    private void UpdateTotalWinningsOf(ref int totalWinningsRef, int updateValue)
    {
        totalWinningsRef += updateValue;

        if (!pIsPrivateTournament)
        {
            string lastResetTime = PlayerPrefs.GetString("LBLastResetTimeCheck", "-1");
            long lastResetTimeMili = -1;
            // A stored value that fails to parse becomes 0 through long.TryParse, not -1.
            long.TryParse(lastResetTime, out lastResetTimeMili);

            if (lastResetTimeMili == -1 || ServerTime.pGuestData.weeklyLBReset < lastResetTimeMili)
            {
                UserData.pInstance.TotalWinningsLB += updateValue;
                WSLeague.PostToZonedLeaderboard(OnPostToGlobalLeaderboard, WSLeague.pWeeklyLeaderboard, UserData.pInstance.TotalWinningsLB, UserData.pInstance.Zone);
            }
        }
    }

    /// <summary>
    /// Logs the leaderboard post response only on success; other events are ignored.
    /// </summary>
    private void OnPostToGlobalLeaderboard(WebServiceEvent inEvent, string inData, object inUserData)
    {
        if (inEvent == WebServiceEvent.COMPLETE)
        {
            CGDebug.Log("Post to global leaderbord result : " + inData);
            UiConsole.WriteLine("Post to global leaderbord result : " + inData);
        }
    }

    /// <summary>
    /// True while the kick approach animation plays; connectivity changes then leave swipe input
    /// alone, and the approach end sets it from the current connection.
    /// </summary>
    private bool mIsApproaching;
    private void OnApproachAnimStarts(float t, PrototypePlayer player)
    {
        mIsApproaching = true;
    }

    private void OnPlayerApproachAnimEnds(PrototypePlayer player)
    {
        mIsApproaching = false;
        mMatchLogic.scenarioLogic.AcceptingSwipes = ConnectivityMonitor.pIsInternetAvailable;
    }

    /// <summary>
    /// During a started match, swipes are turned off when the connection drops and back on when it
    /// returns, except mid-approach, when OnPlayerApproachAnimEnds applies the state instead.
    /// </summary>
    private void OnInternetStateChange(ConnectivityMonitor.Status status)
    {
        if (mLocalMatch != null && mLocalMatch.GetStatus() == CGMatch.Status.Started)
        {
            if (status == ConnectivityMonitor.Status.Online)
            {
                if (!mIsApproaching && !mMatchLogic.scenarioLogic.AcceptingSwipes)
                {
                    mMatchLogic.scenarioLogic.AcceptingSwipes = true;
                }
            }
            else
            {
                if (!mIsApproaching)
                {
                    mMatchLogic.scenarioLogic.AcceptingSwipes = false;
                }
            }
        }
    }
}
