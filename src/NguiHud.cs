/*
 * In-match HUD panel. It picks which sub-panels appear for the current match type, and it opens
 * the pause menu from the pause button, the Escape key or loss of app focus. After each career
 * shot it animates a combo progress bar toward the next multiplier. Start subscribes to static and
 * singleton events and stores the instance in a static field that the static objective-closed
 * handler reads. OnShown subscribes HandleRoundBegin so the multiplier resets when the first
 * scenario starts, and OnHidden removes that subscription. OnPlayerShotCompleted starts a tween
 * whose finish callback may chain a second tween.
 */
using SelneRa;
using SelneRa.Gameplay.Achievements;
using UnityEngine;

public delegate void UIHudAnimEvent(bool visible);

public class Hud : GuiPanel
{
    #region Inspector Variables

    public PowerUpPanel powerUpPanel;
    public LifeCountPanel lifeCountPanel;
    public ShotFeedbackPanel shotFeedBackPanel;
    public MulliganPanel mulliganPanel;
    public UiTargetObjective _TargetObjective;
    public MultiplierPanel _MultiplierPanel;

    public UnityEngine.GameObject _PauseBtn;
    public PauseMenu _PauseMenu;
    public UnityEngine.GameObject _TopBase;
    public UnityEngine.GameObject _TargetObj;
    public UiHudOneVsOne.UiMultiplierAnim _Multiplier;
    public CGProgressTweener _OnFireProgress;
    #endregion

    #region Private Variables

    /// <summary>
    /// Set in Start and read by the static OnObjectivePanelClosed, which has no instance of its
    /// own.
    /// </summary>
    private static Hud mInstance;
    #endregion

    #region Public Variables

    public bool _CanResetCombo;
    #endregion 

    #region Private Variables
    
    /// <summary>
    /// The multiplier the HUD displays. It starts at 1 and ResetMultiplierInfo sets it back to 1.
    /// </summary>
    private int mCurrentMultiplier = 1;
    /// <summary>
    /// Last scoring system passed to OnPlayerShotCompleted, kept so OnFireProgressFinished can read
    /// the in-progress multiplier after the tween ends.
    /// </summary>
    private ScoringSystem mScoringSystem;
    #endregion

    void Start()
    {
        // Subscribing the pause button
        UIEventListener.Get(_PauseBtn).onClickBegin += OnClick;

        Singleton<PlayerIOManager>.Instance.fsm.OnStateChange += HandleOnStateChange;
        UiObjectivePanel.OnObjectiveUIClosed += (OnObjectivePanelClosed);
        OutOfKicksPanel.OnStartKicks += HandleOnStartKicks;
        UiRoundFail.OnStartKicks += HandleOnStartKicks;
        
        mInstance = gameObject.GetComponent<Hud>();

        // During the climax the pause button and booster panel are hidden. The multiplier group is
        // hidden as well, and only OnShown shows it again.
        MatchLogic.OnClimaxActivated += (bool isActive) => 
        {
            _PauseBtn.SetActive(!isActive);
            powerUpPanel.gameObject.SetActive(!isActive);
            if (isActive)
            {
                _Multiplier._ParentGO.transform.parent.gameObject.SetActive(false);
            }
        };
    }

    public override void Update()
    {
        base.Update();
        // Escape acts like the pause button only while the menu is closed and the button is
        // visible in the hierarchy.
        if (Input.GetKeyDown(KeyCode.Escape)  && _PauseMenu.isShown == false && _PauseBtn.gameObject.activeInHierarchy)
        {
            // An active tutorial is closed and finished even when the exclusive count then keeps
            // the pause menu from opening.
            if (Singleton<TutorialManager>.Instance != null && Singleton<TutorialManager>.Instance.IsTutorialActive)
            {
                Singleton<GuiManager>.Instance.tutorialPanel.Hide();
                Singleton<TutorialManager>.Instance.FinishTutorial();
            }
            
            if (GuiPanel._ExclusiveCount == 0)
            {
                _PauseMenu.Show();
            }
        }
    }

    /// <summary>
    /// Kicks restarting from the out-of-kicks or round-fail panels bring the pause button back.
    /// </summary>
    private void HandleOnStartKicks()
    {
        _PauseBtn.SetActive(true);	
    }

    /// <summary>
    /// Any state change of the PlayerIO state machine also re-shows the pause button.
    /// </summary>
    void HandleOnStateChange()
    {
        _PauseBtn.SetActive(true);	
    }

    void OnClick(GameObject inObject)
    {
        if (inObject != null)
        {
            if (inObject == _PauseBtn)
            {
                if (_PauseMenu != null && _PauseMenu.isShown == false && GuiPanel._ExclusiveCount == 0)
                {
                    _PauseMenu.Show();
                }
                
                // The tutorial is finished on every pause-button click, whether or not the menu
                // opened.
                Singleton<TutorialManager>.Instance.FinishTutorial();
            }
        }
    }

    private void OnApplicationFocus(bool inFocus)
    {
        // Outside the editor, losing focus pauses through the same path as a button click, unless
        // an exclusive panel is open or the match is ending.
        if (!PlatformUtilities.IsEditor() && _PauseBtn != null && !inFocus && GuiPanel._ExclusiveCount == 0 && !MatchLogic.pIsMatchingEndingNow)
        {
            OnClick(_PauseBtn);
        }
    }

    #region Animation Handling

    protected override void OnShown()
    {
        base.OnShown();
        // Blitz and Challenge matches have a fixed number of rounds.
        bool is_fixed_round_match =
            StageManager.CurrentMatchType == MatchData.Type.Blitz ||
            StageManager.CurrentMatchType == MatchData.Type.Challenge;

        bool is_career = (StageManager.CurrentMatchType == MatchData.Type.Career);

        // Lives, the target objective and the multiplier panel appear only outside fixed-round,
        // FTUE, multiplayer and FREEKICK matches. For example, a Career match with FTUE inactive
        // enables them.
        bool enable_lives = !(is_fixed_round_match || Singleton<FTUEManager>.Instance.isActive ||
                              StageManager.CurrentMatchType == MatchData.Type.RealTimeMultiplayer ||
                              StageManager.CurrentMatchType == MatchData.Type.TurnBasedMultiplayer ||
                              StageManager.CurrentMatchType == MatchData.Type.FREEKICK);

        // Boosters appear only in Career matches with FTUE inactive.
        bool enable_boosters = (!Singleton<FTUEManager>.Instance.isActive && is_career);

        if (_PauseBtn != null)
        {
            // The pause button shows only in Career, and its collider is re-enabled for clicks.
            _PauseBtn.SetActive(StageManager.CurrentMatchType == MatchData.Type.Career);
            _PauseBtn.GetComponent<BoxCollider>().enabled = true;
        }

        lifeCountPanel.gameObject.SetActive(enable_lives);
        shotFeedBackPanel.gameObject.SetActive(true);

        _TopBase.SetActive(true);

        powerUpPanel.gameObject.SetActive(enable_boosters);
        powerUpPanel._BoosterPanel.DelayedReposition();
        _TargetObjective.gameObject.SetActive(enable_lives);
        _TargetObjective.ResetShields();

        //Hide Gui top bar for gameplay
        if ((GuiSingleton<UiTopBar>.Instance != null))
        {
            GuiSingleton<UiTopBar>.Instance.Hide(true);
        }

        if (_MultiplierPanel != null)
        {
            if (enable_lives)
            {
                _MultiplierPanel.Show();
            }
            else
            {
                _MultiplierPanel.Hide();
            }
        }
        
        // Paired with the unsubscribe in OnHidden, so repeated show and hide cycles do not stack
        // handlers.
        MatchLogic.OnFirstScenarioInit += HandleRoundBegin;
        // Restores the multiplier group that the climax handler hides.
        _Multiplier._ParentGO.transform.parent.gameObject.SetActive(true);
    }

    protected override void OnHidden()
    {
        powerUpPanel.Deinit();
        lifeCountPanel.Deinit();
        shotFeedBackPanel.Deinit();

        MatchLogic.OnFirstScenarioInit -= HandleRoundBegin;
    }
    #endregion

    #region Multiplier Related Code

    /// <summary>
    /// Stops and resets the progress tween, displays multiplier 1 and hides the booster and its
    /// sprite. The field is reset even when there is no progress tweener.
    /// </summary>
    private void ResetMultiplierInfo()
    {
        if (_OnFireProgress != null)
        {
            _OnFireProgress.enabled = false;
            _OnFireProgress.Reset();
            _Multiplier.UpdateMultiplier(1);
            _Multiplier._Booster.gameObject.SetActive(false);
            _Multiplier._Booster._Sprite.gameObject.SetActive(false);
        }
        mCurrentMultiplier = 1;
    }

    private void HandleRoundBegin()
    {
        ResetMultiplierInfo();
    }

    /// <summary>
    /// Updates the combo bar and the displayed multiplier after the player's shot, using the
    /// scoring system's current and in-progress multipliers.
    /// </summary>
    public void OnPlayerShotCompleted(ScoringSystem scoringSystem, bool isGoal)
    {
        // Only Career matches drive the combo bar.
        if (StageManager.CurrentMatchType != MatchData.Type.Career)
            return;
            
            
        mScoringSystem = scoringSystem;
        if (_OnFireProgress != null)
        {
            // Once the maximum combo is shown, further goals leave the bar untouched, while a miss
            // still falls through and drains it.
            if (mCurrentMultiplier >= ScoringSystem.GetMaxComboAllowed() && isGoal)
                return;
            
            float starting_value = _OnFireProgress.Value;
            // The bar target is the fractional progress toward the next multiplier. For example,
            // in-progress 2.6 with current 2 gives 0.6, and a miss gives 0, which empties the bar.
            float final_value = isGoal ? scoringSystem.pMultiplierInProgress - scoringSystem.pCurrentMultiplier : 0f;

            // A target of 0.999 or more counts as a full bar, and the HUD shows one above the
            // scoring system's multiplier. For example, in-progress 3.0 with current 2 gives 1.0
            // and displays 3.
            if (final_value >= 0.999)
            {
                AudioController.PlaySFX("Combo_Meter_Fill");
            
                mCurrentMultiplier = scoringSystem.pCurrentMultiplier + 1;
                
                // The max-combo achievements are set when the displayed multiplier reaches the
                // allowed maximum.
                if (mCurrentMultiplier == ScoringSystem.GetMaxComboAllowed())
                {
                    // Unlock Achievements
                    CGAchievementManager.SetAchievement(AchievementType.MaxComboOnce, 1);
                    CGAchievementManager.SetAchievement(AchievementType.MaxComboMultipleTimes, 1);
                }
            }
            else
            {
                mCurrentMultiplier = scoringSystem.pCurrentMultiplier;
            }

            _Multiplier.UpdateMultiplier(mCurrentMultiplier);
            // No tween plays when both the start and the target are 0, which is an empty bar after
            // a miss.
            if(starting_value > 0f || final_value > 0f)
            {
                // Earlier finish callbacks are removed, so an earlier shot's
                // OnFireProgressFinished does not run again on this tween.
                _OnFireProgress.onFinished.ForEach((EventDelegate d) =>
                {
                    if (d != null)
                    {
                        _OnFireProgress.RemoveOnFinished(d);
                    }
                });
                _OnFireProgress.PlayTween(starting_value, final_value).AddOnFinished(() => OnFireProgressFinished());
            }
        }
    }

    /// <summary>
    /// After a full-bar tween, if the maximum is not reached, the bar restarts at 0 and fills to
    /// the progress left over above the new multiplier. For example, in-progress 3.4 with
    /// mCurrentMultiplier 3 replays 0 to 0.4.
    /// </summary>
    private void OnFireProgressFinished()
    {
        if (_OnFireProgress._To >= 0.999 && mCurrentMultiplier < ScoringSystem.GetMaxComboAllowed())
        {
            float final_value = mScoringSystem.pMultiplierInProgress - mCurrentMultiplier;
            _OnFireProgress.Reset();
            _OnFireProgress.PlayTween(0, final_value).AddOnFinished(() => OnFinishedResetting());
        }
    }

    /// <summary>
    /// Clears the finish callbacks, which ends the chain after the refill tween.
    /// </summary>
    private void OnFinishedResetting()
    {
        _OnFireProgress.onFinished.ForEach((EventDelegate d) =>
        {
            if (d != null)
            {
                _OnFireProgress.RemoveOnFinished(d);
            }
        });
    }

    /// <summary>
    /// Depends on Start having stored mInstance before the objective panel closes.
    /// </summary>
    private static void OnObjectivePanelClosed()
    {
        mInstance.lifeCountPanel.gameObject.SetActive(true);
        mInstance.powerUpPanel.Show();
    }

    #endregion
}
