/*
 * Shows a medal progress screen for a tier's reward bag on either the vs-global stage screen or
 * the knockout tournament screen; the mode is picked from the current FSM state name. A call plays
 * the bag's "Show" animation, then animates the bar and a "won/required" label from the last shown
 * medal count toward the new one. If a bag can be rewarded, the bar fills to the top and a
 * callback puts the bag in a bag slot or opens the slots panel in overflow mode. Static event
 * handlers that unsubscribe themselves lead into HandleOnBagPanelClosed, which either finishes the
 * first-bag tutorial or runs the progress display again. Otherwise the bar fills partway, a timed
 * wait calls HideScreen, and the "Hide" animation's listener clears the showing flag and gives
 * input back to the selection screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SelneRa;
using SelneRa.SoccerHeroes;
using SelneRa.SoccerHeroes.UI.Bag;
using SelneRa.SoccerHeroes.XML.Bag;
using static SelneRa.SoccerHeroes.XML.Bag.BagDrop.Multiplayer.Drop;
using SelneRa.SoccerHeroes.Gameplay;
using SelneRa.SoccerHeroes.Gameplay.BagSlot;
using SelneRa.SoccerHeroes.BagSlot.UI;
using SelneRa.SoccerHeroes.Gameplay.MedalSystem;
using SelneRa.SoccerHeroes.UI.Bag.Sale;
using UnityEngine;

public class UiStageBagProgressScreen : MonoBehaviour
{
    public UILabel _ProgressLbl;
    public UIProgressBar _ProgressTweener;
    public UITexture _BagTexture;
    public Anim3D _BagAnim;
    public UIButton _BagButton;
    public UISprite _MedalIcon;
    /// <summary>
    /// Seconds BagWaitDelayCoroutine waits before calling HideScreen.
    /// </summary>
    public float _BagScreenWaitDuration = 2.0f;
    public float _FillDuration = 2.0f;

    /// <summary>
    /// Coroutine name used to start and stop the hide wait; Unity's StopCoroutine(string) only
    /// stops coroutines that were started with the same string.
    /// </summary>
    private string mBagWaitDelayCoroutine = "BagWaitDelayCoroutine";
    /// <summary>
    /// Prefix joined with the tier number to form a saved key, e.g. tier 2 gives
    /// "CurrentMedalsKey_2"; SetCurrentMedals writes it and UpdateBagProgress reads it.
    /// </summary>
    private const string mCurrentMedalsKey = "CurrentMedalsKey_";

    /// <summary>
    /// Below zero means no count is known yet this session, so UpdateBagProgress loads the saved
    /// per-tier value instead; HideScreen refreshes it from the medal manager.
    /// </summary>
    private int mCurrentMedals = -1;
    private int mCurrentTier = -1;
    private GameType mCurrentGameType;
    /// <summary>
    /// Blocks repeat calls to ShowProgressScreenFor; it is cleared only when the "Hide" animation
    /// finishes in HandleOnProgressDone.
    /// </summary>
    private bool mIsShowing;
    /// <summary>
    /// Bags rewarded since the last hide; a value above 1 means another bag is being rewarded in
    /// the same showing, so the bar restarts from zero.
    /// </summary>
    private int mToalBagsReadyToOpen;
    /// <summary>
    /// Tier bag taken when a reward is possible; the deferred bar-complete callbacks and
    /// OnPurchasingBag read it, and OnPurchasingBag clears it.
    /// </summary>
    private Bag mBag;
    private bool mIsVsGlobalMode = true; // True for VS GLOBALS and FALSE for tournaments

    void Awake()
    {
        // Starts the label and bar empty, so nothing from an earlier state shows before the first
        // update.
        _ProgressLbl.text = 0 + "/" + 0;
        _ProgressTweener.value = 0;
    }

    /// <summary>
    /// Entry point. With showFirstBag true, the tutorial's reward bag texture is shown and the
    /// medal count is used as both won and required, which forces a full bar and a reward.
    /// </summary>
    public void ShowProgressScreenFor(int inTier, GameType inGameType, string inBagId, bool showFirstBag = false)
    {
        // The mode is set before the showing check, so it changes even when the call itself is
        // ignored.
        if(DalvarenFSM.pInstance.current.name == "KOTournament") {
            mIsVsGlobalMode = false; // True for VS GLOBALS and FALSE for tournaments
        } else {
            mIsVsGlobalMode = true;
        }

        if (mIsShowing == true)
            return;

        // Drops the bag from an earlier showing; UpdateBagProgress fetches it again when a reward
        // happens.
        mBag = null;
        mIsShowing = true;
        mCurrentTier = inTier;
        mCurrentGameType = inGameType;

        CGAnalyticsManager.SendFunnelEvent(CGAnalyticEventsData.pInstance._GameProgressFunnel, CGAnalyticEventsData.pInstance._BagProgression);

        if(_BagTexture != null) {
            string bag_type = showFirstBag ? Singleton<SHBasicsTutorialFlowManager>.Instance._RewardBagIdvsBot : inBagId;
            _BagTexture.mainTexture = UIBagController.GetBagTextureFor(bag_type);
        }
        gameObject.SetActive(true);

        // Selection screen input stays off until a later handler, such as HandleOnProgressDone or
        // OnSlotsPanelAnimIn, turns it back on.
        if (mIsVsGlobalMode == true)
        {
            UiStageSelection.Instance.DisableDragAndTouch();
        }
        else
        {
            UiTournamentSelection.Instance.DisableDragAndTouch();
        }

        // Clears every listener from earlier showings, including HandleOnProgressDone, so one
        // "Show" completion runs only this handler.
        _BagAnim._OnAnimationDone.RemoveAllListeners();
        _BagAnim._OnAnimationDone.AddListener(delegate(Anim3D inAnim3D, string inName)
        {
            // The end of the "Hide" animation also fires this event; progress starts only after
            // "Show".
            if (inName != "Show")
                return;

            if (showFirstBag == false)
            {
                ShowBagProgress();
            }
            else
            {
                // Passing the same count as won and required gives a full bar, and showFirstBag
                // true takes the reward branch whatever CanReward returns.
                int count = MedalSystemManager.GetTotalAmountWonForState(DalvarenFSM.pInstance.current.name, mCurrentTier);
                UpdateBagProgress(count, count, true, Singleton<SHBasicsTutorialFlowManager>.Instance._RewardBagIdvsBot);
            }
        });
        _BagAnim.Play("Show");
    }

    /// <summary>
    /// Reads medals won by FSM state in vs-global mode or by tier and game type in tournaments.
    /// Zero or fewer won hides the screen at once with no bar animation.
    /// </summary>
    private void ShowBagProgress()
    {
        int amount_won = 0;
        if (mIsVsGlobalMode == true)
        {
            amount_won = MedalSystemManager.GetTotalAmountWonForState(DalvarenFSM.pInstance.current.name, mCurrentTier);
        }
        else
        {
            amount_won = MedalSystemManager.GetTotalAmountWonForTier(mCurrentTier, mCurrentGameType);
        }

        int required_amount = MedalSystemManager.GetRequiredAmountToUnlockBagForTier(mCurrentTier, mCurrentGameType);
        if (amount_won <= 0)
        {
            HideScreen();
            return;
        }
        UpdateBagProgress(amount_won, required_amount);
    }

    private void UpdateBagProgress(int inAmountWon, int inRequiredAmount, bool showFirstBag = false, string bagID = "")
    {
        // Medals held before the latest win, clamped at zero: won 7 with 3 per win gives 4; won 2
        // with 3 per win gives 0.
        int distance_to_target = inAmountWon - MedalSystemManager.GetAmountOnWinForMode(mCurrentGameType, mCurrentTier);
        distance_to_target = distance_to_target > 0 ? distance_to_target : 0;

        //if we are at more of a tier in the same session, we just update without the sliding animation
        if(mCurrentMedals >= 0)
        {
            // Keeps the smaller value: current 6 with distance 4 becomes 4, while current 2 with
            // distance 4 stays 2.
            mCurrentMedals = distance_to_target > mCurrentMedals ? mCurrentMedals : distance_to_target;
        }
        else
        {
            // On the first showing in a session the bar starts from the saved per-tier count, or 0
            // if none is saved.
            mCurrentMedals = UserData.GetInt( mCurrentMedalsKey + mCurrentTier, 0 );
        }


        // Caps the won count at required, e.g. 12 of 10 becomes 10, so the label and bar ratio
        // never pass full.
        inAmountWon = inAmountWon > inRequiredAmount ? inRequiredAmount : inAmountWon;

        // Without a progress bar the reward logic is skipped and only the label animates.
        if (_ProgressTweener != null)
        {
            bool can_reward = false;
            if (mIsVsGlobalMode == true)
            {
                can_reward = MedalSystemManager.CanRewardBagForState(DalvarenFSM.pInstance.current.name, mCurrentTier);      
            }
            else
            {
                can_reward = MedalSystemManager.CanRewardBagForTier(mCurrentTier, mCurrentGameType);      
            }

            if (can_reward == true || showFirstBag == true)
            {
                // Kept in the field because the callback below runs only after the bar finishes
                // filling.
                mBag = UserData.pInstance.GetTierBagForMode(mCurrentTier, mCurrentGameType);

                if (mIsVsGlobalMode == true)
                {
                    MedalSystemManager.AddExcessMedalsForState(DalvarenFSM.pInstance.current.name, mCurrentTier);
                }
                else
                {
                    MedalSystemManager.AddExcessMedalsForMode(mCurrentGameType, mCurrentTier);
                }

                // Counted before the bar starts, so a second reward in the same showing takes the
                // reset-to-zero branch further down.
                mToalBagsReadyToOpen++;
                Action callback = null;

                if (showFirstBag == false)
                {
                    callback = delegate()
                    {
                        if (mIsVsGlobalMode == true)
                        {
                            UiStageSelection.Instance.UpdateBag(mCurrentTier, mCurrentGameType);
                        }
                        else
                        {
                            UiTournamentSelection.Instance.UpdateBag(mCurrentTier, mCurrentGameType);
                        }

                        AudioController.PlaySFX("Bag_Meter_Hits_Top");
                        // With a free slot the bag goes straight into it and the panel opens
                        // normally. When the slots are full, the panel opens in overflow mode:
                        // OnPurchasingBag places the bag after the rewards panel closes, and
                        // OnSlotsPanelAnimIn turns input back on.
                        if (BagSlotsManager.AreSlotsFull() == false)
                        {
                            BagSlotsManager.SetBagSlot(new BagSlots.BagSlot(
                                mBag.ID,
                                mBag.CoolDownSec,
                                mBag.Cost,
                                mBag.CostDropPerHour
                            ), true);
                            UiBagSlots.ShowUi("StageSelection", false);
                        }
                        else
                        {
                            UiRewardsBagScreen.OnOpenBagPanelClosed += OnPurchasingBag;
                            UiBagSlots.OnPanelAnimIn += OnSlotsPanelAnimIn;
                            UiBagSlots.ShowUi("StageSelection", true);
                        }
                        // Subscribed in both cases; the handler unsubscribes itself and moves on
                        // through HandleOnBagPanelClosed.
                        UiBagSlots.OnPanelAnimOut += OnSlotsPanelAnimOut;
                    };

                    // The event uses KOTournamentManager's current game type and tier, not this
                    // screen's fields. It is skipped for WithFriends games, and the tier is sent
                    // as its upper-cased Stage name.
                    if(KOTournamentManager.CurrentGameType != GameType.WithFriends)
                    {
                        string bag_type = mBag.ID;
                        Dictionary<string, object> event_params = new Dictionary<string, object>();
                        event_params.Add(CGAnalyticEventsData.pInstance._GameType_Params, KOTournamentManager.CurrentGameType.ToString());
                        event_params.Add(CGAnalyticEventsData.pInstance._Tier_Selected_Params, ((Stage)KOTournamentManager.CurrentTier).ToString().ToUpper());
                        string mode = "vs_global";
                        if(DalvarenFSM.pInstance.current.name == "KOTournament")
                        {
                            mode = "tournaments";
                        }
                        event_params.Add(CGAnalyticEventsData.pInstance._GameMode_Params, mode);
                        event_params.Add(CGAnalyticEventsData.pInstance._Bag_Type_Params, bag_type);
                        CGAnalyticsManager.SendCustomEvent(CGAnalyticEventsData.pInstance._BagCollected_Event, event_params);     
                    }
                }
                else
                {
                    // Tutorial path: the slot gets the "FTUE" id with this bag's cooldown and
                    // costs, and input is always given back to the stage screen, whatever the
                    // mode.
                    callback = delegate()
                    {
                        UiStageSelection.Instance.DisableDragAndTouch(false);
                        CGAnalyticsManager.SendFunnelEvent(
                            CGAnalyticEventsData.pInstance._GameProgressFunnel,
                            CGAnalyticEventsData.pInstance._BagProgressComplete
                        );
                        BagSlotsManager.SetBagSlot(new BagSlots.BagSlot(
                            "FTUE",
                            mBag.CoolDownSec,
                            mBag.Cost,
                            mBag.CostDropPerHour
                        ), true);
                        UiBagSlots.ShowUi("StageSelection", false);

                        // That handler goes on to HandleOnBagPanelClosed, which marks the vs-bot
                        // tutorial complete if it is not already.
                        UiRewardsBagScreen.OnOpenBagPanelClosed += OnRewardingBagFromThroughTutorial;
                    };
                }

                // For a later bag in the same showing, the bar and label both run from 0 to full.
                // The early return keeps the label coroutine at the end of the method from
                // replacing this one.
                if(mToalBagsReadyToOpen > 1)
                {
                    _ProgressTweener.value = 0;
                    StartCoroutine(UpdateBagProgressBar(0, 1, inRequiredAmount, callback));
                    object[] update_params = new object[3] { 0f, (float)inRequiredAmount, inRequiredAmount };
                    // Started by name so the StopCoroutine("UpdateProgressText") below, in a later
                    // call, can cancel it.
                    StartCoroutine("UpdateProgressText", update_params);
                    return;
                }
                else
                {
                    // For the first bag the bar runs from the stored ratio to full: 4 of 10 medals
                    // starts at 0.4, with 6 medals left to fill.
                    _ProgressTweener.value = (float)mCurrentMedals / (float)inRequiredAmount;
                    StartCoroutine(UpdateBagProgressBar( (float)mCurrentMedals / (float)(inRequiredAmount), 1, (float)(inRequiredAmount - mCurrentMedals), callback));                  
                }
            }
            else
            {
                // No reward: partial fill from the stored ratio to the won ratio, e.g. 4 to 7 of
                // 10 goes from 0.4 to 0.7, then the hide wait starts.
                HideBagProgressScreen((float)mCurrentMedals / (float)(inRequiredAmount), (float)inAmountWon / (float)(inRequiredAmount), (float)(inRequiredAmount - mCurrentMedals));
            }
        }

        // Stops the previous label animation so that two coroutines never write to the label at
        // once.
        StopCoroutine("UpdateProgressText");

        // The label counts up from the stored medals to the capped won value, e.g. "4/10" to
        // "7/10". When more than one bag is pending it starts at the won value, so there is no
        // count-up.
        object[] temp_params = new object[] { mToalBagsReadyToOpen > 1 ? (float)inAmountWon : (float)mCurrentMedals, (float)inAmountWon, inRequiredAmount };
        StartCoroutine("UpdateProgressText", temp_params);
    }

    private void OnSlotsPanelAnimOut()
    {
        UiBagSlots.OnPanelAnimOut -= OnSlotsPanelAnimOut;
        HandleOnBagPanelClosed(string.Empty);
    }

    /// <summary>
    /// Runs once, when the overflow slots panel has slid in, and turns selection input back on.
    /// </summary>
    private void OnSlotsPanelAnimIn()
    {
        UiBagSlots.OnPanelAnimIn -= OnSlotsPanelAnimIn;

        if (mIsVsGlobalMode == true)
        {
            UiStageSelection.Instance.DisableDragAndTouch(false);
        }
        else
        {
            UiTournamentSelection.Instance.DisableDragAndTouch(false);
        }
    }

    private void OnRewardingBagFromThroughTutorial(string inBag)
    {
        UiRewardsBagScreen.OnOpenBagPanelClosed -= OnRewardingBagFromThroughTutorial;
        HandleOnBagPanelClosed(string.Empty);
    }

    /// <summary>
    /// Common step after a bag is dealt with. It unsubscribes itself and OnPurchasingBag; in C#,
    /// removing a handler that was never added does nothing. If the vs-bot tutorial is incomplete,
    /// it completes it, frees the tutorial assets, resets tier A 1v1 medals, gives that tier a
    /// Common bag and starts the hide wait. Otherwise it refreshes the bag texture and runs
    /// ShowBagProgress again, which may reward another bag.
    /// </summary>
    private void HandleOnBagPanelClosed(string inBag)
    {
        UiRewardsBagScreen.OnOpenBagPanelClosed -= HandleOnBagPanelClosed;
        UiRewardsBagScreen.OnOpenBagPanelClosed -= OnPurchasingBag;

        if (Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialvsBot") == false)
        {
            Data.Persistent.MarkTutorialComplete("TutorialvsBot");
            UserData.Save();

            if (SHBasicsTutorialFlowManager.CanUnloadFTUEBotScenarios() == true)
            {
                SelneRa.ResourceManager.Unload(Singleton<SHBasicsTutorialFlowManager>.Instance._FTUEBotScenariosPath, true, true);
            }
            SelneRa.ResourceManager.UnloadUnusedAssets();

            UserData.GameMode.Tier tier = UserData.pInstance.GetTierInfoForMode((int)Stage.A, GameType.OneVsOne);
            Bag bag = SelneRa.SoccerHeroes.Gameplay.Bag.BagManager.GetMultiplayerDrop(GameType.OneVsOne.ToString(), (int)Stage.A)._Bags.Find(p => p.ID == "Common").Clone();
            tier.ResetMedals();
            // Cooldown comes from the "SecondBagTimer" config value, with 20 seconds as the
            // default.
            bag.CoolDownSec = GameDataConfig.GetFloat("SecondBagTimer", 20.0f);
            tier._Bag = bag;
            UserData.Save();

            // Started by name so HideBagProgressScreen's StopCoroutine(string) can cancel it.
            StartCoroutine(mBagWaitDelayCoroutine);

            if(UiStageSelection.HasInstance() == true)
            {
                UiStageSelection.Instance.StartHighlightTierTutorial();
            }
        }
        else
        {

            if (mIsVsGlobalMode == true)
            {
                UiStageSelection.Instance.UpdateBagTextureFor(mCurrentTier);
            }
            else
            {
                UiTournamentSelection.Instance.UpdateBagTextureFor(mCurrentTier, mCurrentGameType);
            }
            ShowBagProgress();
        }
    }

    /// <summary>
    /// Overflow path, run once after the rewards panel closes: it puts the held bag in a slot,
    /// turns off the overflow group, refreshes the slots, hides the panel after one second and
    /// drops the bag reference.
    /// </summary>
    private void OnPurchasingBag(string inBag)
    {
        UiRewardsBagScreen.OnOpenBagPanelClosed -= OnPurchasingBag;
        BagSlotsManager.SetBagSlot(new BagSlots.BagSlot(
                mBag.ID,
                mBag.CoolDownSec,
                mBag.Cost,
                mBag.CostDropPerHour
            ), true);
        GuiSingleton<UiBagSlots>.Instance.SetSlotsOverflowGroup("StageSelection", false);
        GuiSingleton<UiBagSlots>.Instance.RefreshSlots();
        GuiSingleton<UiBagSlots>.Instance.HidePanelWithDelay(1f);

        mBag = null;

    }

    /// <summary>
    /// Both sale-offer handlers are unsubscribed together, so whichever event fires first detaches
    /// both. A skipped offer goes on to HandleOnBagPanelClosed straight away.
    /// </summary>
    private void OnSaleBagOfferUiHidden()
    {
        if (mIsVsGlobalMode == true)
        {
            UiStageSelection.Instance.DisableDragAndTouch();
        }
        else
        {
            UiTournamentSelection.Instance.DisableDragAndTouch();
        }

        UiSaleBagOffer.OnSkipOffer -= OnSaleBagOfferUiHidden;
        UiSaleBagOffer.OnSuccesfullyPurchased -= OnSageBagOfferPurchased;

        HandleOnBagPanelClosed(string.Empty);
    }

    /// <summary>
    /// After a purchase the close handler is armed only once the rewards panel has shown, through
    /// HandleOnBagPanelShown.
    /// </summary>
    private void OnSageBagOfferPurchased()
    {
        if (mIsVsGlobalMode == true)
        {
            UiStageSelection.Instance.DisableDragAndTouch();
        }
        else
        {
            UiTournamentSelection.Instance.DisableDragAndTouch();
        }

        UiSaleBagOffer.OnSkipOffer -= OnSaleBagOfferUiHidden;
        UiSaleBagOffer.OnSuccesfullyPurchased -= OnSageBagOfferPurchased;

        UiRewardsBagScreen.OnOpenBagPanelShown += HandleOnBagPanelShown;
    }

    /// <summary>
    /// Runs once: turns selection input back on when the offer appears, then unsubscribes.
    /// </summary>
    private void OnOfferShown()
    {
        if (mIsVsGlobalMode == true)
        {
            UiStageSelection.Instance.DisableDragAndTouch(false);
        }
        else
        {
            UiTournamentSelection.Instance.DisableDragAndTouch(false);
        }
        UiSaleBagOffer.OnOfferShown -= OnOfferShown;
    }

    private void HandleOnBagPanelShown(string inBag)
    {
        UiRewardsBagScreen.OnOpenBagPanelShown -= HandleOnBagPanelShown;
        UiRewardsBagScreen.OnOpenBagPanelClosed += HandleOnBagPanelClosed;
    }

    /// <summary>
    /// Sets the bar to its start and resets the pending-bag count, then fills. When the fill ends,
    /// the hide wait starts, after any earlier wait has been stopped.
    /// </summary>
    private void HideBagProgressScreen( float from, float to, float difference_in_medals )
    {
        _ProgressTweener.value = from;
        mToalBagsReadyToOpen = 0;
        // Stops any earlier wait still running. The callback below starts a fresh one when the bar
        // finishes.
        StopCoroutine(mBagWaitDelayCoroutine);   
        StartCoroutine(UpdateBagProgressBar(from, to, difference_in_medals, delegate() {
            StartCoroutine(mBagWaitDelayCoroutine);
        }));
    }

    private void HandleOnLBPopupHidden()
    {
        UiLBProgressPopup.OnHiding -= HandleOnLBPopupHidden;
        UiLeaderboard.OnFetchingRankFailed -= HandleOnLBPopupHidden;
    }

    /// <summary>
    /// Starts only if the pick-ball tutorial is incomplete and the saved "PMSAFB" value is above
    /// zero; a missing value reads as -1.
    /// </summary>
    private void StartPickBallTutorial()
    {
        if (Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialPickBall") == false &&
            UserData.GetInt("PMSAFB", -1) > 0)
        {
            Singleton<TutorialManager>.Instance.StartTutorial(
                "TutorialPickBall", 
                false
            );

            Singleton<TutorialManager>.Instance.OnTutorialFinsihed += OnTutorialFinsihed;
        }

    }

    private void OnTutorialFinsihed(Tutorial inTutorial)
    {
        // Other tutorials' finish events are ignored and leave this subscription in place.
        if (inTutorial.name == "TutorialPickBall")
        {
            Singleton<TutorialManager>.Instance.OnTutorialFinsihed -= OnTutorialFinsihed;
            Singleton<GuiManager>.Instance.tutorialPanel._BallPopup.OnDidHide += OnBallPopupHide;
        }
    }

    private void OnBallPopupHide(GuiPanel inPanel)
    {
        // Runs once, then starts the tier highlight tutorial if the stage screen exists.
        inPanel.OnDidHide -= OnBallPopupHide;

        if(UiStageSelection.HasInstance() == true)
        {
            UiStageSelection.Instance.StartHighlightTierTutorial();
        }
    }

    IEnumerator BagWaitDelayCoroutine()
    {
        yield return new WaitForSeconds(_BagScreenWaitDuration);
        HideScreen();
    }

    /// <summary>
    /// Moves the bar by (to - from) / fill_duration per second, scaled by Time.deltaTime, and calls
    /// the callback once when it reaches the target. If from starts above to, the loop never runs
    /// and the callback is not called.
    /// </summary>
    IEnumerator UpdateBagProgressBar(float from, float to, float difference_in_medals, Action inCallBack = null)
    {
        float fill_duration = 2.0f;
        float difference_ratio = to - from;
        difference_ratio = difference_ratio >= 0 ? difference_ratio : 0;

        if(from > 0) {
            // When from is above zero, the medal difference is recomputed from mCurrentMedals:
            // difference 6 with 4 current gives 4/6 - 4, about -3.33, so the time stays at the 2
            // second base.
            difference_in_medals = (1.0f / difference_in_medals) * mCurrentMedals;
            difference_in_medals = difference_in_medals - (float)mCurrentMedals;
        }

        if(difference_in_medals > 5)
        {
            // A larger difference adds less time: a difference of 10 gives 2 + 0.5 = 2.5 seconds.
            // For any difference above 5 the result stays under 3 seconds, before the clamp to
            // 2-5.
            fill_duration += 5.0f / difference_in_medals;
        }
        fill_duration = Mathf.Clamp(fill_duration, 2.0f, 5.0f);

        while (from <= to)
        {
            // Example: a range of 0.6 over 2 seconds, at a 0.02 second frame, adds 0.006 per step.
            from += (difference_ratio / fill_duration) * Time.deltaTime;
            _ProgressTweener.value = from;

            if (from >= to)
            {
                if (inCallBack != null)
                {
                    inCallBack();
                }
                yield break;
            }
            yield return new WaitForFixedUpdate();
        }
    }

    /// <summary>
    /// Expects a boxed float start, a float end and an int required count; unboxing needs those
    /// exact types or it throws InvalidCastException. It uses the same duration rule as the bar,
    /// taken from the medal difference.
    /// </summary>
    IEnumerator UpdateProgressText(object[] inParams)
    {
        float from = (float)inParams[0];
        float to = (float)inParams[1];
        float difference = to - from;

        int required = (int)inParams[2];
        float duration = 0;
        float from_val = from;
        float fill_duration = 2.0f;

        if(difference > 5)
        {
            fill_duration += 5.0f / difference;
        }
        fill_duration = Mathf.Clamp(fill_duration, 2.0f, 5.0f);

        AudioController.PlaySFX( "Bag_Meter_Filling_Up_Loop" );
        while (from <= to)
        {
            if (_ProgressLbl != null)
            {
                duration += Time.deltaTime;
                float percent = (duration / fill_duration);
                // Lerp clamps its fraction to 1, so the value reaches the end and the loop stops.
                // From 4 to 7 over 2 seconds, at 1 second it gives 5.5, truncated to 5.
                from = (int)Mathf.Lerp(from_val, to, percent);
                _ProgressLbl.text = Mathf.FloorToInt(from) + "/" + required ;

                if (from >= to)
                    yield break;

                yield return new WaitForFixedUpdate();
            }
            else
            {
                AudioController.Stop( "Bag_Meter_Filling_Up_Loop" );
                yield break;
            }
        }
    }

    /// <summary>
    /// Stops every coroutine, including a pending hide wait or fill. It then refreshes the
    /// selection screen's bag progress and reloads the medal count, so a later showing in the same
    /// session starts from it. The "Hide" listener is added before the animation plays.
    /// </summary>
    public void HideScreen(bool animate = true)
    {
        StopAllCoroutines();

        if (mIsVsGlobalMode == true)
        {
            UiStageSelection.Instance.UpdateBagProgress( true );
            mCurrentMedals = MedalSystemManager.GetAmountWonForState(DalvarenFSM.pInstance.current.name, mCurrentTier);
        }
        else
        {
            UiTournamentSelection.Instance.UpdateBagProgress( true );
            mCurrentMedals = MedalSystemManager.GetAmountWonForTier(mCurrentTier, mCurrentGameType);
        }
        _BagAnim._OnAnimationDone.AddListener(HandleOnProgressDone);
        _BagAnim.Play("Hide");

    }

    /// <summary>
    /// Updates the in-memory count and saves the per-tier value only when it differs from what is
    /// stored; a missing key reads as -1.
    /// </summary>
    public void SetCurrentMedals(int inMedals, int inTier)
    {
        mCurrentMedals = inMedals;
        string key = mCurrentMedalsKey + inTier;
        if(UserData.GetInt(key, -1) != inMedals )
        {
            UserData.AddData(key, inMedals);
            UserData.Save();
        }
    }

    private void HandleOnProgressDone(Anim3D inAnim3D, string inName)
    {
        // Other animation ends are ignored; only "Hide" completes the screen.
        if (inName == "Hide")
        {
            mToalBagsReadyToOpen = 0;
            mIsShowing = false;
            StopAllCoroutines();

            // The leaderboard rank check runs only after more than one match, and it records a
            // PlayerPrefs flag.
            if( UserData.pInstance.GetPlayersTotalMatches() > 1 )
            {
                UiLeaderboard.CheckPlayerRankedUpOrNot();
                PlayerPrefs.SetInt("LbSnapShotShown", 1);
            }

            if (mIsVsGlobalMode == true)
            {
                UiStageSelection.Instance.DisableDragAndTouch(false);
            }
            else
            {
                UiTournamentSelection.Instance.DisableDragAndTouch(false);
            }

            // Removes this listener and all others, so the next showing starts with no leftovers.
            _BagAnim._OnAnimationDone.RemoveAllListeners();
        }
    }

    /// <summary>
    /// Always turns stage selection input back on, whatever the mode, and unsubscribes from both
    /// leaderboard events.
    /// </summary>
    private void EnableDragAndTouch()
    {
        UiStageSelection.Instance.DisableDragAndTouch(false);

        UiLeaderboard.OnFetchingRankFailed -= EnableDragAndTouch;
        UiLBProgressPopup.OnHiding -= EnableDragAndTouch;
    }
}
