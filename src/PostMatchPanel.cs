/*
 * Runs the screen shown after a won match. OnShown resets the ball indicators, reads this match's
 * result and stored high score from StageManager, and fills labels, buttons and rewards through
 * UpdateUI. It then either posts the score to a global leaderboard or calls OnScorePosted
 * directly, and that asks the friend list panel to show its leaderboard. When the leaderboard
 * reports it has loaded, HandleOnLBItemsLoaded reveals the panel and starts the ball and score
 * animations, and FixedUpdate fills each ball sprite in step with the counting score. Rewards from
 * newly won balls are summed into a list, which a rewarded ad can pay out a second time as
 * currency.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SelneRa;
using static Data;
using SelneRa.Facebook;
using SelneRa.SoccerHeroes.Gameplay.Bag;
using SelneRa.SoccerHeroes.UI.Bag;
using SelneRa.Gameplay.Achievements;
 
/// <summary>
/// Overrides the GuiPanel hooks Awake, OnShown, OnHidden, OnDestroy and OnAnimOutComplete, and
/// calls the base version first in each one.
/// </summary>
public class PostMatchPanel : GuiPanel
{
    /// <summary>
    /// Raised when a press on the next match button begins. The bool is
    /// countLabelAnimator.pHasFinished, so a listener can tell whether the score count was still
    /// running.
    /// </summary>
    public event System.Action<bool> OnNextMatchPressed;

    public event System.Action OnStageCompletePressed;

    public event System.Action OnCelebrationPressed;

    /// <summary>
    /// Raised on a replay click. Like the next match event, it passes whether the score count
    /// animation had finished.
    /// </summary>
    public event System.Action<bool> OnReplayPressed;

    public event System.Action OnReplayBlitzPressed;

    public event System.Action OnHomePressed;

    public event System.Action OnFacebookPressed;

    public event System.Action OnTwitterPressed;

    public GameObject careerPanel;

    public UIButton nextMatchButton;
    public UIButton replayButton;
    public UIButton celebrationButton;

    /// <summary>
    /// Sprite name that FixedUpdate puts on a ball's background sprite once that ball's fill
    /// reaches 1.
    /// </summary>
    public string _BallForeGround = string.Empty;

    public UIButton _CloseButton;
    /// <summary>
    /// Offer to double the rewards through a rewarded ad. UpdateCareerRewardsUI shows or hides it,
    /// and OnCollectRewards disables it once the rewards are paid.
    /// </summary>
    public CGWidget _DoubleReward;

    public SinglePlayerLogic _SinglePlayerLogic;

    /// <summary>
    /// Hint text below the rewards that UpdateCareerRewardsUI sets and HandleCloseButtonClicked
    /// hides.
    /// </summary>
    public CGWidget _RewardPopUpText;

    /// <summary>
    /// Clicking one of these three ball objects starts its own tutorial through
    /// StartMatchBallTutorial, which ignores the click while another tutorial is active.
    /// </summary>
    public GameObject completionBall;
    public GameObject accuracyBall;
    public GameObject scoreBall;

    public FBFriendListPanel _FriendListPanel;

    public ItemListPanel rewardsList;

    // text
    public UILabel goalsLabel;
    public UILabel completeLabel;
    public UILabel _LevelLabel;

    /// <summary>
    /// Counts the score label up. FixedUpdate reads pCurrentCount and pTargetCount to fill the
    /// balls, and the next match and replay events pass on pHasFinished.
    /// </summary>
    public CountLabelAnimator countLabelAnimator;
    public UILabel highScoreLabel;

    public Object _BagWidget;
    public Transform _FriendListAnchor;

    /// <summary>
    /// One entry per ball indicator. Index i lines up with _matchBalls[i], mBallRange[i],
    /// mCompleted[i] and StageManager oldMatchBalls[i], so those collections need at least as many
    /// entries as this list.
    /// </summary>
    public List<OnBalls> _OnBalls = new List<OnBalls>();
    public string _BallPopSFXName = "Skin Change";
    public UIGrid _Grid;
    public UITable _ItemListTable;
    public UITable _UiTable;

    /// <summary>
    /// Stored high score for the current match. OnShown reads it for regular matches and OnEnable
    /// refreshes it from _oldMatchInfo. UpdateScoreUI shows the new high score text when this value
    /// equals the match score.
    /// </summary>
    private uint mHighScore;
    /// <summary>
    /// This stage's MatchInfo entry for the current match, or null when the array has no entry for
    /// it yet. UpdateScoreUI treats null as a new high score.
    /// </summary>
    private MatchInfo _oldMatchInfo;
    /// <summary>
    /// One flag per ball, all reset to false in OnShown. FixedUpdate sets a flag once that ball's
    /// fill reaches 1, so the pop animation and colour change happen only once per ball.
    /// </summary>
    public List<bool> mCompleted = new List<bool>();
    /// <summary>
    /// Won flag per ball for this result, where nonzero means won. It is only assigned for regular
    /// matches, so after a Blitz match it keeps the previous value.
    /// </summary>
    private byte[] _matchBalls;
    private string _ScoreMoreToGetRewardsText = "scoreMore";
    private string _MaxScoreAchievedText = "maximun_rewards_achieved";
    
    /// <summary>
    /// Score thresholds per ball from the quest manager. FixedUpdate treats them as ascending and
    /// divides by them and by their differences.
    /// </summary>
    public List<int> mBallRange = new List<int>();
    public float _AnimDuration = 3f;
    public string _LevelCompleteText = "LEVEL WON";
    
    // events
    public static event System.Action<MatchData.Type> OnPostMatchSuccess;

    /// <summary>
    /// Destroyed in OnHidden when it is set.
    /// </summary>
    private EventFriendsLBPanel mEventFriendsListPanel;

    /// <summary>
    /// The UIPanel on this object. Its alpha keeps the screen invisible until the leaderboard has
    /// loaded.
    /// </summary>
    private UIPanel panel;

    protected override void Awake()
    {
        base.Awake();
        // Cached in Awake because OnEnable, which Unity runs after Awake, fades this panel to zero
        // alpha.
        panel = this.GetComponent<UIPanel>();

        // Subscribed before the first show: without a connection OnShown loads the leaderboard at
        // once, before Start has run.
        if (_FriendListPanel != null)
        {
            _FriendListPanel.OnLBItemsLoaded += HandleOnLBItemsLoaded;
        }
    }

    /// <summary>
    /// Rewards shown for this match. UpdateCareerRewardsUI rebuilds it as a new list each time, and
    /// OnDoubleReward hands this same list on to the ad flow.
    /// </summary>
    private List<ItemListData> newRewards = new List<ItemListData>();

    void Start()
    {
        // Wired to the press beginning rather than to the click, unlike the replay and celebration
        // buttons.
        UIEventListener.Get(nextMatchButton.gameObject).onClickBegin += delegate(GameObject go)
        {
            if (OnNextMatchPressed != null)
            {
                OnNextMatchPressed(countLabelAnimator.pHasFinished);
            }   
        };

        UIEventListener.Get(celebrationButton.gameObject).onClick += delegate(GameObject go)
        {
            if (OnCelebrationPressed != null)
            {
                OnCelebrationPressed();
            }
        };

        UIEventListener.Get(replayButton.gameObject).onClick += delegate(GameObject go)
        {
            if (OnReplayPressed != null)
            {
                OnReplayPressed(countLabelAnimator.pHasFinished);
            }
        };

        // HandleCloseButtonClicked checks that the sender really is the close button before it
        // acts.
        UIEventListener.Get(_CloseButton.gameObject).onClickBegin += HandleCloseButtonClicked;

        UIEventListener.Get(completionBall).onClick += (GameObject go) =>
        {
            StartMatchBallTutorial("TutorialMatchBallClickCompletion");
        };

        UIEventListener.Get(accuracyBall).onClick += (GameObject go) =>
        {
            StartMatchBallTutorial("TutorialMatchBallClickAccuracy");
        };

        UIEventListener.Get(scoreBall).onClick += (GameObject go) =>
        {
            StartMatchBallTutorial("TutorialMatchBallClickScore");
        };

        // A static event, so it stays subscribed until OnDestroy removes this handler. Without
        // that, a destroyed panel would still be called.
        ItemListSlot.OnRewardClicked += HandleOnRewardClicked;
        Singleton<TutorialManager>.Instance.OnTutorialFinsihed += HandleOnTutorialFinsihed;
        Singleton<PlayerIOManager>.Instance.fsm.OnStateChange += HandleOnStateChange;
    }

    /// <summary>
    /// Reset to false in OnShown and set to true when the friend list panel reports that its
    /// leaderboard items have loaded.
    /// </summary>
    public bool pIsLBLoaded;

    /// <summary>
    /// Fires only after a leaderboard load, so the ball tweens, the score count and hiding the
    /// header all wait for the leaderboard. It raises alpha back to 1 after OnEnable set it to 0.
    /// </summary>
    private void HandleOnLBItemsLoaded()
    {
        pIsLBLoaded = true;

        if (panel != null)
        {
            panel.alpha = 1f;
        }
       
        UpdateMatchBallsUI();
        UpdateScoreUI();
        HeaderTextManager.HideUi();
    }

    private void OnEnable()
    {
        // The panel is only faded out when a friend list panel exists, because only that panel's
        // load event restores the alpha.
        if (panel != null && _FriendListPanel != null)
        {
            panel.alpha = 0f;
        }

        if (_oldMatchInfo != null)
        {
            mHighScore = _oldMatchInfo.highScore;
        }

        // Paired with the removal in OnDisable, so a disabled panel receives no login callbacks.
        SelneRa.Facebook.FacebookManager.Instance.OnLogin += OnFBLogin;
    }

    private void OnDisable()
    {
        SelneRa.Facebook.FacebookManager.Instance.OnLogin -= OnFBLogin;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        ItemListSlot.OnRewardClicked -= HandleOnRewardClicked;
        // The singletons are null-checked here because they may already be gone when this panel is
        // destroyed.
        if (Singleton<TutorialManager>.Instance != null)
        {
            Singleton<TutorialManager>.Instance.OnTutorialFinsihed -= HandleOnTutorialFinsihed;
        }
        if (Singleton<PlayerIOManager>.Instance != null)
        {
            Singleton<PlayerIOManager>.Instance.fsm.OnStateChange -= HandleOnStateChange;
        }
    }

    private void OnFBLogin(bool result)
    {
    }

    private void HandleOnStateChange()
    {
    }

    /// <summary>
    /// Finishing the locker room tutorial goes down the same path as clicking a reward, which leads
    /// to the locker room.
    /// </summary>
    private void HandleOnTutorialFinsihed(Tutorial obj)
    {
        if (obj.name == "TutorialLockerRoom")
        {
            HandleOnRewardClicked();
        }
    }

    /// <summary>
    /// Destroys the stage, covers the switch with the loading transition, and changes state after
    /// GuiManager's _TransitionDeay. With no GuiManager it changes state after a zero delay.
    /// </summary>
    void HandleOnRewardClicked()
    {
        // Just destroy what is there, no need to animate.
        _SinglePlayerLogic.DestroyStage();

        if (Singleton<GuiManager>.Instance != null)
        {
            GuiManager.ShowTransitionPanel("loading", UiTransitionPanel.TextPriority.Overridable );
            StartCoroutine(HandleOnTweenInComplete(Singleton<GuiManager>.Instance._TransitionDeay));
        }
        else
        {
            StartCoroutine(HandleOnTweenInComplete(0f));
        }
    }

    /// <summary>
    /// Waits for the given delay before asking the state machine for the locker room. If the state
    /// machine is missing, it does nothing.
    /// </summary>
    IEnumerator HandleOnTweenInComplete(float inDelay)
    {
        yield return new WaitForSeconds(inDelay);

        if (DalvarenFSM.pInstance != null)
        {
            DalvarenFSM.pInstance.ChangeState("Locker Room");
        }
    }
    
    protected override void OnShown()
    {
        base.OnShown();
        // Cleared before any posting, so only a load that happens during this showing counts.
        pIsLBLoaded = false;

        GuiSingleton<UiBottomBar>.Instance._MatchPlayed = true;

        // Every ball starts with its background off and its fill at zero, so FixedUpdate refills
        // each one from empty.
        for (int i = 0; i < _OnBalls.Count; i++)
        {
            _OnBalls[i]._BkgSprite.spriteName = _OnBalls[i]._OffSpriteName;
            _OnBalls[i]._Sprite.fillAmount = 0f;
        }

        RenbevikAdManager.ShowInterstitials( SelneRa.AdsPlacementType.LevelCompleted , 1 );

        // Only regular matches refresh _oldMatchInfo, _matchBalls and mHighScore. Other match
        // types keep whatever the previous showing left.
        if (StageManager.CurrentMatchType == MatchData.Type.Regular)
        {
            MatchInfo[] matches = StageManager.Instance.currentStageMatchInfo;

            MatchInfo oldMatchInfo = null;

            // Guards the index. When currentMatch is at or past the stored entries, for example
            // currentMatch 3 with 3 entries, _oldMatchInfo stays null and counts as a first
            // completion.
            if (matches.Length > StageManager.currentMatch)
            {
                oldMatchInfo = matches[StageManager.currentMatch];
            }

            _oldMatchInfo = oldMatchInfo; 
            _matchBalls = StageManager.Instance.newMatchBalls;
            mHighScore = StageManager.Instance.GetMatchHighScore(StageManager.currentMatch);
        }

        // Ball thresholds and completion flags are rebuilt for each showing. mCompleted gets
        // exactly one false per entry in _OnBalls.
        mBallRange = QuestManager.Instance.GetBallRange();
        mCompleted.Clear();

        for (int i = 0; i < _OnBalls.Count; i++)
        {
            _OnBalls[i]._Sprite.spriteName = _OnBalls[i]._OffSpriteName;
            mCompleted.Add(false);

            if (_OnBalls[i]._BkgSprite != null)
            {
                _OnBalls[i]._BkgSprite.color = _OnBalls[i]._OffBkgColor;
            }

            if (_OnBalls[i]._Effects != null)
            {
                _OnBalls[i]._Effects.SetActive(false);
            }
        }

        // Runs before the score post, so the buttons, rewards and analytics are set up whichever
        // path shows the leaderboard.
        UpdateUI();

		//Only post scores if player has internet connection
		if(ConnectivityMonitor.pIsInternetAvailable && !CareerMap.pResetEvents && !LevelConsole._UsedLevelCompleteCheat)
        {
            var matchProgresses = UserData.pInstance.pCareerProgress;
            // The score is posted only when this match has a stored progress entry and its stored
            // high score is at least this score, that is, when this score is the best so far or
            // ties it. For example, stored 1200 against a score of 900 skips the post and shows
            // the leaderboard directly.
            if (matchProgresses.Count > StageManager.currentMatch)
            {
                if (!pIsLBLoaded && matchProgresses[StageManager.currentMatch].highScore >= StageManager.matchStateData.matchScoreRecord.Score)
                {
                    //Update LB
                    WSLeague.PostToGlobalLeaderboard(OnScorePosted, "heroes_special_mission_lb_" + StageManager.currentMatch, 
                                                     StageManager.matchStateData.matchScoreRecord.Score, 0, StageManager.matchStateData.matchScoreRecord.Goals);
                }
                else
                {
                    OnScorePosted(WebServiceEvent.COMPLETE, string.Empty, null);
                }
            }
            else
            {
                OnScorePosted(WebServiceEvent.COMPLETE, string.Empty, null);
            }
        }
        else if (!LevelConsole._UsedLevelCompleteCheat)
        {
            OnScorePosted(WebServiceEvent.COMPLETE, string.Empty, null);
        }

        // A cheat completion never posts. The flag is cleared here so that the next match posts
        // normally, and then the leaderboard is shown. In every path the leaderboard is requested
        // once.
        if (LevelConsole._UsedLevelCompleteCheat)
        {
            LevelConsole._UsedLevelCompleteCheat = false;            
            OnScorePosted(WebServiceEvent.COMPLETE, string.Empty, null);
        }

        // log analytics events.
        if (StageManager.currentMatch < 2)
        {
            string currentLevelComplete = string.Format(SelneRa.CGAnalyticEventsData.pInstance._LevelComplete, StageManager.currentMatch+1);
            SelneRa.CGAnalyticsManager.SendFunnelEvent(SelneRa.CGAnalyticEventsData.pInstance._GameProgressFunnel, currentLevelComplete);
        }

        // Only after the first match does it also report that level 1's next level was opened.
        if (StageManager.currentMatch == 0)
        {
            string nextLevelOpen = string.Format(SelneRa.CGAnalyticEventsData.pInstance._EndLevelOpen, StageManager.currentMatch + 1);
            SelneRa.CGAnalyticsManager.SendFunnelEvent(SelneRa.CGAnalyticEventsData.pInstance._GameProgressFunnel, nextLevelOpen);
        }
    }

    /// <summary>
    /// Both COMPLETE and ERROR show the leaderboard, so a failed post still leads to the load event
    /// that reveals the panel. Other events are ignored.
    /// </summary>
    private void OnScorePosted(SelneRa.WebServiceEvent inEvent, string inData, object inUserData)
    {
        if (inEvent == SelneRa.WebServiceEvent.COMPLETE || inEvent == SelneRa.WebServiceEvent.ERROR)
        {
            if (_FriendListPanel != null)
            {
                _FriendListPanel.ShowLB();
            }
        }
    }

    private void OnScorePostedToGlobal(SelneRa.WebServiceEvent inEvent, string inData, object inUserData)
    {
        if( inEvent == SelneRa.WebServiceEvent.PROGRESS )
        {
            return;
        }
    }

    /// <summary>
    /// Resets the round, hides the hint, may flag the career map to move the player marker,
    /// destroys the stage, and switches to the career map state.
    /// </summary>
    private void HandleCloseButtonClicked(GameObject inObj)
    {
        if (inObj == _CloseButton.gameObject)
        {
            StageManager.pCurrentRound = 0;
            _RewardPopUpText.gameObject.SetActive(false);

            int matchCount = StageManager.GetMatchesTillStage((int)StageManager.currentStage);
            int currentMatch = StageManager.currentMatch;
            // The player marker moves on the career map only when this match was the furthest one
            // played, so that a later match in this stage was just unlocked.
            if (currentMatch < matchCount - 1 && currentMatch + 1 >= StageManager.CurrentStageMatchInfo.Length)
            {
                CareerMap.pMovePlayer = true;
                CareerMapPanel.pMovePlayer = true;
                CareerMapPanel.pShowPreLevelUI = false;
            }

            if (_SinglePlayerLogic != null)
            {
                _SinglePlayerLogic.DestroyStage();
            }

            if (DalvarenFSM.pInstance != null)
            {
                DalvarenFSM.pInstance.ChangeState("Career Map");
            }
            else
            {
                CGDebug.Log("fsm is not set", CGDebug.Mask.None, CGDebug.Priority.Low);
            }
        }
    }

    /// <summary>
    /// Adds a bag widget under the item table when the quest data has a saga bag for this 1-based
    /// match number and the bag is not yet awarded. The bag texture comes from the bag data string.
    /// </summary>
    private void HandleShowBagReward()
    {
        int matchNumber = StageManager.currentMatch;
        string bagData = BagManager.GetSagaBagFor(matchNumber + 1);

        if (bagData != null)
        {
            // This reads the current match's entry.
            if (StageManager.Instance.currentStageMatchInfo[matchNumber].bagAwarded == false)
            {
                CGWidget bagWidget = Utilities.Instantiate<CGWidget>(_BagWidget, "Bag Reward", _ItemListTable.transform);
                bagWidget.gameObject.SetActive(true);
                bagWidget._Texture.mainTexture = UIBagController.GetBagTextureFor(bagData);
            }
        }
    }

    public void UpdateUI()
    {
        // A static event raised for every match type before the labels are set.
        if (OnPostMatchSuccess != null)
        {
            OnPostMatchSuccess(StageManager.CurrentMatchType);
        }

        // Blitz matches only get the match complete text and a hidden career panel. The buttons
        // and rewards are left as they were.
        if (StageManager.CurrentMatchType == MatchData.Type.Blitz)
        {
            completeLabel.text = Localization.Get("matchComplete");

            if (careerPanel != null)
            {
                careerPanel.SetActive(false);
            }
        }
        else
        {
            _CloseButton.gameObject.SetActive(true);

            if (_LevelLabel != null)
            {
                // Shows the 1-based match number in two digits, so currentMatch 4 shows "05".
                _LevelLabel.text = (StageManager.currentMatch + 1).ToString("00");
            }

            completeLabel.text = Localization.Get(_LevelCompleteText);

            if (careerPanel != null)
            {
                careerPanel.SetActive(true);
            }

            int maxMatches = QuestManager.Instance.GetTotalQuestMatches();
            int currentMatch = StageManager.currentMatch;

            // When a further quest match exists, next and replay are shown. The next button is
            // then kept only if the career map reports the following match as unlocked, which
            // overrides the activation just above.
            if (currentMatch < maxMatches - 1)
            {
                nextMatchButton.gameObject.SetActive(true);
                replayButton.gameObject.SetActive(true);
                celebrationButton.gameObject.SetActive(false);

                // Every 25th match labels the button for the next city. For example, currentMatch
                // 24 gives 25 % 25 == 0.
                if ((StageManager.currentMatch + 1) % 25 == 0)
                {
                    nextMatchButton.GetComponentInChildren<UILabel>().text = Localization.Get("next_city");
                }
                else
                {
                    nextMatchButton.GetComponentInChildren<UILabel>().text = Localization.Get("next");
                }

                int matchIdToUnlock = StageManager.currentMatch + 1;

                if (_CloseButton != null)
                {
                    _CloseButton.isEnabled = true;
                }

                if (nextMatchButton != null)
                {
                    if (matchIdToUnlock > 0 && CareerMap.IsLevelUnlocked(matchIdToUnlock))
                    {
                        nextMatchButton.gameObject.SetActive(true);
                    }
                    else
                    {
                        nextMatchButton.gameObject.SetActive(false);
                    }
                }
            }
            else if (!StageManager.Instance.oldMatchBalls[0])
            {
                nextMatchButton.gameObject.SetActive(false);
                replayButton.gameObject.SetActive(true);

                if (_CloseButton != null)
                {
                    _CloseButton.isEnabled = true;
                }
            }
            else
            {
                nextMatchButton.gameObject.SetActive(false);
                replayButton.gameObject.SetActive(true);
                celebrationButton.gameObject.SetActive(false);

                if (_CloseButton != null)
                {
                    _CloseButton.isEnabled = true;
                }
            }

            HandleShowBagReward();

            // Repositioned after HandleShowBagReward may have added a widget to the tables.
            _UiTable.DelayedReposition(null);
            _Grid.DelayedReposition(null);

            // The total goals are reported to the quest manager before the rewards are worked out
            // and the analytics event is built.
            QuestManager.Instance.QuestEventTotalGoals((int)StageManager.matchStateData.goals);
            UpdateCareerRewardsUI();
            RecordCustomEvents();
        }
    }

    /// <summary>
    /// Lights the won balls and replays their tweens with staggered delays, then updates the
    /// perfection streak and the Google Play achievements from this result. Runs only after the
    /// leaderboard has loaded.
    /// </summary>
    private void UpdateMatchBallsUI()
    {
        int counter = 0;
        for (int i = 0; i < _OnBalls.Count; i++)
        {
            // A nonzero byte converts to true. _matchBalls must hold at least as many entries as
            // _OnBalls.
            bool isBallWon = System.Convert.ToBoolean(_matchBalls[i]);
            if (isBallWon)
            {
                counter++;
                UITweener[] tweeners = _OnBalls[i]._Object.GetComponentsInChildren<UITweener>();
                _OnBalls[i]._Sprite.spriteName = _OnBalls[i]._OnSpriteName;

                foreach (UITweener tweener in tweeners)
                {
                    tweener.enabled = true;

                    if (isBallWon)
                    {
                        // The delay grows with each won ball: the first gets 0.8 s, the second 1.3
                        // s, the third 1.8 s. A sound is scheduled with the same delay for each
                        // tweener on that ball.
                        float  ballDelay  = counter * 0.5f + 0.3f;
                        tweener.delay = ballDelay;
                        AudioController.PlaySFX("ScoreBallAppear", false, "SFX", 0.6f, 1f, ballDelay);
                    }

                    tweener.ResetTween();
                    tweener.Play(true);
                }
            }
            else
            {
                _OnBalls[i]._Sprite.spriteName = _OnBalls[i]._OffSpriteName;
                if (_OnBalls[i]._BkgSprite != null)
                {
                    _OnBalls[i]._BkgSprite.color = _OnBalls[i]._OffBkgColor;
                }

                if (_OnBalls[i]._Effects != null)
                {
                    _OnBalls[i]._Effects.SetActive(false);
                }
            }
        }

        // Counts the balls won now that were not won before. The loop is bounded by oldMatchBalls,
        // so _matchBalls must be at least that long.
        int numNewBalls = 0;
        for (int i = 0; i < StageManager.Instance.oldMatchBalls.Length; i++)
        {
            if (StageManager.Instance.oldMatchBalls[i] == false &&
                System.Convert.ToBoolean(_matchBalls[i]) == true)
            {
                numNewBalls++;
            }
        }

        // When every ball is won, the streak goes up until it reaches the Perfectionist maximum. A
        // miss resets it unless the maximum was already reached. The streak is stored in
        // PlayerPrefs as a string.
        if (counter == _OnBalls.Count)
        {
            CGAchievementManager.SetAchievement(AchievementType.Perfection, 1);
            if (CGAchievementManager.GetMaxCountFor((int)AchievementType.Perfectionist) != CGAchievementManager.pInstance._PerfectShieldsStreak)
            {
                CGAchievementManager.pInstance._PerfectShieldsStreak++;
                PlayerPrefs.SetString("Achievement_" + (int)AchievementType.Perfectionist, CGAchievementManager.pInstance._PerfectShieldsStreak.ToString());
                SelneRa.Gameplay.Achievements.CGAchievementManager.SetAchievement(SelneRa.Gameplay.Achievements.AchievementType.Perfectionist, 1);
            }
        }
        else
        {
            if (CGAchievementManager.GetMaxCountFor((int)AchievementType.Perfectionist) != CGAchievementManager.pInstance._PerfectShieldsStreak)
            {
                CGAchievementManager.ClearAchievement((int)AchievementType.Perfectionist);
                CGAchievementManager.pInstance._PerfectShieldsStreak = 0;
                PlayerPrefs.SetString("Achievement_" + (int)AchievementType.Perfectionist, CGAchievementManager.pInstance._PerfectShieldsStreak.ToString());
            }
        }
        if (numNewBalls > 0)
            CGGooglePlayAchievementManager.Instance.IncrementAchievement(GooglePlayIncrementalEnum.Perfectionist, numNewBalls);


        int totalNumBallsEarned = StageManager.Instance.GetBallsEarnedInStage(StageManager.currentStage);
        // Triggers only when the stage total is exactly 75.
        if (totalNumBallsEarned == 75)
        {
            CGGooglePlayAchievementManager.Instance.IncrementAchievement(GooglePlayIncrementalEnum.BestOfTheBest, 1);
        }

        // The 100th match is currentMatch 99.
        if ((StageManager.currentMatch + 1) == 100)
            CGGooglePlayAchievementManager.Instance.IncrementAchievement(GooglePlayIncrementalEnum.TheAppointedOne, 1);
    }

    /// <summary>
    /// Hides the high score label, reports the score to the quest manager, and starts the count
    /// animation with the looping fill sound. The completion callback stops the sound and decides
    /// which label to show.
    /// </summary>
    private void UpdateScoreUI()
    {
        // Make the score hidden.
        highScoreLabel.alpha = 0f;

        int matchScore = StageManager.matchStateData.matchScoreRecord.Score;
        QuestManager.Instance.QuestEventTotalScore(matchScore);

        CountLabelAnimator.CountLabelData dummyData = new CountLabelAnimator.CountLabelData(matchScore, 0, "0000");

        AudioController.PlaySFX("Stage_Complete_Score_Fillup", true, "SFX");

        countLabelAnimator.StartCountAnimation(dummyData, _AnimDuration,
                                               delegate()
                                               {
                                                   AudioController.Stop("Stage_Complete_Score_Fillup");
                                                   
                                                   // Blitz shows the great play text only for scores
                                                   // above 600.
                                                   if (StageManager.CurrentMatchType == MatchData.Type.Blitz)
                                                   {
                                                       if (matchScore > 600)
                                                       {
                                                           UITweener[] tweeners = highScoreLabel.GetComponents<UITweener>();
                                                           highScoreLabel.text = Localization.Get("greatPlay");
                                                           highScoreLabel.alpha = 1f;
                                                           GuiManager.PlayTweenArray(tweeners);
                                                       }
                                                   }
                                                   else
                                                   {
                                                       // The stored high score presumably already includes
                                                       // this match, so equality means this score set it.
                                                       // For example, stored 1500 with a score of 1500
                                                       // shows the text, and 1400 does not.
                                                       if (_oldMatchInfo == null || (_oldMatchInfo != null && mHighScore == matchScore))
                                                       {
                                                           UITweener[] tweeners = highScoreLabel.GetComponents<UITweener>();
                                                           highScoreLabel.text = Localization.Get("new_high_score");
                                                           highScoreLabel.alpha = 1f;
                                                           GuiManager.PlayTweenArray(tweeners);
                                                       }
                                                   }

                                                   // Effects appear only on balls whose fill reached
                                                   // exactly 1 during the count.
                                                   for (int i = 0; i < _OnBalls.Count; i++)
                                                   {
                                                       if (_OnBalls[i]._Effects != null && _OnBalls[i]._Sprite.fillAmount == 1f)
                                                       {
                                                           _OnBalls[i]._Effects.SetActive(true);
                                                       }
                                                   }
                                               });
    }

    /// <summary>
    /// Sends one level success analytics event with level, attempts, balls, score and collected
    /// coins and cash, then saves. Does nothing when there is no round data.
    /// </summary>
    private void RecordCustomEvents()
    {
        RoundData roundData = QuestManager.Instance.GetRoundData();
        if (roundData != null)
        {
            Dictionary<string, object> analyticsData = new Dictionary<string, object>();
            analyticsData.Add(CGAnalyticEventsData.pInstance._LevelIDKey, StageManager.currentMatch + 1);
            analyticsData.Add(CGAnalyticEventsData.pInstance._AttemptNumber, Data.Persistent.GetSuccessAttempts(StageManager.currentMatch));
            analyticsData.Add(CGAnalyticEventsData.pInstance._BallCountsKey, QuestManager.Instance.GetBallsCollected());
            analyticsData.Add(CGAnalyticEventsData.pInstance._ScoreKey, StageManager.matchStateData.matchScoreRecord.Score);
            analyticsData.Add(CGAnalyticEventsData.pInstance._CoinsRewardKey, roundData._CoinsCollected);
            analyticsData.Add(CGAnalyticEventsData.pInstance._CashRewardKey, roundData._CashCollected);

            // A power-up missing from the dictionary is reported as 0, so each key is always
            // present.
            Dictionary<PowerupType, int> powerUpsUsed = roundData.GetRoundPowerUpsUsed();
            analyticsData.Add("combobooster", powerUpsUsed.ContainsKey(PowerupType.ComboBooster) ? powerUpsUsed[PowerupType.ComboBooster] : 0);
            analyticsData.Add("fireball", powerUpsUsed.ContainsKey(PowerupType.FireBall) ? powerUpsUsed[PowerupType.FireBall] : 0);
            analyticsData.Add("freezeball", powerUpsUsed.ContainsKey(PowerupType.FreezeBall) ? powerUpsUsed[PowerupType.FreezeBall] : 0);
            analyticsData.Add("magnetball", powerUpsUsed.ContainsKey(PowerupType.MagnetBall) ? powerUpsUsed[PowerupType.MagnetBall] : 0);
            analyticsData.Add("multiball", powerUpsUsed.ContainsKey(PowerupType.MultiBall) ? powerUpsUsed[PowerupType.MultiBall] : 0);
            analyticsData.Add("retake", powerUpsUsed.ContainsKey(PowerupType.Retake) ? powerUpsUsed[PowerupType.Retake] : 0);

            // Shoot quests report kick counts. Every other type reports time values, with the
            // extra time key filled from _ExtraKicksUsedCount.
            if (roundData._Type == Quest_Type.SHOOT)
            {
                analyticsData.Add(CGAnalyticEventsData.pInstance._ExtraKicksKey, roundData._ExtraKicksUsedCount);
                analyticsData.Add(CGAnalyticEventsData.pInstance._KicksLeftKey, roundData._KicksLeft);
                analyticsData.Add(CGAnalyticEventsData.pInstance._KicksAddedKey, roundData._KicksAdded);
                analyticsData.Add(CGAnalyticEventsData.pInstance._ExtraKicskAdKey, roundData._NumberOfAdsViewed);
            }
            else
            {
                analyticsData.Add(CGAnalyticEventsData.pInstance._ExtraTimeKey, roundData._ExtraKicksUsedCount);
                analyticsData.Add(CGAnalyticEventsData.pInstance._TimerLeftKey, roundData._TimeLeft);
                analyticsData.Add(CGAnalyticEventsData.pInstance._TimerAddedKey, roundData._TimeAdded);
                analyticsData.Add(CGAnalyticEventsData.pInstance._ExtraTimeAdKey, roundData._NumberOfAdsViewed);
            }

            CGAnalyticsManager.SendCustomEvent(CGAnalyticEventsData.pInstance._LevelSuccess, analyticsData);
            Singleton<Data>.Instance.Save();
        }
    }

    /// <summary>
    /// Sums the rewards of newly won balls into the quest manager's reward totals, turns them into
    /// list items, sets the career map award flags and round totals, and decides whether to offer
    /// the double reward ad.
    /// </summary>
    void UpdateCareerRewardsUI()
    {
        // Put rewards into list in proper format
        newRewards = new List<ItemListData>();

        // Cleared first, so only rewards found in this pass set them again.
        CareerMapPanel.pAwardedCash = false;
        CareerMapPanel.pAwardedCoins = false;
        CareerMapPanel.pAwardedClothes = false;
        
        // Set the total quest rewards to the Dictionary.
        Dictionary<ItemListType, string> totalQuestRewards = QuestManager.Instance.GetRewards();
        bool[] oldMatchBalls = StageManager.Instance.oldMatchBalls;

        if (_matchBalls != null)
        {                
            // Award rewards.
            for (int i = 0; i < _matchBalls.Length; i++)
            {
                /// Show the reward info text at the bottom.
                if (oldMatchBalls != null && oldMatchBalls.Length > i)
                {
                    // A ball that was already won before, or any ball when the first ball was
                    // missed, shows the score more hint and adds no reward, unless the last ball
                    // was won before. For example, old [T,F,F] and new [1,1,0] skip ball 0, hide
                    // the hint at ball 1, and award ball 1's rewards only.
                    if (_matchBalls[0] == 0 || (oldMatchBalls[i] && _matchBalls[i] == 1))
                    {
                        // Reads oldMatchBalls at the last index of _matchBalls, so oldMatchBalls
                        // must be at least as long as _matchBalls.
                        if (oldMatchBalls[_matchBalls.Length - 1] == false) // Not get all trophies before
                        {
                            _RewardPopUpText.SetText(Localization.Get(_ScoreMoreToGetRewardsText), true);
                            _RewardPopUpText.gameObject.SetActive(true);
                            continue;
                        }
                    }

                    // If the last ball was won on an earlier play, the maximum text is shown and
                    // the loop stops, so nothing is added.
                    if (oldMatchBalls[_matchBalls.Length - 1])
                    {
                        _RewardPopUpText.SetText(Localization.Get(_MaxScoreAchievedText), true);
                        _RewardPopUpText.gameObject.SetActive(true);
                        break;
                    }

                    if (_matchBalls[i] == 1)
                    {
                        _RewardPopUpText.gameObject.SetActive(false);
                    }
                }

                CGQuest currentQuestData = QuestManager.Instance.GetXMLQuestData(StageManager.currentMatch + 1);
                if (_matchBalls[i] == 1 && currentQuestData != null &&  currentQuestData._BallRewards != null && currentQuestData._BallRewards.Count > i) 
                {
                    List<CollectibleRewards> levelCollectibles = currentQuestData._BallRewards[i]._CollectibleRewards;

                    if (levelCollectibles != null && levelCollectibles.Count > 0)
                    {
                        for (int j = 0; j < levelCollectibles.Count; j++)
                        {
                            CollectibleRewards rewards = levelCollectibles[j];
                            // Equipment ids are joined with "/", while the other types are summed
                            // as numbers. For example, an existing crowns entry of "50" plus a
                            // reward of "20" becomes "70". A non-equipment reward that does not
                            // parse is dropped.
                            if (rewards._RewardType == ItemListType.EQUIPMENT)
                            {
                                if (totalQuestRewards != null && totalQuestRewards.Count > 0 &&
                                    totalQuestRewards.ContainsKey(rewards._RewardType))
                                {
                                    // we add the total string.
                                    string rewardItems = totalQuestRewards[rewards._RewardType];
                                    rewardItems = rewardItems + "/" + rewards._Reward; //"_Reward" is same as "RewardID"
                                    totalQuestRewards[rewards._RewardType] = rewardItems;
                                }
                                else
                                {
                                    totalQuestRewards.Add(rewards._RewardType, rewards._Reward.ToString());
                                }
                            }
                            else
                            {
                                int reward = 0;
                                if (int.TryParse(rewards._Reward, out reward))
                                {
                                    if (totalQuestRewards != null && totalQuestRewards.Count > 0 &&
                                        totalQuestRewards.ContainsKey(rewards._RewardType))
                                    {
                                        // we add the total coin rewards.
                                        reward += int.Parse(totalQuestRewards[rewards._RewardType]);
                                        totalQuestRewards[rewards._RewardType] = reward.ToString();
                                    }
                                    else
                                    {
                                        totalQuestRewards.Add(rewards._RewardType, reward.ToString());
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        RoundData newDatas = QuestManager.Instance.GetRoundData();

        // Add rewards.
        if (totalQuestRewards != null && totalQuestRewards.Count > 0)
        {
            // Each total becomes one new, unlocked list item, with the raw value kept in idString.
            foreach (KeyValuePair<ItemListType, string> entry in totalQuestRewards)
            {
                ItemListData rewardData = new ItemListData();
                rewardData.isNew = true;
                rewardData.isLocked = false;
                rewardData.itemType = entry.Key;
                rewardData.idString = entry.Value;

                int value = 0;
                // Only whole-number values set a quantity. Joined equipment ids like "3/7" do not
                // parse, so they are logged and added with only idString set, and they do not set
                // pAwardedClothes.
                if (int.TryParse(entry.Value, out value))
                {
                    rewardData.quantity = value;

                    if (newDatas != null)
                    {
                        // Cash and crowns totals overwrite the round's collected amounts, so the
                        // analytics sent afterwards in UpdateUI carry these values.
                        if (entry.Key == ItemListType.CASH)
                        {
                            newDatas._CashCollected = value;
                            CareerMapPanel.pAwardedCash = true;
                        }
                        else if (entry.Key == ItemListType.CROWNS)
                        {
                            newDatas._CoinsCollected = value;
                            CareerMapPanel.pAwardedCoins = true;
                        }
                    }

                    if (entry.Key == ItemListType.EQUIPMENT)
                    {
                        CareerMapPanel.pAwardedClothes = true;
                    }

                }
                else
                {
                    UnityEngine.Debug.Log("cannot parse value :" + entry.Value);
                }

                newRewards.Add(rewardData);
            }
        }

        // to enable or disable the quad reward badge
        rewardsList.gameObject.SetActive(newRewards.Count > 0);
        rewardsList.SetDataList(newRewards);

        // fetch the bag reward info.
        int matchNumber = StageManager.currentMatch;
        string bagInfo = BagManager.GetSagaBagFor(matchNumber + 1);

        //see if the user has reached the daily video limit
        bool hasAdLimitReached = RenbevikAdManager.HasReachedAdLimit(VideoRewardTypes.DoubleReward, "cashadwatchedtime", "cashadwatchedcount");

        //offer the double reward only if the user got no bag reward and did not exceed the daily ad playback count.
        bool showDoubleReward = !hasAdLimitReached && (string.IsNullOrEmpty(bagInfo) && newRewards.Count > 0);

        // Hidden and disabled together whenever the offer does not apply.
        _DoubleReward.gameObject.SetActive(showDoubleReward);
        _DoubleReward.SetDisabled(!showDoubleReward, true);
    }

    /// <summary>
    /// Does nothing while any tutorial is active, so a click on a ball cannot start a tutorial over
    /// another one.
    /// </summary>
    void StartMatchBallTutorial(string tutorialIdString)
    {
        if (Singleton<TutorialManager>.Instance.IsTutorialActive)
        {
            return;
        }

        Singleton<TutorialManager>.Instance.StartTutorial(tutorialIdString);
    }

    /// <summary>
    /// Stops the fill sound in case the panel is hidden before the count finishes, removes the
    /// event friends panel if one was set, and saves the user data.
    /// </summary>
    protected override void OnHidden()
    {
        base.OnHidden();

        AudioController.Stop("Stage_Complete_Score_Fillup");

        if (mEventFriendsListPanel != null)
        {
            GameObject.Destroy(mEventFriendsListPanel.gameObject);
        }

        UserData.Save();
    }

    /// <summary>
    /// Runs only while the count is in progress and above zero and thresholds exist. It fills the
    /// balls in order from the current count, and each ball starts filling only after the previous
    /// one reaches 0.99.
    /// </summary>
    public void FixedUpdate()
    {
        if (countLabelAnimator != null && countLabelAnimator.pHasFinished == false && countLabelAnimator.pCurrentCount > 0 && mBallRange != null && mBallRange.Count > 0)
        {
            for (int i = 0; i < mCompleted.Count; i++)
            {
                // Completes a ball once. It swaps in the foreground sprite, plays the pop
                // animation, clamps the fill and applies the on colour.
                if (mCompleted[i] == false && _OnBalls[i]._Sprite.fillAmount >= 1)
                {
                    mCompleted[i] = true;
                    _OnBalls[i]._BkgSprite.spriteName = _BallForeGround;
                    PlayAnimation(_OnBalls[i]._Sprite.gameObject, "pop");
                    _OnBalls[i]._Sprite.fillAmount = 1;

                    if (_OnBalls[i]._BkgSprite != null)
                    {
                        _OnBalls[i]._BkgSprite.color = _OnBalls[i]._OnBkgColor;
                    }
                }

                if (mCompleted[i] == false)
                {
                    float minRange = 0f;
                    float remainingPoints = 0f;

                    // A target above the last threshold has its surplus spread evenly. For ranges
                    // [1000,2000,3000] and target 3600, remainingPoints is 200, so the balls fill
                    // at counts 1200, 2400 and 3600, and the last one fills exactly at the target.
                    if (countLabelAnimator.pTargetCount > mBallRange[mBallRange.Count - 1])
                    {
                        minRange = countLabelAnimator.pTargetCount - mBallRange[mBallRange.Count - 1];
                        remainingPoints = minRange / mBallRange.Count;
                    }

                    if (i == 0)
                    {
                        _OnBalls[i]._Sprite.fillAmount = (float)countLabelAnimator.pCurrentCount / (mBallRange[i] + remainingPoints);
                    }
                    else
                    {
                        if (_OnBalls[i - 1]._Sprite.fillAmount >= 0.99)
                        {
                            // Fills the space between the previous threshold and this one, with
                            // each earlier surplus share added to its start and one share added to
                            // its width.
                            _OnBalls[i]._Sprite.fillAmount = (countLabelAnimator.pCurrentCount - (mBallRange[i - 1] + remainingPoints * i)) / ((float)mBallRange[i] - (float)mBallRange[i - 1] + remainingPoints);
                        }
                    }

                    UpdateEffects(i);
                }
            }
        }
    }

    /// <summary>
    /// Puts the on sprite over the off background. Snapping a fill of 0.99 or more to 1 lets the
    /// fill &gt;= 1 check in FixedUpdate mark the ball as completed on the next tick.
    /// </summary>
    private void UpdateEffects(int inIndex)
    {
        _OnBalls[inIndex]._BkgSprite.spriteName = _OnBalls[inIndex]._OffSpriteName;
        _OnBalls[inIndex]._Sprite.spriteName = _OnBalls[inIndex]._OnSpriteName;

        if (_OnBalls[inIndex]._Sprite.fillAmount >= 0.99)
        {
            _OnBalls[inIndex]._Sprite.fillAmount = 1;
            
            if (_OnBalls[inIndex]._BkgSprite != null)
            {
                _OnBalls[inIndex]._BkgSprite.color = _OnBalls[inIndex]._OnBkgColor;
            }
        }
    }

    /// <summary>
    /// From currentMatch 4 onward, while the locker room tutorial is incomplete, hides next, replay
    /// and close, so the only way out is clicking the reward.
    /// </summary>
    void HandleOnEquipmentRewardDisplayed(ItemListSlot itemListSlot)
    {
        if (!Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialLockerRoom") && StageManager.currentMatch >= 4)
        {
            nextMatchButton.gameObject.SetActive(false);
            replayButton.gameObject.SetActive(false);
            _CloseButton.gameObject.SetActive(false);
        }
    }
    
    /// <summary>
    /// Plays the named animation only when the object has an Anim3D component. Otherwise it does
    /// nothing.
    /// </summary>
    private void PlayAnimation(GameObject inObj, string inAnimName = "pop")
    {
        if (inObj != null)
        {
            Anim3D anim3d = inObj.GetComponent<Anim3D>();
            if (anim3d != null)
            {                
                anim3d.Play(inAnimName);
            }
        }
    }

    protected override void OnAnimOutComplete()
    {
        base.OnAnimOutComplete();
    }

    /// <summary>
    /// Rewards waiting to be paid again after the ad.
    /// </summary>
    private List<ItemListData> mDoubleRewardsData = new List<ItemListData>();

    public void OnDoubleReward()
    {
        //give double rewards
        mDoubleRewardsData = newRewards;

        RenbevikAdManager.ShowRewardAds(VideoRewardTypes.DoubleReward, OnDoubleRewardAdCallback, "PostMatch-Win");
    }

    /// <summary>
    /// Only an ad that was closed after finishing shows the rewards. Every other state is just
    /// logged.
    /// </summary>
    private void OnDoubleRewardAdCallback(object inSender, AdState inState)
    {
        if (inState == AdState.AdCloseFinish)
        {
            ShowRewards();
        }
        else
        {
            CGDebug.Log("Failed to load the video ad", CGDebug.Mask.None, CGDebug.Priority.Low);
        }
    }

    /// <summary>
    /// Builds one popup entry per reward. Cash maps to the cash type and every other item type to
    /// gold, and the amount is the item's quantity.
    /// </summary>
    void ShowRewards()
    {
        VideoAdRewardPopup.VideoAdRewards[] videoAdRewards = new VideoAdRewardPopup.VideoAdRewards[mDoubleRewardsData.Count];
        for (int counter = 0; counter < mDoubleRewardsData.Count; counter++)
        {
            videoAdRewards[counter] = new VideoAdRewardPopup.VideoAdRewards();
            videoAdRewards[counter]._RewardAmout = mDoubleRewardsData[counter].quantity;
            videoAdRewards[counter]._RewardType = mDoubleRewardsData[counter].itemType == ItemListType.CASH ? VideoRewardTypes.Cash : VideoRewardTypes.Gold;
        }

        Singleton<GuiManager>.Instance._VideoRewardPopupPanel.ShowRewardPopup(videoAdRewards, Localization.Get(CGAdManager.pVideoRewardsText), OnCollectRewards);
    }

    /// <summary>
    /// Pays each quantity once more, then clears the list and disables the offer so the same
    /// rewards cannot be collected twice.
    /// </summary>
    void OnCollectRewards()
    {
        for(int counter = 0; counter < mDoubleRewardsData.Count; counter++)
        {
            int giveNumValue = mDoubleRewardsData[counter].quantity;
            //cash rewards are paid as cash, all others as gold.
            VideoRewardTypes rewardsType = mDoubleRewardsData[counter].itemType == ItemListType.CASH ? VideoRewardTypes.Cash : VideoRewardTypes.Gold;
            if(rewardsType == VideoRewardTypes.Gold)
            {
                UserData.pInstance.AddSoftCurrency(giveNumValue);
            }
            else if(rewardsType == VideoRewardTypes.Cash)
            {
                UserData.pInstance.AddHardCurrency(giveNumValue);
            }   
        }

        mDoubleRewardsData.Clear();

        _DoubleReward.SetDisabled(true, true);
    }
}
