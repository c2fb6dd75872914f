/*
 * Runs a real-time knockout tournament on top of KOTournamentManager, keeping a knockout-tree
 * panel (UIKOTournamentTree) in step with the stage matches, user stats and analytics.
 * JoinTournament loads the panel from its bundle on the first join and resets it on later joins.
 * OnLoadingKOTreeUI then builds, wires and shows the panel. Each stage match the base creates is
 * passed to the tree, and the match-end hooks update UserData counters, streaks and the tree's
 * buttons. After a non-final match, the tree's local-match animation starts a retry loop that
 * moves the local player to GamePlaySetupDone once a connection is available. Closing the tree
 * calls DeInit, which destroys the panel and unloads its bundle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SelneRa;
using SelneRa.Gameplay.KOTournament;
using SelneRa.SoccerHeroes.Cutscene;
using UnityEngine;
using SelneRa.Gameplay;
using SelneRa.Networking;
using SelneRa.Gameplay.Achievements;

public class RealTimeTournamentManager : KOTournamentManager
{
    /// <summary>
    /// Bundle path of the tree panel. The same constant is loaded in JoinTournament, matched in
    /// OnLoadingKOTreeUI and unloaded in DeInit, so all three refer to one asset.
    /// </summary>
    public const string _KOTreeUIPath = "kotreeui.unity3d/Panel - KOTreeUI";
    /// <summary>
    /// Shared tournament description, read for medals, analytics names and the per-tournament win
    /// and loss tallies. UIKOTournamentTree.Awake also reads its ID, so it is expected to be
    /// assigned before the panel is instantiated.
    /// </summary>
    public static CGTournamentsList.CGTournament _Tournament;
    /// <summary>
    /// Null until the bundle load completes; JoinTournament uses null to choose between loading the
    /// panel and resetting it.
    /// </summary>
    private UIKOTournamentTree mUIKOTournamenTree;
    public RealTimeTournamentManager()
    {
    }

    public override void Init(params object[] inObject)
    {
        base.Init(inObject);
    }

    public override void JoinTournament(CGMatchArenaSettings.CGMatchAreana settings)
    {
        base.JoinTournament(settings);

        // On the first join the panel loads asynchronously, and on a rejoin the existing panel is
        // reused and cleared back to its waiting state.
        if (mUIKOTournamenTree == null)
        {
            ResourceManager.Load(_KOTreeUIPath, OnLoadingKOTreeUI, ResourceManager.ResourceType.Object);
        }
        else
        {
            mUIKOTournamenTree.ResetStageTree();
        }
    }

    protected override T CreateStageMatch<T>(TournamentStages stage, int groupAllowed)
    {
        // Every stage match the base creates is also handed to the tree, which slots it by stage
        // and group and subscribes to its status changes. This dereferences the panel, so the
        // bundle load has to have finished before matches are created.
        T match = base.CreateStageMatch<T>(stage, groupAllowed);
        KOTournamentStageMatch stageMatch = match as KOTournamentStageMatch;
        mUIKOTournamenTree.OnStageMatchesAdded(stageMatch);
        return match;
    }

    protected override void AddPlayersToMatch(CGKOTournamentPlayer player, TournamentStages stage)
    {
        bool isStatsBeforeUpdate = mIsStatsUpdated;
        base.AddPlayersToMatch(player, stage);
        // XOR of the flag before and after the base call is true only when the base call flipped
        // mIsStatsUpdated. For example, false before and true after gives true, which limits the
        // medal change and join analytics below to that call.
        isStatsBeforeUpdate = isStatsBeforeUpdate ^ mIsStatsUpdated;
        if (CGMatch.pCurrentMatch != null)
        {
            if (player.IsLocal && isStatsBeforeUpdate)
            {
                List<Player> playersInLeaguMatch = CGMatch.pCurrentMatch.GetPlayersInMatch<Player>();
                if (playersInLeaguMatch.Count >= 1)
                {
                    // Applies the tournament's pLoseMedals through the medal system, passing false
                    // as the flag, when the current match reports at least one player.
                    SelneRa.SoccerHeroes.Gameplay.MedalSystem.MedalSystemManager.AddOrDeductCurrentAmount(_Tournament.pLoseMedals, false);
                }
                // The arena bet is recorded as soft currency spent under the tournament's name.
                CGAnalyticEventsData.pInstance.RecordCurrencySpentEvent(CurrencyType.SoftCurrency, mArena._BetAmount, _Tournament._Name);
                RecordTournamentJoinedEvent();
            }
        }
    }

    protected override void OnLocalPlayerEnteringGamePlay(CGKOTournamentStageMatch match)
    {
        base.OnLocalPlayerEnteringGamePlay(mLocalMatch);
        mStageMatch = match as KOTournamentStageMatch;

        // Both streak prefs are set on entering gameplay, and the end of the Final clears
        // KOTournament_Streak again.
        Utilities.SetPrefBool("KOTournament_Streak", true);
        Utilities.SetPrefBool("TotalStreakKey", true);
        UiProfile.HideUi(true);
        StartCoroutine(WaitAndHideTreeUi());
    }

    /// <summary>
    /// Keeps the tree on screen until CutsceneManager reports a movie alive, and only then hides
    /// it.
    /// </summary>
    IEnumerator WaitAndHideTreeUi()
    {
        yield return new WaitUntil(() => CutsceneManager.IsMovieAlive);
        if (mUIKOTournamenTree != null)
        {
            mUIKOTournamenTree.Hide(false);
        }
    }

    protected override void MatchEnded(CGMatch matchEnded)
    {
        // Only the master client records the match-played event, and it does so before the base
        // match-end handling runs.
        if (CGMultiplayerManager.pIsMaster)
        {
            RecordTournamentMatchPlayedEvent(matchEnded as KOTournamentStageMatch);
        }

        base.MatchEnded(matchEnded);
    }

    protected override void OnLocalPlayerMatchEnded(CGMatch match)
    {
        base.OnLocalPlayerMatchEnded(match);

        CGDebug.Log("Match Ended", CGDebug.Mask.Gameplay, CGDebug.Priority.Low);
        // A match with no winner leaves stats, streaks and the tree untouched, and nothing is
        // saved.
        if (match.GetWinner() != null)
        {
            bool isWon = match.GetWinner().IsLocal;
            mUIKOTournamenTree._PlayerLost = !isWon;
            CGDebug.Log("Has local player won: " + isWon, CGDebug.Mask.Gameplay, CGDebug.Priority.Low);

            KOTournamentStageMatch stageMatch = match as KOTournamentStageMatch;
            // Reaching the final ends the run for the local player whether they win or lose. The
            // streak pref is cleared, the back button is shown, and the tree is flagged so its
            // next Show switches to the post-match kitty.
            if (stageMatch.pStage == TournamentStages.Final)
            {
                Utilities.SetPrefBool("KOTournament_Streak", false);
                mUIKOTournamenTree.SetButtonStatus(true);
                mUIKOTournamenTree._TournamentFinalMatchEnded = true;
                if (match.GetWinner().IsLocal)
                {
                    UserData.pInstance.TotalTournamentsWon++;
                    UserData.UpdateStreakFor("KOTournament", true);
                    // Per-tournament win tally keyed by tournament ID: a missing key is added with
                    // 1, and an existing key is incremented, so 1 becomes 2.
                    if (UserData.pInstance.TournamentsWon.ContainsKey(_Tournament._TournamentID))
                    {
                        UserData.pInstance.TournamentsWon[_Tournament._TournamentID] += 1;
                    }
                    else
                    {
                        UserData.pInstance.TournamentsWon.Add(_Tournament._TournamentID, 1);
                    }
                    CGGooglePlayAchievementManager.Instance.IncrementAchievement(8, 1);
                    CGAchievementManager.SetAchievement(AchievementType.WinTournaments, 1);
                }
            }
            // A loss at any stage ends the run. The back button is shown, the streak is broken,
            // and Play Again is offered only when the loss came before the final.
            if (!match.GetWinner().IsLocal)
            {
                mUIKOTournamenTree.SetButtonStatus(true);
                UserData.UpdateStreakFor("KOTournament", false);
                mUIKOTournamenTree._PlayAgain.gameObject.SetActive(stageMatch.pStage != TournamentStages.Final);
                if (UserData.pInstance.TournamentsLost.ContainsKey(_Tournament._TournamentID))
                {
                    UserData.pInstance.TournamentsLost[_Tournament._TournamentID] += 1;
                }
                else
                {
                    UserData.pInstance.TournamentsLost.Add(_Tournament._TournamentID, 1);
                }
            }
            // A single save covers both the win and the loss branches.
            UserData.Save();
        }
    }

    protected override void ShowPostMatchUI(bool showPlayerCeleb)
    {
        // Flags interstitials for the stage-selection screen, then hands the post-match flow to
        // the tree.
        UiStageSelection.pShowInterstitials = true;
        PostMatchSetup();
    }

    private void OnLoadingKOTreeUI(ResourceEvent inEvent, string inPath, object inObject, object inUserData)
    {
        // Only events for the tree's own path are handled; other paths reaching this callback are
        // ignored.
        if (inPath == _KOTreeUIPath)
        {
            if (inEvent == ResourceEvent.COMPLETE)
            {
                mUIKOTournamenTree = Utilities.Instantiate<UIKOTournamentTree>(inObject, "Panel - KOTreeUI", GuiManager.Instance._Root.transform);
                mUIKOTournamenTree.OnClosingTournamentTree += HandleOnClosingTournamentTree;
                // The tree gets a quarter-final column only when FindTournamentStage, given the
                // arena's player count and players per match, returns QuarterFinal as the first
                // stage.
                mUIKOTournamenTree.UpdateTree(PlayersCountInStages.FindTournamentStage(mArena._PlayersCount, mArena._PlayersPerMatch) == TournamentStages.QuarterFinal);
                mUIKOTournamenTree.Show(true);
                // Runs after Show and fills the bet, reward and name labels, and sets the number
                // of players the searching sound waits for.
                mUIKOTournamenTree.SetArenaData(mArena);
            }
            else if (inEvent == ResourceEvent.ERROR)
            {
                Debug.Log("Failed to load bundle" + inPath);
            }
        }
    }

    public override void DeInit()
    {
        base.DeInit();
        // The panel object is destroyed before its bundle is unloaded.
        Destroy(mUIKOTournamenTree.gameObject);
        ResourceManager.Unload(_KOTreeUIPath);
    }

    /// <summary>
    /// Raised by the tree's ExitTournament. It tears the manager down and returns to tournament
    /// selection with friend notifications re-enabled.
    /// </summary>
    void HandleOnClosingTournamentTree()
    {
        if (mUIKOTournamenTree != null)
        {
            DeInit();
            FriendManager.pCanShowNotification = true;
            UiTournamentSelection.ShowTournamentSelection();
        }
    }

    void PostMatchSetup()
    {
        // Subscribes before showing the tree, so OnTreeAnimCompleted runs when the next ready
        // animation of a slot holding the local player finishes. The match itself is torn down
        // afterwards.
        mUIKOTournamenTree.OnLocalMatchAnimDone += OnTreeAnimCompleted;

        if (mUIKOTournamenTree != null)
        {
            mUIKOTournamenTree.Show(false);
        }

        HeaderTextManager.HideUi();

        DeInitializeMatch();
    }

    void OnTreeAnimCompleted()
    {
        // Unsubscribes first so each PostMatchSetup triggers one run; the retry coroutine below
        // may call this method again directly.
        mUIKOTournamenTree.OnLocalMatchAnimDone -= OnTreeAnimCompleted;

        if (mStageMatch.pStage != TournamentStages.Final)
        {
            // GamePlaySetupDone travels through the object array and is cast back from x[0]. The
            // status is raised only while it is still below SentLineupDetails, so a player who is
            // already further along keeps their status.
            StartCoroutine(WaitAndDoWhenConnectionIsAvailable(.5f, (x) =>
            {
                if((int)pLocalPlayer.pStatus < (int)Player.Status.SentLineupDetails)
                {
                    pLocalPlayer.pStatus = (Player.Status)x[0];
                    StartCoroutine(WaitTillGamePlaySetupDone());
                }   
            }, new object[] { Player.Status.GamePlaySetupDone }));
        }
    }

    /// <summary>
    /// Checks again after one second. If the internet is unavailable or the status is still below
    /// SentLineupDetails, OnTreeAnimCompleted runs again, so the loop continues until both
    /// conditions clear.
    /// </summary>
    IEnumerator WaitTillGamePlaySetupDone()
    {
        yield return new WaitForSeconds(1f);
        if (!ConnectivityMonitor.pIsInternetAvailable || (int)pLocalPlayer.pStatus < (int)Player.Status.SentLineupDetails)
        {
            OnTreeAnimCompleted();
        }
    }

    #region Analytics
    /// <summary>
    /// Sent once per join from AddPlayersToMatch; mRoomHashKey links it to the later match-played
    /// and ended events.
    /// </summary>
    private void RecordTournamentJoinedEvent()
    {
        Dictionary<string, object> parms = new Dictionary<string, object>();
        parms.Add("tournamentName", mArena._Name);
        parms.Add("tournamentBetAmount", mArena._BetAmount);
        parms.Add("tournamentUniqueId", mRoomHashKey);
        CGAnalyticsManager.SendCustomEvent("tournamentJoined", parms);
    }

    private void RecordTournamentMatchPlayedEvent(KOTournamentStageMatch matchEnded)
    {
        try
        {
            List<KOTournamentPlayer> playersInMatch = matchEnded.GetPlayersInMatch<KOTournamentPlayer>();

            Dictionary<string, object> parms = new Dictionary<string, object>();
            parms.Add("tournamentName", mArena._Name);

            // The match id is the room's hash property followed by each player's UserID in list
            // order.
            string matchId = CGMultiplayerManager.GetRoomProperty<string>(Room_Hash_Key, "abcd1234");
            // Score keys are numbered separately for real players and bots, both starting at 1.
            // One human and one bot give tournamentMatchRealPlayer1Score and
            // tournamentMatchBotPlayer1Score.
            int realPlayerMessageCounter = 1;
            int botPlayerMessageCounter = 1;

            for (int i = 0; i < playersInMatch.Count; i++)
            {
                matchId += playersInMatch[i].UserID;
                if (playersInMatch[i].IsBot)
                {
                    parms.Add("tournamentMatchBotPlayer" + botPlayerMessageCounter.ToString() + "Score", playersInMatch[i].Score);
                    botPlayerMessageCounter++;
                }
                else
                {
                    parms.Add("tournamentMatchRealPlayer" + realPlayerMessageCounter.ToString() + "Score", playersInMatch[i].Score);
                    realPlayerMessageCounter++;
                }
            }

            // The loser is the first player whose UserID differs from the winner's; if there is
            // none, the string "null" is sent.
            KOTournamentPlayer loser = playersInMatch.Find((pl) => pl.UserID != matchEnded.GetWinner().UserID);

            parms.Add("tournamentMatchId", matchId);
            parms.Add("tournamentUniqueId", mRoomHashKey);
            parms.Add("tournamentStage", matchEnded.pStage.ToString() + matchEnded.pGroupId);
            parms.Add("tournamentMatchWinnerUserId", matchEnded.GetWinner().UserID);
            parms.Add("tournamentMatchLoserUserId", loser == null ? "null" : loser.UserID);

            CGAnalyticsManager.SendCustomEvent("tournamentMatchPlayed", parms);

            // The final's winner and loser are reported as the tournament winner and runner-up.
            if (matchEnded.pStage == TournamentStages.Final)
            {
                RecordTournamentEndedEvent(matchEnded.GetWinner() as KOTournamentPlayer, loser);
            }
        }
        catch (Exception e)
        {
            // Any exception while building or sending these events is logged with its stack trace
            // and not rethrown, so the base match-end handling still runs.
            CGDebug.LogError("Error while recording the tournament match played event" + e.StackTrace);
        }
    }

    private void RecordTournamentEndedEvent(KOTournamentPlayer winner, KOTournamentPlayer runnerUp)
    {
        Dictionary<string, object> parms = new Dictionary<string, object>();
        parms.Add("tournamentName", mArena._Name);
        parms.Add("tournamentWinnerAmount", mArena._WinnerAmount);
        parms.Add("tournamentRunnerUpAmount", mArena._RunnerUpAmount);
        parms.Add("tournamentUniqueId", mRoomHashKey);
        parms.Add("tournamentWinnerUserId", winner.UserID);
        parms.Add("tournamentRunnerupUserId", runnerUp == null ? "null" : runnerUp.UserID);

        CGAnalyticsManager.SendCustomEvent("tournamentEnded", parms);
    }    
    #endregion
}
