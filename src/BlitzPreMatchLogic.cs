/*
 * Runs the Blitz pre-match state and the leaderboard reset countdowns. Init restores the saved
 * next play time and decides whether play is allowed. It then shows the panel and requests blitz
 * data from the server. The reply stores that data for BlitzLogic, sets the stage and match type,
 * and loads the timer panel. Every frame, Update counts down the daily and weekly reset seconds
 * and re-initialises server time when either reaches zero. While the state runs, Update also
 * re-checks once per second whether play has become available. Losing connectivity in either Blitz
 * state blocks swipes and shows a popup whose OK ends the match and goes to the career map.
 */
using System;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SelneRa;
using SelneRa.UI;


public class BlitzPreMatchLogic : StateBase
{
    public BlitzPreMatchPanel pmPanel;

    /// <summary>
    /// This is the window in seconds after a leaderboard reset during which another server time
    /// request is held back. Update sets it and counts it down.
    /// </summary>
    public float _UpdateServerTimeFrequency = 10f;
    float mUpdateServerTimeFrequency = 0f;
    public const string mNextPlayTimeKey = "NextPlayTime";
    public HomeLogic _HomeLogic;

    int mPlayerRank = 0;
    public bool pIsReplaying
    {
        get { return mIsReplaying; } 
    }
    BlitzData blitzData
    {
        get { return StageManager.Instance.blitzData; }
        set { StageManager.Instance.blitzData = value; }
    }

    readonly float updateFrequency = 1f;
    /// <summary>
    /// Starts equal to updateFrequency, so the first running Update checks the play time at once.
    /// </summary>
    float timeSinceLastUpdate = 1f;
	LBEntry mPlayerEntry;
    DateTime nextPlayTime;
    bool mCanPlay = false;
    public Action OnMatchStarted;

    [HideInInspector]
    public bool pFreeRound;

    public bool pCanPlay
    {
        get { return mCanPlay; } 
        set { mCanPlay = value; }
    }

    public int pPlayerRank
    {
		set { mPlayerRank = value; }
		get { return mPlayerRank; }
    }

    public LBEntry pPlayerEntry
    {
		get 
        {
			// Created lazily as a blank entry with rank 0 and score 0. Setting it to null, as
			// Update does on a reset, makes the next read build a fresh blank entry.
			if (mPlayerEntry == null)
            {
				mPlayerEntry = new LBEntry();
				mPlayerEntry.rank = 0;
				mPlayerEntry.score = 0;
				mPlayerEntry.member_data = new MemberData();
				mPlayerEntry.member = string.Empty;
			}
			return mPlayerEntry;
		}
		set { mPlayerEntry = value; }
	}

    protected override void OnAwake()
    {
        base.OnAwake();
    }

    void Start()
    {
        // Subscribed in Start rather than Init, so the handlers stay attached across entries into
        // this state.
        ConnectivityMonitor.AddListener(OnInternetStateChange);
        pmPanel.OnPlayClicked += HandleOnPlay;
        pmPanel.OnFinishClicked += HandleOnClose;
    }

    void HandleOnPlay()
    {
        fsm.ChangeState("Blitz");
    }

    void OnInternetStateChange(ConnectivityMonitor.Status status)
    {
        if (status != ConnectivityMonitor.Status.Online)
        {
            // Reacts only when the state machine is in one of the two Blitz states and either this
            // state or BlitzLogic is running.
            if (fsm.current.name == "Blitz" || fsm.current.name == "Blitz Pre Match")
            {
                if (isRunning || (BlitzLogic.Instance != null && BlitzLogic.Instance.isRunning))
                {
                    if (BlitzLogic.Instance != null && BlitzLogic.Instance.match != null && BlitzLogic.Instance.match.scenarioLogic != null)
                    {
                        BlitzLogic.Instance.match.scenarioLogic.AcceptingSwipes = false;
                    }
                    // The popup is full screen with the back button blocked, so OK is the only way
                    // out.
                    GuiManager.ShowNoInternetPopUp(HandleOnClickedOkay, fullScreen: true, preventBackButton: true);
                }
            }
        }
    }

    void HandleOnClickedOkay()
    {
        if (BlitzLogic.Instance != null)
        {
            BlitzLogic.Instance.ConnectionLost();
        }

        if (fsm != null)
        {
            fsm.ChangeState("Career Map");
        }

    }
    private void HandleOnClose()
    {
        if(Singleton<GuiManager>.Instance != null )
        {
            // When a GuiManager exists, a loading transition is shown and the state changes after
            // that manager's transition delay. Otherwise the delay is zero.
            GuiManager.ShowTransitionPanel("loading");

            StartCoroutine(HideTransition(Singleton<GuiManager>.Instance._TransitionDeay));
        }
        else
        {
            StartCoroutine(HideTransition(0f));
        }
    }

    private IEnumerator HideTransition(float inDelay)
    {
        yield return new WaitForSeconds(inDelay);
        fsm.ChangeState("Career Map");
    }

    private void UpdateLBTimer()
    {
        // Time builds up until one second has passed, then each reset countdown drops by one but
        // never below zero. The timer is reset to 0 rather than reduced by 1. For example, two
        // frames of 0.7 s add up to 1.4 s, give a single decrement and drop the extra 0.4 s.
        mTournamentTimer += Time.deltaTime;

        if (mTournamentTimer >= 1f)
        {
            mTournamentTimer = 0f;
            if (SelneRa.ServerTime.pGuestData.dailyLBReset > 0)
                SelneRa.ServerTime.pGuestData.dailyLBReset--;

            if(SelneRa.ServerTime.pGuestData.weeklyLBReset > 0)
                SelneRa.ServerTime.pGuestData.weeklyLBReset--;
        }
    }

    private void OnApplicationFocus(bool inFocus)
    {
        // Server time is initialised again each time the app regains focus, except in the editor.
        if (inFocus && !PlatformUtilities.IsEditor())
        {
            SelneRa.ServerTime.Init();
        }
    }

    void Update()
    {
        if (SelneRa.ServerTime.pGuestData != null)
        {
            // The countdowns tick only while both stay positive. When either reaches zero, the
            // reset branch runs once, because mResetingLBTimer blocks it afterwards.
            if (SelneRa.ServerTime.pGuestData.dailyLBReset > 0 && SelneRa.ServerTime.pGuestData.weeklyLBReset > 0)
            {
                UpdateLBTimer();
                mResetingLBTimer = false;
            }
            else if (mResetingLBTimer == false)
            {
                PlayerPrefs.DeleteKey("NotificationSet");
                mResetingLBTimer = true;
                mUpdateServerTimeFrequency = _UpdateServerTimeFrequency;
                // This goes through BlitzLogic.Instance, so it needs a BlitzLogic to have
                // awakened.
                BlitzLogic.Instance._BlitzPreMatchLogic.pPlayerEntry = null;
                SelneRa.ServerTime.Init();
            }
        }
        //needed to retrieve the proper LB ranking
        if (mUpdateServerTimeFrequency > 0 && mResetingLBTimer == true)
        {
            // This retries the reset while the countdowns stay at zero. For example, with the
            // default 10 s window the flag clears about 10 s after a reset. If the server has not
            // yet given positive counters, the next frame requests server time again.
            mUpdateServerTimeFrequency -= Time.deltaTime;
            if (mUpdateServerTimeFrequency < 0)
            {
                mResetingLBTimer = false;
            }
        }

        // Everything below runs only while this state is running.
        if (!isRunning)
            return;

        if (!refreshingData)
        {
            // Checks the play time once per updateFrequency second, and skips it while a refresh
            // is still waiting for data.
            if (timeSinceLastUpdate >= updateFrequency)
            {
                timeSinceLastUpdate = 0;

                // This only turns mCanPlay from false to true, once server time reaches
                // nextPlayTime.
                if (SelneRa.ServerTime.pCurrentTime >= nextPlayTime && !mCanPlay)
                {
                    mCanPlay = true;

                    OnCanPlayStateChange();
                }
            }
            else
            {
                timeSinceLastUpdate += Time.deltaTime;
            }
        }
    }

    bool refreshingData = false;
    float mTournamentTimer = 0;
    bool mResetingLBTimer = false;

    private void Refresh()
    {
        CGDebug.Log("Blitz Prematch Refresh");
        // Cleared again in HandleOnBlitzDataReceived, so the play-time check waits for the
        // server's reply.
        refreshingData = true;

        PlayerIOManager.Database.GetBlitzData(HandleOnBlitzDataReceived);
    }
    bool mIsReplaying = false;

    protected void HandleOnBlitzDataReceived(BlitzData blitzData)
    {
        // Writes through the property into StageManager.Instance.blitzData, which BlitzLogic.Init
        // reads.
        this.blitzData = blitzData;

        StageManager.currentStage = (Stage)blitzData.randomBlitz.stage;
        StageManager.CurrentMatchType = MatchData.Type.Blitz;
        // Makes the next Update check the play time immediately.
        timeSinceLastUpdate = updateFrequency;
        refreshingData = false; 

        BlitzLogic.Instance.LoadBlitzTimerPanel();
    }

    public void ReplayRound()
    {
        mIsReplaying = true; 
    }


    protected override void Init()
    {
        base.Init();
		
        CGDebug.LogWarning("Warning!! pmPanel is null", CGDebug.Mask.None, CGDebug.Priority.Mid);

        DateTime savedNextPlayTime;
        // Both the key check and the parse must succeed before the saved value replaces
        // nextPlayTime.
        if (UserData.HasKey(mNextPlayTimeKey) && DateTime.TryParse((string)UserData.GetData(mNextPlayTimeKey), CultureInfo.InvariantCulture, DateTimeStyles.None, out savedNextPlayTime))
        {
            // The stored string comes from DateTime.ToString in the invariant culture. If the key is
            // missing or does not parse, nextPlayTime keeps its
            // last value, which is DateTime.MinValue at first.
            nextPlayTime = savedNextPlayTime;
        }

        // This comparison is strict, so a saved time equal to the current server time is not
        // playable here. Update's >= check allows it on its next tick.
        mCanPlay = (nextPlayTime < ServerTime.pCurrentTime);

        OnCanPlayStateChange();
        pmPanel.Show();
        // Called after Show, so the panel is already visible while the server request is pending.
        Refresh();
    }

    void SwitchAccount()
    {
        UiLoadingCursor.Show(false);
    }

    protected override void DeInit()
    {
        base.DeInit();

        // Clears the new-rank flag so it does not carry into the next round.
        BlitzLogic.Instance._NewRankAchieved = false;
        pmPanel.Hide();
        Resources.UnloadUnusedAssets();
    }

    private void LiveBundleLoadEvent(ResourceEvent inEvent, string inURL, object inObject, object inUserData)
    {
        // Other events are ignored. On COMPLETE, the loaded prefab is instantiated under the state
        // panels at unit scale and shown.
        if (inEvent == ResourceEvent.COMPLETE)
        {
            GameObject liveRefillPanel = Instantiate(inObject as GameObject) as GameObject;
            liveRefillPanel.transform.parent = Singleton<GuiManager>.Instance._StatePanels;
            liveRefillPanel.transform.localScale = Vector3.one;
            LivesRefillPanel lrpScript =  liveRefillPanel.GetComponent<LivesRefillPanel>();
            lrpScript.Show(true);           
        }
    }

    void OnCanPlayStateChange()
    {
		
    }
}
