/*
 * Runs play-with-friends challenge matches on top of the one-vs-one manager. Once challenge data
 * is set, the local player's match ends as soon as their score beats the challenger's, and the
 * challenge's match data replaces the matching room property once. At match end it raises the
 * async or sync event, updates win totals and streaks, and OnContinueClicked tears the match down
 * and routes back to the screen it came from.
 */
using UnityEngine;
using SelneRa;
using System;
using System.Collections;
using System.Collections.Generic;
using SelneRa.UI;

using SelneRa.Gameplay;
using SelneRa.SoccerHeroes.Gameplay.Avatar;

public class PWFMatchManager : OneVsOneMatchManager
{
    /// <summary>
    /// Raised only when the ended match has exactly one player.
    /// </summary>
    public Action<KOTournamentStageMatch> OnAsyncMatchEnds;
    /// <summary>
    /// Static, so handlers are shared by all instances; raised only for matches with more than one
    /// player while the current state is "ChallengeFriends".
    /// </summary>
    public static Action<KOTournamentStageMatch, List<KOTournamentPlayer> > OnSyncMatchEnds;

    private CGChallengeData mChallengeData;
    /// <summary>
    /// Makes the challenge data replace the room property at most once; nothing here resets it.
    /// </summary>
    private bool mIsChallengedMatchDataUsed;

    protected override void OnLocalPlayerMatchStarted(CGMatch match)
    {
        base.OnLocalPlayerMatchStarted(match);
        // The handler marks the player as ended once their score passes the challenger's.
        pLocalPlayer.OnShotCompleted += OnPlayerShotCompleted;
    }

    protected override void OnLocalPlayerMatchEnded(CGMatch match)
    {
        base.OnLocalPlayerMatchEnded(match);
        List<KOTournamentPlayer> matchPlayers = match.GetPlayersInMatch<KOTournamentPlayer>();
        // Cleared on every match end, before the winner is checked.
        Utilities.SetPrefBool("ChallengeFriends_Streak", false);
        // Null when the match is not a KOTournamentStageMatch, and handlers then receive null.
        KOTournamentStageMatch kOTournamentMatch = match as KOTournamentStageMatch;
        if(matchPlayers.Count == 1)  //Async match
        {
            mMatchLogic.DisableNPCnPlayer();
            if(OnAsyncMatchEnds != null)
            {
                OnAsyncMatchEnds(kOTournamentMatch);
            }
        }
            else if (DalvarenFSM.pInstance.current.name == "ChallengeFriends")  //Sync match
        {
            if(OnSyncMatchEnds != null)
            {
                OnSyncMatchEnds(kOTournamentMatch, matchPlayers);
            }
            CGGooglePlayAchievementManager.Instance.IncrementAchievement(CGGooglePlayAchievements.Type.PlayChallengeMatch, 1);
        }

        // When GetWinner returns null, the win total and streak stay as they were and nothing is
        // saved.
        if(match.GetWinner() != null)
        {
            if(match.GetWinner().IsLocal)
                UserData.pInstance.TotalPWFWon++;
            // Updated on both wins and losses, with IsLocal as the result.
            UserData.UpdateStreakFor("ChallengeFriends", match.GetWinner().IsLocal, true);
            UserData.Save();
        }
    }

    public void SetChallengedMatchData(CGChallengeData challengeData)
    {
        this.mChallengeData = challengeData;
    }

    public override void OnPhotonCustomRoomPropertiesChanged(ExitGames.Client.Photon.Hashtable propertiesThatChanged)
    {
        if(!mIsChallengedMatchDataUsed && mChallengeData != null && mLocalMatch != null)
        {
            // The key is the stage as text, then the group id, then "md"; it has to match the key
            // the match writes.
            string matchDataKeyName = mLocalMatch.pStage.ToString() + mLocalMatch.pGroupId + "md"; //defined In KOTournamentMatch.
            if(propertiesThatChanged.ContainsKey(matchDataKeyName))
            {
                // Overwritten before the base call, so the base handling sees the challenge's
                // match data as JSON.
                propertiesThatChanged[matchDataKeyName] = JsonUtility.ToJson(mChallengeData.MatchData);
                mIsChallengedMatchDataUsed = true;
            }
        }
        // Runs whether or not a substitution happened.
        base.OnPhotonCustomRoomPropertiesChanged(propertiesThatChanged);
    }

    public void OnContinueClicked()
    {
        mMatchLogic.DeInitialize();
        UiHudOneVsOne.HideHud();
        UiHudOneVsOne.OnExitGameButtonCallback -= OnQuitGame;
        GuiSingleton<UiCommonBackground>.Instance.Show();
        // Moves the avatar far away instead of disabling it.
        AvatarManager.pCurrentPlayer.transform.position = new Vector3(100,100,1000); //Hide player on local machine

        DeInit();
        // Tries the leaderboard first, then the career map if the previous state was "Career Map"
        // or "Post Match", then the inbox, and otherwise the friends challenge screen.
        if(UiLeaderboard.pInstance != null)
        {
            UiLeaderboard.ShowUI();
            GuiSingleton<UiTopBar>.Instance.Show();
        }
        else if(DalvarenFSM.pInstance != null && DalvarenFSM.pInstance.pPreviousState != null && 
            (DalvarenFSM.pInstance.pPreviousState.name == "Career Map" || DalvarenFSM.pInstance.pPreviousState.name == "Post Match"))
        {
            DalvarenFSM.pInstance.ChangeState("Career Map");
            StageManager.SetMode(StageManager.Mode.Saga);
            GuiSingleton<UiCommonBackground>.Instance.Hide();
            GuiSingleton<UiBottomBar>.Instance.Hide();
        }
        else if(PWFModeManager.pInstance._MatchStartUiType == PWFModeManager.MatchStartUI.Inbox)
        {
            UiInbox.ShowInbox("Social");
            GuiSingleton<UiTopBar>.Instance.Show();
            // Reset so later matches return to the play-with-friends flow unless the inbox is
            // chosen again.
            PWFModeManager.pInstance._MatchStartUiType = PWFModeManager.MatchStartUI.PlayWithFriends;
        }
        else
        {
            DalvarenFSM.pInstance.ChangeState("ChallengeFriends");
            UiPlayWithFriends.ShowUI("Inbox");
        }
    }

    protected override void OnShotEnd(MatchChangeType type)
    {
        base.OnShotEnd(type);
        int score = pLocalPlayer.Score;
        // Example: with a challenger score of 3, a score of 4 ends the match after a delay, while
        // 3 does not.
        if(mChallengeData != null && score > mChallengeData.ChallengerScore)
        {
            mMatchLogic.EndMatchWithDelay();
            // The achievement counts only when the local user owns the challenge.
            if(mChallengeData.ChallengeOwnerUUID == HostSystem.GetHostUserID())
            {
                CGGooglePlayAchievementManager.Instance.IncrementAchievement(CGGooglePlayAchievements.Type.PlayChallengeResponscibly, 1);
            }
        }
    }

    private void OnPlayerShotCompleted(KOTournamentPlayer inPlayer, int score)
    {
        if(mChallengeData != null)
        {
            CGDebug.Log("Player score on completing shot"+inPlayer.Score+"\t challenged score"+mChallengeData.ChallengerScore, CGDebug.Mask.Friends, CGDebug.Priority.Low);
            // Same strictly greater test as OnShotEnd; here it marks the player's status as ended.
            if(inPlayer.Score > mChallengeData.ChallengerScore)
            {
                inPlayer.pStatus = Player.Status.Ended;
            }
        }
    }
}
