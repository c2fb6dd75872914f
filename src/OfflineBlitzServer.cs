/*
 * Runs a blitz challenge locally without a network round trip. GetBlitzdData builds a fresh random
 * match, keeps it in currentBlitz and passes its RandomBlitz to the callback before returning.
 * Building a match also resets the stored best score to zero. Because MatchFinish reports through
 * SaveBestScore, it returns the highest score reached since the last GetBlitzdData call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class OfflineBlitzServer
{
    /// <summary>
    /// Pairs the random match with its start day, counted in whole days since the Unix epoch.
    /// </summary>
    private class BlitzStruct
    {
        public int startData;
        public RandomBlitz blitzData;
    }
    private BlitzStruct currentBlitz = null;

    public const string BLITZ_DATA_KEY = "BlitzData";
    public const string BLITZ_SCORE_KEY = "BlitzBestScore"; // best score of all time
    public const int BLITZ_RETRY_COST = 0; // cost of a blitz retry
    
    public OfflineBlitzServer() { 
    }

    public void GetBlitzdData(Action<BlitzData> blitzCallback) { // the server data
        currentBlitz =  CreateRandomBlitzMatch();
        BlitzData blitzData = new BlitzData();
        blitzData.randomBlitz = currentBlitz.blitzData;
        blitzCallback(blitzData);
    }

    BlitzStruct CreateRandomBlitzMatch() {
        BlitzStruct newBlitzStruct = new BlitzStruct();

        // today scenario
        TimeSpan todayTime = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        // Each call seeds from a new Guid's hash, so two calls made close together do not share a
        // seed.
        System.Random randGen = new System.Random(Guid.NewGuid().GetHashCode());

        // stage scenario
        int selectedStage = randGen.Next(0, 2); // select a level from min Stage 0
        // Next(0, 2) excludes its upper bound, so selectedStage is either 0 or 1.
        List<MatchData> matchDatas = StageManager.GetMatches(selectedStage);
      
        // create a list of all scenarios
        List<RandomScenarioData> allRandomScenarios = new List<RandomScenarioData>();
        for (int i = 0; i < matchDatas.Count; i++) {
            if (selectedStage == 0 && i < 10) { continue; } // skip first 10 levels on stage 0 (too easy basic levels for challenge levels)
            MatchData matchData = matchDatas[i];
            // Matches with no quest or no rounds add nothing. The scenario count comes from the
            // first round only, and each entry records the match index and the scenario index.
            if (matchData != null && matchData._QuestData != null && matchData._QuestData._RoundData != null && matchData._QuestData._RoundData.Count > 0) {
                int scenarioCount = matchData._QuestData._RoundData[0]._Scenarios.Count; // all rounds have same amount of scenarios!
                for (int j = 0; j < scenarioCount; j++) {
                    RandomScenarioData scenarioData = new RandomScenarioData();
                    scenarioData.match = i;
                    scenarioData.scenario = j;
                    allRandomScenarios.Add(scenarioData);
                }
            }
        }
        // max 60 random scenarios
        List<RandomScenarioData> randomScenarios = new List<RandomScenarioData>();
        // Each pick removes the chosen entry, so no scenario repeats. With 25 candidates, all 25
        // are returned in a random order; with 200 candidates, only 60 are returned.
        while (allRandomScenarios.Count > 0 && randomScenarios.Count < 60) {
            int randomIndex = randGen.Next(0, allRandomScenarios.Count);
            randomScenarios.Add(allRandomScenarios[randomIndex]);
            allRandomScenarios.RemoveAt(randomIndex);
        }
        allRandomScenarios.Clear();

        // blitz data
        RandomBlitz pRandomBlitz = new RandomBlitz();
        pRandomBlitz.stage = selectedStage;
        pRandomBlitz.randomScenarios = randomScenarios;
        newBlitzStruct.blitzData = pRandomBlitz;

        // start day
        todayTime = DateTime.Today.ToUniversalTime().Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc));
        // Local midnight is converted to UTC before subtracting, so startData counts days up to
        // that UTC instant.
        newBlitzStruct.startData = todayTime.Days;

        // Starting a new match resets the stored best to 0, so later SaveBestScore calls compare
        // only against this session.
        UserData.AddData(BLITZ_SCORE_KEY, 0); // just start highscore from 0
        return newBlitzStruct;
    }

    public void MatchFinish(Action<bool, List<PostBlitzUserData>> callback, MatchScoreRecord matchScoreRecord) { // matchID is not used
        List<PostBlitzUserData> list = new List<PostBlitzUserData>();

        // The same object is added three times, so the list holds three references to one rank-1
        // entry.
        PostBlitzUserData myPostBlitzUserData = new PostBlitzUserData();
        myPostBlitzUserData.profileImage = null;
        myPostBlitzUserData.rank = 1;
        myPostBlitzUserData.score = SaveBestScore(matchScoreRecord.Score);
        myPostBlitzUserData.username = "Player name";
        list.Add(myPostBlitzUserData);
        list.Add(myPostBlitzUserData);
        list.Add(myPostBlitzUserData);
        callback(true, list);
    }

    /// <summary>
    /// Returns the larger of the stored and new scores, and writes only when the new score wins. If
    /// 500 is stored, a score of 300 returns 500 with no write, while 700 stores 700 and returns
    /// 700.
    /// </summary>
    int SaveBestScore(int newScore) {
        int score = (int)UserData.GetData(BLITZ_SCORE_KEY, 0);
        newScore = Mathf.Max(score, newScore);
        if (score < newScore) {
            UserData.AddData(BLITZ_SCORE_KEY, newScore); // best score
        }
        return newScore;
    }
}
