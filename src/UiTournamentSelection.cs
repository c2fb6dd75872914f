/*
 * Drives the tournament selection panel, from loading its data through showing bag rewards and
 * tier unlock animations. ShowTournamentSelection loads the tournament settings asset, then the
 * panel prefab, then creates the single Instance and shows it. On first Show, one widget is built
 * per tournament, in list order. After the grid lays out, the panel centers the scroll view,
 * checks for bag rewards earned since the last visit, and plays any pending tier unlock
 * animations. mSelectedTier, mTournaments and mCurrentKOTWins are static, so they outlive a
 * destroyed panel, while mStages belongs to each instance.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

using SelneRa.SoccerHeroes.Gameplay.MedalSystem;
using SelneRa.SoccerHeroes.UI;
using SelneRa;

public class UiTournamentSelection : UiStageSelectionBase
{
    /// <summary>
    /// Invoked by OnTournamentSelected only after the panel has been hidden for an unlocked tier
    /// the player can afford.
    /// </summary>
    public static Action<CGTournamentsList.CGTournament> OnTournamentSelectedToPlay;

    /// <summary>
    /// Set in OnTournamentUiLoaded; the leaderboard callbacks check it before resuming unlock
    /// animations.
    /// </summary>
    public static UiTournamentSelection Instance;

    /// <summary>
    /// -1 means no tier has been chosen. OnGridReposition scans for previously won bags only while
    /// it is -1. It is not cleared in OnDestroy, so it carries over to the next panel.
    /// </summary>
    private static int mSelectedTier = -1;

    /// <summary>
    /// OnTournamentsSettingsLoaded only stores a result while this is null. OnDestroy clears it so
    /// the next ShowTournamentSelection reloads it.
    /// </summary>
    private static CGTournamentsList mTournaments;

    /// <summary>
    /// Filled in tournament order, so mStages[i] pairs with mTournaments._Tournaments[i]. Several
    /// methods here index both lists with the same i.
    /// </summary>
    private List<UiTournamentSelectionWidget> mStages = new List<UiTournamentSelectionWidget>();
    private bool mIsTournamentListPopulated;
    /// <summary>
    /// While true, CheckForBagReward skips unlock animations, leaving them to the leaderboard
    /// callbacks.
    /// </summary>
    private bool mDidWinABag;
    /// <summary>
    /// Compared with TotalTournamentsWon in CheckForBagReward; any difference is treated as a new
    /// win and shows bag progress.
    /// </summary>
    private static int mCurrentKOTWins = 1;

    public GameObject _TournamentSelectionTemplate;
    public UIGrid _Grid;
    public GameObject _DisableTouch;
    public BoxCollider _BackButtonCollider;
    public UIScrollView _ScrollView;

    /// <summary>
    /// Returns the index of the first widget whose _Id equals mSelectedTier, matching on tier only
    /// and not game type. Returns 0 when no tier is selected, there are no widgets, or nothing
    /// matches.
    /// </summary>
    private int pLastPlayedIndex
    {
        get
        {
            if (mSelectedTier >= 0 && mStages.Count > 0)
            {
                for (int i = 0; i < mStages.Count; i++)
                {
                    if (mStages[i]._Id == mSelectedTier)
                    {
                        return i;
                    }
                }
            }
            return 0;
        }
    }

    /// <summary>
    /// Searches inactive children as well when the scroll view has no centering component assigned
    /// yet.
    /// </summary>
    private UICenterOnChild pCenterOnChild
    {
        get
        {
            if (_ScrollView.centerOnChild == null)
            {
                _ScrollView.centerOnChild = _ScrollView.GetComponentInChildren<UICenterOnChild>(true);
            }
            return _ScrollView.centerOnChild;
        }
    }

    public static void ShowTournamentSelection()
    {
        SelneRa.ResourceManager.Load("tournamentsettings.unity3d/Tournaments", OnTournamentsSettingsLoaded, SelneRa.ResourceManager.ResourceType.Object, null);
    }

    public static bool HasInstance()
    {
        return Instance != null;
    }

    #region Public Methods
    /// <summary>
    /// Widgets are built only once per instance, so showing the panel again does not duplicate
    /// them.
    /// </summary>
    public override void Show(bool animate = true)
    {
        base.Show(animate);
        if (!mIsTournamentListPopulated)
        {
            PopulateTournaments();
            mIsTournamentListPopulated = true;
        }
    }

    /// <summary>
    /// Input stays blocked even when no widget matches both the tier and the game type.
    /// </summary>
    public void ShowBagProgress(int inTier, GameType inGameType, string inBagID)
    {
        DisableDragAndTouch(true);
        if (mStages.Count > 0 && inTier >= 0)
        {
            UiTournamentSelectionWidget widget = mStages.Find(p => (p._Id == inTier && p._GameType == inGameType));
            if (widget != null)
            {
                widget.SetBagProgressForAnimator(inTier, inGameType);
                widget.ShowBagProgress(inTier, inGameType, inBagID);
            }
        }
    }

    /// <summary>
    /// Relies on mStages and the tournament list having the same order and length.
    /// </summary>
    public void UpdateBagProgress(bool disableTouch = false)
    {
        mDidWinABag = false;
        DisableDragAndTouch(disableTouch);
        for (int i = 0; i < mStages.Count; i++)
        {
            mStages[i].SetBagProgress((int)mTournaments._Tournaments[i]._Id, mTournaments._Tournaments[i]._PlayersCount == 4 ? GameType.TwoRounds : GameType.OneRound);
        }
    }

    public void UpdateBagTextureFor(int inTier, GameType inGameType)
    {
        UiTournamentSelectionWidget widget = mStages.Find(p => (p._Id == inTier && p._GameType == inGameType));
        if (widget != null)
        {
            widget.SetBagTexture(inTier, inGameType);
        }
    }

    /// <summary>
    /// Passing true blocks input: it turns off the back button collider and turns on the touch
    /// blocker.
    /// </summary>
    public void DisableDragAndTouch(bool inStatus = true)
    {
        _BackButtonCollider.enabled = !inStatus;
        _DisableTouch.SetActive(inStatus);
    }

    /// <summary>
    /// Finds the first tournament that has not saved its unlock key, then scans forward from it.
    /// The first such tier that is now unlocked plays its animation, has its key saved, and the
    /// view centers on the widget after it. The animation's end calls this again through the
    /// widget, so unlocks play one at a time. When nothing plays, input is re-enabled.
    /// </summary>
    public void CheckForTourneyUnlockAnimations()
    {
        string tourneyUnlockKey = "PlayedTourneyUnlockAnim_";
        int lastShownIndex = 0;
        for (int i = 0; i < mStages.Count; i++)
        {
            if (!UserData.HasKey(tourneyUnlockKey + mTournaments._Tournaments[i]._TournamentID))
            {
                lastShownIndex = i;
                break;
            }
        }

        bool didStartingTierAnimation = false;
        if (lastShownIndex >= 0)
        {
            for (int i = lastShownIndex; i < mStages.Count; i++)
            {
                string key = tourneyUnlockKey + mTournaments._Tournaments[i]._TournamentID;
                if (!UserData.HasKey(key))
                {
                    int tier = mStages[i]._Id;
                    GameType gameType = mStages[i]._GameType.Value;
                    if (!IsTierLocked(GetTournamentById(tier, gameType)))
                    {
                        DisableDragAndTouch(true);
                        mStages[i].PlayTierUnlockedAnimation();
                        UserData.AddData(key, 1);
                        UserData.Save();

                        // The last widget has no successor, so the view centers on that widget
                        // itself.
                        int nextIndex = i == (mStages.Count - 1) ? i : i + 1;
                        pCenterOnChild.enabled = true;
                        pCenterOnChild.CenterOn(mStages[nextIndex].transform);
                        didStartingTierAnimation = true;
                        break;
                    }
                }
            }
        }
        if (!didStartingTierAnimation)
        {
            DisableDragAndTouch(false);
        }
    }

    /// <summary>
    /// Centers one past the last played widget, clamped to the end. With 3 widgets and the
    /// selection at index 1, it centers index 2; a selection at index 2 stays at 2.
    /// </summary>
    private void UpdateCenterItem()
    {
        int centerIndex = pLastPlayedIndex;
        if (centerIndex < (mStages.Count - 1))
        {
            centerIndex += 1;
        }

        pCenterOnChild.enabled = true;
        pCenterOnChild.CenterOn(mStages[centerIndex].transform);
    }

    /// <summary>
    /// Registered as the spring's onFinished callback, so centering switches off once it settles
    /// and the player can scroll freely.
    /// </summary>
    private void OnCentering()
    {
        pCenterOnChild.enabled = false;
    }

    /// <summary>
    /// Derives each entry's game type the same way as PopulateTournaments. Returns null when no
    /// tournament matches both the id and the game type.
    /// </summary>
    private CGTournamentsList.CGTournament GetTournamentById(int ID, GameType inGameType)
    {
        for (int i = 0; i < mStages.Count; i++)
        {
            GameType type = mTournaments._Tournaments[i]._PlayersCount == 4 ? GameType.TwoRounds : GameType.OneRound;
            if (mTournaments._Tournaments[i]._Id == ID && type == inGameType)
                return mTournaments._Tournaments[i];
        }
        return null;
    }
    #endregion

    #region Override Methods
    protected override void OnShown()
    {
        base.OnShown();
        GuiSingleton<UiTopBar>.Instance.Show(true);
        GuiSingleton<UiBottomBar>.Instance.Hide(true);
    }
    #endregion

    #region Population
    /// <summary>
    /// When the list is null or empty, no widgets are made and OnGridReposition never runs.
    /// </summary>
    private void PopulateTournaments()
    {
        if (mTournaments != null && mTournaments._Tournaments.Length > 0)
        {
            for (int i = 0; i < mTournaments._Tournaments.Length; i++)
            {
                // Four players maps to TwoRounds; any other count, for example 8, maps to
                // OneRound.
                GameType type = mTournaments._Tournaments[i]._PlayersCount == 4 ? GameType.TwoRounds : GameType.OneRound;
                UiTournamentSelectionWidget stage = Utilities.Instantiate<UiTournamentSelectionWidget>(_TournamentSelectionTemplate, "TournamentSelection", _Grid.transform);
                stage._Id = mTournaments._Tournaments[i]._Id;
                stage._GameType = type;
                mStages.Add(stage);
                stage.Init(mTournaments._Tournaments[i], OnTournamentSelected);
                stage.gameObject.SetActive(true);
            }

            UpdateTierBag();
            // Waits for the grid layout, so centering in OnGridReposition uses final widget
            // positions.
            _Grid.DelayedReposition(OnGridReposition);
        }
    }

    private void OnGridReposition()
    {
        // Runs only on entry with no tier chosen. It looks for pending bags and snapshots the win
        // count, so CheckForBagReward sees no spurious new win.
        if (mSelectedTier == -1)
        {
            CheckForPreviousWonBags();
            mCurrentKOTWins = UserData.pInstance.TotalTournamentsWon;
        }

        UpdateCenterItem();
        CheckForBagReward();
    }

    /// <summary>
    /// The game type is set before the lock check, so it changes even for locked tiers, which do
    /// nothing else. If the player cannot afford the tier, the shop opens and the selection is
    /// cleared.
    /// </summary>
    private void OnTournamentSelected(CGTournamentsList.CGTournament tournament)
    {
        KOTournamentManager.CurrentGameType = tournament._PlayersCount == 4 ? GameType.TwoRounds : GameType.OneRound;
        if (!IsTierLocked(tournament))
        {
            if (UserData.pInstance.SoftCurrency >= tournament._BetAmount)
            {
                KOTournamentManager.CurrentTier = tournament._Id;
                mSelectedTier = tournament._Id;
                if (GuiSingleton<UiMainMenu>.HasInstance())
                {
                    GuiSingleton<UiMainMenu>.Instance._LastShownTournamentUI = false;
                }
                GuiSingleton<UiTopBar>.Instance.Hide(true);
                Hide(true);
                if (OnTournamentSelectedToPlay != null)
                {
                    OnTournamentSelectedToPlay(tournament);
                }
            }
            else
            {
                UiShop.LoadStoreWithType(CurrencyType.SoftCurrency, true);
                KOTournamentManager.CurrentTier = -1;
                mSelectedTier = -1;
            }
        }
    }

    /// <summary>
    /// Example: if a tier needs 50 medals and the player has 30, it is locked. The override flag
    /// unlocks every available tier, but never one marked unavailable.
    /// </summary>
    private bool IsTierLocked(CGTournamentsList.CGTournament tournament)
    {
        if (!tournament._IsAvailableToPlay)
        {
            return true;
        }
        int currentMedalAmount = MedalSystemManager.GetPlayersTotalMedals();
        int amountToUnlockNextTier = MedalSystemManager.GetTotalAmountToUnlockTier(tournament._Id, tournament._PlayersCount == 4 ? GameType.TwoRounds : GameType.OneRound);

        bool isLocked = amountToUnlockNextTier > currentMedalAmount;
        if (MedalSystemManager._OverrideMedalsCountForTiers)
        {
            isLocked = false;
        }
        return isLocked;
    }

    /// <summary>
    /// Stops at the first tier whose bag can be rewarded, making it the selected tier. It
    /// subscribes to the leaderboard callbacks so that unlock animations resume after the progress
    /// screen.
    /// </summary>
    private void CheckForPreviousWonBags()
    {
        GameType gameType = GameType.TwoRounds;
        for (int i = 0; i < mStages.Count; i++)
        {
            gameType = mTournaments._Tournaments[i]._PlayersCount == 4 ? GameType.TwoRounds : GameType.OneRound;
            if (MedalSystemManager.CanRewardBagForTier(mTournaments._Tournaments[i]._Id, gameType))
            {
                mDidWinABag = true;
                mSelectedTier = mTournaments._Tournaments[i]._Id;
                KOTournamentManager.CurrentTier = mTournaments._Tournaments[i]._Id;
                KOTournamentManager.CurrentGameType = gameType;
                break;
            }
            mDidWinABag = false;
        }

        if (mDidWinABag)
        {
            string bagID = UserData.pInstance.GetTierBagForMode(mSelectedTier, gameType).ID;
            ShowBagProgress(mSelectedTier, gameType, bagID);
            UiLeaderboard.OnFetchingRankFailed += OnFetchingFailed;
            UiLBProgressPopup.OnHiding += OnLBPopupHiding;
        }
    }

    /// <summary>
    /// Example: with a snapshot of 3 wins and TotalTournamentsWon now 4, it shows bag progress and
    /// stores 4. UpdateBagProgress receives the current blocker state, so a blocker turned on by
    /// ShowBagProgress stays on.
    /// </summary>
    private void CheckForBagReward()
    {
        if (mSelectedTier >= 0)
        {
            int currentKOTWinCount = UserData.pInstance.TotalTournamentsWon;
            string bagID = UserData.pInstance.GetTierBagForMode(mSelectedTier, KOTournamentManager.CurrentGameType).ID;
            if (mCurrentKOTWins < 0)
            {
                mCurrentKOTWins = currentKOTWinCount;
            }
            if (mCurrentKOTWins != currentKOTWinCount)
            {
                mCurrentKOTWins = currentKOTWinCount;
                ShowBagProgress(mSelectedTier, KOTournamentManager.CurrentGameType, bagID);
                UiLeaderboard.OnFetchingRankFailed += OnFetchingFailed;
                UiLBProgressPopup.OnHiding += OnLBPopupHiding;
            }
            else if (!mDidWinABag)
            {
                CheckForTourneyUnlockAnimations();
            }
            UpdateBagProgress(_DisableTouch.activeSelf);
        }
        else if (!mDidWinABag)
        {
            UpdateBagProgress();
            CheckForTourneyUnlockAnimations();
        }
    }

    /// <summary>
    /// Both handlers are removed whichever fires first, so the other cannot resume the animations a
    /// second time.
    /// </summary>
    private void OnFetchingFailed()
    {
        UiLeaderboard.OnFetchingRankFailed -= OnFetchingFailed;
        UiLBProgressPopup.OnHiding -= OnLBPopupHiding;
        if (Instance != null)
        {
            CheckForTourneyUnlockAnimations();
        }
    }

    private void OnLBPopupHiding()
    {
        UiLeaderboard.OnFetchingRankFailed -= OnFetchingFailed;
        UiLBProgressPopup.OnHiding -= OnLBPopupHiding;
        if (Instance != null)
        {
            CheckForTourneyUnlockAnimations();
        }
    }

    /// <summary>
    /// Once the vs-bot tutorial is complete, a tier without a bag has its medals reset and its
    /// widget's progress refreshed.
    /// </summary>
    private void UpdateTierBag()
    {
        for (int i = 0; i < mStages.Count; i++)
        {
            GameType gameType = mTournaments._Tournaments[i]._PlayersCount == 4 ? GameType.TwoRounds : GameType.OneRound;
            UserData.GameMode.Tier tier = UserData.pInstance.GetTierInfoForMode(mTournaments._Tournaments[i]._Id, gameType);
            bool shouldProceed = tier._Bag == null && Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialvsBot");
            if (shouldProceed)
            {
                tier.ResetMedals();
            }
            UpdateBag((int)mTournaments._Tournaments[i]._Id, gameType);
            if (shouldProceed)
            {
                mStages[i].SetBagProgress(mTournaments._Tournaments[i]._Id, gameType);
            }
        }
    }
    #endregion

    #region Callbacks
    /// <summary>
    /// Removes the static subscriptions before leaving, so they do not call into a hidden panel.
    /// </summary>
    public void OnClickedBack()
    {
        UiLeaderboard.OnFetchingRankFailed -= OnFetchingFailed;
        UiLBProgressPopup.OnHiding -= OnLBPopupHiding;
        Hide(true);
        DalvarenFSM.pInstance.ChangeState("MainMenu");
    }
    #endregion

    #region Lifecycle
    /// <summary>
    /// Clears the tournament list so the next visit reloads it, and releases the panel and settings
    /// bundles and each widget's icon.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();
        mTournaments = null;
        SelneRa.ResourceManager.Unload("tournamentui.unity3d", false, true);
        for (int i = 0; i < mStages.Count; i++)
        {
            mStages[i].Unload();
        }
        SelneRa.ResourceManager.Unload("tournamentsettings.unity3d", false, true);
        SelneRa.ResourceManager.UnloadUnusedAssets();
    }
    #endregion

    #region ResourceManager Callbacks
    /// <summary>
    /// First step of the loading chain; on success it loads the panel prefab.
    /// </summary>
    private static void OnTournamentsSettingsLoaded(SelneRa.ResourceEvent inEvent, string inPath, object inObject, object inUserdata)
    {
        if (mTournaments == null)
        {
            if (inEvent == SelneRa.ResourceEvent.COMPLETE)
            {
                mTournaments = inObject as CGTournamentsList;
                SelneRa.ResourceManager.Load("tournamentui.unity3d/Panel - TournamentSelection", OnTournamentUiLoaded, SelneRa.ResourceManager.ResourceType.Object, null);
            }
            else if (inEvent == SelneRa.ResourceEvent.ERROR)
            {
                SelneRa.CGDebug.LogError("Failed to load tournament settings" + inPath, SelneRa.CGDebug.Mask.None, SelneRa.CGDebug.Priority.High);
            }
        }
    }

    /// <summary>
    /// Ignores callbacks for other paths. On success it creates Instance under the GUI root and
    /// hooks centering completion to OnCentering.
    /// </summary>
    private static void OnTournamentUiLoaded(SelneRa.ResourceEvent inEvent, string inPath, object inObject, object inUserdata)
    {
        if (inPath == "tournamentui.unity3d/Panel - TournamentSelection")
        {
            if (inEvent == SelneRa.ResourceEvent.COMPLETE)
            {
                Instance = Utilities.Instantiate<UiTournamentSelection>(inObject, "TournamentSelection", Singleton<GuiManager>.Instance._Root.transform);
                Instance._ScrollView.centerOnChild = Instance._ScrollView.GetComponentInChildren<UICenterOnChild>();
                Instance._ScrollView.centerOnChild.onFinished += new SpringPanel.OnFinished(Instance.OnCentering);
                Instance.Show(true);
            }
            else if (inEvent == SelneRa.ResourceEvent.ERROR)
            {
                SelneRa.CGDebug.LogError("Failed to load the tournament ui" + inPath, SelneRa.CGDebug.Mask.None, SelneRa.CGDebug.Priority.High);
            }
        }
    }
    #endregion
}
