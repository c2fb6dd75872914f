/*
 * Builds the post-match results screen for one-vs-one and four-player tournament stage matches,
 * and handles the buttons on it. ShowPostMatch loads or reuses the singleton panel and takes the
 * current match. Show then picks a two- or four-player layout, fills each player slot through
 * ShowResults and SetStats, and places the 3D player models on that layout's markers. Later calls
 * depend on the state that pass leaves behind: the active layout, the player list and the opponent
 * count. These later calls are the medal count-up callbacks (OnWon, OnLose), the chat and emoji
 * routing, and the rematch, new-match and back handlers. OnKittyGroupAnimEnd unlocks the chat and
 * stats tabs, and on the bot tutorial match it either goes back or returns to the main menu.
 */
using UnityEngine;
using SelneRa.UI;
using SelneRa;
using SelneRa.Networking;
using SelneRa.Gameplay;
using SelneRa.Gameplay.Achievements;
using System.Collections.Generic;
using SelneRa.SoccerHeroes.Gameplay.MedalSystem;
using SelneRa.Facebook;
using System.Linq;

/// <summary>
/// Singleton panel. Its static callbacks let other systems react to button presses and to the panel
/// being shown.
/// </summary>
public class UiOneVsOnePostMatch : GuiSingleton<UiOneVsOnePostMatch>
{
    /// <summary>
    /// Counters updated at the end of ShowResults: the first goes up when the first player in the
    /// match list won, the second otherwise. OnResetInfo sets both back to zero.
    /// </summary>
    private int mPlayer1_count;
    private int mPlayer2_count;

	/// <summary>
	/// Static hooks for other systems. Each one is invoked only when something has subscribed to
	/// it.
	/// </summary>
	public static System.Action OnNewMatchButtonClicked;
	public static System.Action OnBackButtonClickedCallback;
	public static System.Action OnUiShownCallback;

	/// <summary>
	/// Raised from OnKittyGroupAnimEnd, before the tutorial and bot-rematch handling in that method
	/// runs.
	/// </summary>
	public static System.Action OnPostMatchKittyGroupAnimEnd;

    /// <summary>
    /// One layout of the screen, either two-player or four-player. Show turns on the root object of
    /// the chosen layout and turns off the root of the previous one.
    /// </summary>
    [System.Serializable]
    public class PostMatchPlayersInfo
    {
        public GameObject _ParentGO;
        public UIButton _NewMatch;
        public UIButton _Rematch;
        public CGWidget _XPWidget;
        public UiEmoji _Emoji;
        public UIToggle _Chat;
        public Anim3D _StatsParent;

        /// <summary>
        /// Slot 0 always holds the local player. Opponents fill slots 1, 2, … in the order
        /// GetPlayersInMatch returns them, so the array needs at least as many entries as players
        /// in the match.
        /// </summary>
        public UiPostMatchPlayerInfo[] _Players;
    }

    /// <summary>
    /// Widgets for one player slot. The same class also serves as a row of the stats table that
    /// SetStats fills.
    /// </summary>
    [System.Serializable]
    public class UiPostMatchPlayerInfo
    {
        public GameObject _Parent;
        public UIProfilePicture2D _ProfilePic;
        public UILabel _Name;
        public UILabel _Score;
        public UITexture _Country;
        public CGWidget _RewardAmount;
        public GameObject _WinnerEffects;
        /// <summary>
        /// Anchor points for the 3D model, one per screen shape. PlacePlayersOnMarkers picks which
        /// one to use.
        /// </summary>
        public Transform _Marker3_4;
        public Transform _Marker9_16;
        public Transform _Marker9_19;
        public UILabel _BuddyCode;
        public UILabel _Rank;
        public CountLabelAnimator _Medal;
        public UILabel _Ordinal;
        public UILabel _MedalsWon;
        public UILabel _StatsRank;
        public UILabel _TotalGoals;
        public UILabel _MaxCombo;
        public UILabel _Accuracy;
        public GameObject _PlayerHighlight;
        public Anim3D _MedalsWonEffects;
        public CGWidget _Emoji;
        public CGWidget _ChatMessage;

        /// <summary>
        /// Set as the player's OnChatMessageReceived in ShowResults. It looks the key up in
        /// EmojiData. Unknown keys, and a missing EmojiData instance, change nothing.
        /// </summary>
        public void OnPlayerSentMessage(string chatMsgKey)
        {
            if (EmojiData.pInstance != null)
            {
                EmojiData.EmojiItem emoji = EmojiData.pInstance.GetEmojiData(chatMsgKey);
                if (emoji != null)
                {
                    // The emoji bubble and the text bubble are shown one at a time: an emoji uses
                    // the key's ID as a sprite name, and chat text uses it as a localization key.
                    if (emoji._Type == ChatType.Emoji)
                    {
                        _ChatMessage.gameObject.SetActive(false);
						_Emoji.gameObject.SetActive(true);
                        _Emoji.PlayAnim("Show");
                        _Emoji._Sprite.spriteName = emoji._ID;
                    }
                    else if (emoji._Type == ChatType.ChatText)
                    {
                        _Emoji.gameObject.SetActive(false);
						_ChatMessage.gameObject.SetActive(true);
                        _ChatMessage.PlayAnim("Show");
                        _ChatMessage.SetText(Localization.Get(emoji._ID));
                    }
                }
            }
        }

        /// <summary>
        /// Uses "ShowAndStay" rather than "Show", so the left-the-game notice stays on screen
        /// instead of replacing the emoji bubble only briefly.
        /// </summary>
        public void OnPlayerLeft()
        {
            _Emoji.gameObject.SetActive(false);
            _ChatMessage.gameObject.SetActive(true);
            _ChatMessage.PlayAnim("ShowAndStay");
            _ChatMessage.SetText(Localization.Get("opponent_left_chat_msg"));
        }
    }

    /// <summary>
    /// Duration of the medal count animation in OnWon (Final stage only) and in OnLose (players
    /// with medals above zero). In every other case the count is set with a duration of 0.
    /// </summary>
    public float _CountDuration;
    /// <summary>
    /// Applied to the loser's medal-change label in OnLose.
    /// </summary>
    public Color _OnLoseMedalsColor = Color.red;

    public UILabel _MatchResultsText;

    /// <summary>
    /// Show chooses _2PlayersMatchInfo when the match reports exactly two players, and
    /// _4PlayersMatchInfo for any other count.
    /// </summary>
    public PostMatchPlayersInfo _2PlayersMatchInfo;
    public PostMatchPlayersInfo _4PlayersMatchInfo;

    /// <summary>
    /// While true, Update keeps the Rematch button disabled.
    /// </summary>
    [HideInInspector]
    public bool _SentRematch;

    public UIButton _ShareButton;
    public UISprite _ShareIcon;

    /// <summary>
    /// Layout in use. It stays null until the first Show that has a match.
    /// </summary>
    private PostMatchPlayersInfo mCurrentPlayersInfo;
    /// <summary>
    /// Reset to zero at the start of ShowResults and incremented once per opponent. Afterwards it
    /// equals the opponent count, so OnClickFBShare reads the last opponent slot (slot 1 in a
    /// two-player match).
    /// </summary>
    private int mOpponentsInfoSet = 0;
    private KOTournamentStageMatch mMatch = null;
    private CGMatchArenaSettings mSelectedSettings;
    private List<KOTournamentPlayer> mPlayers = new List<KOTournamentPlayer>();
    private KOTournamentPlayer mLocalPlayer;

    private bool mIsStatsOpened;

    /// <summary>
    /// Set by OnKittyGroupAnimEnd. OnTabChange and ToggleEmojiStatsTable do nothing until it is
    /// true.
    /// </summary>
    private bool mIsKittyAnimDone;

    /// <summary>
    /// Static so the flag can be stored before the panel instance exists. When the panel has to be
    /// loaded first, ShowResults runs later, from the load callback, and reads it there.
    /// </summary>
    private static bool pPlayCelebAnim;

    /// <summary>
    /// On first use the panel prefab is loaded asynchronously and OnPostMatchLoadEvent shows it.
    /// Later calls reuse the existing instance and refresh its match straight away.
    /// </summary>
    public static void ShowPostMatch(bool playCelebAnim)
    {
        pPlayCelebAnim = playCelebAnim;
        if (GuiSingleton<UiOneVsOnePostMatch>.Instance == null)
            ResourceManager.Load("onevsoneui.unity3d/Panel - OneVsOnePostMatch", OnPostMatchLoadEvent);
        else
        {
            // The match is taken again on every show. If the current match is not a
            // KOTournamentStageMatch the cast yields null, and Show then stops after the base
            // show.
            GuiSingleton<UiOneVsOnePostMatch>.Instance.mMatch = CGMatch.pCurrentMatch as KOTournamentStageMatch;
            GuiSingleton<UiOneVsOnePostMatch>.Instance.Show();
        }
    }

    public static void HidePostmatch(bool animate = true)
    {
        if(GuiSingleton<UiOneVsOnePostMatch>.Instance != null)
        {
            GuiSingleton<UiOneVsOnePostMatch>.Instance.Hide(animate);
        }
    }

    /// <summary>
    /// On COMPLETE this creates the panel under the GUI root, which makes the singleton Instance
    /// available. It then takes the match and shows the panel. On ERROR it only logs.
    /// </summary>
    static void OnPostMatchLoadEvent(ResourceEvent inEvent, string inPath, object inObject, object inUserdata)
    {
        if (inEvent == ResourceEvent.COMPLETE)
        {
            Utilities.Instantiate<UiOneVsOnePostMatch>(inObject, "UiOneVsOnePostMatch", Singleton<GuiManager>.Instance._Root.transform);
            GuiSingleton<UiOneVsOnePostMatch>.Instance.mMatch = CGMatch.pCurrentMatch as KOTournamentStageMatch;
            GuiSingleton<UiOneVsOnePostMatch>.Instance.Show();
        }
        else if (inEvent == ResourceEvent.ERROR)
            CGDebug.LogError("Failed to load the OneVsOne Post match" + inPath);
    }

    /// <summary>
    /// Order matters here. The layout is chosen first, then every slot is turned off, then
    /// ShowResults turns on only the slots it fills. Slots left over from an earlier match with
    /// more players therefore stay hidden. PlacePlayersOnMarkers relies on the same layout.
    /// </summary>
    public override void Show(bool animate = true)
    {
        base.Show(animate);
        // Without a match the base panel still shows, but nothing is filled in.
        if (mMatch == null) return;

        mLocalPlayer = PlayerManager.GetLocalPlayer<KOTournamentPlayer>();

        // Switches layouts only when the choice changes, so showing the same layout again leaves
        // its root active.
        PostMatchPlayersInfo newInfo = mMatch.pPlayersCountInMatch == 2 ? _2PlayersMatchInfo : _4PlayersMatchInfo;
        if (mCurrentPlayersInfo != newInfo)
        {
            if (mCurrentPlayersInfo != null)
                mCurrentPlayersInfo._ParentGO.SetActive(false);

            newInfo._ParentGO.SetActive(true);
            mCurrentPlayersInfo = newInfo;
        }

        // Only the first two matches send a funnel event; the match count is formatted into the
        // event name.
        int totalMatches = UserData.pInstance.GetPlayersTotalMatches();        
        if(totalMatches <= 2)
        {
            string matchNameEvent = string.Format(CGAnalyticEventsData.pInstance._MatchResultKitty, totalMatches.ToString());
            CGAnalyticsManager.SendFunnelEvent(CGAnalyticEventsData.pInstance._GameProgressFunnel, matchNameEvent);
        }
        bool isKOTournament = (DalvarenFSM.pInstance.current.name == "KOTournament");
        bool IsTutorialComplete = Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialvsBot");
        // Rematch, New Match, Back and Share stay hidden during the KOTournament state and until
        // the bot tutorial is complete. The four buttons always share one visibility.
        mCurrentPlayersInfo._Rematch.gameObject.SetActive(!isKOTournament && IsTutorialComplete);
        mCurrentPlayersInfo._NewMatch.gameObject.SetActive(!isKOTournament && IsTutorialComplete);
        _BackButton.gameObject.SetActive(!isKOTournament && IsTutorialComplete);
        _ShareButton.transform.parent.gameObject.SetActive(!isKOTournament && IsTutorialComplete);

        // Turns off every slot, including ones filled on an earlier show.
        foreach (var p in mCurrentPlayersInfo._Players)
            p._Parent.SetActive(false);

        // ShowResults sets mPlayers and the opponent slots that OnWon, OnLose and OnClickFBShare
        // use later.
        ShowResults();

        PlacePlayersOnMarkers();

        OnUiShown();
    }

    void OnUiShown()
    {
        GuiSingleton<UiCommonBackground>.Instance.Show();

        if (OnUiShownCallback != null)
            OnUiShownCallback();
    }

    /// <summary>
    /// Recomputes the button states every frame while a match is set. Any value written elsewhere
    /// to these two isEnabled flags lasts only until the next frame.
    /// </summary>
    public override void Update()
    {
        base.Update();
        if (mMatch == null) return;

        List<KOTournamentPlayer> playersInMatch = mMatch.GetPlayersInMatch<KOTournamentPlayer>();
        // Rematch needs internet access, an active multiplayer room, no player whose app status is
        // at or past AS_OUT_OF_FOCUS, and no rematch already sent. New Match needs only internet
        // access.
        mCurrentPlayersInfo._Rematch.isEnabled = (ConnectivityMonitor.pIsInternetAvailable && CGMultiplayerManager.pIsInRoom) &&
                                                    playersInMatch.Find(p => p.pAppStatus >= CGMultiplayerPlayer.AppStatus.AS_OUT_OF_FOCUS) == null &&
                                                    !_SentRematch;
        mCurrentPlayersInfo._NewMatch.isEnabled = ConnectivityMonitor.pIsInternetAvailable;
    }

    /// <summary>
    /// Runs the back-button highlight tutorial only when the player's second match has just been
    /// recorded and that tutorial is not finished. If the tutorial has no target yet, it is pointed
    /// at the Back button's collider.
    /// </summary>
    private void CheckForTutorials()
    {
        if (UserData.pInstance.GetPlayersTotalMatches() == 2 && !Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialHighlightPostMatchBackBtn"))
        {
            Tutorial tutorial = Singleton<TutorialManager>.Instance.GetTutorial("TutorialHighlightPostMatchBackBtn");
            if (tutorial != null)
            {
                if (tutorial.target == null)
                    tutorial.target = _BackButton.GetComponent<BoxCollider>();

                Singleton<TutorialManager>.Instance.StartTutorial("TutorialHighlightPostMatchBackBtn", false);
            }
        }
    }

    /// <summary>
    /// Fills one slot for each player. It updates head-to-head stats against friends, sets the
    /// medal counters to their values before the match so OnWon and OnLose can count from there,
    /// routes chat to the slots, and sets the headline and Share state from whether the local
    /// player won.
    /// </summary>
    void ShowResults()
    {
        mOpponentsInfoSet = 0;
        bool bot = false;

        mPlayers = mMatch.GetPlayersInMatch<KOTournamentPlayer>();
        KOTournamentPlayer winner = mMatch.GetWinner() as KOTournamentPlayer;
        string[] ordinalSuffix = new string[] { "st", "nd", "rd", "th" };
        List<int> scores = new List<int>();

        // Scores are sorted from highest to lowest, so a score's first index plus one is its
        // place. Tied players therefore share a place.
        List<KOTournamentPlayer> playersWithScores = mPlayers.OrderByDescending(p => p.Score).ToList();
        playersWithScores.ForEach(p => scores.Add(p.Score));
        foreach (var player in mPlayers)
        {
            int currentIndex = 0;            
            bool isWinner = (mMatch.GetWinner() == player);
            // The local player keeps index 0. Each opponent takes the next slot.
            if (!player.IsLocal)
            {
                currentIndex = ++mOpponentsInfoSet;
                
                if (DalvarenFSM.pInstance.current.name == "ChallengeFriends")
                {
                    // Per-opponent stats counted from the local side: the opponent winning counts
                    // as a loss. The achievement step is applied when the win count is exactly 3
                    // after this match.
                    PWFStats stat = PWFStats.Load(player.UserID);
                    if (isWinner)
                        stat.Losses++;
                    else
                        stat.Wins++;
                    if (stat.Wins == 3)
                        CGGooglePlayAchievementManager.Instance.IncrementAchievement(GoogleID.ChallengeAFriend, 1);
                    stat.Save(player.UserID);
                }

                // The opponent's 3D model plays victory or defeat only when the caller asked for
                // celebration animations.
                if (pPlayCelebAnim)
                {
                    Singleton<ChallengerMannequin>.Instance.SetPositionModeOfChallenger(player.BuddyCode,
                                                                                winner == player ? PositionMode.IntroVictory : PositionMode.Defeat);
                }
            }

            //Set name
            mCurrentPlayersInfo._Players[currentIndex]._Parent.SetActive(true);
            mCurrentPlayersInfo._Players[currentIndex]._Name.text = player.IsLocal ? Localization.Get("you") : player.Name;
            if (mCurrentPlayersInfo._Players[currentIndex]._Rank != null && mCurrentPlayersInfo._Players[currentIndex]._Ordinal != null)
            {
                // Example: scores 5, 3, 3, 1 give 1 for the 5, 2 for both 3s and 4 for the 1. Each
                // place then picks "st", "nd", "rd" or "th" by that number minus one.
                int scoreIndex = scores.FindIndex(p => player.Score == p) + 1;
                mCurrentPlayersInfo._Players[currentIndex]._Rank.text = scoreIndex.ToString();
                mCurrentPlayersInfo._Players[currentIndex]._Ordinal.text = ordinalSuffix[scoreIndex - 1];
                // The place label is hidden for first place and shown for every lower place.
                mCurrentPlayersInfo._Players[currentIndex]._Rank.transform.parent.gameObject.SetActive(scoreIndex > 1);
            }

            if (player.IsBot)
            {
                mCurrentPlayersInfo._Players[currentIndex]._ProfilePic.SetTexture(player.pAvatarPicture);
            }

            mCurrentPlayersInfo._Players[currentIndex]._ProfilePic.UserID = player.UserID;

            //Set Score
            mCurrentPlayersInfo._Players[currentIndex]._Score.text = player.Score.ToString();

            //Set Winner effects
            mCurrentPlayersInfo._Players[currentIndex]._WinnerEffects.SetActive(isWinner);

            // In the two-player layout the stats row matches the slot. The rank argument is left
            // at 0, so no rank text is written.
            if (mCurrentPlayersInfo == _2PlayersMatchInfo)
            {
                if (player.IsLocal)
                    SetStats(mCurrentPlayersInfo._Players[0], player);
                else
                    SetStats(mCurrentPlayersInfo._Players[1], player);
            }

			int amountOnWin = MedalSystemManager.GetAmountOnWinForMode(KOTournamentManager.CurrentGameType, (int)StageManager.currentStage);

            int amountOnLose = MedalSystemManager.GetAmountOnLoseForMode(KOTournamentManager.CurrentGameType, (int)StageManager.currentStage);

            // The winner's counter is set instantly to its medal total minus the win amount. For
            // example, 120 medals with a 20-medal win shows 100, and OnWon counts from there.
            // Outside the Final, the gained label reads "0".
            if (isWinner && KOTournamentManager.CurrentGameType != GameType.WithFriends)
            {
                CountLabelAnimator.CountLabelData data = new CountLabelAnimator.CountLabelData(player.CurrentMedal - amountOnWin, 0);
                mCurrentPlayersInfo._Players[currentIndex]._Medal.StartCountAnimation(data, 0);

                if (mMatch.pStage == TournamentStages.Final)
                {
                    mCurrentPlayersInfo._Players[currentIndex]._MedalsWonEffects.PlayDefaultAnim();
                    mCurrentPlayersInfo._Players[currentIndex]._MedalsWon.text = "+" + amountOnWin.ToString();
                }
                else
                {
                    mCurrentPlayersInfo._Players[currentIndex]._MedalsWonEffects.PlayDefaultAnim();
                    mCurrentPlayersInfo._Players[currentIndex]._MedalsWon.text = "0";
                }
            }
            else if(player.CurrentMedal > 0)
            {
                // A loser with medals is shown its total plus the loss amount, which is its value
                // before the match. For example, 80 medals and a 10-medal loss shows 90. Losers at
                // 0 medals are left for OnLose.
                CountLabelAnimator.CountLabelData data = new CountLabelAnimator.CountLabelData(player.CurrentMedal + amountOnLose, 0);
                mCurrentPlayersInfo._Players[currentIndex]._Medal.StartCountAnimation(data, 0);
            }

            // In friend matches the reward widget plays an animation chosen by whether the local
            // player won, and the medal-change label below is hidden.
            if (KOTournamentManager.CurrentGameType == GameType.WithFriends)
            {
                Anim3D medalReward = mCurrentPlayersInfo._Players[currentIndex]._RewardAmount.GetComponent<Anim3D>();
                if(medalReward != null)
                {
                    string animationName = (winner.IsLocal) ? "PlayerWin" : "OpponentWin";
                    medalReward.Play(animationName);
                }
            }

            // Replaces any earlier handler, so chat from this player shows in the slot built on
            // this pass. OnHidden clears it again.
            player.OnChatMessageReceived = mCurrentPlayersInfo._Players[currentIndex].OnPlayerSentMessage;
            mCurrentPlayersInfo._Players[currentIndex]._MedalsWon.transform.parent.gameObject.SetActive(KOTournamentManager.CurrentGameType != GameType.WithFriends);
            mCurrentPlayersInfo._Players[currentIndex]._Country.mainTexture = player.GetCountry();

            // The reward amount is written every time but shown only in the Final.
            mCurrentPlayersInfo._Players[currentIndex]._RewardAmount.gameObject.SetActive(mMatch.pStage == TournamentStages.Final);
            mCurrentPlayersInfo._Players[currentIndex]._RewardAmount.SetText(Utilities.GetNumInUSFormat(mMatch.GetRewardAmount()), true);

            if (mCurrentPlayersInfo._Players[currentIndex]._BuddyCode != null)
            {
                mCurrentPlayersInfo._Players[currentIndex]._BuddyCode.text = player.BuddyCode;
                // The buddy code row is hidden for players who are already friends, so the
                // add-friend action only appears for others.
                if (FriendManager.IsFriendByBuddyCode(player.BuddyCode))
                    mCurrentPlayersInfo._Players[currentIndex]._BuddyCode.transform.parent.gameObject.SetActive(false);
            }

            bot |= player.IsBot;

            // An opponent who was already out of focus or gone when the screen opened gets the
            // left-the-game message right away.
            if (!player.IsLocal && player.pAppStatus >= CGMultiplayerPlayer.AppStatus.AS_OUT_OF_FOCUS)
                mCurrentPlayersInfo._Players[currentIndex].OnPlayerLeft();
        }

        // The four-player stats table lists players by score, so row idx need not be the same as
        // the slot that player took above. The rank uses the tied-place rule from above.
        if (mCurrentPlayersInfo == _4PlayersMatchInfo)
        {
            List<KOTournamentPlayer> players = mMatch.GetPlayersInMatch<KOTournamentPlayer>();
            players.Sort((KOTournamentPlayer a, KOTournamentPlayer b) => {
                return b.Score.CompareTo(a.Score);
            });

            for(int idx=0; idx<players.Count; ++idx)
            {
                int scoreIndex = scores.FindIndex(p => players[idx].Score == p) + 1;
                SetStats(mCurrentPlayersInfo._Players[idx], players[idx], scoreIndex);
            }
        }

        if (pPlayCelebAnim)
        {
            Singleton<PlayerModelAligner>.Instance.SetPositionMode((winner.IsLocal) ? PositionMode.IntroVictory : PositionMode.Defeat);
        }

        // Counts the winner against the first player in the list. A draw, where the winner differs
        // from that player, adds to the second counter.
        if (mMatch.GetWinner() == mPlayers[0])
            mPlayer1_count++;
        else
            mPlayer2_count++;

        // Sharing is allowed only after a local win.
        _ShareButton.isEnabled = winner.IsLocal;
        _MatchResultsText.text = (winner.IsLocal) ? Localization.Get("you_win") : Localization.Get("you_lose");
    }

    /// <summary>
    /// Writes goals, best combo and accuracy into one row. Accuracy is goals over total shots, cut
    /// down to a whole percent: 3 goals from 4 shots gives 75.
    /// </summary>
    void SetStats(UiPostMatchPlayerInfo playerInfo, KOTournamentPlayer tournamentPlayer, int rank = 0)
    {
        int accuracy = 0;
        float shotsFired = tournamentPlayer.GoalsScored;
        // With no goals, accuracy stays 0, and the division is skipped.
        if (shotsFired > 0)
            accuracy = (int)((shotsFired / tournamentPlayer.TotalShots) * 100);

        if (accuracy == 100 && tournamentPlayer.IsLocal)
            CGAchievementManager.SetAchievement(AchievementType.NoShotsMissed);

        // Rank text is written only when a rank above 0 is passed, which only the four-player
        // table does. The local player's row reads "you" and is highlighted instead of showing a
        // place.
        if (playerInfo._StatsRank != null && rank > 0)
        {
            if (tournamentPlayer.IsLocal)
            {
                playerInfo._StatsRank.text = Localization.Get("you");
                playerInfo._PlayerHighlight.SetActive(true);
            }
            else if (rank == 1)
                playerInfo._StatsRank.text = rank.ToString() + "st";
            else if (rank == 2)
                playerInfo._StatsRank.text = rank.ToString() + "nd";
            else if (rank == 3)
                playerInfo._StatsRank.text = rank.ToString() + "rd";
            else if (rank == 4)
                playerInfo._StatsRank.text = rank.ToString() + "th";
        }
        playerInfo._TotalGoals.text = tournamentPlayer.GoalsScored.ToString();
        playerInfo._MaxCombo.text = tournamentPlayer.MaxCombo.ToString() + "x";        
        playerInfo._Accuracy.text = accuracy.ToString() + "%";
    }

    /// <summary>
    /// Called during the result animation, going by its sound and medal count. It finds the slot
    /// whose winner effects are active and matches it to a player by user ID. It then counts that
    /// player's medals from the pre-win value that ShowResults set, back to the current total.
    /// </summary>
    public void OnWon()
    {
		AudioController.PlaySFX("Versus_Medals_Awarded");

        KOTournamentPlayer player = null;

		int amountOnWin = MedalSystemManager.GetAmountOnWinForMode(KOTournamentManager.CurrentGameType, (int)StageManager.currentStage);

        for (int i = 0; i < mCurrentPlayersInfo._Players.Length; i++)
        {
            // activeInHierarchy also requires the slot's parent to be active, so hidden slots are
            // skipped.
            if (mCurrentPlayersInfo._Players[i]._WinnerEffects.gameObject.activeInHierarchy)
            {
                for(int j = 0; j < mPlayers.Count; j++)
                {
                    if(mCurrentPlayersInfo._Players[i]._ProfilePic.UserID == mPlayers[j].UserID)
                    {
                        player = mPlayers[j];
                        break;
                    }
                }
                // Example: 120 medals and a 20-medal win passes 120 and 100.
                CountLabelAnimator.CountLabelData data = new CountLabelAnimator.CountLabelData(player.CurrentMedal, player.CurrentMedal - amountOnWin);

                // Only the Final animates over _CountDuration. Other stages jump straight to the
                // value.
                if (mMatch.pStage == TournamentStages.Final)
                {
                    mCurrentPlayersInfo._Players[i]._Medal.StartCountAnimation(data, _CountDuration);
                }
                else
                {
                    mCurrentPlayersInfo._Players[i]._Medal.StartCountAnimation(data, 0);
                }
                 
            }
        }
    }

    /// <summary>
    /// Does the same as OnWon for every slot without active winner effects. Each such slot gets a
    /// countdown from the pre-loss total and a red "-amount" label.
    /// </summary>
    public void OnLose()
    {
        int amountOnLose = MedalSystemManager.GetAmountOnLoseForMode(KOTournamentManager.CurrentGameType, (int)StageManager.currentStage);

        KOTournamentPlayer player = null;
        for (int i = 0; i < mCurrentPlayersInfo._Players.Length; i++)
        {
            if (!mCurrentPlayersInfo._Players[i]._WinnerEffects.gameObject.activeInHierarchy)
            {
                for (int j = 0; j < mPlayers.Count; j++)
                {
                    if (mCurrentPlayersInfo._Players[i]._ProfilePic.UserID == mPlayers[j].UserID)
                    {
                        player = mPlayers[j];
                        break;
                    }
                }
                // Example: 80 medals and a 10-medal loss passes 80 and 90.
                CountLabelAnimator.CountLabelData data = new CountLabelAnimator.CountLabelData(player.CurrentMedal, player.CurrentMedal + amountOnLose);

                // A player at 0 medals gets an instant count with values 0 and the loss amount,
                // instead of an animation.
                if (player.CurrentMedal > 0)
                {
                    mCurrentPlayersInfo._Players[i]._Medal.StartCountAnimation(data, _CountDuration);
                }
                else
                {   data = new CountLabelAnimator.CountLabelData(0, amountOnLose);
                    mCurrentPlayersInfo._Players[i]._Medal.StartCountAnimation(data, 0);
                }
                mCurrentPlayersInfo._Players[i]._MedalsWon.text = "-" + amountOnLose.ToString();
                mCurrentPlayersInfo._Players[i]._MedalsWon.color = _OnLoseMedalsColor;
            }
        }
    }

    public void PlaySFXOnPlayerWin()
    {
		AudioController.PlaySFX("Crowd_Cheer_3");
    }

    public void OnClickFBShare()
    {
        // Reads the name from the slot at mOpponentsInfoSet, which after ShowResults is the last
        // opponent's slot. The share achievement is set here without waiting for a share result.
        string oppName = mCurrentPlayersInfo._Players[mOpponentsInfoSet]._Name.text;
        string invite = string.Format(Localization.Get("fb_share"), oppName);

        NativeShare.CGSendAppInvite("Share:", invite);
        CGAchievementManager.SetAchievement(AchievementType.ShareVictory);
    }

    /// <summary>
    /// Update sets Rematch again every frame while a match is set, so this state lasts only until
    /// then.
    /// </summary>
    public void SetRematchButtonState(bool state)
    {
        if (mCurrentPlayersInfo._Rematch != null)
            mCurrentPlayersInfo._Rematch.isEnabled = state;
    }

    /// <summary>
    /// Runs once per subscription: it removes itself from OnShare after the first result.
    /// </summary>
    private void HandleFBShare(bool success)
    {
        if (success)
            CGAchievementManager.SetAchievement(AchievementType.ShareVictory);

        SelneRa.Facebook.FacebookManager.Instance.OnShare -= HandleFBShare;
    }

    private void OnResetInfo()
    {
        mPlayer1_count = mPlayer2_count = 0;
    }

    /// <summary>
    /// Hides the balls. It then moves the local model to slot 0's marker and each opponent model to
    /// the marker of the next slot, so the order matches the slot order used in ShowResults.
    /// </summary>
    void PlacePlayersOnMarkers()
    {
		Singleton<Mannequin>.Instance.ballRenderer.enabled = false;
        // 3:4 screens are checked first, then the iPhone X shape. Every other screen uses the 9:16
        // marker.
        if(MobileUtilities.IsScreen3_4())
        {
			Singleton<Mannequin>.Instance.player.transform.position = mCurrentPlayersInfo._Players[0]._Marker3_4.position;
			Singleton<Mannequin>.Instance.player.transform.rotation = mCurrentPlayersInfo._Players[0]._Marker3_4.rotation;
        }
        else if(MobileUtilities.IsIPhoneX())
        {
			Singleton<Mannequin>.Instance.player.transform.position = mCurrentPlayersInfo._Players[0]._Marker9_19.position;
			Singleton<Mannequin>.Instance.player.transform.rotation = mCurrentPlayersInfo._Players[0]._Marker9_19.rotation;
        }
        else
        {
			Singleton<Mannequin>.Instance.player.transform.position = mCurrentPlayersInfo._Players[0]._Marker9_16.position;
			Singleton<Mannequin>.Instance.player.transform.rotation = mCurrentPlayersInfo._Players[0]._Marker9_16.rotation;
        }

        List<KOTournamentPlayer> players = mMatch.GetPlayersInMatch<KOTournamentPlayer>();
        int index = 0;
        // Counts opponents the same way as ShowResults, so each model stands behind its own slot.
        for (int i = 0; i < players.Count; ++i)
        {
            if (!players[i].IsLocal)
            {
                index++;
                // Each opponent's challenger model has its ball and blob shadow hidden before it
                // is placed.
                PrototypeChallenger prototype = Singleton<ChallengerMannequin>.Instance.GetChallenger(players[i].UserID);
                prototype.ballRenderer.enabled = false;
                prototype.ShowBlobShadow(false);
                if (MobileUtilities.IsScreen3_4())
                {
                    Singleton<ChallengerMannequin>.Instance.PlaceChallengerOnMarker(mCurrentPlayersInfo._Players[index]._Marker3_4, players[i].UserID, players[i].CustomisedAvatarData._Gender);
                }
                else if (MobileUtilities.IsIPhoneX())
                {
                    Singleton<ChallengerMannequin>.Instance.PlaceChallengerOnMarker(mCurrentPlayersInfo._Players[index]._Marker9_19, players[i].UserID, players[i].CustomisedAvatarData._Gender);
                }
                else
                {
                    Singleton<ChallengerMannequin>.Instance.PlaceChallengerOnMarker(mCurrentPlayersInfo._Players[index]._Marker9_16, players[i].UserID, players[i].CustomisedAvatarData._Gender);
                }
            }
        }
    }

    public static System.Action OnRematchButtonClicked = null;
    /// <summary>
    /// Raises OnRematchButtonClicked only when the player's soft currency covers the match bet.
    /// Otherwise it opens the soft-currency shop.
    /// </summary>
    public void OnRematchRequested()
    {
        if (UserData.pInstance.SoftCurrency >= mMatch.GetBetAmount())
        {
            if (OnRematchButtonClicked != null)
                OnRematchButtonClicked();
        }
        else
        {
            //display a GUI box with a button to the store.            
            UiShop.LoadStoreWithType(CurrencyType.SoftCurrency, true);
        }
    }

    /// <summary>
    /// The handler is subscribed before Hide so that it runs when the hide finishes, including with
    /// animation. OnBackPanelHidden then handles leaving the room and moving to the next screen.
    /// </summary>
    public void OnBackButtonClicked()
    {
        OnDidHide += OnBackPanelHidden;
        Hide();
        SetBotImageUnloadKey();
        OnResetInfo();
    }

	/// <summary>
	/// Called when the chat/stats tab changes, and once from OnKittyGroupAnimEnd in the two-player
	/// layout. With the chat toggle on it fills the emoji list; otherwise it clears it. It also
	/// opens the stats table if it is closed.
	/// </summary>
	public void OnTabChange()
	{
		if (mCurrentPlayersInfo != null && mIsKittyAnimDone)
		{
			if (mCurrentPlayersInfo._Chat.value)
			{
				mCurrentPlayersInfo._Emoji.PopulateEmojis();
			}
			else
			{
				mCurrentPlayersInfo._Emoji.Reset();
			}

			if (!mIsStatsOpened)
			{
				ToggleEmojiStatsTable();
			}
		}
	}

	/// <summary>
	/// Plays Minimize or Maximise based on the current flag, then flips the flag. Both do nothing
	/// until the kitty animation has ended.
	/// </summary>
	public void ToggleEmojiStatsTable()
	{
		if (mCurrentPlayersInfo != null && mIsKittyAnimDone)
		{
			mCurrentPlayersInfo._StatsParent.Play(mIsStatsOpened ? "Minimize" : "Maximise");

			mIsStatsOpened = !mIsStatsOpened;
		}
	}

    /// <summary>
    /// Removes itself first, so one back click triggers this only once. Before switching screens it
    /// resets the challenger models, leaves the multiplayer room, closes any open popup and raises
    /// OnBackButtonClickedCallback.
    /// </summary>
    void OnBackPanelHidden(GuiPanel obj) 
    {
        OnDidHide -= OnBackPanelHidden;

        Singleton<ChallengerMannequin>.Instance.ResetChallengers();

        GuiSingleton<UiCommonBackground>.Instance.Show();

        CGMultiplayerManager.LeaveRoom();
                
        // forcefully pops the Kick On Tournament panel
        if (Singleton<GuiManager>.Instance.popupPanel.gameObject.activeInHierarchy)
            Singleton<GuiManager>.Instance.popupPanel.CancelPanel();

        if (OnBackButtonClickedCallback != null)
            OnBackButtonClickedCallback();

        // Friend challenges return to the friends screen; every other state returns to stage
        // selection.
        if (DalvarenFSM.pInstance.current.name == "ChallengeFriends")
        {
            UiPlayWithFriends.ShowUI("World");
        }
        else
        {
            UiStageSelection.ShowStageSelection("OneVsOne", null);
        }
    }

    /// <summary>
    /// Sends the label's text as the buddy code. The reply arrives in OnFriendRequestSent, which
    /// also hides the loading cursor.
    /// </summary>
    public void OnClickAddAsFriend(UILabel buddycode)
    {
        if (buddycode != null)
        {
            UiLoadingCursor.Show(true);
            WSBuddySystem.SendBuddyRequest(OnFriendRequestSent, buddycode.text.ToString());
            UiLoadingCursor.Show(false);
        }
    }

    /// <summary>
    /// On error it shows the invalid-code message. On success it logs the analytics event and then
    /// confirms. Any other event only hides the cursor.
    /// </summary>
    private void OnFriendRequestSent(WebServiceEvent inEvent, string inData, object inUserData)
    {
        UiLoadingCursor.Show(false);
        if (inEvent == WebServiceEvent.ERROR)
        {
            //error sending request
            ShowMessage("invalid_buddy_code");
        }
        else if (inEvent == WebServiceEvent.COMPLETE)
        {
            RecordFriendRequestEvent();
            ShowMessage("friend_request_sent");
        }
    }

    private void RecordFriendRequestEvent()
    {
        Dictionary<string, object> paramList = new Dictionary<string, object>();
        paramList.Add(CGAnalyticEventsData.pInstance._FriendRequestInvite_Params, "friend_request sent");

        CGAnalyticsManager.SendCustomEvent(CGAnalyticEventsData.pInstance._FriendRequestViaBuddyCode_Event, paramList);
    }

    private void ShowMessage(string key)
    {
        Singleton<GuiManager>.Instance.popupPanel.ShowPanel(Localization.Get(key), false);
    }

    /// <summary>
    /// In a friend challenge this behaves like Back. Otherwise a new match needs enough soft
    /// currency for the bet: the models are reset, the panel is hidden and OnNewMatchButtonClicked
    /// is raised. Without enough currency the shop opens.
    /// </summary>
    public void OnNewMatchClicked()
    {
        if (DalvarenFSM.pInstance.current.name == "ChallengeFriends")
        {
            OnBackButtonClicked();
        }
        else if (UserData.pInstance.SoftCurrency >= mMatch.GetBetAmount())
        {
            Singleton<ChallengerMannequin>.Instance.ResetChallengers();
            Hide();

            OnResetInfo();
            SetBotImageUnloadKey();

            if (OnNewMatchButtonClicked != null)
                OnNewMatchButtonClicked();
        }
        else
        {
            //display a GUI box with a button to the store.            
            UiShop.LoadStoreWithType(CurrencyType.SoftCurrency, true);
        }
    }

    /// <summary>
    /// Disables Rematch and shows the left-the-game message on the slot whose profile picture
    /// carries the leaving player's user ID. Update later works the button state out again.
    /// </summary>
    public void OnOtherPlayerExitingRoom(KOTournamentPlayer playerExited)
    {
        if (mCurrentPlayersInfo != null)
        {
            mCurrentPlayersInfo._Rematch.isEnabled = false;
            for (var i = 0; i < mCurrentPlayersInfo._Players.Length; i++)
            {
                if (mCurrentPlayersInfo._Players != null && mCurrentPlayersInfo._Players[i] != null && playerExited != null && mCurrentPlayersInfo._Players[i]._ProfilePic.UserID == playerExited.UserID)
                {
                    mCurrentPlayersInfo._Players[i].OnPlayerLeft();
                    break;
                }
            }
        }
    }

    void SetBotImageUnloadKey()
    {
        SHBasicsTutorialFlowManager.SetBotImageUnloadKey();
    }

    /// <summary>
    /// Closes the stats table with its animation only on an animated hide while it is open.
    /// </summary>
    public override void Hide(bool animate = true)
    {
        base.Hide(animate);

        if (animate && mCurrentPlayersInfo != null && mCurrentPlayersInfo._StatsParent != null && mIsStatsOpened)
        {
            mCurrentPlayersInfo._StatsParent.Play("Minimize");
        }
    }

    /// <summary>
    /// Unhooks chat from every slot and moves each player model away from its marker once the panel
    /// is hidden.
    /// </summary>
    protected override void OnHidden()
    {
        base.OnHidden();

        if (mMatch != null)
        {
            List<KOTournamentPlayer> players = mMatch.GetPlayersInMatch<KOTournamentPlayer>();
			int index = 0;
            for (int i = 0; i < players.Count; ++i)
            {
                // Chat arriving after this point no longer reaches the hidden slots.
                players[i].OnChatMessageReceived = null;
                if (players[i].IsLocal)
                {
                    // The local model is moved to a fixed point far from the scene.
                    Singleton<Mannequin>.Instance.player.transform.position = new Vector3(100.0f, 100.0f, 1000.0f);
                }
                else
                {
                    index++;
                    // A null marker is passed here to take each opponent model off its marker.
                    Singleton<ChallengerMannequin>.Instance.PlaceChallengerOnMarker(null, players[i].UserID, players[i].CustomisedAvatarData._Gender);
                }
            }
        }
    }

    /// <summary>
    /// Hides the profile panel when this panel is destroyed, using the same true argument as
    /// elsewhere.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();

        UiProfile.HideUi(true);
    }

    /// <summary>
    /// Ignored until the bot tutorial is complete. Bots are recognised by their UUID prefix and
    /// shown with a profile built from the bot's own fields; any other UUID opens the normal
    /// profile.
    /// </summary>
    public void OnClickShowProfile(string uuid)
    {
        if (!Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialvsBot")) return;

        // The temporary UserData and KOBotProfileStats are filled only for display and handed to
        // the profile UI.
        if (uuid.Contains(MultiplayerBotManager.pInstance.GetBotUUIDPrefix()))
        {
            List<KOTournamentPlayer> playersInMatch = mMatch.GetPlayersInMatch<KOTournamentPlayer>();
            KOTournamentBotPlayer bot = playersInMatch.Find(p => p.UserID == uuid) as KOTournamentBotPlayer;
            UserData temp = new UserData();
            temp.PlayerName = bot.Name;
            temp.UUID = uuid;
            temp.Country = bot.CountryID;
            temp.CurrentMedals = bot.CurrentMedal;
            temp.BuddyCode = bot.BuddyCode;

            var tournamentsWon = bot.TournamentStats.TournamentProfileData;
            for (int i = 0; i < tournamentsWon.Length; i++)
            {
                // When a tournament ID repeats, the first entry's win count is kept.
                if (!temp.TournamentsWon.ContainsKey(tournamentsWon[i]._TournamentID))
                {
                    temp.TournamentsWon.Add(tournamentsWon[i]._TournamentID, tournamentsWon[i]._TotalWins);
                }
            }

            KOBotProfileStats statsData = new KOBotProfileStats();
            statsData.TotalGoals = bot.TotalGoals;
            statsData.TotalMatchesPlayed = bot.TotalMatchesPlayed;
            statsData.TotalMatchesWon = bot.TotalMatchesWon;
            statsData.TotalMedalsWon = bot.TotalMedalsWon;
            statsData.WinningStreak = bot.WinningStreak;

            UiProfile.ShowUiForBot(bot.pAvatarPicture, temp, statsData);
        }
        else
        {
            //Where normal users is clicked
            UiProfile.ShowUi(uuid);
        }
    }

    /// <summary>
    /// Unlocks the tabs and raises the static event. On the unfinished bot tutorial it then
    /// branches on the result, and otherwise asks opponent bots to act on the rematch.
    /// </summary>
    public void OnKittyGroupAnimEnd()
    {
        // Without this flag OnTabChange and ToggleEmojiStatsTable do nothing.
        mIsKittyAnimDone = true;
        if (OnPostMatchKittyGroupAnimEnd != null)
        {
            OnPostMatchKittyGroupAnimEnd.Invoke();
        }
		if (!Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialvsBot"))
		{
			if (mMatch != null)
			{
				// A local tutorial win records 1 under the key and goes back as if Back were
				// pressed.
				if (mMatch.GetWinner().IsLocal)
				{
                    UserData.AddData("PMSAFB", 1);
                    UserData.Save();
					OnBackButtonClicked();
				}
				else
				{
					// A tutorial loss marks both tutorials complete and records -1. It then hides
					// the panel, unloads the bot scenarios when allowed, resets the models, shows
					// the menu bars, leaves the room and switches to MainMenu.
					Data.Persistent.MarkTutorialComplete("TutorialvsBot");
                    Data.Persistent.MarkTutorialComplete("TutorialIntroduceLockerRoom");
                    UserData.AddData("PMSAFB", -1);
                    UserData.Save();
                    Hide();

                    if (SHBasicsTutorialFlowManager.CanUnloadFTUEBotScenarios())
                    {
                        ResourceManager.Unload(Singleton<SHBasicsTutorialFlowManager>.Instance._FTUEBotScenariosPath, true, true);
                        SHBasicsTutorialFlowManager.ClearScenarios();
                    }

                    OnResetInfo();
                    Singleton<ChallengerMannequin>.Instance.ResetChallengers();
                    GuiSingleton<UiCommonBackground>.Instance.Show();
                    GuiSingleton<UiBottomBar>.Instance.Show();
                    GuiSingleton<UiTopBar>.Instance.Show();
                    CGMultiplayerManager.LeaveRoom();
                    DalvarenFSM.pInstance.ChangeState("MainMenu");
				}
			}
		}
        else
        {
            if (mMatch != null)
            {
                List<KOTournamentPlayer> players = mMatch.GetPlayersInMatch<KOTournamentPlayer>();
                if (players != null && players.Count > 0)
                {
                    // Only opponents remain in the list; each bot among them then chooses to
                    // request a rematch or leave the room.
                    players.RemoveAll(p => p.IsLocal);

                    if (players.Count > 0)
                    {
                        players.ForEach((p) => {
                            if (p != null && p.IsBot)
                            {
                                (p as KOTournamentBotPlayer).RequestRematchOrLeaveRoom();
                            }
                        });
                    }
                }
            }
        }

        // Only the two-player layout opens the chat and stats tab automatically.
        if (mCurrentPlayersInfo == _2PlayersMatchInfo)
        {
            OnTabChange();
        }
    }

    /// <summary>
    /// The cash sound loops until StopCashSFX stops it by the same name.
    /// </summary>
    public void PlayCashSFX()
    {
		AudioController.PlaySFX("Get_Cash_Loop", true);
    }

    public void StopCashSFX()
    {
		AudioController.Stop("Get_Cash_Loop");
    }

    /// <summary>
    /// Both send handlers use the local player taken in Show, and do nothing before the first Show
    /// that has a match.
    /// </summary>
    public void OnEmojiIconClicked(string emojiId)
    {
        if (mLocalPlayer != null)
        {
            mLocalPlayer.SendChatMessage(emojiId);
        }
    }

    public void OnChatMessageClicked(string messageId)
    {
        if (mLocalPlayer != null)
        {
            mLocalPlayer.SendChatMessage(messageId);
        }
    }
}
