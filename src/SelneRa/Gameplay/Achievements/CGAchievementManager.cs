/*
 * Tracks player achievements through a static singleton. It loads achievement configs from a web
 * service and stores each achievement's progress in UserData as a "count;index" string under
 * AchProgressKey plus the id. It raises OnAchievementCompleted when a count lands exactly on the
 * current tier's threshold. Init must run first, because the config callback and GetMaxCountFor
 * use mInstance. Init also restores client-side trackers (boosters used, friends lost to, stages
 * explored, wins per opponent, two streaks) from PlayerPrefs and loads arena settings
 * asynchronously. The client-side methods update those trackers, persist them as JSON and call
 * SetAchievement when their own conditions hold.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Text.RegularExpressions;

namespace SelneRa.Gameplay.Achievements
{
    public class CGAchievementManager
    {
        /// <summary>
        /// This action is meant to propogate data when any achievement is completed.
        /// </summary>
        public static Action<CGAchievementData> OnAchievementCompleted = null;

        /// <summary>
        /// Prefix for the UserData keys that hold each achievement's "count;index" progress string,
        /// followed by the achievement id.
        /// </summary>
        public const string AchProgressKey = "Achievement_Progress";

        /// <summary>
        /// Singleton Instance
        /// </summary>
        static CGAchievementManager mInstance;

        /// <summary>
        /// Configs which we get from the server. This will be the master node for 
        /// all the configuration data.
        /// </summary>
        public static CGAchievementConfig[] pAchievements;
        /// <summary>
        /// Prefix combined with an achievement id to key mAchievementsMaxCount. For example, id 7
        /// gives "AchievementMaxThreshold_7".
        /// </summary>
        private const string mPartialAchievementThresholdKey = "AchievementMaxThreshold_";

        /// <summary>
        /// Singleton instance.
        /// </summary>
        public static CGAchievementManager pInstance { get { return mInstance; } }

        /// <summary>
        /// Prefix for the PlayerPrefs keys of the client-side trackers, followed by the GetHashCode
        /// string of the matching AchievementType.
        /// </summary>
        public const string AchivementPrefix = "Achievement_";

        /// <summary>
        /// Restored in Init from PlayerPrefs. A stored value that is not a number leaves it at 0.
        /// </summary>
        public int _OneVsOneWinStreak = 0;
        public List<string> _UsedBoosters = new List<string>();
        public List<string> _FriendsLostTo = new List<string>();
        public int _PerfectShieldsStreak;
        public List<string> _StagesExplored = new List<string>();
        /// <summary>
        /// Maps an opponent's code to the player's win count against that opponent.
        /// SetDominationAchievement reads and writes it.
        /// </summary>
        public Dictionary<string, int> _WinsAgainst = new Dictionary<string, int>();

        public static bool _IsRandomPlayer;

        /// <summary>
        /// Null until OnSettingLoadEvent completes. SetExplorerAchievement reads its arena list, so
        /// it needs the settings load to have finished.
        /// </summary>
        CGMatchArenaSettings mMatchSettings;

        /// <summary>
        /// Holds the last (highest-tier) threshold of each loaded config, filled by
        /// PrepareMaxThresholdDictionary.
        /// </summary>
        private Dictionary<string, int> mAchievementsMaxCount = new Dictionary<string, int>();

        public static void Init()
        {
            // The instance is created before the config request, because OnAchievementConfigLoaded
            // calls mInstance.PrepareMaxThresholdDictionary when the reply arrives.
            mInstance = new CGAchievementManager();

            GetAchievementsList();
            mInstance.InitAcquiredBoosters();
            mInstance.InitFriendsLostTo();
            // The default "false" does not parse as a number, so OnOneVsOneWinStreak then sets the
            // streak to 0. The string is passed with a COMPLETE event so that PlayerPrefs data
            // goes through the same handler path.
            string winStreakData = PlayerPrefs.GetString(AchivementPrefix + AchievementType.OnevsOneWinStreak3.GetHashCode().ToString(), "false");
            mInstance.OnOneVsOneWinStreak(WebServiceEvent.COMPLETE, winStreakData, null);

            string perfectShieldData = PlayerPrefs.GetString(AchivementPrefix + AchievementType.PerfectShield3.GetHashCode().ToString(), "false");
            mInstance.OnPerfectShieldStreak(WebServiceEvent.COMPLETE, perfectShieldData, null);

            // With the default "false", OnStagesExplored and OnPlayersWonAgainst leave their
            // collections unchanged; stored JSON replaces their contents.
            string stagesExploredData = PlayerPrefs.GetString(AchivementPrefix + AchievementType.Explorer.GetHashCode().ToString(), "false");
            mInstance.OnStagesExplored(WebServiceEvent.COMPLETE, stagesExploredData, null);

            string winsAgainstData = PlayerPrefs.GetString(AchivementPrefix + AchievementType.Domination.GetHashCode().ToString(), "false");
            mInstance.OnPlayersWonAgainst(WebServiceEvent.COMPLETE, winsAgainstData, null);

            // Load Match Settings
            ResourceManager.Load("onevsonedata.unity3d/OneVsOne", mInstance.OnSettingLoadEvent, ResourceManager.ResourceType.Object);
        }

        /// <summary>
        /// Requests the configs asynchronously. pAchievements stays unchanged until
        /// OnAchievementConfigLoaded runs.
        /// </summary>
        public static void GetAchievementsList()
        {
            WSAchievements.GetAchievementsConfig(OnAchievementConfigLoaded, null);
        }

        static void OnAchievementConfigLoaded(WebServiceEvent inEvent, string inData, object inUserData)
        {
            if (inEvent == WebServiceEvent.COMPLETE)
            {
                try
                {
                    pAchievements = inData.FromJson<CGAchievementConfig[]>();
                    // Runs only after a successful parse. If FromJson throws, pAchievements keeps
                    // its previous value, which is null on first load.
                    mInstance.PrepareMaxThresholdDictionary();
                }
                catch (Exception e)
                {
                    CGDebug.LogException(e, CGDebug.Priority.High);
                }
            }
            else if (inEvent == WebServiceEvent.ERROR)
            {
                UnityEngine.Debug.LogError("Failed to load the achievement config from server");
            }
        }

        /// <summary>
        /// Builds one entry per configured achievement that has stored progress and passes the list
        /// to the callback synchronously. If the configs are not loaded yet, it logs an error and
        /// returns without invoking the callback at all.
        /// </summary>
        public static void GetCompletedAchievements(Action<CGAchievementData[]> OnCompletedAchListReady)
        {
            if (pAchievements == null)
            {
                Debug.LogError("pAchievements is not ready yet");
                return;
            }

            List<CGAchievementData> info = new List<CGAchievementData>();
            foreach (var config in pAchievements)
            {
                string key = AchProgressKey + config.id;

                if (UserData.HasKey(key))
                {
                    CGAchievementData acInfo = new CGAchievementData {
                        id = config.id
                    };

                    string progressString = UserData.GetString(key, "0;0");
                    // Expects at least two ';'-separated fields, as SetAchievement and
                    // SetAchievementClaimed write them.
                    string[] progress = progressString.Split(new char[] { ';' });

                    int count = 0;
                    int.TryParse(progress[0], out count);

                    int index = 0;
                    int.TryParse(progress[1], out index);
                    acInfo.count = count;
                    acInfo.index = index;
                    // nextCount is the threshold of the tier at index, or 0 once index has passed
                    // the last tier.
                    acInfo.nextCount = acInfo.index >= config.count.Length ? 0 : config.count[acInfo.index];

                    // Complete status 
                    acInfo.complete = acInfo.index >= config.count.Length;

                    // When complete is true, the || short-circuits, so config.count is never
                    // indexed past its end.
                    if (acInfo.complete || acInfo.count >= config.count[acInfo.index])
                    {
                        int indexCount = 0;
                        List<CGAchievementRewards> rewards = new List<CGAchievementRewards>();
                        // Collects every reward from the current tier up to the highest threshold
                        // the count reaches. With count [5,10,20]: stored "12;0" gives rewards r0
                        // and r1 and stops at 20. Stored "25;1" gives r1 and r2. A complete entry
                        // such as "30;3" skips this loop and gets an empty rewards array.
                        if (acInfo.index < config.count.Length)
                        {
                            int tempCount = config.count[acInfo.index];
                            while (acInfo.count >= tempCount)
                            {
                                CGAchievementRewards reward = new CGAchievementRewards();
                                // Assumes config.rewards holds one entry per threshold at the same
                                // index.
                                reward = config.rewards[acInfo.index + indexCount];

                                rewards.Add(reward);
                                indexCount++;
                                if (acInfo.index + indexCount < config.count.Length)
                                {
                                    tempCount = config.count[acInfo.index + indexCount];
                                }
                                else
                                {
                                    // Past the last tier, setting the target one above count ends
                                    // the loop after that tier's reward is added.
                                    tempCount = acInfo.count + 1;
                                }
                            }
                        }
                        acInfo.rewards = rewards.ToArray();
                    }
                    else
                    {
                        acInfo.rewards = new CGAchievementRewards[0];
                    }
                    info.Add(acInfo);
                }
            }

            if (OnCompletedAchListReady != null)
                OnCompletedAchListReady(info.ToArray());
        }

        /// <summary>
        /// Linear search that returns the first config with a matching id. It returns null when the
        /// configs are not loaded or no id matches.
        /// </summary>
        public static CGAchievementConfig GetAchievementConfig(int id)
        {
            if (pAchievements != null)
            {
                for (int i = 0; i < pAchievements.Length; i++)
                {
                    if (id == pAchievements[i].id)
                    {
                        return pAchievements[i];
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Expects inUserData to hold an Action&lt;CGAchievementData[]&gt;. Any other value means
        /// the parsed list is dropped. The loading cursor is hidden on both COMPLETE and ERROR.
        /// </summary>
        static void OnCompletedAchievementsListLoaded(WebServiceEvent inEvent, string inData, object inUserData)
        {
            if (inEvent == WebServiceEvent.COMPLETE)
            {
                try
                {
                    CGAchievementData[] achievements = inData.FromJson<CGAchievementData[]>();
                    var typedAction = inUserData as Action<CGAchievementData[]>;
                    if (typedAction != null)
                    {
                        typedAction(achievements);
                    }
                }
                catch (Exception e)
                {
                    CGDebug.LogException(e, CGDebug.Priority.High);
                }
                UiLoadingCursor.Show(false);
            }
            else if (inEvent == WebServiceEvent.ERROR)
            {
                Debug.LogError("Failed to load the achievement config from server");
                UiLoadingCursor.Show(false);
            }
        }

        /// <summary>
        /// Shows and hides the loading cursor within the same synchronous call. Null configs are
        /// treated as an empty list, so the callback still receives an empty array.
        /// </summary>
        public static void GetRunningAchievements(Action<CGAchievementProgress[]> OnProgressiveAchListReady)
        {
            UiLoadingCursor.Show(true);
            List<CGAchievementProgress> info = new List<CGAchievementProgress>();
            foreach (var config in pAchievements ?? new CGAchievementConfig[0])
            {
                string key = AchProgressKey + config.id;

                if (UserData.HasKey(key))
                {
                    CGAchievementProgress acInfo = new CGAchievementProgress {
                        id = config.id
                    };

                    string[] progress = ((string)UserData.GetData(key, "0;0;NoRewards")).Split(new char[] { ';' });

                    int count = 0;
                    int.TryParse(progress[0], out count);

                    int index = 0;
                    int.TryParse(progress[1], out index);
                    acInfo.count = count;
                    acInfo.index = index;
                    info.Add(acInfo);
                }
            }

            if (OnProgressiveAchListReady != null)
                OnProgressiveAchListReady(info.ToArray());
            UiLoadingCursor.Show(false);
        }

        /// <summary>
        /// Adds value to the stored count and fires OnAchievementCompleted only when the new count
        /// equals the current tier's threshold exactly. For example, with count [5,10], stored
        /// "4;0" plus 1 gives 5, which fires with index 1 and nextCount 10. Stored "4;0" plus 3
        /// gives 7, which skips 5 and fires nothing. A later "5;0" plus 1 gives 6 and does not fire
        /// again.
        /// </summary>
        public static void SetAchievement(AchievementType achievementType, int value = 1)
        {
            // The key uses the enum's GetHashCode string, which GetAchievementConfig also compares
            // against config.id.
            string achievementKey = AchProgressKey + achievementType.GetHashCode().ToString();
            string progressString = (string)UserData.GetData(achievementKey, "0;0");
            string[] progress = progressString.Split(new char[] { ';' });

            int count = 0;
            // If the stored count does not parse, the call ends with nothing saved.
            if (int.TryParse(progress[0], out count))
            {
                count += value;

                int index = 0;
                // If the index does not parse, index is 0, and "count;0" is still saved below.
                if (int.TryParse(progress[1], out index))
                {
                    //Assuming the preferences will have max index before achieving it
                    CGAchievementConfig config = GetAchievementConfig(achievementType.GetHashCode());
                    // A null config (not loaded yet, or id missing) skips the event; progress is
                    // still saved.
                    if (config != null && index < config.count.Length && config.count[index] == count)
                    {
                        // The event carries index + 1 as the tier just reached, but the stored
                        // index below stays the same.
                        CGAchievementData acInfo = new CGAchievementData {
                            id = config.id,
                            count = count,
                            index = index + 1
                        };

                        // When the new index is past the last slot, the entry is flagged complete and
                        // nextCount is left at 0.
                        if (acInfo.index < config.count.Length)
                        {
                            acInfo.nextCount = config.count[acInfo.index];
                        }
                        else
                        {
                            acInfo.complete = true;
                        }
                        acInfo.banner_text = config.banner_text;

                        if (OnAchievementCompleted != null)
                            OnAchievementCompleted(acInfo);
                    }
                }

                // Saves the new count with the unchanged index. The tier index only advances
                // through SetAchievementClaimed, so a tier fires once, and again only after it is
                // claimed and the count reaches the next threshold exactly.
                UserData.AddData(AchProgressKey + achievementType.GetHashCode().ToString(), count.ToString() + ";" + index.ToString());
                UserData.Save();
            }
        }

        /// <summary>
        /// Advances the stored tier index by one and keeps the count text as stored. A missing key
        /// uses the default "0;0" and saves "0;1". An unparsable index field is saved as 0 without
        /// the increment.
        /// </summary>
        public static void SetAchievementClaimed(int achievementType)
        {
            string achievementKey = AchProgressKey + achievementType.ToString();
            string progressString = (string)UserData.GetData(achievementKey, "0;0");
            string[] progress = progressString.Split(new char[] { ';' });

            int index = 0;
            if (int.TryParse(progress[1], out index))
            {
                //Assuming the preferences will have max index before achieving it
                index++;

            }

            UserData.AddData(AchProgressKey + achievementType.ToString(), progress[0].ToString() + ";" + index.ToString());
            UserData.Save();
        }

        /// <summary>
        /// Removes the progress key, so the list readers skip this achievement until SetAchievement
        /// writes it again.
        /// </summary>
        public static void ClearAchievement(int achievementId)
        {
            UserData.RemoveKey(AchProgressKey + achievementId.ToString());
        }

#region Getter methods

        /// <summary>
        /// Returns the last tier threshold for the id, or 0 when the id is unknown or configs have
        /// not loaded. It needs Init to have created mInstance.
        /// </summary>
        public static int GetMaxCountFor(int id)
        {
            string key = mPartialAchievementThresholdKey + id;
            int maxCount = 0;
            mInstance.mAchievementsMaxCount.TryGetValue(key, out maxCount);
            return maxCount;
        }

        public bool IsComplete(CGAchievementData achievement)
        {
            if (achievement == null)
                return false;

            CGAchievementConfig config = GetAchievementConfig(achievement.id);

            if (config == null)
                return false;

            // True only when all three conditions hold: the index is past the last tier, no
            // rewards are pending, and the count reaches at least the last threshold. With count
            // [5,10], index 2, no rewards and count 12 gives true; the same entry with one pending
            // reward gives false.
            return (achievement.index > config.count.Length - 1 && achievement.rewards.Length == 0 && achievement.count >= config.count[config.count.Length - 1]);
        }

#endregion

        #region  ACHIEVEMENTS ON CLIENT

        /// <summary>
        /// Records each booster type once by its enum name and writes the whole list as JSON to
        /// PlayerPrefs. This method does not call SetAchievement itself.
        /// </summary>
        public void SetAcquiredBooster(PowerupType type)
        {
            string prefKey = AchivementPrefix + AchievementType.GrandMaster_Booster.GetHashCode().ToString();
            string item = type.ToString();
            string serializedObj = string.Empty;

            if(_UsedBoosters.Count == 0 || !_UsedBoosters.Contains(item))
            {
                try
                {
                    _UsedBoosters.Add(item);
                    serializedObj = _UsedBoosters.ToJson();
                    PlayerPrefs.SetString(prefKey, serializedObj);
                }
                catch (Exception e)
                {
                    Debug.LogError(e.Message);
                }
            }
        }

        /// <summary>
        /// Same pattern as SetAcquiredBooster for opponent codes. Each code is stored once in the
        /// JSON list in PlayerPrefs.
        /// </summary>
        public void SetFriendLostTo(string buddyCode)
        {
            string prefKey = AchivementPrefix + AchievementType.GrandMaster_FriendsLostTo.GetHashCode().ToString();
            string serializedObj = string.Empty;

            if (_FriendsLostTo.Count == 0 || !_FriendsLostTo.Contains(buddyCode))
            {
                try
                {
                    _FriendsLostTo.Add(buddyCode);
                    serializedObj = _FriendsLostTo.ToJson();
                    PlayerPrefs.SetString(prefKey, serializedObj);
                }
                catch (Exception e)
                {
                    Debug.LogError(e.Message);
                }
            }
        }

        /// <summary>
        /// Counts the arenas currently available to play, records the new arena, and grants
        /// Explorer when the explored count equals that number. For example, with 3 available
        /// arenas and 2 already explored, a third new arena fires the achievement. An arena already
        /// recorded changes nothing.
        /// </summary>
        public void SetExplorerAchievement(string arena)
        {
            string prefKey = AchivementPrefix + AchievementType.Explorer.GetHashCode().ToString();
            string serializedObj = string.Empty;
            int unlockedArenas = 0;

            if (!_StagesExplored.Contains(arena))
            {
                for (int i = 0; i < mMatchSettings._Arena.Length; i++)
                {
                    if (mMatchSettings._Arena[i]._IsAvailableToPlay)
                    {
                        unlockedArenas++;
                    }
                }

                _StagesExplored.Add(arena);
                serializedObj = _StagesExplored.ToJson();
                PlayerPrefs.SetString(prefKey, serializedObj);
                if(_StagesExplored.Count == unlockedArenas)
                {
                    CGAchievementManager.SetAchievement(AchievementType.Explorer);
                }

            }
        }

        /// <summary>
        /// With add true, the first opponent beaten while the dictionary is empty triggers
        /// Domination at once. Other new opponents start at 1 win with no achievement. A repeat win
        /// increments the count, and Domination fires unless another opponent has strictly more
        /// wins. With add false, the opponent is removed.
        /// </summary>
        public void SetDominationAchievement(string buddyCode, bool add)
        {
            string prefKey = AchivementPrefix + AchievementType.Domination.GetHashCode().ToString();
            int currentCount = 0;

            if (add)
            {
                if (!_WinsAgainst.ContainsKey(buddyCode))
                {
                    if (_WinsAgainst.Count == 0)
                    {
                        CGAchievementManager.SetAchievement(AchievementType.Domination);
                    }

                    _WinsAgainst.Add(buddyCode, 1);

                    try
                    {
                        PlayerPrefs.SetString(prefKey, _WinsAgainst.ToJson());
                    }
                    catch (Exception e)
                    {
                        CGDebug.LogException(e, CGDebug.Priority.High);
                    }

                }
                else
                {
                    _WinsAgainst.TryGetValue(buddyCode, out currentCount);
                    _WinsAgainst[buddyCode] = ++currentCount;
                    try
                    {
                        PlayerPrefs.SetString(prefKey, _WinsAgainst.ToJson());
                    }
                    catch (Exception e)
                    {
                        CGDebug.LogException(e, CGDebug.Priority.High);
                    }

                    // Ties are enough. For {A:3, B:2}, a win against B makes B 3; A's 3 is not
                    // greater, so Domination is set. A win against a third opponent at 1 win would
                    // stop here.
                    foreach (KeyValuePair<string, int> item in _WinsAgainst)
                    {
                        //If someone has more wins than buddycode buddy, the player wont get the achievement
                        if (item.Value > currentCount && (item.Key != buddyCode))
                            return;
                    }
                    CGAchievementManager.SetAchievement(AchievementType.Domination);
                }
            }
            else
            {
                // The removal is persisted with WSKeyValuePair.Set, not PlayerPrefs like the
                // additions above.
                _WinsAgainst.Remove(buddyCode);

                try
                {
                    WSKeyValuePair.Set(null, prefKey, _WinsAgainst.ToJson(), null);
                }
                catch (Exception e)
                {
                    CGDebug.LogException(e, CGDebug.Priority.High);
                }
            }
        }

        /// <summary>
        /// Maps a league position to an AchievementType by offset from League3_NormalMode1st: index
        /// 0 is that type, and index 2 is two values later. If the result matches no config id,
        /// SetAchievement still stores progress but raises no event.
        /// </summary>
        public void SetLeagueAchievements(int index)
        {
            int l = (int)AchievementType.League3_NormalMode1st;
            int x = l + index;
            AchievementType leagueType = (AchievementType)Enum.ToObject(typeof(AchievementType), x);
            SetAchievement(leagueType);
        }

        void InitAcquiredBoosters()
        {
            string prefKey = AchivementPrefix + AchievementType.GrandMaster_Booster.GetHashCode().ToString();
            string storedObj = PlayerPrefs.GetString(prefKey, "false");
            OnBoosterGet(WebServiceEvent.COMPLETE, storedObj, null);
        }

        void InitFriendsLostTo()
        {
            string prefKey = AchivementPrefix + AchievementType.GrandMaster_FriendsLostTo.GetHashCode().ToString();
            string storedObj = PlayerPrefs.GetString(prefKey, "false");
            OnFriendsLostToGet(WebServiceEvent.COMPLETE, storedObj, null);
        }

        /// <summary>
        /// Expects inUserData to hold the achievement id, which is unboxed for the first log line
        /// before the event is checked. OnAchievementCompleted is raised only when the reply parses
        /// and carries a non-null rewards array.
        /// </summary>
        static void OnAchievementSet(WebServiceEvent inEvent, string inData, object inUserData)
        {
            CGDebug.Log("Setting achievement: " + (int)inUserData, CGDebug.Mask.Achievements, CGDebug.Priority.Low);

            if (inEvent == WebServiceEvent.COMPLETE)
            {
                try
                {
                    CGDebug.Log("On Achievement set " + inData, CGDebug.Mask.Achievements, CGDebug.Priority.Low);
                    CGAchievementData data = null;
                    if (inData != null)
                    {
                        data = inData.FromJson<CGAchievementData>();
                    }
                    if (data != null && data.rewards != null)
                    {
                        if (OnAchievementCompleted != null)
                            OnAchievementCompleted(data);

                    }
                }
                catch (Exception e)
                {
                    CGDebug.LogException(e, CGDebug.Priority.High);
                }
            }
            else if (inEvent == WebServiceEvent.ERROR)
            {
                AchievementType achievementType = (AchievementType)inUserData;
                CGDebug.LogError("Failed to set the achievement" + achievementType.ToString(), CGDebug.Mask.Achievements, CGDebug.Priority.High);
            }
            else
            {
                CGDebug.Log("Unhandled case for OnAchievementSet: " + (int)inUserData, CGDebug.Mask.Achievements, CGDebug.Priority.Low);
            }
        }

        /// <summary>
        /// Generates the dictionary pairs for finding out the maximum value for the reward 
        /// to avoid sync issues, we might call this as often as possible
        /// </summary>
        private void PrepareMaxThresholdDictionary()
        {
            if (pAchievements != null)
            {
                for (int i = 0; i < pAchievements.Length; i++)
                {
                    if (!mAchievementsMaxCount.ContainsKey(mPartialAchievementThresholdKey + pAchievements[i].id))
                    {
                        mAchievementsMaxCount.Add(mPartialAchievementThresholdKey + pAchievements[i].id,
                                                  pAchievements[i].count[(pAchievements[i].count.Length - 1)]);
                    }
                }
            }
        }

        /// <summary>
        /// With COMPLETE, data that is empty or the "false" default leaves the list unchanged. The
        /// list is cleared before parsing, so JSON that fails to parse leaves it empty.
        /// </summary>
        void OnBoosterGet(WebServiceEvent inEvent, string inData, object inUserData)
        {
            if (inEvent == WebServiceEvent.COMPLETE)
            {
                if (!string.IsNullOrEmpty(inData) && inData != "false")
                {
                    try
                    {
                        _UsedBoosters.Clear();
                        string[] powerups = inData.FromJson<string[]> ();
                        _UsedBoosters.AddRange(powerups);
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(e.Message);
                    }
                }
            }
            else if (inEvent == WebServiceEvent.ERROR || inData == "false")
            {
                CGDebug.LogError("Failed to get Booster Achievement data", CGDebug.Mask.None, CGDebug.Priority.High);
            }
        }

        void OnFriendsLostToGet(WebServiceEvent inEvent, string inData, object inUserData)
        {
            if (inEvent == WebServiceEvent.COMPLETE)
            {
                if (!string.IsNullOrEmpty(inData) && inData != "false")
                {
                    try
                    {
                        _FriendsLostTo.Clear();
                        string[] users = inData.FromJson<string[]>();
                        _FriendsLostTo.AddRange(users);
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(e.Message);
                    }
                }
            }
            else if (inEvent == WebServiceEvent.ERROR || inData == "false")
            {
                CGDebug.LogError("Failed to get Booster Achievement data", CGDebug.Mask.None, CGDebug.Priority.High);
            }
        }

        void OnStagesExplored(WebServiceEvent inEvent, string inData, object inUserData)
        {
            if (inEvent == WebServiceEvent.COMPLETE)
            {
                if (!string.IsNullOrEmpty(inData) && inData != "false")
                {
                    try
                    {
                        _StagesExplored.Clear();
                        string[] arenas = inData.FromJson<string[]>();
                        _StagesExplored.AddRange(arenas);
                    }
                    catch (Exception e)
                    {
                        CGDebug.LogException(e, CGDebug.Priority.High);
                    }
                }
            }
            else if (inEvent == WebServiceEvent.ERROR || inData == "false")
            {
                CGDebug.LogError("Failed to get Booster Achievement data", CGDebug.Mask.None, CGDebug.Priority.High);
            }
        }

        /// <summary>
        /// Replaces the dictionary with the parsed one rather than filling the cleared one. If
        /// parsing throws, the cleared dictionary stays.
        /// </summary>
        void OnPlayersWonAgainst(WebServiceEvent inEvent, string inData, object inUserData)
        {
            if (inEvent == WebServiceEvent.COMPLETE)
            {
                if (!string.IsNullOrEmpty(inData) && inData != "false")
                {
                    try
                    {
                        _WinsAgainst.Clear();
                        _WinsAgainst = inData.FromJson<Dictionary<string, int>>();
                    }
                    catch (Exception e)
                    {
                        CGDebug.LogException(e, CGDebug.Priority.High);
                    }
                }
            }
            else if (inEvent == WebServiceEvent.ERROR || inData == "false")
            {
                CGDebug.LogError("Failed to get Booster Achievement data", CGDebug.Mask.None, CGDebug.Priority.High);
            }
        }

        /// <summary>
        /// int.TryParse writes 0 on failure, so the "false" default resets the streak to 0.
        /// </summary>
        void OnOneVsOneWinStreak(WebServiceEvent inEvent, string inData, object inUserData)
        {
            if (inEvent == WebServiceEvent.COMPLETE)
            {
                int.TryParse(inData, out _OneVsOneWinStreak);
            }
            else if (inEvent == WebServiceEvent.ERROR)
            {
                CGDebug.LogError("Failed to get Booster Achievement data", CGDebug.Mask.None, CGDebug.Priority.High);
            }
        }

        void OnPerfectShieldStreak(WebServiceEvent inEvent, string inData, object inUserData)
        {
            if (inEvent == WebServiceEvent.COMPLETE)
            {
                int.TryParse(inData, out _PerfectShieldsStreak);
            } 
            else if (inEvent == WebServiceEvent.ERROR)
            {
                CGDebug.LogError("Failed to get Booster Achievement data", CGDebug.Mask.None, CGDebug.Priority.High);
            }
        }

        /// <summary>
        /// The "as" cast leaves mMatchSettings null if the loaded object is not a
        /// CGMatchArenaSettings. On ERROR the field is left as it was.
        /// </summary>
        void OnSettingLoadEvent(ResourceEvent inEvent, string inPath, object inObject, object inUserdata)
        {
            if (inEvent == ResourceEvent.COMPLETE)
            {
                mMatchSettings = (inObject as CGMatchArenaSettings);

                ResourceManager.Unload(inPath, false);
            }
            else if (inEvent == ResourceEvent.ERROR)
            {
                CGDebug.LogError("Failed to load the setting" + inPath, CGDebug.Mask.None, CGDebug.Priority.High);
            }
        }


#endregion
    }
}
