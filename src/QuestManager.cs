/*
 * Loads quest_data.xml through ResourceManager and deserializes it into QuestData, retrying failed
 * loads or parses before marking itself ready through IsReady. When the main scene is ready, each
 * career match's CGQuestData receives the XML round data for its match ID. UpdateCurrentQuestList
 * picks the RoundData for the current match and round and builds a QuestShoot or QuestTimer from
 * it. Pickups, stars, mulligans and per-frame updates are then forwarded to that shared quest, and
 * the getters return defaults until it exists. Round counters gathered by the QuestEvent methods
 * stay pending until UpdateQuestStatus hands them on and resets them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using SelneRa;
using System.IO;
public class QuestManager : WaitList {

    /// <summary>
    /// Assigned in Awake, and several getters below read round data through it rather than through
    /// this.
    /// </summary>
    public static QuestManager Instance = null;
    /// <summary>
    /// Raised with true when the current quest is a QuestTimer and with false otherwise, including
    /// when there is no quest.
    /// </summary>
    public static event Action<bool> OnLifeStatus;
    public event Action<CollectibleType> OnItemCollect;
    public List<QuestItemBundlePath> _BundlePaths = new List<QuestItemBundlePath>();
    public UiObjectivePanel _ObjectivePanel;
    public UiTargetObjective _UiTargetObjective;
    IQuest mCurrentQuest;
    /// <summary>
    /// Set from the swipe event and cleared on giving up; Update ticks the quest only while it is
    /// true.
    /// </summary>
    bool mAcceptingSwipes = false;
    bool mShowObjectiveUI = false;
    /// <summary>
    /// Together with mCollectedType and mItemCollectedScenarioIdx, remembers the last objective
    /// pickup so a mulligan in the same scenario can undo it.
    /// </summary>
    bool mItemCollected;
    CollectibleType mCollectedType;
    CGQuestData mCurrentQuestData;
    Dictionary<ItemListType, string> mRewardData = new Dictionary<ItemListType, string>(); // stores rewards to be displayed in level complete dialog
    /// <summary>
    /// A value of -1 means no pickup is waiting to be undone.
    /// </summary>
    int mItemCollectedScenarioIdx = -1;
    QuestData mQuestData;
    /// <summary>
    /// Decremented on each failed load or parse. With 2, the file is parsed at most three times before
    /// readiness is forced.
    /// </summary>
    int mQuestDataRetryLoadCount = 2; // Number of time quest file loading should be attempted

    /// <summary>
    /// These five counters collect values between UpdateQuestStatus calls, which resets all of them
    /// to zero.
    /// </summary>
    int _totalHitsCount;
    int _totalScore;
    int _oneHitScore;
    int _retryCount;
    int _missCount;
    /// <summary>
    /// Subscribes to match, scenario, goal, level and pause events, starts the first quest file
    /// load, and registers the same file name for content updates.
    /// </summary>
    void Awake() {
        // Singleton setup
        Instance = this;
        MatchLogic.OnDeinit += HandleOnMatchEnded;
        ScenarioLogic.OnAcceptingSwipes += HandleOnAcceptSwipes;
        Goal.OnStarsCollected += StarCollected;
        LevelInit.OnLevelReady += HandleOnLevelReady;
        PauseMenu.OnGivingUp += HandleOnGivingUp;
        LoadXML("quest_data.xml");
        UpdateManager.AddUpdateListener("quest_data.xml", OnUpdateAvailable);

    }

    /// <summary>
    /// Reloads the file and reapplies XML data for the current level; that step only does work when
    /// the level is mainscene.
    /// </summary>
    void OnUpdateAvailable(string fileName) {
        LoadXML(fileName);
        HandleOnLevelReady(ResourceManager.pCurrentLevel);
    }


    void LoadXML(string fileName) {
        ResourceManager.Load(fileName, OnQuestDataLoaded, ResourceManager.ResourceType.Text, null, true, false);
    }

    /// <summary>
    /// Matches are paired with XML entries by position: matches[0] uses _MatchID 1, and matches[2]
    /// uses _MatchID 3. Round j of the XML entry is copied into round j of the match.
    /// </summary>
    void HandleOnLevelReady(string inLevelName) {
        // Set the scenario data if already loaded
        if (inLevelName == "mainscene") {
            MatchData[] matches = StageManager.GetMatches(Stage.Career);
            if (matches != null && matches.Length > 0) {
                for (int i = 0; i < matches.Length; i++) {
                    CGQuestData questData = matches[i]._QuestData;
                    if (questData != null && questData._RoundData != null && questData._RoundData.Count > 0) {
                        CGQuest xmlData = GetXMLQuestData(i + 1);
                        if (xmlData != null && xmlData._QuestRoundData != null) {
                            for (int j = 0; j < xmlData._QuestRoundData.Count; j++) {
                                // Each round is guarded separately. If the XML has more rounds
                                // than the match, the index error is logged and the remaining
                                // rounds are still attempted.
                                try {
                                    if (xmlData._QuestRoundData[j] != null) {
                                        questData._RoundData[j].SetRoudData(xmlData._QuestRoundData[j]);
                                    } else {
                                        CGDebug.LogError("Found [QuestRoundData] null for level " + (i + 1) + " and for Round " + (j + 1));
                                    }
                                } catch(Exception e) {
                                    Debug.LogError("Match # :" + (i + 1) + " :: " + j + ", Message : " + e.Message);

                                }
                               
                            }
                            // Runs even when some rounds failed to copy.
                            questData.SetXMLQuestData(xmlData);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Both the parse path and the error path share one retry budget. When the budget runs out,
    /// readiness is forced while mQuestData stays null, or keeps the result of an earlier
    /// successful load.
    /// </summary>
    void OnQuestDataLoaded(ResourceEvent inEvent, string inURL, object inObject, object inUserdata) {
        switch (inEvent) {
            case ResourceEvent.COMPLETE:
            try {
                // If this throws, mQuestData is not overwritten.
                mQuestData = Utilities.DeserializeFromXml<QuestData>((string)inObject, inURL, true);
            }catch(Exception e) {
                    CGDebug.LogError("Failed to deserialize QuestData xml : " + e.Message);
                    if (mQuestDataRetryLoadCount > 0) {
                        mQuestDataRetryLoadCount--;
                        // Deletes the PlayerPrefs entry keyed by the URL before requesting the
                        // file again.
                        PlayerPrefs.DeleteKey(inURL);
                        // The retry always asks for quest_data.xml, whatever URL failed.
                        ResourceManager.Load("quest_data.xml", OnQuestDataLoaded, ResourceManager.ResourceType.Text, null, true, false);
                    } else {
                        _IsReady = true;
                    }
                
            }
               
            break;
            // A load error is retried like a parse error, and marks the manager ready once retries
            // are used up.
            case ResourceEvent.ERROR:
                CGDebug.LogError("Failed to load the quest data xml" + inURL);
                if (mQuestDataRetryLoadCount > 0) {
                    mQuestDataRetryLoadCount--;
                    ResourceManager.Load("quest_data.xml", OnQuestDataLoaded, ResourceManager.ResourceType.Text, null, true, false);
                } else {
                    _IsReady = true;
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// True once data is parsed or retries are exhausted. pIsQuestDataReady tells these two cases
    /// apart.
    /// </summary>
    public override bool IsReady() {
        return mQuestData != null || _IsReady;
    }

    public bool pIsQuestDataReady {
        get {
            return mQuestData != null;
        }
    }

    /// <summary>
    /// Returns the first CGQuest whose _MatchID equals the argument, or null if there is no data or
    /// no match.
    /// </summary>
    public CGQuest GetXMLQuestData(int inMatchID) {
        if(mQuestData != null && mQuestData._CGQuest != null && mQuestData._CGQuest.Count > 0) {
            return mQuestData._CGQuest.Find(p => p._MatchID == inMatchID);
        }
        return null;
    }

    void HandleOnGivingUp() {
        mAcceptingSwipes = false;
    }
    /// <summary>
    /// Returns an empty string, after logging, both for NONE and for a type that has no configured
    /// entry.
    /// </summary>
    public string GetBundlePathByType(CollectibleType inType) {
        if(inType != CollectibleType.NONE) {
            QuestItemBundlePath path = _BundlePaths.Find(p => p._Type == inType);
            if(path != null) {
                return path._BundlePath;
            }
            else {
                Debug.LogError("Cannot find bundle path");
                return string.Empty;
            }

        }else {
            CGDebug.LogError("Bundle path cannot be returned for NONE type", CGDebug.Mask.Gameplay, CGDebug.Priority.High);
        }
        return string.Empty;
    }
    /// <summary>
    /// Unlike GetBundlePathByType, this has no NONE check, so NONE is just looked up like any other
    /// type.
    /// </summary>
    public string GetIconPath(CollectibleType inType) {
        QuestItemBundlePath path = _BundlePaths.Find(p => p._Type == inType);
        if (path != null) {
            return path._IconPath;
        } else {
            Debug.LogError("Cannot find icon path");
            return string.Empty;
        }
    }
    /// <summary>
    /// The mulligan handler is removed for every match type. Practice matches then return early, so
    /// their quest object is kept.
    /// </summary>
    void HandleOnMatchEnded() {
        StageManager.matchStateData.OnChange -= OnMulliganDone;
        if (StageManager.CurrentMatchType == MatchType.Practice) {
            return;
        }
        if(mCurrentQuest != null) {
            mCurrentQuest.Clear();
        }
        mCurrentQuest = null;
        if(_UiTargetObjective != null && StageManager.CurrentMatchType == MatchType.Practice) {
            _UiTargetObjective.Hide(true);
        }
    }
    void HandleOnAcceptSwipes(bool inStatus) {
        mAcceptingSwipes = inStatus;
        if(OnLifeStatus != null) {
            OnLifeStatus(mCurrentQuest is QuestTimer);
        }
        if((mShowObjectiveUI && inStatus && (StageManager.currentStage != Stage.FTUE))) {
            mShowObjectiveUI = false;
        }
    }
    public bool IsKickQuest() {
        return mCurrentQuest is QuestShoot;
    }
    /// <summary>
    /// Order matters: the old quest is cleared and the objectives reset before the new round's
    /// quest is built, and OnAccepted runs before listeners and UI read it.
    /// </summary>
    public void UpdateCurrentQuestList() {
        // Removed before subscribing, so calling this several times in one match keeps a single
        // subscription that HandleOnMatchEnded removes.
        StageManager.matchStateData.OnChange -= OnMulliganDone;
        StageManager.matchStateData.OnChange += OnMulliganDone;
       if(QuickPlay.pInstance != null) {
            // Runs before mCurrentQuestData is replaced, so it clears the scenarios of the quest
            // data chosen by the previous call.
            ResetRoundScenarios();
        }
        mShowObjectiveUI = true;
        // Rewards collected in the previous round are discarded here.
        mRewardData.Clear();
        if (mCurrentQuest != null) {
            mCurrentQuest.Clear();
        }
        mCurrentQuest = null;
        mCurrentQuestData = null;

        //---Check for null as tutorial level doesnt have any objective.
        MatchData[] matches = StageManager.GetMatches();
        // The career match array must cover currentMatch even when quick play supplies the quest
        // data.
        if (matches != null && matches.Length > StageManager.currentMatch) {
            if(QuickPlay.pInstance == null) {
                mCurrentQuestData = matches[StageManager.currentMatch]._QuestData;
            } else {
                mCurrentQuestData = QuickPlay.pInstance._MatchData._QuestData;
            }
            // The round index must be in range; with three rounds, pCurrentRound can be 0 to 2.
            if(mCurrentQuestData != null && mCurrentQuestData._RoundData != null && mCurrentQuestData._RoundData.Count > 0 
                && mCurrentQuestData._RoundData.Count > StageManager.pCurrentRound) {
                RoundData data = mCurrentQuestData._RoundData[StageManager.pCurrentRound];
                if (data != null) {
                    // Any other quest type leaves mCurrentQuest null, yet OnLifeStatus still fires
                    // with false and the objective UI is still filled.
                    switch (data._Type) {
                        case Quest_Type.SHOOT:
                            mCurrentQuest = new QuestShoot();
                            break;
                        case Quest_Type.TIMER:
                            mCurrentQuest = new QuestTimer();
                            break;
                           
                    }
                    if (mCurrentQuest != null) {
                        mCurrentQuest.OnAccepted(data);
                    }
                    if (OnLifeStatus != null) {
                        OnLifeStatus(mCurrentQuest is QuestTimer);
                    }
                    if (_UiTargetObjective != null) {
                        // Hidden first so the new goals are set before it is shown again.
                        _UiTargetObjective.Hide(true);
                        _UiTargetObjective.SetObjectives(data._Goals, data._Score, data._CollectStarsCount, data._CollectData);
                        _UiTargetObjective.Show(true);
                    }
                }
            }
        }
    }

    public RoundData GetRoundData() {
        if (mCurrentQuest != null) {
            return mCurrentQuest.GetRoundData();
        }
        return null;
    }
    public CGQuestData GetXMLQuestData() {
        return mCurrentQuestData;
    }
    /// <summary>
    /// Returns 0 when there is no quest.
    /// </summary>
    public int GetHighScore() {
        if (mCurrentQuest != null) {
            return mCurrentQuest.GetRoundData()._HighScore;
        }
        return 0;
    }
    public List<int> GetBallRange() {
        if(mCurrentQuestData != null) {
            return mCurrentQuestData._BallsScoreRange;
        }
        return null;
    }
    /// <summary>
    /// Looks up by match ID in the loaded file, not in the current match data; returns null if no
    /// entry matches.
    /// </summary>
    public List<int> GetBallRange(int matchID) {
        CGQuest curData = mQuestData._CGQuest.Find(e => e._MatchID == matchID);
        if(curData != null) {
            return curData._BallRange;
        }
        return null;
    }
    public int GetTotalQuestMatches() {
        if(mQuestData != null && mQuestData._CGQuest != null) {
            return mQuestData._CGQuest.Count;
        }
        return 0;
    }
    /// <summary>
    /// Sorts the shared threshold list in place, then counts thresholds met by the total scenario
    /// score, stopping at the first one missed. With ranges [500,100,300] and a score of 350, the
    /// sorted list is [100,300,500] and the result is 2.
    /// </summary>
    public int GetBallsCollected() {

        int count = 0;
        if(mCurrentQuestData != null) {
            List<int> RangeList = mCurrentQuestData._BallsScoreRange;
            RangeList.Sort();
            for(int i = 0; i < RangeList.Count; i++) {
                if(GetTotalScenarioScore() >= RangeList[i]) {
                    count++;
                } else {
                    break;
                }
            }
        }
        return count;
    }
    /// <summary>
    /// Same counting as GetBallsCollected, but against the match score record instead of the summed
    /// scenario scores.
    /// </summary>
    public int GetBallsOnLevelComplete() {

        int count = 0;
        if (mCurrentQuestData != null) {
            List<int> RangeList = mCurrentQuestData._BallsScoreRange;
            RangeList.Sort();
            for (int i = 0; i < RangeList.Count; i++) {
                if (StageManager.matchStateData.matchScoreRecord.Score >= RangeList[i]) {
                    count++;
                } else {
                    break;
                }
            }
        }
        return count;
    }
    public bool IsHighScoreObjectiveCompleted() {
        if (mCurrentQuest != null) {
            // Compares the summed scenario scores with the round's _HighScore.
            return GetScore() >= GetHighScore();
        }
        return false;
    }
    /// <summary>
    /// Sums every scenario score in the match state. It does not depend on the current quest.
    /// </summary>
    public int GetScore() {
        int score = 0;
        foreach (ScenarioScoreRecord curScenarioScore in StageManager.matchStateData.matchScoreRecord.scenarioScores) {
            score += curScenarioScore.score;
        }
        return score;
    }
    /// <summary>
    /// A round with a star target of zero never reports this objective as completed.
    /// </summary>
    public bool IsStarsObjectiveCompleted() {
        if(mCurrentQuest != null && GetStarsToCollectCount() > 0 && mCurrentQuest.GetStarsCollectedCount() >= GetStarsToCollectCount()) {
            return true;
        }
        return false;
    }
    /// <summary>
    /// Drink bottles, studs and target boards count toward the quest objectives, and only the most
    /// recent one is remembered for mulligan rollback. Other types apply their effect at once, with
    /// amounts from GameDataConfig. The inRewards list is then processed whatever type was
    /// collected.
    /// </summary>
    public void ItemCollected(List<CollectibleRewards> inRewards, CollectibleType inTypeCollected, Vector3 inPosition, GameObject inObject) {
        if (inTypeCollected == CollectibleType.DRINK_BOTTLE || inTypeCollected == CollectibleType.STUDS || inTypeCollected == CollectibleType.TARGET_BOARD) {
            mItemCollected = true;
            // Remembers the scenario so OnMulliganDone can undo this pickup if that scenario is
            // mulliganed.
            mItemCollectedScenarioIdx = StageManager.matchStateData.currentScenario;
            mCollectedType = inTypeCollected;
            if(mCurrentQuest != null) {
                mCurrentQuest.OnItemCollect(inTypeCollected, 1);
            }
            if(OnItemCollect != null) {
                OnItemCollect(inTypeCollected);
            }
        }
        else if (inTypeCollected == CollectibleType.MULTIPLIER_2X) {
            ScenarioLogic.OnScoreMultiplier(2);
        }
        else if (inTypeCollected == CollectibleType.MULTIPLIER_3X) {
            ScenarioLogic.OnScoreMultiplier(3);
        }
        else if (inTypeCollected == CollectibleType.TIMER_5) {
            mCurrentQuest.OnTimerCollected(5,true,true);
        }
        else if (inTypeCollected == CollectibleType.TIMER_10) {
            mCurrentQuest.OnTimerCollected(10, true, true);
        } else if (inTypeCollected == CollectibleType.ENERGY) {
            PlayerIOManager.Energy.AddEnergy(GameDataConfig.GetInt("CollectibleEnergy", 1),true,true);
        }else if (inTypeCollected == CollectibleType.CASH_CURRENCY) {
            PlayerIOManager.UserData.AddHardCurrency(GameDataConfig.GetInt("CollectibleCash", 1));
        }else if (inTypeCollected == CollectibleType.SCORE_100) {
            MatchLogic.SetScoreBonus(GameDataConfig.GetInt("Score_100", 100));
        } else if (inTypeCollected == CollectibleType.SCORE_500) {
            MatchLogic.SetScoreBonus(GameDataConfig.GetInt("Score_500", 500));
        } else if (inTypeCollected == CollectibleType.SCORE_1000) {
            MatchLogic.SetScoreBonus(GameDataConfig.GetInt("Score_1000", 1000));
        }else if (inTypeCollected == CollectibleType.BOOSTER_FIRE) {
            // A missing key counts as zero, so the first fire booster pickup stores 1. The saved
            // count is then reloaded into PowerupManager.
            int qty = 0;
            if(UserData.HasKey(PowerupType.FireBall.ToString())) {
                qty = UserData.GetInt(PowerupType.FireBall.ToString()) ;
            }
            qty ++;
            UserData.AddData(PowerupType.FireBall.ToString(), qty);
            UserData.Save();
            PowerupManager.FetchBoosters();
        } else if (inTypeCollected == CollectibleType.BOOSTER_ICE) {
            // Same increment, save and refetch pattern as the fire booster.
            int qty = 0;
            if (UserData.HasKey(PowerupType.FreezeBall.ToString())) {
                qty = UserData.GetInt(PowerupType.FreezeBall.ToString());
            }
            qty++;
            UserData.AddData(PowerupType.FreezeBall.ToString(), qty);
            UserData.Save();
            PowerupManager.FetchBoosters();
        } else if (inTypeCollected == CollectibleType.BOOSTER_MULTI) {
            // Same pattern again, for the multi-ball booster.
            int qty = 0;
            if (UserData.HasKey(PowerupType.MultiBall.ToString())) {
                qty = UserData.GetInt(PowerupType.MultiBall.ToString());
            }
            qty++;
            UserData.AddData(PowerupType.MultiBall.ToString(), qty);
            UserData.Save();
            PowerupManager.FetchBoosters();
        }
        // Time, score and energy rewards take effect immediately; int.Parse throws on text that is
        // not numeric.
        if (inRewards != null) {
            foreach (var curReward in inRewards) {
                if (curReward._RewardType == ItemListType.TIME) {
                    mCurrentQuest.OnTimerCollected(int.Parse(curReward._Reward),true,true);
                } else if (curReward._RewardType == ItemListType.SCORE) {
                    MatchLogic.SetScoreBonus(int.Parse(curReward._Reward));
                } else if (curReward._RewardType == ItemListType.ENERGY) {
                    PlayerIOManager.Energy.AddEnergy(int.Parse(curReward._Reward),true,true);
                } else {
                    if (curReward._RewardType != ItemListType.TIME && curReward._RewardType != ItemListType.SCORE) {
                        var curType = curReward._RewardType;
                        // Equipment rewards are joined with a slash, so "a" then "b" gives "a/b".
                        // Other types are summed as numbers, so "2" then "3" gives "5".
                        if(curReward._RewardType == ItemListType.EQUIPMENT) {
                            if (mRewardData.ContainsKey(curType)) {
                                string curStr = mRewardData[curType];
                                curStr += "/" + curReward._Reward;
                                mRewardData[curType] = curStr;
                            }
                            else {
                                mRewardData.Add(curType, curReward._Reward);
                            }
                        }
                        else {
                            int count = int.Parse(curReward._Reward);
                            if (mRewardData.ContainsKey(curType)) {
                                count += int.Parse(mRewardData[curType]);
                                mRewardData[curType] = count.ToString();
                            }
                            else {
                                mRewardData.Add(curType, count.ToString());
                            }
                        }
                        
                    }
                }
            }

        }

    }

    
    /// <summary>
    /// Passes false as the second flag, whereas timer pickups in ItemCollected pass true.
    /// </summary>
    public void OnTimerCollected(int inValue, bool inWarning = false)
    {
        mCurrentQuest.OnTimerCollected(inValue, false, inWarning);
    }

    /// <summary>
    /// Subscribed to Goal.OnStarsCollected in Awake; it updates both the quest and the objective
    /// UI.
    /// </summary>
    public void StarCollected(int inValue) {
        if (mCurrentQuest != null) {
            mCurrentQuest.OnStarsCollect(inValue);
        }
        if(_UiTargetObjective != null) {
            _UiTargetObjective.OnStarCollected(inValue);
        }

    }
    /// <summary>
    /// Returns the round's collect list itself, or null when there is no quest.
    /// </summary>
    public List<QuestCollectData> GetItemsCollectedCount() {
        RoundData roundData = QuestManager.Instance.GetRoundData();
        if (roundData != null) {
            return roundData._CollectData;
        }
        return null;
    }

    public int GetStarsCollectedCount() {
        if (mCurrentQuest != null) {
            return mCurrentQuest.GetStarsCollectedCount();
        }
        return 0;
    }
    /// <summary>
    /// This getter and the two after it return 0 when there is no current quest.
    /// </summary>
    public int GetGoalsToMake() {
        RoundData roundData = QuestManager.Instance.GetRoundData();
        if (roundData != null) {
            return roundData._Goals;
        }
        return 0;
    }
    public int GetScoreToMake() {
        RoundData roundData = QuestManager.Instance.GetRoundData();
        if (roundData != null) {
        return roundData._Score;
        }
        return 0;
    }
    public int GetStarsToCollectCount() {
        RoundData roundData = QuestManager.Instance.GetRoundData();
        if (roundData != null) {
            return roundData._CollectStarsCount;
        }
        return 0;

    }
    /// <summary>
    /// Goals, score and stars must all reach their targets before collect items are checked. With
    /// no quest every target is 0 and there is no collect list, so the result is true.
    /// </summary>
    public bool IsQuestCompleted() {

        bool result = false;
        if(StageManager.matchStateData.goals >= GetGoalsToMake() && GetScore() >= GetScoreToMake() && (GetStarsCollectedCount() >= GetStarsToCollectCount())) {
            result = true;
            List<QuestCollectData> questData = GetItemsCollectedCount();
            if(questData != null && questData.Count > 0) {
                for (int i = 0; i < questData.Count; i++) {
                    // Any single item below its target fails the whole quest.
                    if (questData[i].GetCollectCount() < questData[i]._CollectCount) {
                        result = false;
                    }
                }
            }
        }
        return result;
    }
    public IQuest pCurrentQuest {
        get {
            return mCurrentQuest;
        }
        set {
            mCurrentQuest = value;
        }
    }

    /// <summary>
    /// Replaces the value rather than adding to it.
    /// </summary>
    public void QuestEventTotalGoals(int inGoals) {
        _totalHitsCount = inGoals;
    }

    public void QuestEventTotalScore(int score) {
        _totalScore = score;
    }

    /// <summary>
    /// Keeps the largest single-hit score reported since the last reset.
    /// </summary>
    public void QuestEventOneHitScore(int score) {
        _oneHitScore = (_oneHitScore < score ? score : _oneHitScore);
    }

    public void QuestEventRetry() {
        _retryCount++;
    }

    public void QuestEventMiss() {
        _missCount++;
    }
    
    /// <summary>
    /// Hands hits, score and stars to the quest for shoot and timer rounds, then clears the
    /// counters whatever the round type.
    /// </summary>
    public void UpdateQuestStatus() {
        if (mCurrentQuest == null) {
            Debug.LogError("Current qust is null!!!");
            return;
        }
        switch (mCurrentQuest.GetRoundData()._Type) {
            case Quest_Type.SHOOT:
            case Quest_Type.TIMER:
                mCurrentQuest.OnUpdateStatus(_totalHitsCount, _totalScore, GetStarsCollectedCount());
                break;
        }
        _totalHitsCount = 0;
        _totalScore = 0;
        _oneHitScore = 0;
        _retryCount = 0;
        _missCount = 0;
    }
    /// <summary>
    /// Without a quest, the result is true. On multi-round levels, it returns false at the first
    /// incomplete round and true when all are complete; single-round levels ask the quest.
    /// </summary>
    public bool GetCurrentQuestStatus() {
        if (mCurrentQuest != null) {
            if (IsRoundBasedLevel()) {
                var questData = Instance.GetXMLQuestData();
                if (questData != null && questData._RoundData != null) {
                    for (int i = 0; i < questData._RoundData.Count; i ++) {
                        var result = questData._RoundData[i].IsRoundCompleted();
                        if (result) {
                            continue;
                        } else {
                            return result;
                        }
                    }
                }
            } else {
                return mCurrentQuest.GetStatus();
            }
        }
        return true;
    }
    /// <summary>
    /// Ticks the quest only while swipes are accepted, a quest exists and the tutorial is not
    /// blocking input.
    /// </summary>
    void Update() {
        if(mAcceptingSwipes && mCurrentQuest != null) {
            if(!Singleton<TutorialManager>.Instance.IsBlockingInput) {
                mCurrentQuest.OnUpdate();
            }
        }
    }
    /// <summary>
    /// This getter and the next two return 0 without a current quest.
    /// </summary>
    public int GetOutOfKickShots() {
        RoundData roundData = QuestManager.Instance.GetRoundData();
        if (roundData != null) {
            return roundData._OutOfKickShots;
        }
        return 0;
    }
    public int GetOutOfKickTime() {
        RoundData roundData = QuestManager.Instance.GetRoundData();
        if (roundData != null) {
            return roundData._OutOfKickTime;
        }
        return 0;
    }
    public int GetOutOfKickCost() {
        RoundData roundData = QuestManager.Instance.GetRoundData();
        if (roundData != null) {
            return roundData._OutOfKickCost;
        }
        return 0;
    }
    /// <summary>
    /// Returns the live dictionary, which the next UpdateCurrentQuestList clears.
    /// </summary>
    public Dictionary<ItemListType,string> GetRewards() {
        return mRewardData;
    }

    /// <summary>
    /// On a mulligan, a pickup made in the current scenario is undone by passing -1 to the quest.
    /// For example, a bottle taken in scenario 2 and mulliganed in scenario 2 is subtracted.
    /// Pending state is cleared only when the scenarios match.
    /// </summary>
    void OnMulliganDone(MatchChangeType inType) {
        if(inType == MatchChangeType.Mulligan) {
            if (mCurrentQuest != null) {
                mCurrentQuest.OnMulliganDone();
            }
            if (mItemCollectedScenarioIdx == StageManager.matchStateData.currentScenario) {
                mItemCollectedScenarioIdx = -1;
                if(mItemCollected) {
                    if (mCurrentQuest != null) {
                        mCurrentQuest.OnItemCollect(mCollectedType, -1);
                    }
                }
                mItemCollected = false;
                mCollectedType = CollectibleType.NONE;
            }
        }
    }
    /// <summary>
    /// True only if a later round exists: with 3 rounds, round 1 gives 2 &gt; 1 and returns true,
    /// while round 2 returns false.
    /// </summary>
    public bool CanStartNextRound() {
        if(mCurrentQuestData != null && mCurrentQuestData._RoundData != null && mCurrentQuestData._RoundData.Count > 0 &&
            mCurrentQuestData._RoundData.Count-1 > StageManager.pCurrentRound) {
            return true;
        }
        return false;
       
    }
    /// <summary>
    /// Returns 0 when no quest data is selected.
    /// </summary>
    public int GetTotalScenarioScore() {
        if(mCurrentQuestData != null) {
            return mCurrentQuestData.GetTotalScore();
        }
        return 0;
    }
    /// <summary>
    /// Does nothing when no quest data is selected.
    /// </summary>
    public void ResetRoundScenarios() {
        if(mCurrentQuestData != null) {
            mCurrentQuestData.ClearRoundScenarios();
        }
    }
    /// <summary>
    /// A level counts as round-based only when it has more than one round.
    /// </summary>
    public bool IsRoundBasedLevel() {
        if(mCurrentQuestData != null && mCurrentQuestData._RoundData != null) {
            return mCurrentQuestData._RoundData.Count > 1;
        }
        return false;
    }
    /// <summary>
    /// Sums goals across every round of the current quest data, not just the active round.
    /// </summary>
    public int GetAllGoals() {
        int goal = 0;
        if(mCurrentQuestData != null && mCurrentQuestData._RoundData != null) {
            foreach(var curData in mCurrentQuestData._RoundData) {
                goal += curData.GetRoundGoals();
            }
        }
        return goal;
    }

    /// <summary>
    /// Returns false when there is no current quest.
    /// </summary>
    public bool IsRoundComplete() {
        RoundData curData = GetRoundData();
        if(curData != null) {
            return curData.IsRoundCompleted();
        }
        return false;
    }
}
