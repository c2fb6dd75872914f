/*
 * Shows the fail panel offered when a round runs out of kicks or time, and grants more of
 * whichever the quest type uses. The player can pay hard currency, watch a rewarded video or give
 * up; each grant ends in OnRewardingKicks, which hides the panel, raises OnStartKicks and updates
 * the round data. OnShown fills the labels and decides whether the video button is enabled from
 * daily and per-level video records in UserData, and OnCollectRewards writes those same records
 * back after a video. While the out-of-kicks tutorial is incomplete the cost reads as free, and
 * finishing that tutorial grants the purchase amount.
 */
using UnityEngine;
using System;
using System.Globalization;
using System.Collections;
using SelneRa;

using System.Collections.Generic;


public class OutOfKicksPanel : PostMatchFailPanel
{
    /// <summary>
    /// Localization keys rather than display text; the ones used here go through Localization.Get
    /// before being shown.
    /// </summary>
    public string _DetailedText = "so_close_to_finish";
    public string _KickText = "kick";
    public string _TimeText = "time";
    public string _SecondsText = "seconds";
    public string _GiveUpText = "giveUp";
    public string _OutOfKicksTxt = "out_of_kicks";
    public string _OutOfTimeTxt = "out_of_time";

    public CGWidget _BuyCostWidget;
    public CGWidget _BuyBtn;
    public CGWidget _GiveUpBtn;
    public UIButton _WatchAd;
    public GameObject _WatchAdKickIcon;
    public GameObject _WatchAdTimerIcon;

    public CGWidget _DetailWidget;
    public CGWidget _LifeWidget;

    public UILabel _FreeKickAmount;
    public UILabel _AdKickAmount;

    public Hud _Hud;


    /// <summary>
    /// UserData keys. Those ending in an underscore get StageManager.currentMatch appended, giving
    /// one entry per level (PerLevelCount_3 for match 3); the rest are shared by all levels, with
    /// separate kick and time variants.
    /// </summary>
    const string mVideoPlayedLevel = "VideoPlayedLevel_";
    const string mLastVideoTimeReward = "LastVidTimeReward";
    const string mLastVideoKickReward = "LastVidKickReward";
    const string mVideoKickRewardCount = "VidKickCount";
    const string mVideoTimeRewardCount = "VidTimeCount";
    const string mVideoPerLevelCount = "PerLevelCount_";

    /// <summary>
    /// Videos rewarded today for the current quest type, and for this level today; OnShown resets
    /// and reloads both, and OnCollectRewards increments and stores them.
    /// </summary>
    int mVideosWatchedCount;
    int mVideoWatchedPerLevelCount;

    /// <summary>
    /// Static, so subscribers hear every instance: OnClose fires on give up or close, OnStartKicks
    /// after any grant of kicks or time.
    /// </summary>
    public static event System.Action OnClose = null;
    public static event System.Action OnStartKicks = null;

    /// <summary>
    /// The buy and watch-ad buttons show the loading cursor as a press begins; OnClick hides it
    /// again after handling the click.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        if (_BuyBtn != null)
        {
            UIEventListener.Get(_BuyBtn.gameObject).onClickBegin += delegate
            {
                UiLoadingCursor.Show(true);

            };
            UIEventListener.Get(_BuyBtn.gameObject).onClick += OnClick;
        }

        if (_GiveUpBtn != null)
        {
            UIEventListener.Get(_GiveUpBtn.gameObject).onClick += OnClick;
        }

        if (_WatchAd != null)
        {
            UIEventListener.Get(_WatchAd.gameObject).onClickBegin += delegate
            {
                UiLoadingCursor.Show(true);

            };
            UIEventListener.Get(_WatchAd.gameObject).onClick += OnClick;
        }
    }

    /// <summary>
    /// Dispatches on which button object was clicked, after the base class handles the click; the
    /// checks run in order, so the first match wins, and the cursor is hidden whichever branch ran.
    /// </summary>
    protected override void OnClick(GameObject go)
    {
        base.OnClick(go);

        if (_BuyBtn.gameObject == go)
        {
            //Logic for removing the currency and adding kicks
            if (PlayerIOManager.UserData.SubtractHardCurrency(QuestManager.Instance.GetOutOfKickCost()))
            {
                // The grant depends on the quest type: shots for a kick quest, seconds otherwise;
                // a time quest whose out-of-kick time is 10 grants 10.
                int inAddTimerKickValue = QuestManager.Instance.IsKickQuest() ? QuestManager.Instance.GetOutOfKickShots() : QuestManager.Instance.GetOutOfKickTime();
                if (_ScenarioLogic._LifeCountPanel._LifeLabel != null)
                {
                    _ScenarioLogic._LifeCountPanel._LifeLabel.text = "+ " + inAddTimerKickValue.ToString() + " Sec";
                }
                
                RoundData data = QuestManager.Instance.GetRoundData();
                if (data != null)
                {
                    // RoundData can be null, in which case the purchase count is not kept.
                    data._ExtraKicksUsedCount++;
                }

                // The key names the quest type and carries the out-of-kick cost; the level is sent
                // as currentMatch plus one, so match 0 is reported as 1.
                Dictionary<string, object> param = new Dictionary<string, object>();
                if (QuestManager.Instance.IsKickQuest())
                    param.Add("extraKicks", QuestManager.Instance.GetOutOfKickCost());
                else
                {
                    param.Add("extraTime", QuestManager.Instance.GetOutOfKickCost());

                }

                param.Add("levelId", StageManager.currentMatch + 1);

                //Added to support currency type
                param.Add("currency_type", CurrencyType.HardCurrency.ToString());
                CGAnalyticsManager.SendCustomEvent(CGAnalyticEventsData.pInstance._SoftPurchaseEvent, param);

                CGAnalyticEventsData.pInstance.RecordCurrencySpentEvent(CurrencyType.HardCurrency, QuestManager.Instance.GetOutOfKickCost(), "OutOfKicksPanel");
                // Granting happens only after the currency was taken and the events were sent.
                OnRewardingKicks(inAddTimerKickValue);
            }
            else
            {
                // Failed subtraction: nothing is granted and the hard-currency store opens.
                UiShop.LoadStoreWithType(CurrencyType.HardCurrency);
            }
        }
        else if (_GiveUpBtn != null && _GiveUpBtn.gameObject == go || mCloseBtn != null && mCloseBtn.gameObject == go)
        {
            // Give up and close share this path; the fail reason is set by round type, SHOOT
            // rounds as no_moves and every other type as no_time.
            RoundData data = QuestManager.Instance.GetRoundData();
            
            if (data != null)
            {
                if (data._Type == Quest_Type.SHOOT)
                {
                    data._FailReason = "no_moves";
                }
                else
                {
                    data._FailReason = "no_time";
                }
            }

            if (OnClose != null)
            {
                OnClose();
            }

            
            // Shows how many lives this match deducts; skipped when either the energy data or the
            // widget is missing.
            RoundBasedEnergy energy = StageManager.Instance.GetLivesForAllRounds((StageManager.currentMatch));
            
            if (energy != null && _LifeWidget != null)
                _LifeWidget.SetText(energy._LivesDeduction.ToString());
            Hide(true);
        }
        else if (go == _WatchAd.gameObject)
        {
            HandleOnAdClicked();
        }
        else if (go == mTryAgainBtn.gameObject)
        {
            // Try again only records the level-fail event here.
            RecordLevelFailEvent();
        }
        UiLoadingCursor.Show(false);
    }


    /// <summary>
    /// Requests a rewarded video matching the quest type, with VideoAdStateHandler as the callback.
    /// Without internet the no-internet popup is raised from a coroutine after a 0.5 second delay
    /// instead.
    /// </summary>
    protected void HandleOnAdClicked()
    {
        if (ConnectivityMonitor.pIsInternetAvailable)
        {
            VideoRewardTypes inRewardType = QuestManager.Instance.IsKickQuest() ? VideoRewardTypes.ExtraKick : VideoRewardTypes.ExtraTime;
            RenbevikAdManager.ShowRewardAds(inRewardType, VideoAdStateHandler, "OutOfKicksPanel");
        }
        else
        {
            UiLoadingCursor.Show(true);
            StartCoroutine(PopupNoInternet(0.5f));
        }
        UiLoadingCursor.Show(false);
    }

    IEnumerator PopupNoInternet(float inDelay)
    {
        yield return new WaitForSeconds(inDelay);

        GuiManager.ShowNoInternetPopUp(null);
        UiLoadingCursor.Show(false);
    }

    /// <summary>
    /// Only two states are acted on: a finished, closed video opens the reward popup, whose collect
    /// callback OnCollectRewards grants the reward; a load failure is only logged and nothing is
    /// granted.
    /// </summary>
    private void VideoAdStateHandler(object inSender, AdState inState)
    {
        if (inState == AdState.AdCloseFinish)
        {
            VideoRewardTypes inRewardType = QuestManager.Instance.IsKickQuest() ? VideoRewardTypes.ExtraKick : VideoRewardTypes.ExtraTime;
            // The video reward size comes from the ad manager, looked up separately from the
            // purchase amounts.
            int inAddTimerKickValue = CGAdManager.GetRewardValueForType(inRewardType);
            Singleton<GuiManager>.Instance._VideoRewardPopupPanel.ShowRewardPopup(inRewardType, inAddTimerKickValue, Localization.Get(CGAdManager.pVideoRewardsText), OnCollectRewards);

            if (_ScenarioLogic._LifeCountPanel._LifeLabel != null)
            {
                _ScenarioLogic._LifeCountPanel._LifeLabel.text = "+ " + inAddTimerKickValue.ToString() + " Sec";
            }
        }
        else if (inState == AdState.AdFailedToLoad)
        {
            CGDebug.Log("Failed to load the video ad");
        }
    }

    /// <summary>
    /// Records the video before granting. The first video recorded today for this quest type stamps
    /// the daily time, and the first for this level stamps the per-level time; both counts are then
    /// incremented and stored, so after two videos on match 3 PerLevelCount_3 holds 2. Save
    /// persists everything before OnRewardingKicks runs.
    /// </summary>
    void OnCollectRewards()
    {
        if (mVideosWatchedCount == 0)
        {
            if (QuestManager.Instance.IsKickQuest())
            {
                UserData.AddData(mLastVideoKickReward, ServerTime.pCurrentTime.ToString(CultureInfo.InvariantCulture));
            }
            else
            {
                UserData.AddData(mLastVideoTimeReward, ServerTime.pCurrentTime.ToString(CultureInfo.InvariantCulture));
            }
        }

        if (mVideoWatchedPerLevelCount == 0)
        {
            UserData.AddData(mVideoPlayedLevel + StageManager.currentMatch, ServerTime.pCurrentTime.ToString(CultureInfo.InvariantCulture));
        }
        mVideoWatchedPerLevelCount++;
        UserData.AddData(mVideoPerLevelCount + StageManager.currentMatch, mVideoWatchedPerLevelCount);

        mVideosWatchedCount++;
        

        if (QuestManager.Instance.IsKickQuest())
        {
            UserData.AddData(mVideoKickRewardCount, mVideosWatchedCount);
        }
        else
        {
            UserData.AddData(mVideoTimeRewardCount, mVideosWatchedCount);
        }
        UserData.Save();
        VideoRewardTypes inRewardType = QuestManager.Instance.IsKickQuest() ? VideoRewardTypes.ExtraKick : VideoRewardTypes.ExtraTime;
        int inAddTimerKickAmount = CGAdManager.GetRewardValueForType(inRewardType);
        OnRewardingKicks(inAddTimerKickAmount);
        RecordAdEvent();

        RoundData data = QuestManager.Instance.GetRoundData();
        if (data != null)
        {
            data._NumberOfAdsViewed++;
        }

    }

    /// <summary>
    /// Sends the saga ad-watched event with an empty parameter set.
    /// </summary>
    void RecordAdEvent()
    {
        Dictionary<string, object> param = new Dictionary<string, object>();
        CGAnalyticsManager.SendCustomEvent(CGAnalyticEventsData.pInstance._AdsWatchedForSaga, param);
    }

    /// <summary>
    /// Shared grant path for purchase, video and tutorial. It restores single-player positioning,
    /// adds inValue as kicks or seconds by quest type, clears QuestTimer.pStartTimer, hides the
    /// panel, then raises OnStartKicks, so listeners run with the panel hidden. The same value is
    /// added to the round's kick total for SHOOT rounds or its time total otherwise, and
    /// UndoMulligan is called last.
    /// </summary>
    void OnRewardingKicks(int inValue)
    {
        Singleton<PlayerModelAligner>.Instance.SetPositionMode(PositionMode.SinglePlayer);
        SetKicks(QuestManager.Instance.IsKickQuest(), inValue);
        QuestTimer.pStartTimer = false;
        Hide(true);
        if (OnStartKicks != null)
        {
            OnStartKicks();
        }

        RoundData data = QuestManager.Instance.GetRoundData();
        if (data != null)
        {
            if (data._Type == Quest_Type.SHOOT)
            {
                data._KicksAdded += inValue;
            }
            else
            {
                data._TimeAdded += inValue;
            }
        }
        StageManager.matchStateData.UndoMulligan();
    }

    protected override void OnShown()
    {
        base.OnShown();
        bool isKickQuest = QuestManager.Instance.IsKickQuest();

        string inText = string.Empty;
        if (_ScenarioLogic != null)
        {
            // Swipe input is turned off while the panel is shown.
            _ScenarioLogic.AcceptingSwipes = false;
        }
        if (_DetailWidget != null)
        {
            inText = Localization.Get(_DetailedText);
            _DetailWidget.SetText(inText);
        }

        if (_AdKickAmount != null)
        {
            VideoRewardTypes inRewardType = QuestManager.Instance.IsKickQuest() ? VideoRewardTypes.ExtraKick : VideoRewardTypes.ExtraTime;
            int inAddTimerKickValue = CGAdManager.GetRewardValueForType(inRewardType);
            if (inRewardType == VideoRewardTypes.ExtraKick)
            {
                // The video amount takes the kick label for kick quests and the seconds label
                // otherwise.
                _AdKickAmount.text = "+" + inAddTimerKickValue + " " + Localization.Get(_KickText);
            }
            else
            {
                _AdKickAmount.text = "+" + inAddTimerKickValue + " " + Localization.Get(_SecondsText);
            }
        }

        if (mLevelFailedWidget != null)
        {
            if (isKickQuest)
                inText = Localization.Get(_OutOfKicksTxt);
            else
                inText = Localization.Get(_OutOfTimeTxt);
            mLevelFailedWidget._Label.text = inText;
        }

        if (_BuyBtn != null)
        {
            inText = string.Empty;
            if (isKickQuest)
            {
                inText = "+" + QuestManager.Instance.GetOutOfKickShots().ToString() + " " + Localization.Get(_KickText);
            }
            else
            {
                inText = "+" + QuestManager.Instance.GetOutOfKickTime() + " " + Localization.Get(_SecondsText);
            }
            _BuyBtn.SetText(inText);
        }

        if (_BuyCostWidget != null)
        {
            // Once the tutorial is complete the real cost shows with its currency sprite; before
            // that it reads free, the sprite is hidden and the tutorial starts on the buy button's
            // collider.
            if (Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialOutOfKicks"))
            {
                _BuyCostWidget.SetText(QuestManager.Instance.GetOutOfKickCost().ToString());
                _BuyCostWidget.SetSpriteVisibility(true);
            }
            else
            {
                string freeString = Localization.Get("free");
                _BuyCostWidget.SetText(freeString);
                _BuyCostWidget.SetSpriteVisibility(false);

                // This handler is held at most once while the tutorial is incomplete, and
                // removed only when that tutorial finishes.
                Singleton<TutorialManager>.Instance.OnTutorialFinsihed -= HandleOnTutorialFinsihed;
                Singleton<TutorialManager>.Instance.OnTutorialFinsihed += HandleOnTutorialFinsihed;
                BoxCollider buyButtonCollider = _BuyBtn.GetComponent<BoxCollider>();
                Singleton<TutorialManager>.Instance.StartTutorial("TutorialOutOfKicks", true, buyButtonCollider);
            }
        }

        //Video Ad handling,
        bool isEnable = false;

        string videoTimeOnKicks = string.Empty;
        if(QuestManager.Instance.IsKickQuest())
        {            
            videoTimeOnKicks = (string)UserData.GetData(mLastVideoKickReward, string.Empty);
        }
        else
        {            
            videoTimeOnKicks = (string)UserData.GetData(mLastVideoTimeReward, string.Empty);
        }

        // Reset on every showing so counts from an earlier level or day are not reused; each is
        // reloaded below only when its stored date is today.
        mVideosWatchedCount = 0;
        mVideoWatchedPerLevelCount = 0;
        VideoRewardTypes videoRewardType = isKickQuest ? VideoRewardTypes.ExtraKick : VideoRewardTypes.ExtraTime;

        string levelPlayedOnKicks = (string)UserData.GetData(mVideoPlayedLevel + StageManager.currentMatch, string.Empty);
        // With no stored daily time the button is enabled. Otherwise a per-level time dated today
        // whose count has reached VideosPerLevel disables it at once. Then a daily time from today
        // enables it only below the per-day maximum for this reward type, and one from an earlier
        // day enables it; a date later than today gives a negative difference and leaves it
        // disabled.
        if (string.IsNullOrEmpty(videoTimeOnKicks))
        {
            isEnable = true;
        }
        else
        {
            if (!string.IsNullOrEmpty(levelPlayedOnKicks))
            {
                // Both stored times are written from ServerTime.pCurrentTime.ToString() in the
                // invariant culture; one that does not parse stays
                // DateTime.MinValue and counts as an earlier day. Only calendar dates are
                // compared, so a video at 23:59 counts as yesterday one minute later.
                DateTime perLevelDateTime;
                DateTime.TryParse(levelPlayedOnKicks, CultureInfo.InvariantCulture, DateTimeStyles.None, out perLevelDateTime);

                TimeSpan diff = ServerTime.pCurrentTime.Date.Subtract(perLevelDateTime.Date);
                if (diff.Days == 0)
                {
                    mVideoWatchedPerLevelCount = UserData.GetInt(mVideoPerLevelCount + StageManager.currentMatch, 0);

                    if (mVideoWatchedPerLevelCount >= GameDataConfig.GetInt("VideosPerLevel", 0))
                    {
                        // Returning here also skips the pause-button step at the end.
                        WatchAdStatus(false);
                        return;
                    }
                }
            }

            DateTime videoReceivedDateTime;
            DateTime.TryParse(videoTimeOnKicks, CultureInfo.InvariantCulture, DateTimeStyles.None, out videoReceivedDateTime);
            TimeSpan difference = ServerTime.pCurrentTime.Date.Subtract(videoReceivedDateTime.Date);

            if (difference.Days == 0)
            {
                if (QuestManager.Instance.IsKickQuest())
                {
                    mVideosWatchedCount = UserData.GetInt(mVideoKickRewardCount, 0);
                }
                else
                {
                    mVideosWatchedCount = UserData.GetInt(mVideoTimeRewardCount, 0);
                }
                if (mVideosWatchedCount < CGAdManager.GetMaxRewardsAdsPerDay(videoRewardType))
                {
                    isEnable = true;
                }
            }
            else if (difference.Days > 0)
            {
                isEnable = true;
            }
        }
        
        WatchAdStatus(isEnable);
        // The pause button is hidden only when the Hud is shown.
        if (_Hud.isShown)
        {
            _Hud._PauseBtn.SetActive(false);
        }
    }

    /// <summary>
    /// The kick and timer icons follow the quest type even when the button is disabled.
    /// </summary>
    void WatchAdStatus(bool isWatchAdEnable)
    {
        _WatchAdKickIcon.SetActive(QuestManager.Instance.IsKickQuest());
        _WatchAdTimerIcon.SetActive(!QuestManager.Instance.IsKickQuest());

        _WatchAd.isEnabled = isWatchAdEnable;
    }

    /// <summary>
    /// Reacts only to the out-of-kicks tutorial: it unsubscribes itself and grants the purchase
    /// amount through OnRewardingKicks without charging any currency.
    /// </summary>
    void HandleOnTutorialFinsihed(Tutorial obj)
    {
        if (obj.name == "TutorialOutOfKicks")
        {
            Singleton<TutorialManager>.Instance.OnTutorialFinsihed -= HandleOnTutorialFinsihed;

            int inAddTimerKickValue = QuestManager.Instance.IsKickQuest() ? QuestManager.Instance.GetOutOfKickShots() : QuestManager.Instance.GetOutOfKickTime();
            if (_ScenarioLogic._LifeCountPanel._LifeLabel != null)
            {
                _ScenarioLogic._LifeCountPanel._LifeLabel.text = "+ " + inAddTimerKickValue.ToString() + " Sec";
            }
            OnRewardingKicks(inAddTimerKickValue);

        }
    }

    /// <summary>
    /// Empty override, so the base class's end-of-show-animation behaviour does not run for this
    /// panel.
    /// </summary>
    protected override void OnAnimInComplete()
    {
    }
}
