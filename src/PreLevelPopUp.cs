/// <summary>
/// Pre level panel.
/// </summary>
using UnityEngine;
using System.Collections.Generic;
using SelneRa;
using SelneRa;
using System;
using Facebook.MiniJSON;
using SelneRa.SoccerHeroes.UI.Bag;
using System.Linq;
using SelneRa.SoccerHeroes.Gameplay.Bag;

public class PreLevelPanel : GuiPanel
{
    public UITexture _BagTexture;
    public GameObject _HandSprite;
    public GameObject _UnlimitedEnergyIcon;
    public UITable _UiTable;
    public CGWidget _PlayBtn;
    public CGWidget _CloseBtn;
    public CGWidget _LevelNumber;
    public CGWidget _LifeWidget;
    public CGWidget _HighScore;
    public List<RoundObjectives> _RoundUIData;
    public GameObject _BallsObject;
    public Transform _FriendListAnchor;

    public event Action OnPlayPressed;
    public event Action OnClosePressed;

    EventFriendsLBPanel mEventFriendsListPanel = null;

    List<int> mBallRange = new List<int>();

    public string _GoalSpriteName = "PrizeSignedBallSmall";
    public string _ScoreSpriteName = "Renbevik";
    public string _StartsSpriteName = "3-yellowBallIcon-MEDIUM";
    public List<OnBalls> _OnBalls = new List<OnBalls>();
    public float _DelayForGridUpdate = 0.3f;

    bool mClickedPlay = false;

    /// <summary>
    /// Reads the current match's saved info. If currentMatch is past the end of the array, it
    /// returns a fresh placeholder with a high score of 0 and three unearned balls, so callers
    /// never index out of range.
    /// </summary>
    public MatchInfo Info
    {
        get
        {
            if (StageManager.currentMatch >= StageManager.CurrentStageMatchInfo.Length)
            {
                MatchInfo newMatchInfoPlaceHolder = new MatchInfo();
                newMatchInfoPlaceHolder.highScore = 0;
                newMatchInfoPlaceHolder.matchBalls = new bool[3];

                return newMatchInfoPlaceHolder;
            }

            return StageManager.CurrentStageMatchInfo [StageManager.currentMatch];
        }
    }

    /// <summary>
    /// Use this for initialization.
    /// </summary>
    public void Start()
    {
        // Both buttons use onClickBegin and the same handler, which tells them apart by
        // GameObject.
        UIEventListener.Get(_PlayBtn.gameObject).onClickBegin += OnClick;
        UIEventListener.Get(_CloseBtn.gameObject).onClickBegin += OnClick;

        // The play event is deferred until the hide tween ends, so listeners act only after the
        // panel has animated out.
        OnTweenOutComplete += HandleOnTweenOutComplete;
    }

    private void HandleOnTweenOutComplete()
    {
        // Only a hide started by the play button raises OnPlayPressed. The flag is then reset, so
        // a later hide from the close button cannot trigger play.
        if (mClickedPlay && OnPlayPressed != null)
            {
                OnPlayPressed ();
            }

        mClickedPlay = false;
    }

    private void OnShopClose()
    {
        if (gameObject != null)
            gameObject.SetActive(true);

        _UiTable.Reposition();

        // The handler unsubscribes itself, so it runs once for each time OnClick opened the shop.
        UiShop.OnClose -= OnShopClose;
    }

    public void OnClick(GameObject go)
    {
        if (go == _CloseBtn.gameObject)
        {
            UiLoadingCursor.Show(false);
            mClickedPlay = false;
            // The close path hides the panel and restores the top bar and career HUD, which
            // OnShown had hidden.
            Hide();
            if (OnClosePressed != null)
                OnClosePressed ();

            GuiSingleton<UiTopBar>.Instance.Show(true);
            GuiSingleton<UICareerHud>.Instance.Show(true);
        }
        else if (go == _PlayBtn.gameObject)
        {
            // The play path needs enough energy for this match's lives deduction. If that is
            // short, the energy shop opens, and OnShopClose shows the panel again when the shop
            // closes.
            if (PlayerIOManager.Energy.IsHaveEnergy(StageManager.Instance.GetLivesForAllRounds(StageManager.currentMatch)._LivesDeduction))
            {
                UiLoadingCursor.Show(true);
                mClickedPlay = true;
                AudioController.StopCategory("MainMenu");
                Hide();
                GuiSingleton<UiTopBar>.Instance.Hide();
            }
            else
            {
                UiShop.OnClose += OnShopClose;
                UiShop.LoadStoreWithType(CurrencyType.Energy, true);
            }

            // Analytics are sent only for currentMatch 1 to 9, with the 1-based level number:
            // currentMatch 4 reports level 5, while currentMatch 0 and 10 send nothing. This runs
            // whether or not the player had energy.
            if (StageManager.currentMatch != 0 && StageManager.currentMatch < 10)
            {
                string eventName = string.Format(CGAnalyticEventsData.pInstance._LevelClickPlay, (StageManager.currentMatch + 1));
                CGAnalyticsManager.SendFunnelEvent(CGAnalyticEventsData.pInstance._GameProgressFunnel, eventName);
            }
        }
    }

    private void ShowOutOfEnergyPopUp()
    {
        UiLoadingCursor.Show(false);
        UiShop.LoadStoreWithType(CurrencyType.Energy, true);
    }

    private void UpdateBalls()
    {
        // Set when at least one ball of this match is already earned.
        bool On = false;
        if (_OnBalls != null && _OnBalls.Count > 0)
        {
            for (int i = 0; i < _OnBalls.Count; ++i)
            {
                // Info.matchBalls needs at least as many entries as _OnBalls. The placeholder from
                // Info has three.
                if (Info.matchBalls [i])
                {
                    On = true;

                    _OnBalls [i]._Sprite.fillAmount = 1;
                    _OnBalls [i]._Sprite.spriteName = _OnBalls [i]._OnSpriteName;
                    if (_OnBalls [i]._BkgSprite != null)
                        _OnBalls [i]._BkgSprite.color = _OnBalls [i]._OnBkgColor;

                    if (_OnBalls [i]._Effects != null)
                        _OnBalls [i]._Effects.SetActive(true);
                }
                else
                {
                    // An unearned ball fills in proportion to the high score within its band of
                    // mBallRange. The first band runs from 0 to mBallRange[0]. Each later ball
                    // fills only when the previous one is at least 0.99 full; otherwise it keeps
                    // its current fill.
                    if (mBallRange != null && i == 0)
                        _OnBalls [i]._Sprite.fillAmount = (float)Info.highScore / mBallRange [i];
                    else if (mBallRange != null && _OnBalls [i - 1]._Sprite.fillAmount >= 0.99f)
                        _OnBalls [i]._Sprite.fillAmount = (Info.highScore - mBallRange [i - 1]) / (float)(mBallRange [i] - mBallRange [i - 1]);

                    // The sprite keeps its on name; only the background sprite and colour switch
                    // to the off look.
                    _OnBalls [i]._Sprite.spriteName = _OnBalls [i]._OnSpriteName;
                    if (_OnBalls [i]._BkgSprite != null)
                        _OnBalls [i]._BkgSprite.spriteName = _OnBalls [i]._OffSpriteName;
                    if (_OnBalls [i]._BkgSprite != null)
                        _OnBalls [i]._BkgSprite.color = _OnBalls [i]._OffBkgColor;

                    if (_OnBalls [i]._Effects != null)
                        _OnBalls [i]._Effects.SetActive(false);
                }
            }
        }

        // When any ball is earned, the scenario list of each round of the current match is
        // shuffled in place.
        if (On)
        {
            MatchData match = StageManager.GetMatch();
            if (match != null && match._QuestData != null && match._QuestData._RoundData != null)
            {
                foreach (RoundData round in match._QuestData._RoundData)
                {
                    Utilities.ShuffleList(round._Scenarios);
                }
            }
        }
    }

    private int GetStage()
    {
        int stage = 0;
        // For example, currentMatch 45 gives stage 2. Max keeps the result at 0 or above, and the
        // value is used only in the error log.
        stage = StageManager.currentMatch / 20;// 20 levels per stage

        return Mathf.Max(0, stage);
    }

    /// <summary>
    /// Shows the bag reward only when a saga bag exists for this level and hasn't been awarded yet.
    /// The awarded flag is read from the current match's info, a placeholder for a level not yet
    /// played.
    /// </summary>
    private void SetBagTexture()
    {
        int levelNumber = StageManager.currentMatch; //Since we're 0 based. This would be the equivalent of its level #
        // BagManager is queried with the 1-based level number, so currentMatch 0 looks up level 1.
        string bagType = BagManager.GetSagaBagFor(levelNumber + 1);

        if (bagType != null)
        {
            if (!Info.bagAwarded)
            {
                _BagTexture.gameObject.SetActive(true);
                _BagTexture.mainTexture = UIBagController.GetBagTextureFor(bagType);
                return;
            }
        }

        _BagTexture.gameObject.SetActive(false);
    }

    protected override void OnShown()
    {
        // The round counter is reset on every show, before the base panel's show logic runs.
        StageManager.pCurrentRound = 0;
        base.OnShown();

        if (_LevelNumber != null)
            _LevelNumber._Label.text = Localization.Get("level") + " " + (StageManager.currentMatch + 1).ToString("00");

        // The high score and the ball row are shown only once the match has a positive high score.
        // A score of 250 is shown as 0250.
        if (_HighScore != null && StageManager.Instance.GetMatchHighScore(StageManager.currentMatch) > 0)
        {
            if (_BallsObject != null)
                _BallsObject.SetActive(true);

            _HighScore.gameObject.SetActive(true);
            _HighScore.SetText(StageManager.Instance.GetMatchHighScore(StageManager.currentMatch).ToString("0000"), true);
        }
        else if (_HighScore != null)
        {
            _HighScore.gameObject.SetActive(false);

            if (_BallsObject != null)
                _BallsObject.SetActive(false);
        }

        EnergyManager energyManager = EnergyManager.GetInstance();
        if (_LifeWidget != null && energyManager != null)
        {
            // Unlimited energy swaps the life widget for the unlimited icon.
            _LifeWidget.gameObject.SetActive(!energyManager.pIsUnlimitedEnergyOn);
            _UnlimitedEnergyIcon.SetActive(energyManager.pIsUnlimitedEnergyOn);
        }

        if (_LifeWidget != null)
        {
            RoundBasedEnergy roundLives = StageManager.Instance.GetLivesForAllRounds(StageManager.currentMatch);
            if (roundLives != null)
            {
                // The widget shows the lives this match deducts, and it is visible only when lives
                // are reduced on level completion.
                _LifeWidget.SetText(roundLives._LivesDeduction.ToString(), true);
                _LifeWidget.SetVisibility(roundLives._ReduceLivesOnLevelComplete);
            }
        }

        MatchData[] mMatchData = StageManager.GetMatches();
        if (mMatchData != null && mMatchData.Length > StageManager.currentMatch)
        {
            CGQuestData questData = mMatchData[StageManager.currentMatch]._QuestData;
            if (questData != null && questData._RoundData != null && _RoundUIData != null && _RoundUIData.Count > 0)
            {
                // Every round slot is deactivated first, so slots left over from a previous level
                // do not stay visible.
                _RoundUIData.ForEach(p => p.Deactivate());
                // A single-round level uses slot 0. With several rounds, round i goes to slot i +
                // 1, so _RoundUIData needs one more entry than there are rounds.
                if (questData._RoundData.Count == 1)
                    SetObjective(questData._RoundData[0], _RoundUIData[0]);
                else
                {
                    for (int i = 0; i < questData._RoundData.Count; ++i)
                        SetObjective(questData._RoundData[i], _RoundUIData[i + 1]);
                }

                // The score bands are set here, before UpdateBalls reads them.
                mBallRange = questData._BallsScoreRange;
            }
        }
        else
        {
            Debug.LogError("Quest data is null for stage :" + GetStage());
        }

        UpdateBalls();

        SetBagTexture();

        if (_UiTable != null)
            _UiTable.DelayedReposition();

        GuiSingleton<UICareerHud>.Instance.Hide();
    }

    void OnEventsLBPanelLoaded(ResourceEvent inEvent, string inUrl, System.Object inObj, System.Object inData)
    {
        if (inEvent.Equals(ResourceEvent.COMPLETE))
        {
            // Runs only when loading completes. The loaded object is instantiated as a friends
            // leaderboard panel and shown under _FriendListAnchor.
            GameObject eventLBPanel = GameObject.Instantiate(inObj as GameObject) as GameObject;
            mEventFriendsListPanel = eventLBPanel.GetComponent<EventFriendsLBPanel>();
            mEventFriendsListPanel.Show(_FriendListAnchor);
        }
    }

    public void SetObjective(RoundData inRoundData, RoundObjectives inRoundUiData)
    {
        // Fills up to three objective widgets in a fixed priority: goals, then score, then stars,
        // then collect items. Each kind that is present takes the next free widget, and widgets
        // left unused are deactivated.
        List<QuestCollectData> collectDatas = inRoundData._CollectData;
        int goalCount = inRoundData._Goals;
        int scoreCount = inRoundData._Score;
        int starsCount = inRoundData._CollectStarsCount;

        if (inRoundUiData._ParentContainer != null)
            inRoundUiData._ParentContainer.gameObject.SetActive(true);
        if (inRoundUiData._Container != null)
            inRoundUiData._Container.Play("Pop");

        CGWidget objective1 = inRoundUiData._Objective1;
        CGWidget objective2 = inRoundUiData._Objective2;
        CGWidget objective3 = inRoundUiData._Objective3;

        // Types other than SHOOT and TIMER get an empty string for the type widget.
        string roundWidgetString = string.Empty;
        if (inRoundData._Type == Quest_Type.SHOOT)
        {
            roundWidgetString = inRoundData._NumberOfShots.ToString();
        }
        else if (inRoundData._Type == Quest_Type.TIMER)
        {
            TimeSpan t = TimeSpan.FromSeconds(inRoundData._Timer);
            // A timer of 95 seconds is shown as 01:35.
            roundWidgetString = string.Format("{0:00}:{1:00}", t.Minutes, t.Seconds);
        }

        inRoundUiData.SetTypeWidget(inRoundData._Type, roundWidgetString);

        // For example, goals 2, score 0, stars 0 and two collect items put goals in objective1,
        // the first item in objective2 and the second item in objective3.
        if (goalCount > 0)
        {
            SetObjective(objective1, goalCount, _GoalSpriteName);
            if (scoreCount > 0)
            {
                SetObjective(objective2, scoreCount, _ScoreSpriteName);
                if (starsCount > 0)
                {
                    // Stars take the third widget when present, so collect items appear here only
                    // when the level has no stars.
                    SetObjective(objective3, starsCount, _StartsSpriteName);
                }
                else if (collectDatas != null && collectDatas.Count > 0)
                {
                    SetObjective(objective3, collectDatas [0]._CollectCount, QuestManager.Instance.GetIconPath(collectDatas [0]._Type));
                }
                else
                {
                    SetEnabled(objective3, false);
                }
            }
            else if (starsCount > 0)
            {
                SetObjective(objective2, starsCount, _StartsSpriteName);

                if (collectDatas != null && collectDatas.Count > 0)
                {
                    SetObjective(objective3, collectDatas [0]._CollectCount, QuestManager.Instance.GetIconPath(collectDatas [0]._Type));
                }
                else
                {
                    SetEnabled(objective3, false);
                }
            }
            else if (collectDatas != null && collectDatas.Count > 0)
            {
                SetObjective(objective2, collectDatas [0]._CollectCount, QuestManager.Instance.GetIconPath(collectDatas [0]._Type));

                if (collectDatas.Count > 1)
                {
                    SetObjective(objective3, collectDatas [1]._CollectCount, QuestManager.Instance.GetIconPath(collectDatas [1]._Type));
                }
                else
                {
                    SetEnabled(objective3, false);
                }
            }
            else
            {
                SetEnabled(objective2, false);
                SetEnabled(objective3, false);
            }

        }
        else if (scoreCount > 0)
        {
            // With no goals, score takes objective1 and the rest shift one widget up: score 500,
            // no stars and collect items A and B give score, A, B.
            SetObjective(objective1, scoreCount, _ScoreSpriteName);
            if (starsCount > 0)
            {
                SetObjective(objective2, starsCount, _StartsSpriteName);
                if (collectDatas != null && collectDatas.Count > 0)
                {
                    SetObjective(objective3, collectDatas [0]._CollectCount, QuestManager.Instance.GetIconPath(collectDatas [0]._Type));
                }
                else
                {
                    SetEnabled(objective3, false);
                }

            }
            else if (collectDatas != null)
            {
                if (collectDatas.Count > 0)
                {
                    SetObjective(objective2, collectDatas [0]._CollectCount, QuestManager.Instance.GetIconPath(collectDatas [0]._Type));
                }
                else
                {
                    SetEnabled(objective2, false);
                }

                if (collectDatas.Count > 1)
                {
                    SetObjective(objective3, collectDatas [1]._CollectCount, QuestManager.Instance.GetIconPath(collectDatas [1]._Type));
                }
                else
                {
                    SetEnabled(objective3, false);
                }
            }
            else
            {
                SetEnabled(objective2, false);
                SetEnabled(objective3, false);
            }
        }
        else if (starsCount > 0)
        {
            // Stars lead only when there are no goals and no score. Up to two collect items
            // follow.
            SetObjective(objective1, starsCount, _StartsSpriteName);
            if (collectDatas != null)
            {
                if (collectDatas.Count > 0)
                {
                    SetObjective(objective2, collectDatas [0]._CollectCount, QuestManager.Instance.GetIconPath(collectDatas [0]._Type));
                }
                else
                {
                    SetEnabled(objective2, false);
                }

                if (collectDatas.Count > 1)
                {
                    SetObjective(objective3, collectDatas [1]._CollectCount, QuestManager.Instance.GetIconPath(collectDatas [1]._Type));
                }
                else
                {
                    SetEnabled(objective3, false);
                }
            }
            else
            {
                SetEnabled(objective2, false);
                SetEnabled(objective3, false);
            }
        }
        else if (collectDatas != null)
        {
            if (collectDatas.Count > 0)
            {
                SetObjective(objective1, collectDatas [0]._CollectCount, QuestManager.Instance.GetIconPath(collectDatas [0]._Type));
            }
            else
            {
                SetEnabled(objective1, false);
            }

            if (collectDatas.Count > 1)
            {
                SetObjective(objective2, collectDatas [1]._CollectCount, QuestManager.Instance.GetIconPath(collectDatas [1]._Type));
            }
            else
            {
                SetEnabled(objective2, false);
            }

            if (collectDatas.Count > 2)
            {
                SetObjective(objective3, collectDatas [2]._CollectCount, QuestManager.Instance.GetIconPath(collectDatas [2]._Type));
            }
            else
            {
                SetEnabled(objective3, false);
            }
        }

        // The grid is laid out again because widgets were switched on or off above.
        if (inRoundUiData._Grid != null)
            inRoundUiData._Grid.Reposition();
    }

    public void SetObjective(CGWidget inWidget, int inCount, string inSpriteName)
    {
        // The widget is activated, made visible, and given the sprite and the count as text.
        inWidget.gameObject.SetActive(true);
        inWidget._Sprite.spriteName = inSpriteName;
        inWidget.SetVisibility(true);
        inWidget.SetText(inCount.ToString(), true);
    }

    public void SetEnabled(CGWidget inWidget, bool inStatus)
    {
        // A null widget is skipped.
        if (inWidget != null)
        {
            inWidget.gameObject.SetActive(inStatus);
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // The listed resource is unloaded after the base panel's own cleanup.
        ResourceManager.Unload("prelevelpanel.unity3d/Panel - PreLevelUI", false, true);
    }
}
