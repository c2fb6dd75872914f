/*
 * Scores a finished career match locally. It first refreshes the quest status; if the current
 * quest is not complete, the callback receives three zero bytes. Otherwise it grows the career
 * progress list to fit matchID, merges the balls earned into the match's flags, and adds the score
 * gain when a new high score is set. It then sends the record to the leaderboard and, unless
 * pResetEvents is set, stores progress and sets the event keys once. The callback always receives
 * the three-byte ball array.
 */
using SelneRa;
using static PlayerIOManager;
using System;
using System.Collections.Generic;
using UnityEngine;

public class OfflineServerCalculations
{
    public OfflineServerCalculations() { }
    public static void MatchFinish(Action<byte[], bool> callback, MatchScoreRecord matchScoreRecord)
    {
        QuestManager.Instance.UpdateQuestStatus();
        bool disableQuestAward = !QuestManager.Instance.GetCurrentQuestStatus();
        // One byte per ball, holding 1 if that ball was earned and 0 otherwise.
        byte[] num = new byte[3];
        if (disableQuestAward)
        {
            if (callback != null)
            {
                callback(num, true);
            }
        }
        else
        {
            List<MatchInfo> matchInfo = UserData.pInstance.pCareerProgress;
            MatchInfo matchInfo2 = null;
            // The list is copied into an array of size matchID + 1, and any null slot is filled.
            // With a count of 4 and matchID 6, the array has 7 slots and slots 4 through 6 get new
            // MatchInfo objects.
            if (matchScoreRecord.matchID >= matchInfo.Count)
            {
                MatchInfo[] array = new MatchInfo[matchScoreRecord.matchID + 1];
                matchInfo.CopyTo(array, 0);
                matchInfo = new List<MatchInfo>(array);
                for (int i = 0; i < matchInfo.Count; i++)
                {
                    matchInfo2 = matchInfo[i];
                    if (matchInfo2 == null)
                    {
                        matchInfo2 = new MatchInfo();
                        matchInfo[i] = matchInfo2;
                    }
                }
            }
            // update match data + match data for leaderboard
            matchInfo2 = matchInfo[matchScoreRecord.matchID];
            matchInfo2.matchID = matchScoreRecord.matchID;
            matchInfo2.stageID = matchScoreRecord.StageInt;

            matchInfo2.index = (StageManager.currentMatch);
            int num2 = QuestManager.Instance.GetBallsOnLevelComplete();
            // Thresholds on the ball count: a count of 2 gives [1, 1, 0].
            num[0] = (byte)((num2 >= 1) ? 1 : 0);
            num[1] = (byte)((num2 >= 2) ? 1 : 0);
            num[2] = (byte)((num2 >= 3) ? 1 : 0);
            if (matchInfo2.matchBalls == null)
            {
                matchInfo2.matchBalls = new bool[3];
            }
            // OR-ing keeps balls earned earlier, so a weaker replay never clears them.
            ref bool reference = ref matchInfo2.matchBalls[0];
            reference |= (num[0] != 0);
            ref bool reference2 = ref matchInfo2.matchBalls[1];
            reference2 |= (num[1] != 0);
            ref bool reference3 = ref matchInfo2.matchBalls[2];
            reference3 |= (num[2] != 0);
            // With a highScore of 800 and a new score of 1000, AddScore receives 200 and highScore
            // becomes 1000.
            if (matchInfo2.highScore < matchScoreRecord.Score)
            {
                // OFFLINE_COINS:: add coins based on new score
                PlayerIOManager.UserData.AddScore((int)(matchScoreRecord.Score - (int)matchInfo2.highScore));
                matchInfo2.highScore = ((uint)matchScoreRecord.Score);
            }
            // SAVE data - new match data

            
            matchInfo[matchScoreRecord.matchID] = matchInfo2;
            LeaderboardManager.UpdateRecord(matchInfo2);
            // A grown list reaches pCareerProgress only through the assignment inside this branch.
            if (!CareerMap.pResetEvents)
            {
                UserData.pInstance.pCareerProgress = matchInfo;
                bool flag = false;
                // Each key is written only if absent. EneterInEvent holds the server time plus
                // weeklyLBReset seconds, stored as a string.
                if (!UserData.HasKey("EneterInEvent"))
                {
                    UserData.AddData("EneterInEvent", ServerTime.pCurrentTime.AddSeconds((double)ServerTime.pGuestData.weeklyLBReset).ToString());
                    flag = true;
                }
                if (!UserData.HasKey("EventsLocalNotifSet"))
                {
                    // Defaults to 24 hours; a zero or negative value leaves the key unset.
                    int @int = GameDataConfig.GetInt("EventNotificationTimer", 24);
                    if (@int > 0)
                    {
                        UserData.AddData("EventsLocalNotifSet", ServerTime.pCurrentTime.AddHours((double)@int).ToString());
                        flag = true;
                    }
                }
                // Save runs only when one of the keys was just added.
                if (flag)
                {
                    UserData.Save();
                }
            }
            if (callback != null)
            {
                callback(num, true);
            }
        }
    }
}
