/*
 * Runs the stage (tier) picker shown for the "OneVsOne", "KOTournament" and "ChallengeFriends"
 * states. It loads the arena settings for the active mode, fills a scrolling grid with pooled
 * stage widgets, centres the remembered stage and raises OnStageSelection when the player picks an
 * unlocked tier they can afford. ShowStageSelection creates or reuses the single instance; OnShown
 * sets up the two mode toggles; OnUpdatingToggle picks cached settings or loads them through
 * OnSettingLoadEvent, and both paths end in PopulateStages. KOTournamentManager.CurrentGameType
 * and CurrentTier are written here and read by most methods to choose the per-mode index, settings
 * and tier. After a match, bag-reward and unlock checks compare win totals kept in static fields
 * and may wait for an interstitial ad to close first; touch and drag blockers stay on while those
 * animations and popups run.
 */
using UnityEngine;
using System;
using System.Globalization;
using System.Collections.Generic;
using SelneRa;
using SelneRa.Gameplay;
using SelneRa.Networking;
using SelneRa.Gameplay.Achievements;
using SelneRa.SoccerHeroes.Gameplay.MedalSystem;
using SelneRa.UI;
using JsonFx.Json;

public class UiStageSelection : UiStageSelectionBase
{
    /// <summary>
    /// References for one of the two mode toggles (left is 1v1 or 2 rounds, right is 1v3 or 3
    /// rounds). The right entry's _Locked and _UnLockedAnim3D drive the mode-unlock display.
    /// </summary>
    [Serializable]
    public class StageSelectionToggle
    {
        public UIToggle _Toggle;
        public CGWidget _Widget;
        public GameObject _Locked;
        public Anim3D _UnLockedAnim3D;
        public Anim3D _ButtonAnim;
    }

    /// <summary>
    /// Raised with the chosen arena when a tier is picked in OnSelectingMode or through
    /// TriggerOnStageSelectionEvent. Being static, subscribers outlive any single panel instance.
    /// </summary>
    public static Action<CGMatchArenaSettings.CGMatchAreana> OnStageSelection;
    public static Action OnBackButtonClicked;
    /// <summary>
    /// Set in Awake. The static ShowStageSelection and HideStageSelection go through it, and
    /// UpdateBagProgress uses it instead of this.
    /// </summary>
    public static UiStageSelection Instance;

    /// <summary>
    /// Settings per mode, loaded on demand and cached. OnUpdatingToggle copies the one matching the
    /// current toggle into mSelectedSettings, which every stage loop indexes in step with mStages.
    /// </summary>
    private CGMatchArenaSettings mOneVsOneArenaSettings;
    private CGMatchArenaSettings mOneVsThreeArenaSettings;
    private CGMatchArenaSettings m2RoundsTournamentSettings;
    private CGMatchArenaSettings m3RoundsTournamentSettings;
    private CGMatchArenaSettings mSelectedSettings;
    private GameObject mCenterdObject;
    private GameObject mStagePool;
    /// <summary>
    /// Stage widgets currently in the grid, in the same order as mSelectedSettings._Arena. Several
    /// loops index both with the same i, so the two must stay the same length.
    /// </summary>
    private List<UiStageInfo> mStages = new List<UiStageInfo>();
    private Vector3 mGridStartPos = Vector3.zero;
    /// <summary>
    /// Remembered centred-stage index for each game type, read by GetIndexByType and written by
    /// SetIndexByType. A value of -1 is read as 0.
    /// </summary>
    private int mCurrentVsGlobalIndex = -1;
    private int mCurrentVsThreeGlobalIndex;
    private int mCurrentFriendsIndex = -1;
    private int mCurrentTournamentIndex = -1;
    private int mCurrentThreeRoundTournamentIndex;


    /// <summary>
    /// Gate for SetIndexByType: while true, any mode's index may be overwritten. It is opened
    /// briefly around explicit selections and closed at the end of PopulateStages.
    /// </summary>
    private bool mCanSetIndex = true;
    /// <summary>
    /// Per-mode write permission. Once SetIndexByType stores an index with enabled false, later
    /// writes for that mode are ignored unless mCanSetIndex is true.
    /// </summary>
    private bool mVsGlobalSet = true;
    private bool mTournamentSet = true;
    private bool mVsThreeGlobalSet = true;
    private bool mThreeRoundTournamentSet = true;
    private bool mFriendsSet = true;

    [Header("STAGE SELECTION REFS")]
    public GameObject _StageTemplate;
    public GameObject _PWFPreMatch;
    public UIWidget _RightGroup, _LeftGroup;
    public CGWidget _LockedToolTip;
    public CGWidget _Player;
    public UITexture _PlayerCountry;
    public CGWidget _Opponet;
    public UITexture _OpponetCountry;
    public UIScrollView _ScrollView;
    public Transform _MainContainer;
    public StageSelectionToggle _LeftSelection, _RightSelection;
    public UIGrid _Grid;
    public string _OneVsOneToggleIcon, _OneVsThreeToggleIcon, _Tournament2RoundsToggleIcon, _Tournament3RoundsToggleIcon;
    public float _WaitTime = 1;
    public GameObject _DisableDrag, _DisableTouch;

    private UICenterOnChild mCenterOnChild;
    /// <summary>
    /// Static, so the opponent given to ShowStageSelection persists across calls that pass null and
    /// across panel instances.
    /// </summary>
    private static CGPlayerInfo mOpponetInfo;
    private bool mFirstVisit = true;
    private string mShowingForState;
    private const string mUnlockedToolTipKey = "unlocked_play_now";
    /// <summary>
    /// Win totals for the selected tier captured at selection time, with -1 meaning not captured.
    /// CheckForBagReward treats a change as a new win. They are static so they survive the trip to
    /// the match scene, and OnBack resets them.
    /// </summary>
    private static int mCurrentVsGlobalWins = -1;
    private static int mCurrentKOTWins = -1;
    /// <summary>
    /// Tier id of the last picked stage, or -1 when no tier has been chosen. Several methods use -1
    /// to mean the player has just arrived rather than returned from a match.
    /// </summary>
    private static int mSelectedTier = -1;
    private UIToggle mVsGlobalToggleSelection, mTournamentToggleSelection;
    private CGWidget mBackBtnCollider;
    private bool isDraging = false;
    /// <summary>
    /// Counts the leaderboard callbacks still awaited before the tooltip and unlock checks run. See
    /// OnLBCallback.
    /// </summary>
    private int mLBCallbackCount = 0;
    /// <summary>
    /// Set from outside before showing the panel. While true, OnTableInAnimComplete shows an
    /// interstitial and the bag-reward check waits for the ad to close.
    /// </summary>
    public static bool pShowInterstitials;
    public const string _RefreshTimerKey = "RefreshTimerKey";
    /// <summary>
    /// Countdown started by HandleOnInterstitialClosed and ticked in Update. Once it expires while
    /// connected, the bag-reward check runs.
    /// </summary>
    private float mWaitTime;
    private bool mCheckServerConnection;
    /// <summary>
    /// True while a bag reward earned in the last match is being shown. It blocks further bag
    /// checks and changes how PopulateStages picks the centred stage. UpdateBagProgress clears it.
    /// </summary>
    private bool mDidWinABag = false;
    private GameObject mStageSelected;
    /// <summary>
    /// Makes CheckForUnlockAnimations run once per showing. OnHidden clears it.
    /// </summary>
    private bool mCheckingUnlockAnimations;

    protected override void Awake()
    {
        // Instance is assigned before base.Awake so anything the base setup triggers can already
        // reach the panel through the static accessors.
        Instance = this;
        base.Awake();

        Localization.onLocalize += OnLanguageChange;

        mBackBtnCollider = _BackButton.GetComponent<CGWidget>();
        // The centring component is attached to the scroll view explicitly. OnWidgetCenter
        // receives its callbacks, and UpdateCenterItem turns it off while it positions the view by
        // hand.
        mCenterOnChild = _ScrollView.GetComponentInChildren<UICenterOnChild>();
        _ScrollView.centerOnChild = mCenterOnChild;
        // Hidden parent for stage widgets taken out of the grid. PopulateStages reuses its
        // children before instantiating new ones.
        mStagePool = new GameObject("Pool");
        mStagePool.transform.parent = gameObject.transform;
        mCenterOnChild.onCenter += OnWidgetCenter;
        _ScrollView.onDragStarted += OnDragStarted;
        _ScrollView.onStoppedMoving += OnStopedMoveing;

        // Plain assignment, so this replaces any handler previously set on FourPlayersMatchTie.
        FourPlayersMatchTie.OnNewMatchButtonClicked = OnNewMatchButtonClicked;

        RenbevikAdManager.OnInterstitialsClosed += HandleOnInterstitialClosed;
    }

    public static bool HasInstance()
    {
        return Instance != null;
    }

    /// <summary>
    /// Callback for the settings bundles requested in OnUpdatingToggle. It picks the cache slot
    /// from the state string and, for the two toggle states, from the left toggle, then builds the
    /// grid. On a fresh arrival (no selected tier) it also refreshes lock overlays and looks for
    /// earned bags.
    /// </summary>
    private void OnSettingLoadEvent(ResourceEvent inEvent, string inPath, object inObject, object inUserdata)
    {
        if (inEvent == ResourceEvent.COMPLETE) {

            if (mShowingForState == "OneVsOne") {

                if (_LeftSelection._Toggle.value) {
                    // The loaded object is stored, and made current, only when the slot is still
                    // empty. If a load completes for a slot that is already filled,
                    // mSelectedSettings keeps its previous value.
                    if (mOneVsOneArenaSettings == null) {
                        mOneVsOneArenaSettings = mSelectedSettings = inObject as CGMatchArenaSettings;
                    }
                }
                else {

                    if (mOneVsThreeArenaSettings == null) {
                        mOneVsThreeArenaSettings = mSelectedSettings = inObject as CGMatchArenaSettings;
                    }
                }

            }
            else if (mShowingForState == "KOTournament") {
                if (_LeftSelection._Toggle.value) {
                    if (m2RoundsTournamentSettings == null) {
                        m2RoundsTournamentSettings = mSelectedSettings = inObject as CGMatchArenaSettings;
                    }
                }
                else {
                    if (m3RoundsTournamentSettings == null) {
                        m3RoundsTournamentSettings = mSelectedSettings = inObject as CGMatchArenaSettings;
                    }
                }
            }
            else if (mShowingForState == "ChallengeFriends") {
                if (mOneVsOneArenaSettings == null) {
                    mOneVsOneArenaSettings = mSelectedSettings = inObject as CGMatchArenaSettings;
                }
            }

            UiLoadingCursor.Show(false);

            // Runs for every COMPLETE event, whichever state was matched above.
            PopulateStages();

            // The bag check is skipped while an interstitial is pending, because
            // HandleOnInterstitialClosed or Update will call it after the ad instead.
            if (!pShowInterstitials && !mDidWinABag && mSelectedTier == -1) {
                CheckForBagReward();
            }

            if (mSelectedTier == -1) {
                // Relies on PopulateStages having just made mStages the same length as _Arena,
                // since both are indexed with i.
                for (int i = 0; i < mStages.Count; ++i) {
                    if (mSelectedSettings._Arena [i]._IsAvailableToPlay) {
                        CheckTierLockedStatus(i);
                    }
                }
                // Show looked for a bag won earlier before these settings were loaded.
                if (Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialvsBot")) {
                    CheckForPreviousWonBags();
                }
            }
        }
        else if (inEvent == ResourceEvent.ERROR) {
            UiLoadingCursor.Show(false);
            CGDebug.LogError("Failed to load the setting" + inPath, CGDebug.Mask.None, CGDebug.Priority.High);
        }
    }

    /// <summary>
    /// With animate true, a fresh arrival (no tier selected, bot tutorial done) looks for bags won
    /// earlier. A return from a match runs the normal bag check, unless an interstitial is pending.
    /// </summary>
    public override void Show(bool animate = true)
    {
        base.Show(animate);

        if (animate) {
            if (mSelectedTier == -1 && Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialvsBot")) {
                CheckForPreviousWonBags();
            }
            else if (!pShowInterstitials) {
                CheckForBagReward();
            }
        }
    }

    /// <summary>
    /// On a failed ad load the bag check runs at once. Otherwise it is delayed by _WaitTime seconds
    /// of connected time, counted down in Update.
    /// </summary>
    private void HandleOnInterstitialClosed(AdState inState)
    {
        UiLoadingCursor.Show(false);

        if (inState == AdState.AdFailedToLoad) {
            CheckForBagReward();
        }
        else {
            mWaitTime = _WaitTime;
            mCheckServerConnection = true;
        }
    }

    public override void Update()
    {
        base.Update();

        // The countdown only advances while the multiplayer manager reports a connection, so a
        // disconnected client waits without ever triggering the check.
        if (mCheckServerConnection && CGMultiplayerManager.pIsConnected) {
            mWaitTime -= Time.deltaTime;

            if (mWaitTime <= 0) {
                mCheckServerConnection = false;
                CheckForBagReward();
            }
        }
    }

    /// <summary>
    /// Releases the drag and touch blockers set in OnShown. Any pending interstitial is shown here,
    /// with its placement chosen by state; the friends state has no placement and goes straight to
    /// the failed-load path so the bag check still runs.
    /// </summary>
    public void OnTableInAnimComplete()
    {
        DisableDragAndTouch(false);

        if (pShowInterstitials) {
            UiLoadingCursor.Show(true);

            // Cleared before showing so the ad is requested only once per flag set.
            pShowInterstitials = false;

            if (mShowingForState == "OneVsOne")
                RenbevikAdManager.ShowInterstitials(AdsPlacementType.MultiplayerMatchEnd, 1);
            else if (mShowingForState == "KOTournament")
                RenbevikAdManager.ShowInterstitials(AdsPlacementType.ClashExit, 1);
            else
                HandleOnInterstitialClosed(AdState.AdFailedToLoad);
        }
    }

    protected override void OnShown()
    {
        base.OnShown();

        // Blocks input until OnTableInAnimComplete releases it. mBackBtnCollider is null only if
        // Awake found no CGWidget on the back button.
        if (mBackBtnCollider != null) {
            DisableDragAndTouch(true);

        }

        _Grid.GetComponent<Anim3D>().PlayDefaultAnim();
        GuiSingleton<UiTopBar>.Instance.Show();
        GuiSingleton<UiBottomBar>.Instance.Hide();

        _BackButton.gameObject.SetActive(Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialvsBot"));

        // Zero is the "not yet captured" marker, so the grid's starting position is recorded on
        // the first show and restored for non-friends states.
        if (mGridStartPos == Vector3.zero) {
            mGridStartPos = _Grid.transform.localPosition;
        }

        bool showToggles = mShowingForState == "OneVsOne" || mShowingForState == "KOTournament";

        _LeftSelection._Widget.gameObject.SetActive(showToggles);
        _RightSelection._Widget.gameObject.SetActive(showToggles);

        if (showToggles) {

            bool isGlobalState = mShowingForState == "OneVsOne";
            _LeftSelection._Widget.SetText(isGlobalState ? Localization.Get("onevsone") : Localization.Get("2rounds"), true);
            _RightSelection._Widget.SetText(isGlobalState ? Localization.Get("onevsthree") : Localization.Get("3rounds"), true);

            if (isGlobalState) {
                // The 1v3 mode counts as open when total medals reach its requirement, or when the
                // medal override flag is set. Example: requirement 30 and 12 medals with no
                // override leaves it locked, and the tooltip reports 18 more needed.
                bool is3vs3Unlocked = MedalSystemManager.GetPlayersTotalMedals() >= MedalSystemManager.GetRequiredQuanitityToUnlockMode(GameType.OneVsThree) || MedalSystemManager._OverrideMedalsCountForTiers;

                if (_LeftSelection._Widget._Sprite != null) {
                    _LeftSelection._Widget._Sprite.spriteName = _OneVsOneToggleIcon;
                }


                if (_RightSelection._Widget._Sprite != null) {
                    _RightSelection._Widget._Sprite.spriteName = _OneVsThreeToggleIcon;
                }

                if (!is3vs3Unlocked) {
                    StartCoroutine(ToggleToolTip(false, GameType.OneVsThree));
                }
                else if (GuiSingleton<UiMainMenu>.Instance != null && GuiSingleton<UiMainMenu>.Instance._LastShownVsStageUI) {
                    ToggleToolTipWraper();
                }

            }
            else {

                if (_LeftSelection._Widget._Sprite != null) {
                    _LeftSelection._Widget._Sprite.spriteName = _Tournament2RoundsToggleIcon;
                }

                if (_RightSelection._Widget._Sprite != null) {
                    _RightSelection._Widget._Sprite.spriteName = _Tournament3RoundsToggleIcon;
                }

                bool is3RoundsTournamentUnlocked = MedalSystemManager.GetPlayersTotalMedals() >= MedalSystemManager.GetRequiredQuanitityToUnlockMode(GameType.ThreeRounds) || MedalSystemManager._OverrideMedalsCountForTiers;

                if (!is3RoundsTournamentUnlocked) {
                    StartCoroutine(ToggleToolTip(false, GameType.ThreeRounds));
                }
                else if (GuiSingleton<UiMainMenu>.Instance != null && GuiSingleton<UiMainMenu>.Instance._LastShownTournamentUI) {
                    ToggleToolTipWraper();
                }
            }
            UserData.Save();

            // Restores whichever toggle was active the last time this mode was shown; the first
            // time, it defaults to the left one. Setting a toggle value is expected to lead into
            // OnUpdatingToggle, which is also called directly below.
            if (isGlobalState) {
                if (mVsGlobalToggleSelection == null) {
                    if (!_LeftSelection._Toggle.value) {
                        _LeftSelection._Toggle.value = true;
                    }
                }
                else {
                    mVsGlobalToggleSelection.value = true;
                }
            }
            else {
                if (mTournamentToggleSelection == null) {
                    if (!_LeftSelection._Toggle.value) {
                        _LeftSelection._Toggle.value = true;
                    }
                }
                else {
                    mTournamentToggleSelection.value = true;
                }
            }
        }

        // The pre-match versus strip is only for the friends state, so any locked-mode tooltip
        // from another mode is hidden here.
        _PWFPreMatch.SetActive(mShowingForState == "ChallengeFriends");
        if (mShowingForState == "ChallengeFriends" && _LockedToolTip.isActiveAndEnabled) {
            _LockedToolTip.gameObject.SetActive(false);
        }

        if (mShowingForState == "ChallengeFriends")
            SetUpPlayerData();
        else
            _Grid.transform.localPosition = mGridStartPos;

        // Repeats the toggle visibility for every state, hiding both toggles in the friends state,
        // which has no mode choice.
        _LeftSelection._Widget.gameObject.SetActive(mShowingForState != "ChallengeFriends");
        _RightSelection._Widget.gameObject.SetActive(mShowingForState != "ChallengeFriends");

        GuiSingleton<UiCommonBackground>.Instance.Show();

        // Always run, even when the toggle values did not change, so settings, game type and the
        // grid match the current state.
        OnUpdatingToggle();

        GuiManager.HideTransitionPanel();
    }

    public void OnClickShowToggleToolTip()
    {
        // The tooltip always concerns the right toggle's mode: 1v3 for the global state, otherwise
        // 3 rounds.
        GameType type = mShowingForState == "OneVsOne" ? GameType.OneVsThree : GameType.ThreeRounds;
        StartCoroutine(ToggleToolTip(false, type));
    }

    /// <summary>
    /// Hooked to Localization.onLocalize. It re-sets the toggle captions and, on a fresh arrival,
    /// rebuilds lock overlays whose texts include localized medal counts.
    /// </summary>
    private void OnLanguageChange()
    {
        bool isShowingToggles = mShowingForState == "OneVsOne" || mShowingForState == "KOTournament";

        if (isShowingToggles) {

            bool isGlobalState = mShowingForState == "OneVsOne";
            _LeftSelection._Widget.SetText(isGlobalState ? Localization.Get("onevsone") : Localization.Get("2rounds"), true);
            _RightSelection._Widget.SetText(isGlobalState ? Localization.Get("onevsthree") : Localization.Get("3rounds"), true);
        }


        if (mSelectedTier == -1) {

            for (int i = 0; i < mStages.Count; ++i) {
                if (mSelectedSettings._Arena [i]._IsAvailableToPlay) {
                    CheckTierLockedStatus(i);
                }
            }
        }
    }

    /// <summary>
    /// Hides the panel (forcing a second hide if it is still shown), then routes by priority:
    /// friends panel if present, leaderboard if present, career map if the player came from the
    /// post-match state, and main menu otherwise. Finally it resets the static win snapshots so the
    /// next visit starts a fresh bag comparison.
    /// </summary>
    public void OnBack()
    {
        Hide();
        if (isShown) {
            Hide(true);
        }

        if (GuiSingleton<UiPlayWithFriends>.HasInstance()) {
            UiLoadingCursor.Show(true);
            DalvarenFSM.pInstance.ChangeState("ChallengeFriends");
            GuiSingleton<UiPlayWithFriends>.Instance.Show(true);
        }
        else if (UiLeaderboard.pInstance != null) {
            UiLeaderboard.ShowUI();
        }
        else if (DalvarenFSM.pInstance.pPreviousState != null && DalvarenFSM.pInstance.pPreviousState.name == "Post Match") {
            DalvarenFSM.pInstance.ChangeState("Career Map");
            StageManager.SetMode(StageManager.Mode.Saga);
            GuiSingleton<UiCommonBackground>.Instance.Hide();
            GuiSingleton<UiBottomBar>.Instance.Hide();
        }
        else {
            UiLoadingCursor.Show(true);
            DalvarenFSM.pInstance.ChangeState("MainMenu");
        }

        if (OnBackButtonClicked != null) {
            OnBackButtonClicked();
        }

        CGAchievementManager._IsRandomPlayer = false;
        mCurrentVsGlobalWins = -1;
        mCurrentKOTWins = -1;

        UiLoadingCursor.Show(false);
    }

    /// <summary>
    /// Subscribed to two events in CheckForBagReward with the count set to 2. After two calls in
    /// total it unsubscribes from both and runs the tooltip and unlock checks, which wait until the
    /// leaderboard flow is over.
    /// </summary>
    private void OnLBCallback()
    {
        mLBCallbackCount--;
        Debug.Log("OnLBCallback ");
        if (mLBCallbackCount == 0) {
            UiLeaderboard.OnFetchingRankFailed -= OnLBCallback;
            UiLBProgressPopup.OnHiding -= OnLBCallback;

            ToggleToolTipWraper();
            CheckForUnlockAnimations();
        }
    }

    public void ToggleToolTipWraper()
    {
        if (CanShowUnlockedToolTip()) {
            GameType mode = GameType.ThreeRounds;

            if (mShowingForState == "OneVsOne") {
                mode = GameType.OneVsThree;
            }

            // Unlike OnShown, this check ignores the medal override flag; the tooltip shows only
            // when the real medal total reaches the mode's requirement.
            bool isUnlocked = MedalSystemManager.GetPlayersTotalMedals() >= MedalSystemManager.GetRequiredQuanitityToUnlockMode(mode);

            if (isUnlocked) {
                StartCoroutine(ToggleToolTip(true, mode));
            }
        }
    }

    public void OnToolTipClicked()
    {
        // Comparing against the unlocked text lets a tap animate only the "win to unlock" version
        // of the tooltip.
        if (_LockedToolTip._Label.text != Localization.Get(mUnlockedToolTipKey)) {
            _LockedToolTip.GetComponent<Anim3D>().PlayDefaultAnim();
        }
    }

    /// <summary>
    /// Static entry point. On first use the panel prefab is loaded asynchronously with forState
    /// passed as user data, and OnStageSelectionLoaded shows it. Later calls reuse Instance, set
    /// the state and show it at once. A null opponent keeps the previously stored one.
    /// </summary>
    public static void ShowStageSelection(string forState, CGPlayerInfo opponet = null)
    {
        if (opponet != null) {
            mOpponetInfo = opponet;
        }

        if (Instance == null) {
            GuiManager.ShowTransitionPanel("loading", UiTransitionPanel.TextPriority.Overridable);
            ResourceManager.Load("onevsoneui.unity3d/Panel-StageSelect", OnStageSelectionLoaded, ResourceManager.ResourceType.Object, forState, true);
        }
        else {
            Instance.mShowingForState = forState;
            Instance.Show();

            // Re-lays out each stage's content table, which may have changed while the panel was
            // hidden.
            foreach (UiStageInfo stage in Instance.mStages) {
                stage._ContentTable.Reposition();
            }

            GuiManager.HideTransitionPanel();
        }
    }

    protected override void OnHidden()
    {
        base.OnHidden();
        // Clears the once-per-show guard, and blanks the opponent textures so a later friends
        // match does not briefly show the previous opponent.
        mCheckingUnlockAnimations = false;
        _LockedToolTip.gameObject.SetActive(false);

        if (_Opponet != null) {
            _Opponet._Texture.mainTexture = null;
        }

        if (_OpponetCountry != null) {
            _OpponetCountry.mainTexture = null;
        }


    }

    public static void HideStageSelection()
    {
        if (Instance != null) {
            Instance.Hide();
        }
    }

    /// <summary>
    /// Completes the first ShowStageSelection call. The instance is parented under the GUI overlay
    /// panels, and the state string comes back through inUserData. The transition panel is hidden
    /// only on success.
    /// </summary>
    private static void OnStageSelectionLoaded(ResourceEvent inEvent, string inURL, System.Object inObject, System.Object inUserData)
    {
        if (inEvent == ResourceEvent.COMPLETE) {
            GameObject obj = inObject as GameObject;

            UiStageSelection stageSelection = Utilities.Instantiate<UiStageSelection>(obj, "StageSelection", Singleton<GuiManager>.Instance._OverlayPanels.transform);

            if (stageSelection != null) {
                stageSelection.mCanSetIndex = true;
                stageSelection.mShowingForState = inUserData as string;
                stageSelection.Show();
            }
            GuiManager.HideTransitionPanel();
        }
        else if (inEvent == ResourceEvent.ERROR) {
            CGDebug.LogError("Failed to load : " + inURL, CGDebug.Mask.None, CGDebug.Priority.High);
        }
    }

    /// <summary>
    /// Called while the player drags and a stage snaps to centre. Every off-centre stage is dimmed
    /// and blocked; the centred one is enabled only if its tier is unlocked. Bag widgets depend
    /// only on whether the arena is available to play.
    /// </summary>
    private void PlayCenterAnimations()
    {
        if (mStages [GetIndexByType()] != null) {
            for (int i = 0; i < mStages.Count; i++) {
                bool isDisabled;

                // Compares the stage's animation object with the centred object reported by
                // UICenterOnChild.
                if (mStages [i]._Anim.gameObject == mCenterdObject) {
                    mStages [i]._Anim.Play("CenterIn");
                    // Passes the stage's tier id to IsTierLocked, which uses that value both as an
                    // index into _Arena and as the tier id.
                    isDisabled = IsTierLocked(mStages [i]._Id);
                }
                else {
                    isDisabled = true;
                    mStages [i]._Anim.Play("CenterOut");
                }

                if (isDisabled) {
                    mStages [i]._Texture.color = mStages [i]._DisableColor;
                }
                else {
                    mStages [i]._Texture.color = Color.white;
                }

                mStages [i]._Blocker.enabled = isDisabled;
                mStages [i]._Blocker.gameObject.SetActive(isDisabled);
                mStages [i]._DisableDummy.SetActive(isDisabled);
                mStages [i]._BagProgressTemplate._BagButton.isEnabled = mSelectedSettings._Arena [i]._IsAvailableToPlay;
                mStages [i]._BagProgressTemplate._MedalIcon.color = mSelectedSettings._Arena [i]._IsAvailableToPlay ? Color.white : mStages [i]._DisableColor;
                mStages [i]._BagProgressTemplate._ProgressLbl.color = mSelectedSettings._Arena [i]._IsAvailableToPlay ? Color.white : mStages [i]._DisableColor;
            }
        }
    }

    /// <summary>
    /// True only for the two toggle states and only until the player has ever clicked the right
    /// toggle, as recorded by SetToggleClickedStatus.
    /// </summary>
    private bool CanShowUnlockedToolTip()
    {
        if (mShowingForState == "OneVsOne") {
            if (!UserData.pInstance.VsGlobalToggleClicked) {
                return true;
            }
        }
        else if (mShowingForState == "KOTournament") {
            if (!UserData.pInstance.TournamentToggleClicked) {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Shows the tooltip with either the unlocked text or the number of medals still missing. After
    /// the configured delay (default 5 seconds), it plays the tooltip's default animation, only for
    /// the locked variant and only if the tooltip is still visible.
    /// </summary>
    private System.Collections.IEnumerator ToggleToolTip(bool unlocked, GameType type)
    {
        float delay = GameDataConfig.GetInt("ToolTipDelay", 5);

        UIWidget widget = _LockedToolTip.GetComponent<UIWidget>();
        _LockedToolTip.gameObject.SetActive(true);

        // The tooltip may have faded to zero alpha last time, so it is made visible again before
        // the new text is set.
        if (widget.alpha == 0) {
            widget.alpha = 1;
        }

        if (unlocked) {
            _LockedToolTip._Label.text = Localization.Get(mUnlockedToolTipKey);
        }
        else {
             _LockedToolTip._Label.text = string.Format(Localization.Get("win_to_unlock"), MedalSystemManager.GetRequiredQuanitityToUnlockMode(type) - MedalSystemManager.GetPlayersTotalMedals());
        }

        yield return new WaitForSeconds(delay);

        if (_LockedToolTip.gameObject.activeInHierarchy && !unlocked) {
            _LockedToolTip.GetComponent<Anim3D>().PlayDefaultAnim();
        }

    }

    /// <summary>
    /// Fills the friends-state header with both players' medals, pictures and flags. The opponent
    /// comes from the static mOpponetInfo, so ShowStageSelection must have received an opponent at
    /// least once.
    /// </summary>
    private void SetUpPlayerData()
    {
        _Player._Label.text = MedalSystemManager.GetCurrentMedalCount().ToString();
        _Player._Texture.GetComponent<UIProfilePicture2D>().UserID = UserData.GetPlayerID();
        _PlayerCountry.mainTexture = UserData.GetCountryFlag();

        _Opponet.GetComponent<UILabel>().text = mOpponetInfo.Name;
        _Opponet._Label.text = mOpponetInfo._CurrentMedals.ToString();
        _OpponetCountry.mainTexture = UserData.GetCountryFlag(mOpponetInfo._Country);


        UIProfilePicture2D profilePicture = _Opponet._Texture.GetComponent<UIProfilePicture2D>();
        // Reassigning the same user id may not reload the picture, so the same-id case asks for an
        // explicit refresh.
        if (profilePicture.UserID == mOpponetInfo._UUID) {
            profilePicture.UpdatePicture();
        }
        else {
            profilePicture.UserID = mOpponetInfo._UUID;
        }
    }

    /// <summary>
    /// Persists, once per flag, that the player has opened the right-hand mode. Other game types
    /// are ignored, which is why OnUpdatingToggle can pass any type through.
    /// </summary>
    private void SetToggleClickedStatus(GameType type)
    {
        if (type == GameType.OneVsThree && !UserData.pInstance.VsGlobalToggleClicked) {
            UserData.pInstance.VsGlobalToggleClicked = true;
            UserData.Save();
        }
        else if (type == GameType.ThreeRounds && !UserData.pInstance.TournamentToggleClicked) {
            UserData.pInstance.TournamentToggleClicked = true;
            UserData.Save();
        }
    }

    private void OnDragStarted()
    {
        isDraging = true;
    }

    private void OnStopedMoveing()
    {
        isDraging = false;
    }

    /// <summary>
    /// Snap notifications are always recorded, but the animations play only during a user drag, or
    /// when CheckForTierUnlockAnimations sets isDraging before centring.
    /// </summary>
    private void OnWidgetCenter(GameObject centeredObject)
    {
        mCenterdObject = centeredObject;
        if (isDraging) {
            PlayCenterAnimations();
        }
    }

    /// <summary>
    /// Jumps the scroll view to the stored stage with the centring component disabled, so it does
    /// not pull the view elsewhere. The origin is the absolute scroll x. Example: view at x -400
    /// and stage at x 600 give an x offset of 200, so the view moves by -200.
    /// </summary>
    private void UpdateCenterItem()
    {
        mCenterOnChild.enabled = false;

        Transform centerdObj = mStages [GetIndexByType()]._Anim.transform;

        Vector3 originPos = new Vector3(Math.Abs(_ScrollView.transform.localPosition.x), 0, 0);
        Vector3 offset = centerdObj.localPosition - originPos;

        _ScrollView.MoveRelative(-offset);

        for (int i = 0; i < mStages.Count; ++i) {
            if (i == GetIndexByType()) {
                mStages [i].PlayAnim("ForceCenterIn");
                mStages [i]._Blocker.enabled = false;
                mStages [i]._Blocker.gameObject.SetActive(false);
                mCenterdObject = mStages [i].gameObject;
            }
            else {
                mStages [i].PlayAnim("ForceCenterOut");
                mStages [i]._Blocker.enabled = true;
                mStages [i]._Blocker.gameObject.SetActive(true);
            }
        }
        mCenterOnChild.enabled = true;
    }

    /// <summary>
    /// After a match, works out whether the selected tier gained a win since it was picked. A
    /// change shows the bag progress animation; otherwise only the bars are refreshed. The FTUE
    /// branch covers players still in the bot tutorial who have the stored "PMSAFB" value above
    /// zero.
    /// </summary>
    private void CheckForBagReward()
    {
        if (KOTournamentManager.CurrentGameType == GameType.WithFriends || mDidWinABag) {
            return;
        }
            
        UpdateTierBag();

        if (!Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialvsBot") && UserData.GetInt("PMSAFB", -1) > 0) {
            ShowBagProgress(KOTournamentManager.CurrentTier, GameType.OneVsOne, "FTUE", true);
        }
        else if (mSelectedTier >= 0) {
            int totalWins = 0;
            string tierBagId = UserData.pInstance.GetTierBagForMode(mSelectedTier, KOTournamentManager.CurrentGameType).ID;

            if (KOTournamentManager.CurrentGameType == GameType.OneVsOne || KOTournamentManager.CurrentGameType == GameType.OneVsThree) {
                // Both modes of a pair share a tier's bag, so their wins are summed. Example: 3
                // one-vs-one wins plus 2 one-vs-three wins give 5; a snapshot of 4 means one new
                // win.
                totalWins = UserData.pInstance.GetTierInfoForMode(mSelectedTier, GameType.OneVsOne).TotalWins + UserData.pInstance.GetTierInfoForMode(mSelectedTier, GameType.OneVsThree).TotalWins;

                if (mCurrentVsGlobalWins < 0) {
                    mCurrentVsGlobalWins = totalWins;
                }


                if (mCurrentVsGlobalWins != totalWins) {
                    mCurrentVsGlobalWins = totalWins;

                    // The tooltip and unlock checks are deferred until OnLBCallback has seen two
                    // callbacks from the leaderboard flow.
                    mLBCallbackCount = 2;
                    UiLeaderboard.OnFetchingRankFailed += OnLBCallback;
                    UiLBProgressPopup.OnHiding += OnLBCallback;
                    ShowBagProgress(mSelectedTier, KOTournamentManager.CurrentGameType, tierBagId, false);
                }
                else {
                    // A one-time leaderboard rank check, limited by a PlayerPrefs flag to players
                    // who have finished the bot matches and played more than one match.
                    if (SHBasicsTutorialFlowManager.FinishedBotMatches() && 
                        !PlayerPrefs.HasKey("LbSnapShotShown") && UserData.pInstance.GetPlayersTotalMatches() > 1) {
                        PlayerPrefs.SetInt("LbSnapShotShown", 1);
                        UiLeaderboard.CheckPlayerRankedUpOrNot();
                    }
                    UpdateBagProgress();
                    CheckForUnlockAnimations();
                }
            }
            else if (KOTournamentManager.CurrentGameType == GameType.TwoRounds || KOTournamentManager.CurrentGameType == GameType.ThreeRounds) {
                totalWins = UserData.pInstance.GetTierInfoForMode(mSelectedTier, GameType.TwoRounds).TotalWins + UserData.pInstance.GetTierInfoForMode(mSelectedTier, GameType.ThreeRounds).TotalWins;

                if (mCurrentKOTWins < 0) {
                    mCurrentKOTWins = totalWins;
                }

                if (mCurrentKOTWins != totalWins) {
                    mCurrentKOTWins = totalWins;
                    ShowBagProgress(mSelectedTier, KOTournamentManager.CurrentGameType, tierBagId, false);
                }
                else {
                    UpdateBagProgress();
                }
            }
        }
        else if (!mDidWinABag) {
            UpdateBagProgress();
        }
    }

    /// <summary>
    /// On a fresh arrival, asks the medal system whether any arena of the current settings has a
    /// bag owed for the current state. The first one found becomes the selected tier and its bag
    /// animation plays; otherwise only the unlock animations are checked.
    /// </summary>
    private void CheckForPreviousWonBags()
    {
        if (KOTournamentManager.CurrentGameType == GameType.WithFriends) {

            return;
        }

        string curState = DalvarenFSM.pInstance.current.name;
        UpdateTierBag();


        if (mSelectedSettings != null) {
            // The flag ends as true only if the loop broke on an owed bag, since every
            // non-matching arena resets it to false.
            for (int i = 0; i < mSelectedSettings._Arena.Length; i++) {
                if (MedalSystemManager.CanRewardBagForState(curState, mSelectedSettings._Arena [i]._Id)) {
                    mDidWinABag = true;
                    mSelectedTier = mSelectedSettings._Arena [i]._Id;
                    KOTournamentManager.CurrentTier = mSelectedTier;
                    break;
                }
                else {
                    mDidWinABag = false;
                }
            }
        }

        if (mDidWinABag) {
            string tierBagId = UserData.pInstance.GetTierBagForMode(mSelectedTier, KOTournamentManager.CurrentGameType).ID;
            ShowBagProgress(mSelectedTier, KOTournamentManager.CurrentGameType, tierBagId);
        }
        else {
            CheckForUnlockAnimations();
        }
    }

    /// <summary>
    /// Handler for a stage click; the clicked object's name is matched against arena names, which
    /// PopulateStages assigns. A locked match is ignored. An unlocked match the player cannot
    /// afford opens the soft-currency shop and clears the tier; an affordable one is recorded, has
    /// its win snapshot taken and raises OnStageSelection.
    /// </summary>
    public void OnSelectingMode(GameObject go)
    {
        foreach (CGMatchArenaSettings.CGMatchAreana arena in mSelectedSettings._Arena) {
            if (go.name == arena._Name && !IsTierLocked(arena._Id)) {

                if (UserData.pInstance.SoftCurrency >= arena._BetAmount) {

                    mStageSelected = go;
                    mSelectedTier = arena._Id;
                    KOTournamentManager.CurrentTier = arena._Id;

                    if (DalvarenFSM.pInstance.current.name == "OneVsOne") {
                        // The snapshot taken here is the baseline that CheckForBagReward compares
                        // against after the match.
                        mCurrentVsGlobalWins = UserData.pInstance.GetTierInfoForMode(arena._Id, GameType.OneVsOne).TotalWins + UserData.pInstance.GetTierInfoForMode(arena._Id, GameType.OneVsThree).TotalWins;
                        if (GuiSingleton<UiMainMenu>.HasInstance()) {
                            GuiSingleton<UiMainMenu>.Instance._LastShownVsStageUI = false;
                        }
                    }
                    else if (DalvarenFSM.pInstance.current.name == "KOTournament") {
                        mCurrentKOTWins = UserData.pInstance.GetTierInfoForMode(arena._Id, GameType.TwoRounds).TotalWins + UserData.pInstance.GetTierInfoForMode(arena._Id, GameType.ThreeRounds).TotalWins;
                        if (GuiSingleton<UiMainMenu>.HasInstance()) {
                            GuiSingleton<UiMainMenu>.Instance._LastShownTournamentUI = false;
                        }
                    }

                    // Opening the gate and then storing with enabled false pins this index for the
                    // mode, so PopulateStages does not move the selection on the next visit.
                    mCanSetIndex = true;
                    int curIndex = mStages.IndexOf(mStages.Find(p => p._Id == mSelectedTier));
                    SetIndexByType(curIndex >= 0 ? curIndex : 0, false);
                    mCanSetIndex = false;
                    GuiSingleton<UiTopBar>.Instance.Hide();

                    if (OnStageSelection != null) {
                        OnStageSelection(arena);
                    }

                    break;
                }
                else {
                    UiShop.LoadStoreWithType(CurrencyType.SoftCurrency, true);
                    mSelectedTier = -1;
                    KOTournamentManager.CurrentTier = -1;
                }
            }
        }
    }

    /// <summary>
    /// Replays the last picked stage, so mStageSelected must have been set by an earlier
    /// OnSelectingMode.
    /// </summary>
    private void OnNewMatchButtonClicked()
    {
        OnSelectingMode(mStageSelected);
    }

    public void OnSelectingInfo()
    {

    }

    /// <summary>
    /// Applies the current toggle: chooses cached settings, records the last used toggle and sets
    /// the global game type. The left toggle maps to OneVsOne or TwoRounds, the right to OneVsThree
    /// or ThreeRounds, and the friends state always uses the 1v1 settings. If the settings are not
    /// cached yet they are loaded and OnSettingLoadEvent builds the grid; otherwise the grid is
    /// rebuilt at once.
    /// </summary>
    public void OnUpdatingToggle()
    {
        RepositionToggleGroup();

        if (mShowingForState == "OneVsOne") {

            mSelectedSettings = _LeftSelection._Toggle.value ? mOneVsOneArenaSettings : mOneVsThreeArenaSettings;
            mVsGlobalToggleSelection = _LeftSelection._Toggle.value ? _LeftSelection._Toggle : _RightSelection._Toggle;
            KOTournamentManager.CurrentGameType = _LeftSelection._Toggle.value ? GameType.OneVsOne : GameType.OneVsThree;
            SetToggleClickedStatus(KOTournamentManager.CurrentGameType);
            GuiSingleton<UiCommonBackground>.Instance.Show();
        }
        else if (mShowingForState == "KOTournament") {

            mSelectedSettings = _LeftSelection._Toggle.value ? m2RoundsTournamentSettings : m3RoundsTournamentSettings;
            mTournamentToggleSelection = _LeftSelection._Toggle.value ? _LeftSelection._Toggle : _RightSelection._Toggle;
            KOTournamentManager.CurrentGameType = _LeftSelection._Toggle.value ? GameType.TwoRounds : GameType.ThreeRounds;
            if (KOTournamentManager.CurrentGameType == GameType.ThreeRounds) {
                SetToggleClickedStatus(KOTournamentManager.CurrentGameType);
            }
            GuiSingleton<UiCommonBackground>.Instance.Show();
        }
        else if (mShowingForState == "ChallengeFriends") {
            mSelectedSettings = mOneVsOneArenaSettings;
            KOTournamentManager.CurrentGameType = GameType.WithFriends;

            GuiSingleton<UiCommonBackground>.Instance.Show();
        }

        if (_LockedToolTip.gameObject.activeInHierarchy && _RightSelection._Toggle.value) {
            _LockedToolTip.GetComponent<Anim3D>().PlayDefaultAnim();
        }

        // Only the active side's button keeps its default animation looping; the other side's is
        // stopped first.
        if (_LeftSelection._Toggle.value) {
            if (_RightSelection._ButtonAnim.IsPlaying(_RightSelection._ButtonAnim._DefaultAnim)) {
                _RightSelection._ButtonAnim.Stop();
            }
            _LeftSelection._ButtonAnim.PlayDefaultAnim();
        }
        else {
            if (_LeftSelection._ButtonAnim.IsPlaying(_LeftSelection._ButtonAnim._DefaultAnim)) {
                _LeftSelection._ButtonAnim.Stop();
            }
            _RightSelection._ButtonAnim.PlayDefaultAnim();

        }

        if (mSelectedSettings == null) {
            UiLoadingCursor.Show(true);

            if (mShowingForState == "OneVsOne") {
                if (_LeftSelection._Toggle.value) {
                    ResourceManager.Load("onevsonedata.unity3d/OneVsOne", OnSettingLoadEvent, ResourceManager.ResourceType.Object, null, true);
                }
                else {
                    ResourceManager.Load("onevsonedata.unity3d/OneVsThree", OnSettingLoadEvent, ResourceManager.ResourceType.Object, null, true);
                }
            }
            else if (mShowingForState == "KOTournament") {

                if (_LeftSelection._Toggle.value) {
                    ResourceManager.Load("tournamentsettings.unity3d/KOTournament2Rounds", OnSettingLoadEvent, ResourceManager.ResourceType.Object, null, true);
                }
                else {
                    ResourceManager.Load("tournamentsettings.unity3d/KOTournament3Rounds", OnSettingLoadEvent, ResourceManager.ResourceType.Object, null, true);
                }
            }
            else if (mShowingForState == "ChallengeFriends") {
                ResourceManager.Load("onevsonedata.unity3d/OneVsOne", OnSettingLoadEvent, ResourceManager.ResourceType.Object, null, true);
            }
        }
        else {
            PopulateStages();
        }
    }

    /// <summary>
    /// Each group label follows its toggle: to the active sprite's position when on, otherwise to
    /// the toggle's own position.
    /// </summary>
    public void RepositionToggleGroup()
    {
        _LeftGroup.transform.localPosition = _LeftSelection._Toggle.value ? _LeftSelection._Toggle.activeSprite.transform.localPosition : _LeftSelection._Toggle.transform.localPosition;
        _RightGroup.transform.localPosition = _RightSelection._Toggle.value ? _RightSelection._Toggle.activeSprite.transform.localPosition : _RightSelection._Toggle.transform.localPosition;
    }

    /// <summary>
    /// Moves all current stages into the hidden pool, then rebuilds one stage per arena, reusing
    /// pooled widgets first and instantiating from the template only when the pool is empty. It
    /// picks the stage to centre, refreshes online counts and schedules UpdateCenterItem.
    /// mSelectedSettings must be set before this runs.
    /// </summary>
    private void PopulateStages()
    {
        for (int i = 0; i < mStages.Count; i++) {
            mStages [i].transform.parent = mStagePool.transform;
            mStages [i].gameObject.SetActive(false);
        }

        mStages.Clear();

        bool selectionModeSet = false;

        for (int j = 0; j < mSelectedSettings._Arena.Length; j++) {
            UiStageInfo stageInfo = null;

            if (mStagePool.transform.childCount == 0) {
                stageInfo = Utilities.Instantiate<UiStageInfo>(_StageTemplate, mSelectedSettings._Arena [j]._Name, _Grid.transform);// Instantiate stages for the 1st time
            }
            else {
                Transform stage = mStagePool.transform.GetChild(0);
                stage.transform.parent = _Grid.transform;
                stageInfo = stage.GetComponent<UiStageInfo>();// Reuse previous instantiation
            }

            stageInfo._Id = mSelectedSettings._Arena [j]._Id;
            mStages.Add(stageInfo);
            stageInfo.SetStageInfo(mSelectedSettings._Arena [j]);

            RefreshOnlinePlayers(mSelectedSettings._Arena [j], stageInfo);

            if (mSelectedSettings._Arena [j]._IsAvailableToPlay) {
                stageInfo.name = mSelectedSettings._Arena [j]._Name;

                if (!mDidWinABag) {
                    // The centred stage defaults to the last available, unlocked arena whose bet
                    // is below the player's soft currency. Example: bets 100, 500 and 2000 with
                    // 600 coins select index 1. With fewer coins than the first bet, every
                    // unlocked arena passes and the last one wins.
                    if (UserData.pInstance.SoftCurrency > mSelectedSettings._Arena [j]._BetAmount || UserData.pInstance.SoftCurrency < mSelectedSettings._Arena [0]._BetAmount) {
                        if (!stageInfo._LockedState.activeInHierarchy)
                            SetIndexByType(j, true);
                    }
                }
                else if (mSelectedSettings._Arena [j]._Id == mSelectedTier && !selectionModeSet) {
                    SetIndexByType(j, true);
                }

            }

            stageInfo._ComingSoon.SetActive(!mSelectedSettings._Arena [j]._IsAvailableToPlay);
        }
        // From here on, online player counts refresh only when their timer expires.
        mFirstVisit = false;
        _StageTemplate.SetActive(false);
        _Grid.Reposition();

        // Delayed slightly so the grid reposition above has placed the stages before the view is
        // moved to them.
        Invoke("UpdateCenterItem", 0.05f);

        UiLoadingCursor.Show(false);

        // Closes the gate, so only modes whose index is still marked enabled can be changed by
        // later automatic selection.
        mCanSetIndex = false;
    }

    /// <summary>
    /// With false, both buttons' default animations stop; with true, only the selected side's
    /// button plays.
    /// </summary>
    public void PlayButtonAnimOnBagSlotShown(bool playAnim)
    {
        if (!playAnim) {
            if (_RightSelection._ButtonAnim.IsPlaying(_RightSelection._ButtonAnim._DefaultAnim) || _LeftSelection._ButtonAnim.IsPlaying(_LeftSelection._ButtonAnim._DefaultAnim)) {
                _RightSelection._ButtonAnim.Stop();
                _LeftSelection._ButtonAnim.Stop();
            }
        }
        else if (_RightSelection._Toggle.value) {
            _RightSelection._ButtonAnim.PlayDefaultAnim();
        }
        else {
            _LeftSelection._ButtonAnim.PlayDefaultAnim();
        }

    }

    /// <summary>
    /// Input is blocked before the stage is looked up, even when nothing is shown;
    /// UpdateBagProgress or the tier-unlock check turns it back on. Nothing is shown for the
    /// friends mode, an empty grid or a negative tier.
    /// </summary>
    public void ShowBagProgress(int inTier, GameType inGameType, string inBagID, bool isFirstBag = false)
    {
        DisableDragAndTouch(true);

        if (KOTournamentManager.CurrentGameType != GameType.WithFriends && mStages.Count > 0 && inTier >= 0) {
            UiStageInfo stage = mStages.Find(p => p._Id == inTier);

            if (stage != null) {
                stage.ShowBagProgress(inTier, inGameType, inBagID, isFirstBag);
            }
        }

    }

    public void DisableDragAndTouch(bool inStatus = true)
    {
        mBackBtnCollider.SetDisabled(inStatus);
        _DisableTouch.SetActive(inStatus);
        _DisableDrag.SetActive(inStatus);
    }

    /// <summary>
    /// Ends any bag-win state and refreshes each stage's bag bar by the arena id at the same index.
    /// </summary>
    public void UpdateBagProgress(bool disableTouch = false)
    {
        mDidWinABag = false;
        Instance.DisableDragAndTouch(disableTouch);

        for (int i = 0; i < mStages.Count; ++i) {
            mStages [i].SetBagProgress(mSelectedSettings._Arena [i]._Id);
        }
    }

    //using these list of parthools to reset Tier Info based on the Tier ID.
    private void UpdateTierBag()
    {
        // A tier whose one-vs-one record has no bag, once the bot tutorial is done, gets its
        // medals reset and its progress bar redrawn after UpdateBag has run.
        for (int i = 0; i < mStages.Count; i++) {
            UserData.GameMode.Tier tier = UserData.pInstance.GetTierInfoForMode(mSelectedSettings._Arena [i]._Id, GameType.OneVsOne);
            bool shouldTriggerWinBag = tier._Bag == null && Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialvsBot");

            if (shouldTriggerWinBag) {
                tier.ResetMedals();
            }

            UpdateBag(mSelectedSettings._Arena [i]._Id, KOTournamentManager.CurrentGameType);

            if (shouldTriggerWinBag) {
                mStages [i].SetBagProgress(mSelectedSettings._Arena [i]._Id);
            }
        }
    }

    /// <summary>
    /// Looks the stage up by tier id, not position; unknown ids are ignored.
    /// </summary>
    public void UpdateBagTextureFor(int inTier)
    {
        UiStageInfo stage = mStages.Find(p => p._Id == inTier);

        if (stage) {
            stage.SetBagTexture(inTier);
        }
    }

    public void StartHighlightTierTutorial()
    {
        StartCoroutine(HighlighTierTutorial());
    }

    /// <summary>
    /// The timer key combines the game type and arena id, for example "RefreshTimerKey_OneVsOne_2",
    /// and stores the next refresh time as invariant-culture text. Counts refresh when the key is
    /// missing or due, and on the first grid build of this instance. The interval comes from
    /// mSelectedSettings.
    /// </summary>
    private void RefreshOnlinePlayers(CGMatchArenaSettings.CGMatchAreana inSettings, UiStageInfo stageInfo)
    {
        string key = _RefreshTimerKey + "_" + KOTournamentManager.CurrentGameType + "_" + inSettings._Id.ToString();
        // A stored time that does not parse counts as due.
        DateTime nextRefreshTime;

        if (!PlayerPrefs.HasKey(key)) {
            PlayerPrefs.SetString(key, DateTime.Now.AddSeconds(mSelectedSettings._RefreshOnlinePlayersTimerInSeconds).ToString(CultureInfo.InvariantCulture));
            PlayerPrefs.Save();
            stageInfo.SetOnlinePlayers(inSettings);
        }
        else if (!DateTime.TryParse(PlayerPrefs.GetString(key), CultureInfo.InvariantCulture, DateTimeStyles.None, out nextRefreshTime) || nextRefreshTime.Subtract(DateTime.Now).TotalSeconds <= 0 || mFirstVisit) {
            PlayerPrefs.SetString(key, DateTime.Now.AddSeconds(mSelectedSettings._RefreshOnlinePlayersTimerInSeconds).ToString(CultureInfo.InvariantCulture));
            PlayerPrefs.Save();
            stageInfo.SetOnlinePlayers(inSettings);
        }
    }

    /// <summary>
    /// Waits two frames so the freshly built stages exist before the tutorial targets the first
    /// stage's collider.
    /// </summary>
    private System.Collections.IEnumerator HighlighTierTutorial()
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        if (!Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialHighlightFirstTier")) {
            Tutorial tier = Singleton<TutorialManager>.Instance.GetTutorial("TutorialHighlightFirstTier");

            if (tier != null && tier.target == null) {
                tier.target = mStages [0].GetComponent<BoxCollider>();
            }

            Singleton<TutorialManager>.Instance.StartTutorial("TutorialHighlightFirstTier");
            Singleton<TutorialManager>.Instance.OnTutorialFinsihed += OnTutorialFinished;
            // The back button stays hidden until the bot tutorial is complete, but is shown while
            // this highlight tutorial runs.
            _BackButton.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Unsubscribes on the first finished tutorial of any kind. When it is the highlight tutorial,
    /// it records the funnel step and clicks the first stage for the player by sending OnClick to
    /// its button.
    /// </summary>
    private void OnTutorialFinished(Tutorial inTutorial)
    {
        Singleton<TutorialManager>.Instance.OnTutorialFinsihed -= OnTutorialFinished;

        if (inTutorial.name == "TutorialHighlightFirstTier") {
            CGAnalyticsManager.SendFunnelEvent(CGAnalyticEventsData.pInstance._GameProgressFunnel, CGAnalyticEventsData.pInstance._TierOneSelect);

            mStages [0].GetComponent<UIButton>().SendMessage("OnClick");
        }
    }

    /// <summary>
    /// Stores the index only for the current game type, and only if that mode is still writable or
    /// the global gate is open; the enabled argument becomes the mode's new write permission. Game
    /// types without a case are ignored.
    /// </summary>
    private void SetIndexByType(int index, bool enabled)
    {
        switch (KOTournamentManager.CurrentGameType) {

            case GameType.OneVsOne: {
                    if (mVsGlobalSet || mCanSetIndex) {
                        mCurrentVsGlobalIndex = index;
                        mVsGlobalSet = enabled;
                    }
                }
                break;

            case GameType.OneVsThree: {
                    if (mVsThreeGlobalSet || mCanSetIndex) {
                        mCurrentVsThreeGlobalIndex = index;
                        mVsThreeGlobalSet = enabled;
                    }
                }
                break;

            case GameType.TwoRounds: {
                    if (mTournamentSet || mCanSetIndex) {
                        mCurrentTournamentIndex = index;
                        mTournamentSet = enabled;
                    }
                }
                break;
            case GameType.ThreeRounds: {
                    if (mThreeRoundTournamentSet || mCanSetIndex) {
                        mCurrentThreeRoundTournamentIndex = index;
                        mThreeRoundTournamentSet = enabled;
                    }
                }
                break;
            case GameType.WithFriends: {
                    if (mFriendsSet || mCanSetIndex) {
                        mCurrentFriendsIndex = index;
                        mFriendsSet = enabled;
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Returns the stored index for the current game type, or 0 for unknown types, negative values
    /// and any time the bot tutorial is unfinished, so new players always land on the first stage.
    /// </summary>
    private int GetIndexByType()
    {
        int index = 0;

        switch (KOTournamentManager.CurrentGameType) {
            case GameType.OneVsOne: {
                    index = mCurrentVsGlobalIndex;
                }
                break;
            case GameType.OneVsThree: {
                    index = mCurrentVsThreeGlobalIndex;
                }
                break;
            case GameType.TwoRounds: {

                    index = mCurrentTournamentIndex;
                }
                break;
            case GameType.ThreeRounds: {

                    index = mCurrentThreeRoundTournamentIndex;
                }
                break;
            case GameType.WithFriends: {
                    index = mCurrentFriendsIndex;
                }
                break;
        }


        if (!Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialvsBot")) {
            index = 0;
        }

        return index >= 0 ? index : 0;
    }

    /// <summary>
    /// Refreshes one stage's lock overlay, bag widgets and dimming. A tier is locked when its
    /// cumulative medal requirement exceeds the player's medals (example: 40 needed with 25 held
    /// shows 15 more), unless the override flag is set; unavailable arenas count as locked and show
    /// "coming soon". Blocker and texture colour change only for the centred stage.
    /// </summary>
    private void CheckTierLockedStatus(int index)
    {
        bool isTierLocked = false;

        if (mSelectedSettings._Arena [index]._IsAvailableToPlay) {
            int playersTotalMedals = MedalSystemManager.GetPlayersTotalMedals();
            int amountRequired = MedalSystemManager.GetTotalAmountToUnlockTier(mSelectedSettings._Arena [index]._Id, KOTournamentManager.CurrentGameType);
            isTierLocked = amountRequired > playersTotalMedals;

            if (isTierLocked) {
                // The remaining-medal text is set before the override is applied, so it is still
                // filled in when the override unlocks the tier.
                mStages [index].SetUnlockMedals(amountRequired - playersTotalMedals);
            }

            if (MedalSystemManager._OverrideMedalsCountForTiers) {
                isTierLocked = false;
            }

            if (mStages [index]._LockedState != null) {
                mStages [index]._LockedState.SetActive(isTierLocked);
            }
        }
        else {
            isTierLocked = true;

            if (mStages [index]._ComingSoon != null) {
                mStages [index]._ComingSoon.SetActive(true);
            }

        }
        mStages [index]._BagProgressTemplate._BagButton.isEnabled = mSelectedSettings._Arena [index]._IsAvailableToPlay;
        mStages [index]._BagProgressTemplate._MedalIcon.color = mSelectedSettings._Arena [index]._IsAvailableToPlay ? Color.white : mStages [index]._DisableColor;
        mStages [index]._BagProgressTemplate._ProgressLbl.color = mSelectedSettings._Arena [index]._IsAvailableToPlay ? Color.white : mStages [index]._DisableColor;

        if (mStages [index]._DisableDummy != null) {
            mStages [index]._DisableDummy.SetActive(isTierLocked);
        }

        if (mStages [index].gameObject == mCenterdObject) {
            mStages [index]._Blocker.enabled = isTierLocked;
            mStages [index]._Blocker.gameObject.SetActive(isTierLocked);
            if (isTierLocked) {
                mStages [index]._Texture.color = mStages [index]._DisableColor;
            }
            else {
                mStages [index]._Texture.color = Color.white;
            }
        }
    }

    /// <summary>
    /// inTier serves as the index into _Arena and as the tier id passed to the medal system.
    /// </summary>
    private bool IsTierLocked(int inTier)
    {
        if (!mSelectedSettings._Arena [inTier]._IsAvailableToPlay) {
            return true;
        }

        int playersTotalMedals = MedalSystemManager.GetPlayersTotalMedals();
        int amountRequired = MedalSystemManager.GetTotalAmountToUnlockTier(inTier, KOTournamentManager.CurrentGameType);
        bool isTierLocked = amountRequired > playersTotalMedals;

        if (MedalSystemManager._OverrideMedalsCountForTiers) {
            isTierLocked = false;
        }

        return isTierLocked;
    }

    /// <summary>
    /// Runs the mode and tier unlock checks at most once per showing; the guard is cleared in
    /// OnHidden.
    /// </summary>
    private void CheckForUnlockAnimations()
    {
        if (mCheckingUnlockAnimations) {
            return;
        }

        mCheckingUnlockAnimations = true;
        CheckForModeUnlockAnimations();
        CheckForTierUnlockAnimations();
    }

    private void CheckForModeUnlockAnimations()
    {
        // The mode is taken from the FSM's current state name; any state other than "OneVsOne" is
        // treated as the tournament's 3-round mode.
        GameType mode = (DalvarenFSM.pInstance.current.name == "OneVsOne") ? GameType.OneVsThree : GameType.ThreeRounds;
        int playerMedals = MedalSystemManager.GetPlayersTotalMedals();
        bool isUnlocked = playerMedals >= MedalSystemManager.GetRequiredQuanitityToUnlockMode(mode) || MedalSystemManager._OverrideMedalsCountForTiers;
        string key = "UnlockedGameType_" + DalvarenFSM.pInstance.current.name;
        bool hasKey = UserData.HasKey(key);

        // The stored key marks that the unlock animation has already played for this state. The
        // first time the mode is open, the animation plays and the key is saved; until then the
        // lock icon is shown and the animation is reset.
        if (!hasKey) {
            if (isUnlocked) {
                _RightSelection._Widget._Sprite.gameObject.SetActive(false);
                _RightSelection._UnLockedAnim3D.Play("Unlock");
                UserData.AddData(key, 0);
                UserData.Save();

            }
            else {
                if (_RightSelection._Locked != null)
                    _RightSelection._Locked.gameObject.SetActive(!isUnlocked);
                _RightSelection._Widget._Sprite.gameObject.SetActive(isUnlocked);
                _RightSelection._UnLockedAnim3D._Anims.ForEach(p => p.Reset(true));
            }
        }
        else {
            if (_RightSelection._Locked != null)
                _RightSelection._Locked.gameObject.SetActive(!isUnlocked);
            _RightSelection._Widget._Sprite.gameObject.SetActive(isUnlocked);
        }

        // Called on each check while 1v3 is open, not only on the first unlock.
        if (mode == GameType.OneVsThree && isUnlocked) {
            CGGooglePlayAchievementManager.Instance.IncrementAchievement(23, 1);
        }
    }

    /// <summary>
    /// Starting at the first stage with an active lock overlay, finds the first stage that is now
    /// unlocked and whose per-index key is not stored. It plays that stage's unlock animation,
    /// records the key and centres the view on it. Only one unlock plays per call; when none plays,
    /// input is re-enabled and every stage's lock state is refreshed.
    /// </summary>
    public void CheckForTierUnlockAnimations()
    {
        int lockedTier = mStages.IndexOf(mStages.Find(p => p._LockedState.activeInHierarchy));
        string key = "PlayedTierUnlockAnim_";
        bool isWinAnimPlaying = false;

        if (lockedTier >= 0) {
            for (int i = lockedTier; i < mStages.Count; ++i) {
                string newKey = key + i;

                // The key uses the stage's position in the list, not its tier id. Example: stages
                // 0 and 1 open and stage 2 newly reachable stores "PlayedTierUnlockAnim_2".
                if (!UserData.HasKey(newKey) && !IsTierLocked(mStages [i]._Id)) {
                    DisableDragAndTouch(true);
                    mStages [i].PlayTierUnlockedAnimation();
                    UserData.AddData(newKey, 1);
                    UserData.Save();
                    mCanSetIndex = true;
                    SetIndexByType(i, true);
                    // Set so that OnWidgetCenter plays the centre animations for this programmatic
                    // centring, as it does for a user drag.
                    isDraging = true;
                    _ScrollView.centerOnChild.CenterOn(mStages [i].transform);

                    mCanSetIndex = false;

                    isWinAnimPlaying = true;
                    break;
                }// end if keyexists

            }// end for

            if (!isWinAnimPlaying) {
                DisableDragAndTouch(false);
            }
        } // end if above tier
        else {
            DisableDragAndTouch(false);
        }
        if (!isWinAnimPlaying) {
            for (int i = 0; i < mStages.Count; ++i) {
                CheckTierLockedStatus(i);
            }
        }
    }

    /// <summary>
    /// Shows a popup for the locked right toggle, with the required medal total as the title and
    /// the remaining medals plus the mode name as the message.
    /// </summary>
    public void OnLockedToggleClicked()
    {
        bool isGlobal = mShowingForState == "OneVsOne";
        int requiredMedalCount = 0;
        GameType mode = GameType.OneVsThree;

        if (isGlobal) {
            requiredMedalCount = MedalSystemManager.GetRequiredQuanitityToUnlockMode(mode);
        }
        else {
            mode = GameType.ThreeRounds;
            requiredMedalCount = MedalSystemManager.GetRequiredQuanitityToUnlockMode(mode);
        }

        string header = string.Format(Localization.Get("medals_required"), requiredMedalCount).ToUpper();
        string message = string.Format(Localization.Get("medals_req_desc"), MedalSystemManager.GetRequiredQuanitityToUnlockMode(mode) - MedalSystemManager.GetPlayersTotalMedals(), mode.ToString());
        Singleton<GuiManager>.Instance.popupPanel.ShowPanel(message, Localization.Get("ok"), null, null, null, inTitle: header);

    }

    /// <summary>
    /// Static way for other code to raise OnStageSelection without going through a stage click.
    /// </summary>
    public static void TriggerOnStageSelectionEvent(CGMatchArenaSettings.CGMatchAreana inArena)
    {
        if (OnStageSelection != null) {
            OnStageSelection(inArena);
        }
    }


}
