/*
 * Runs the career-map HUD, a GuiSingleton. It handles back navigation, the gift count and its
 * animations, a shield label showing the balls earned out of the maximum, and free energy from
 * rewarded video ads. Show refreshes the gifts before reading whether any are waiting. It
 * subscribes to user-data updates only while the state machine is in "Career Map", and Hide
 * removes that listener. Gift and ad callbacks are subscribed for one use each and chain back into
 * the energy and gift counters.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using SelneRa;
using SelneRa.SoccerHeroes;

public class UICareerHud : GuiSingleton<UICareerHud>
{
    public CGWidget _WatchAdBtn;
    public GiftsCount _GiftsCount;
    public UILabel _ShieldCount;
    public Anim3D _GiftShineAnim;
    public Anim3D _ShowGiftsAnim;

    private float mRefreshTIme = 0;
    public float _RefreshTime = 1.0f;
    public event Action OnBackClicked;

    protected override void Awake()
    {
        base.Awake();
    }

    public void OnBackClickWithNoDelay()
    {
        // The top bar's input blocker is turned off before the career map handles the back action.
        GuiSingleton<UiTopBar>.Instance._InputBlocker.enabled = false;
        CareerMap.pInstance.OnBackClickWithNoDelay();
    }

    public void OnBack()
    {
        // Listeners are told first, then the state machine moves to "MainMenu", and only after
        // that does the HUD hide and the common background appear.
        TriggerOnBack();
        DalvarenFSM.pInstance.ChangeState("MainMenu");
        Hide();
        UiLoadingCursor.Show(false);
        GuiSingleton<UiCommonBackground>.Instance.Show();
    }

    public void TriggerOnBack()
    {
        if (OnBackClicked != null)
            OnBackClicked();
    }

    #region delegate Functions

    void OnUserDataUpdated(UserData obj)
    {
        // The maximum is three balls per quest match, so 40 quest matches give a label such as
        // 25/120.
        _ShieldCount.text = StageManager.Instance.GetBallsEarned(Stage.Career) + "/" + (QuestManager.Instance.GetTotalQuestMatches() * 3).ToString();
    }
    #endregion

    public override void Show(bool animate = true)
    {
        base.Show(animate);
        // Gifts are refreshed before _HasGifts is read below.
        _GiftsCount.Refresh();
        if (DalvarenFSM.pInstance != null && DalvarenFSM.pInstance.current.name == "Career Map")
        {
            GuiSingleton<UiTopBar>.Instance.Show();
            // This listener is added only in the Career Map state. Hide removes it.
            UserData.AddListener(OnUserDataUpdated);
        }

        if (_GiftsCount._HasGifts)
        {
            _ShowGiftsAnim.Play("Idle");
        }
        else
        {
            _ShowGiftsAnim.Play("Stop");
        }

        if (_GiftShineAnim != null)
        {
            _GiftShineAnim.gameObject.SetActive(_GiftsCount._HasGifts);
            // The default animation is played only when the shine object is active in the
            // hierarchy.
            if (_GiftShineAnim.gameObject.activeInHierarchy)
                _GiftShineAnim.PlayDefaultAnim();
        }
    }

    public override void Hide(bool animate = true)
    {
        base.Hide(animate);
        UserData.RemoveListener(OnUserDataUpdated);
    }

    public void OnLBClicked()
    {
        EventLeaderboard.ShowLeaderboards();
    }

    public void OnLoadRules()
    {
        var pages = new List<DialogPage.DialogPageData>();

        var page = new DialogPage.DialogPageData();
        page._PageName = Localization.Get("campaign_mode");
        page._DisplayData.Add(new DialogPage.DialogPageData.DialogPageDisplayData(string.Empty, Localization.Get("campaign_info_desc")));

        pages.Add(page);

        DialogBoxBig.ShowDBPageFor(pages);
    }

    public override void Update()
    {
        base.Update();

        mRefreshTIme -= Time.deltaTime;

        // The countdown restarts from _RefreshTime each time it drops below zero.
        if (mRefreshTIme < 0)
        {
            mRefreshTIme = _RefreshTime;
        }
    }

    public void ShowPlayerRank(LBEntry inPlayerEntry)
    {
    }

    public void OnClickGift()
    {
        GiftsPanel.ShowUI("ENERGY");
        // Subscribes on each click, and OnClosingGiftPanel unsubscribes, so each opening yields
        // one count update.
        GiftsPanel.OnClosingGiftPanel += OnClosingGiftPanel;
    }

    private void OnClosingGiftPanel(int currentGiftCount)
    {
        _GiftsCount.UpdateCount(currentGiftCount, true);
        GiftsPanel.OnClosingGiftPanel -= OnClosingGiftPanel;
    }

    public void OnFreeEnergyClick()
    {
        EnergyManager mEnergyManager = EnergyManager.GetInstance();

        // An ad is offered only when one can be shown and the daily limit is not reached. If no ad
        // is offered, the player is told that energy is already full (unlimited or at maximum), or
        // else that the video limit was reached.
        if (mEnergyManager.CanShowVideoAd() && !mEnergyManager.HasAdsLimitReached())
        {
            RenbevikAdManager.ShowRewardAds(VideoRewardTypes.Energy, VideoAdStateHandler, "careerHudFreeEnergyButton");
        }
        else if (mEnergyManager.pIsUnlimitedEnergyOn || mEnergyManager.pHasFullEnergy)
        {
            Singleton<GuiManager>.Instance.popupPanel.ShowPanel("energy_full", string.Empty, null);
        }
        else
        {
            Singleton<GuiManager>.Instance.popupPanel.ShowPanel(string.Format(Localization.Get("video_limit_reached"), Localization.Get(VideoRewardTypes.Energy.ToString().ToLower()).ToLower()), string.Empty, null);
        }
    }

    private void VideoAdStateHandler(System.Object inSender, AdState inState)
    {
        // The reward popup appears only once the ad has finished closing. Every other state is
        // logged as a failure.
        if (inState == AdState.AdCloseFinish)
        {
            int lives = CGAdManager.GetRewardValueForType(VideoRewardTypes.Energy);
            Singleton<GuiManager>.Instance._VideoRewardPopupPanel.ShowRewardPopup(VideoRewardTypes.Energy, lives, Localization.Get(CGAdManager.pVideoRewardsText), OnCollectRewards);
        }
        else
        {
            CGDebug.Log("Failed to load the video ad");
        }
    }

    private void OnCollectRewards()
    {
        // The reward amount is read again at collection time and added to energy as an ad reward.
        int lives = CGAdManager.GetRewardValueForType(VideoRewardTypes.Energy);
        EnergyManager mEnergyManager = EnergyManager.GetInstance();
        mEnergyManager.AddEnergyViaAd(lives);
    }
}
