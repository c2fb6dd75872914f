/*
 * Holds the daily-rewards configuration read from XML and tracks a cyclic reward-day streak for
 * the user. DailyRewardsManager loads the XML on Awake or when an update is announced, retries on
 * failure, and reports ready once data exists or the retries run out. The reward day, the claimed
 * day and two timestamps are kept in UserData. CheckRewardStatus compares the timestamps with
 * server time to advance or reset the streak. UpdateTimer turns the next-reward timestamp into a
 * seconds countdown that Update ticks and OnTimerUpdated publishes, and focus changes refresh it
 * and schedule or cancel one local notification.
 */
using System;
using UnityEngine;
using SelneRa;
using Random = UnityEngine.Random;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DailyRewards
{
    #region XML data
    //Xml data ------------------------------------
    public class DRRange
    {
        /// <summary>
        /// Integer bounds read from the XML; nothing here checks that Min is at most Max.
        /// </summary>
        public int Min;
        public int Max;
    }

    public class SpecialOffer
    {
        [XmlElement("GoldRange")]
        public DRRange GoldRange;
        public float Multiplier;
        [XmlElement("CashRange")]
        public DRRange CashRange;
        public int CashRangeMultiplier;
    }

    public class SpecialBagOffer
    {
        [XmlElement("SpecialBagDiscount")]
        public FloatRange SpecialBagDiscount;
        [XmlElement("BagType")]
        public string BagType;
    }

    public class Rewards
    {
        public CurrencyType RewardType;
        public string RewardSubType;
        public int RewardValue;
        [XmlElement("IconSpec")]
        public DRRange IconSpec;
    }

    public class DailyReward
    {
        [XmlElement("Rewards")]
        public List<Rewards> Rewards = new List<Rewards>();
    }

    /// <summary>
    /// XmlSerializer binds these fields by the literal element names given, so renaming an element,
    /// SpecialBaglOffer included, in either the XML or the attribute stops that value loading;
    /// lists marked XmlElement are read as repeated sibling elements with no wrapper element.
    /// </summary>
    [XmlRoot("DailyRewardsData")]
    public class DailyRewardsData
    {
        /// <summary>
        /// UpdateRewardDay adds _DailyRewardTimer to server time as minutes.
        /// </summary>
        [XmlElement("DailyRewardTime")]
        public int _DailyRewardTimer;
        [XmlElement("SpecialOfferTime")]
        public int _SpecialOfferTimer;
        [XmlElement("FreeCashTime")]
        public int _FreeCashTimer;
        [XmlElement("FreeCashValue")]
        public int _FreeCashValue;
        [XmlElement("MinSessionForAutoLaunch")]
        public int _MinimumSessions;
        [XmlElement("DailyRewardsStatus")]
        public bool _Status;
        [XmlElement("OfferwallEnabled")]
        public bool _OfferWallEnabled;
        /// <summary>
        /// The number of DailyReward entries is the length of the reward cycle in UpdateRewardDay.
        /// </summary>
        [XmlElement("DailyReward")]
        public List<DailyReward> DailyRewards = new List<DailyReward>();
        [XmlElement("SpecialOffer")]
        public List<SpecialOffer> SpecialOffers = new List<SpecialOffer>();
        [XmlElement("SpecialBaglOffer")]
        public List<SpecialBagOffer> SpecialBagOffers = new List<SpecialBagOffer>();

    }
    #endregion

    public class DailyRewardsManager : WaitList
    {
        /// <summary>
        /// UserData keys for the current reward day, the next-reward and expiry timestamps stored
        /// as DateTime strings, and the last claimed day.
        /// </summary>
        public const string _DRRewardDay = "DRRewardDay";
        public const string _DRNextRewardTimer = "DRNextRewardTimer";
        public const string _DRNextRewardExpiryTimer = "DRNextRewardExpiryTimer";
        public const string _DRClaimedDay = "DRClaimedDay";
        /// <summary>
        /// One fixed notification ID, so scheduling and cancelling address the same single
        /// reminder.
        /// </summary>
        private const int NextRewardLocalNotifID = 201788;
        private static DailyRewardsManager mInstance = null;

        private DailyRewardsData mDailyRewardsData;
        /// <summary>
        /// Static, so only one panel load can be in flight; it is cleared on both the complete and
        /// the error path of OnDailyRewardsUILoaded.
        /// </summary>
        private static bool mLoadingUI = false;
        [System.NonSerialized]
        public bool pRewardFirstTime = false;

        /// <summary>
        /// Seconds until the next reward; Update counts it down, and UpdateTimer and
        /// CheckRewardStatus reset it from stored timestamps.
        /// </summary>
        private long mTimeRemaining = 0;
        private float mElapsedTime = 0;

        private bool mShowingDailyRewards = true;

        /// <summary>
        /// Retries left after a failed load or parse; 2 allows three attempts in all before the
        /// manager reports ready without data.
        /// </summary>
        private int mReloadXmlDataCount = 2;

        public event System.Action<long> OnTimerUpdated;

        public static DailyRewardsManager pInstance
        {
            get { return mInstance; }
        }
        public DailyRewardsData pDailyRewardsData
        {
            get { return mDailyRewardsData; }
        }

        public bool pShowingDailyRewards
        {
            get { return mShowingDailyRewards; }
            set { mShowingDailyRewards = value; }
        }

        public static bool pLoadingUI
        {
            get { return mLoadingUI; }
        }

        public long pTimeRemaining
        {
            get
            {
                return mTimeRemaining;
            }
        }

        /// <summary>
        /// Sets the singleton before any load starts; the update listener reloads the data when a
        /// new version of the file is announced.
        /// </summary>
        void Awake()
        {
            mInstance = this;
            LoadXML("daily_rewards_data.xml");
            UpdateManager.AddUpdateListener("daily_rewards_data.xml", OnUpdateAvailable);
            LevelInit.OnLevelReady += HandleOnLevelReady;
        }

        public override bool IsReady()
        {
            // Also true after the retries run out, so waiting code is not blocked forever even
            // though mDailyRewardsData may still be null.
            return mDailyRewardsData != null || _IsReady;
        }

        void OnUpdateAvailable(string fileName)
        {
            // A fresh update restores the full retry budget.
            mReloadXmlDataCount = 2;
            LoadXML(fileName);
        }

        void LoadXML(string fileName)
        {
            ResourceManager.Load(fileName, OnRewardsDataLoaded, ResourceManager.ResourceType.Text,
                null, true, false);
        }

        void OnRewardsDataLoaded(ResourceEvent inEvent, string inURL, object inObject, object inUserdata)
        {
            if (inEvent == ResourceEvent.COMPLETE)
            {
                try
                {
                    mDailyRewardsData = Utilities.DeserializeFromXml<DailyRewardsData>(
                        (string)inObject, inURL, true);
                }
                catch (System.Exception e)
                {
                    CGDebug.LogError("Failed to deserialize DailyRewards Data xml : " + e.Message, CGDebug.Mask.None, CGDebug.Priority.High);
                    // The PlayerPrefs entry keyed by the URL is removed before retrying; retries
                    // always request daily_rewards_data.xml, whatever file name started the load.
                    PlayerPrefs.DeleteKey(inURL);
                    if (mReloadXmlDataCount > 0)
                    {
                        mReloadXmlDataCount--;
                        ResourceManager.Load("daily_rewards_data.xml", OnRewardsDataLoaded,
                            ResourceManager.ResourceType.Text, null, true, false);
                    }
                    else
                    {
                        _IsReady = true;
                    }
                }
            }
            else if (inEvent == ResourceEvent.ERROR)
            {
                // Load errors draw on the same retry budget as parse failures.
                Debug.LogError("!!!! ERROR loading DailyRewards xml");
                if (mReloadXmlDataCount > 0)
                {
                    mReloadXmlDataCount--;
                    ResourceManager.Load("daily_rewards_data.xml", OnRewardsDataLoaded,
                        ResourceManager.ResourceType.Text, null, true, false);
                }
                else
                {
                    _IsReady = true;
                }
            }

        }

        public void HandleOnClickDailyRewards()
        {
            // Repeated clicks while a load is pending are ignored.
            if (!mLoadingUI)
            {
                mLoadingUI = true;
                ResourceManager.Load("dailyrewards.unity3d/Panel-DailyRewards", OnDailyRewardsUILoaded, ResourceManager.ResourceType.Object, null, true, false);
            }
        }

        void OnDailyRewardsUILoaded(ResourceEvent inEvent, string inUrl, object inObj, object inData)
        {
            if (inEvent == ResourceEvent.COMPLETE)
            {
                // While a tutorial runs, the loaded asset is unloaded and no panel appears;
                // mLoadingUI is still cleared so a later click can try again.
                if (!Singleton<TutorialManager>.Instance.IsTutorialActive)
                {
                    GameObject dailyRewardsPanel = (GameObject)inObj;
                    if (mShowingDailyRewards)
                    {
                        // Status is brought up to date before the panel reads the data, so it sees
                        // the current day and timers.
                        CheckRewardStatus();
                    }
                    UiDailyRewards drPanel = Utilities.Instantiate<UiDailyRewards>(dailyRewardsPanel, "DailyRewardsPanel",
                        Singleton<GuiManager>.Instance._Root.transform);
                    drPanel.SetData(mDailyRewardsData, mShowingDailyRewards);
                }
                else
                {
                    ResourceManager.Unload(inUrl, false, true);
                }
                mLoadingUI = false;
            }
            else if (inEvent == ResourceEvent.ERROR)
            {
                mLoadingUI = false;
                Debug.LogError("Loading DailyRewards Failed");
            }
        }

        /// <summary>
        /// Advances the streak by one day, wrapping past the last configured day; e.g. with 7
        /// entries a stored day 7 becomes 8, which is more than 7, so it wraps to 1 and the claimed
        /// day resets to 0. A first call from day 0 gives day 1 with claimed day 0.
        /// </summary>
        public void UpdateRewardDay()
        {
            int currentDay = UserData.GetInt(_DRRewardDay, 0);
            currentDay++;

            if (currentDay > mDailyRewardsData.DailyRewards.Count)
            {
                currentDay = 1;
                UserData.AddData(_DRClaimedDay, 0);
            }

            if (!UserData.HasKey(_DRClaimedDay))
            {
                UserData.AddData(_DRClaimedDay, currentDay - 1);
            }
            UserData.AddData(_DRRewardDay, currentDay);

            // Stores the next-reward time as now plus _DailyRewardTimer minutes and the expiry as
            // twice that; e.g. 1440 gives 1440 and 2880 minutes ahead. Skipped while
            // pRewardFirstTime is true, so that day writes no timers.
            if (!pRewardFirstTime)
            {
                UserData.AddData(_DRNextRewardTimer,
                    ServerTime.pCurrentTime.AddMinutes(mDailyRewardsData._DailyRewardTimer).ToString());
                UserData.AddData(_DRNextRewardExpiryTimer,
                    ServerTime.pCurrentTime.AddMinutes(2 * mDailyRewardsData._DailyRewardTimer).ToString());
            }

            UserData.Save();
        }

        /// <summary>
        /// Without a day key the streak starts at day 1. Otherwise a passed expiry resets the
        /// streak to 0 and advances it to day 1. A passed next-reward time advances only when the
        /// current day equals the claimed day; e.g. day 3 with claimed day 3 moves to 4, while
        /// claimed day 2 keeps day 3.
        /// </summary>
        public void CheckRewardStatus()
        {
            if (!UserData.HasKey(_DRRewardDay))
            {
                pRewardFirstTime = true;
                UpdateRewardDay();
            }
            else
            {
                string expireTimerStr = UserData.GetString(_DRNextRewardExpiryTimer, string.Empty);
                if (!string.IsNullOrEmpty(expireTimerStr))
                {
                    DateTime expiryTime = System.DateTime.Now;
                    if (!System.DateTime.TryParse(expireTimerStr, out expiryTime))
                    {
                        Debug.LogError("!!Failed parsing reward expire timer");
                    }
                    else
                    {
                        mTimeRemaining = (long)(expiryTime - ServerTime.pCurrentTime).TotalSeconds;
                        if (mTimeRemaining <= 0)
                        {
                            UserData.AddData(_DRRewardDay, 0);
                            UserData.AddData(_DRClaimedDay, 0);
                            // When pRewardFirstTime is false, UpdateRewardDay writes fresh timers
                            // here, so the next-reward check below reads a future time and does
                            // not advance a second time.
                            UpdateRewardDay();
                        }
                    }
                }

                string nextTimerStr = UserData.GetString(_DRNextRewardTimer, string.Empty);
                if (!string.IsNullOrEmpty(nextTimerStr))
                {
                    DateTime timer = ServerTime.pCurrentTime;
                    if (!System.DateTime.TryParse(nextTimerStr, out timer))
                    {
                        Debug.LogError("!!Failed parsing reward timer");
                    }
                    else
                    {
                        // This overwrites the expiry-based value set above, so mTimeRemaining ends
                        // up as the time to the next reward.
                        mTimeRemaining = (long)(timer - ServerTime.pCurrentTime).TotalSeconds;
                        int currentDay = UserData.GetInt(_DRRewardDay, 1);
                        int claimedday = UserData.GetInt(_DRClaimedDay, currentDay - 1);

                        if (mTimeRemaining <= 0 && currentDay == claimedday)
                        {
                            UpdateRewardDay();
                        }
                    }
                }
            }

            // Makes sure the claimed-day key exists, one behind the current day, before the
            // countdown is refreshed.
            int endDay = UserData.GetInt(_DRRewardDay, 1);
            if (!UserData.HasKey(_DRClaimedDay))
            {
                UserData.AddData(_DRClaimedDay, endDay - 1);
            }
            UpdateTimer();
        }

        void UpdateTimer()
        {
            string nextTimerStr = UserData.GetString(_DRNextRewardTimer, string.Empty);
            DateTime timer;
            if (!string.IsNullOrEmpty(nextTimerStr) && DateTime.TryParse(nextTimerStr, out timer))
            {
                // As in CheckRewardStatus, a value that does not parse, e.g. after the culture
                // changed, leaves the countdown as it is, like a missing one.
                mTimeRemaining = (long)(timer - ServerTime.pCurrentTime).TotalSeconds;
            }
        }

        /// <summary>
        /// Decrements once per second of accumulated frame time. Resetting mElapsedTime to 0 drops
        /// any excess over one second, so the count can fall behind real time until UpdateTimer
        /// recomputes it on focus. Time also accumulates while the countdown is 0 or below, so the
        /// first tick after a new value can come at once.
        /// </summary>
        void Update()
        {
            mElapsedTime += Time.deltaTime;
            if (mTimeRemaining > 0 && mElapsedTime >= 1.0f)
            {
                mTimeRemaining--;
                if (mTimeRemaining > -1 && OnTimerUpdated != null)
                {
                    OnTimerUpdated(mTimeRemaining);
                }
                mElapsedTime = 0;
            }
        }

        /// <summary>
        /// On regaining focus the countdown is rebuilt from the stored timestamp, covering time
        /// spent away, and the pending reminder is cancelled. On losing focus one is scheduled for
        /// local now plus the remaining seconds, or none when the countdown is 0 or below.
        /// </summary>
        void OnApplicationFocus(bool inFocus)
        {
            if (inFocus)
            {
                UpdateTimer();
                SelneRa.Notifications.LocalNotifications.CancelLocalNotification(NextRewardLocalNotifID);
            }
            else
            {
                ScheduleLocalNotification();
            }
        }

        void ScheduleLocalNotification()
        {
            if (mTimeRemaining > 0)
            {
                TimeSpan t = TimeSpan.FromSeconds(mTimeRemaining);
                DateTime timer = DateTime.Now.Add(t);
                SelneRa.Notifications.LocalNotifications.ScheduleLocalNotification(NextRewardLocalNotifID, timer, Localization.Get("notification_title"), Localization.Get("daily_reward_notification"), false);
            }
        }

        /// <summary>
        /// Entering the level named mainscene refreshes the countdown the same way regaining focus
        /// does.
        /// </summary>
        private void HandleOnLevelReady(string inLevelName)
        {
            if (inLevelName == "mainscene")
            {
                OnApplicationFocus(true);
            }
        }

        /// <summary>
        /// Picks the banner key: special_offer while SOPurchased is 0. After that, free_cash when
        /// there is no SOFreeCashOffer key or its stored time has passed, and daily_rewards
        /// otherwise, including when that time is empty or does not parse.
        /// </summary>
        public string GetRewardBannerText()
        {
            if (PlayerPrefs.GetInt("SOPurchased", 0) == 0)
            {
                string text = Localization.Get("special_offer");
                return text;
            }
            else if (PlayerPrefs.HasKey("SOFreeCashOffer"))
            {
                string expireTimerStr = PlayerPrefs.GetString("SOFreeCashOffer", string.Empty);
                if (!string.IsNullOrEmpty(expireTimerStr))
                {
                    DateTime expiryTime = System.DateTime.Now;
                    if (!System.DateTime.TryParse(expireTimerStr, out expiryTime))
                    {
                        Debug.LogError("!!Failed parsing reward expire timer");
                    }
                    else
                    {
                        long time = (long)(expiryTime - ServerTime.pCurrentTime).TotalSeconds;
                        if (time < 0)
                        {
                            return Localization.Get("free_cash");
                        }
                    }
                }
            }
            else
            {
                return Localization.Get("free_cash");
            }

            return Localization.Get("daily_rewards");
        }
    }
}
