/*
 * Shows the knockout bracket for one tournament: per-stage and per-group match slots
 * (KOStageMatchUI), bet and reward labels, trophy textures and sounds, and a scroll view that
 * centres on the local player's current stage. RealTimeTournamentManager feeds it through
 * UpdateTree, SetArenaData and OnStageMatchesAdded. Status changes of each added match tell the
 * panel when the local player won the final or was knocked out, after which leaving needs no
 * confirmation. The panel raises OnClosingTournamentTree on exit, OnLocalMatchAnimDone when a slot
 * holding the local player finishes its ready animation, and OnNewMatchClicked when a replay is
 * affordable. ResetStageTree returns slots, counters and flags to their waiting state for a new
 * run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SelneRa;
using SelneRa.UI;
using UnityEngine;
using SelneRa.Gameplay.KOTournament;
using SelneRa.Gameplay;
using SelneRa.Networking;

public class UIKOTournamentTree : GuiSingleton<UIKOTournamentTree>
{
    /// <summary>
    /// Raised at the end of ExitTournament, after the panel is hidden; the manager's handler
    /// destroys this panel.
    /// </summary>
    public System.Action OnClosingTournamentTree;
    /// <summary>
    /// Raised from OnCentered only for centring requested by UpdateCenterItem, and carries the
    /// stage whose column ended up centred.
    /// </summary>
    public Action<TournamentStages> OnCenterItemUpdated;
    /// <summary>
    /// Raised from OnMatchReadyAnimDone only when one of the slot's two players is local.
    /// </summary>
    public System.Action OnLocalMatchAnimDone;
    public static Action OnNewMatchClicked;

    public List<KOStageMatchUI> _KOTournamentStageInfo;
    public UIGrid _TreeGrid;
    public Texture _DefaultTexture;
    public UIButton _PlayAgain;
    public BoxCollider _ScrollViewCollider;
    public UIScrollView _ScrollView;

    public UILabel _RewardAmountFinal;
    public UILabel _WinnerRewardAmount;
    public UILabel _PreRunnersRewardAmount;
    public UILabel _PlayerBetAmount;
    public UILabel _OpponetBetAmount;
    public UILabel _FinalRunnersUpRewardAmount;
    public UILabel _LeaguenameFinal;
    public UILabel _LeagueNameTop;

    public UIWidget _QuarterFinalSet;
    public UIWidget _SemiFinalSet;
    public UIWidget _FinalSet;

    public GameObject _PlayerBG;
    public GameObject _MacthMakeingArrow;

    public CGWidget _MedalInfoR;
    public CGWidget _MedalInfoL;
    public CGWidget _PostMatchKitty;
    public CGWidget _PreMatchKitty;
    public float _CenterItemUpdateDelay;
    public float _FinalMatchStartDelay;
    public float _MatchStartDelay;
    public bool _ShowBack = true;

    public GameObject _SearchAnim;
    public GameObject _WinnerAnim;

    public GameObject _TopObject;
    public UITexture _TournamentTrophy;
    public UITexture _TopTrophy;

    public Color _MedalWinColor = Color.white;
    public Color _WinTextColor = Color.yellow;
    [HideInInspector]
    public int _Index = 1;

    /// <summary>
    /// Set by the manager after each decided local match; Show animates the centring delay only
    /// while this is false.
    /// </summary>
    public bool _PlayerLost;
    /// <summary>
    /// Set when the final ends. Show reads it to swap the pre-match kitty for the post-match one,
    /// and OnHidden clears it, so it applies to a single showing.
    /// </summary>
    public bool _TournamentFinalMatchEnded;

    /// <summary>
    /// True once the local player has won the final or lost a match. The back button then exits
    /// without a popup, and the streak is left as it is.
    /// </summary>
    private bool mCanPlayerExitTournament;
    private bool mIsExitPopupOn;
    private UICenterOnChild mCenterOn;
    /// <summary>
    /// Marks centring requested by UpdateCenterItem, so that OnCentered reports only that centring.
    /// </summary>
    private bool mIsCenterOnCalled;
    /// <summary>
    /// The last ended match seen by OnMatchStatusChanged. While it is null, Show starts the
    /// searching loop sound.
    /// </summary>
    private KOTournamentStageMatch mStageMatch;
    private AudioSource mVSLoop;
    private KOTournamentPlayer mLocalPlayer;
    private int mBetAmmount;
    private bool mHasQuaterFinal;
    /// <summary>
    /// The arena's player count. OnFoundAnimStarted stops the searching sound when the number of
    /// joined players reaches this count.
    /// </summary>
    private int mPlayerToJoinCount;
    private int mPlayersJoined;
    private bool mFirstMatchPlayed;


    protected override void Awake()
    {
        // Subscriptions and the trophy load run once per instance. The trophy bundle path is built
        // from the tournament ID held by the manager.
        mCenterOn = _TreeGrid.GetComponent<UICenterOnChild>();
        PlayerManager.OnPlayerInstantiatedInNetwork += OnPlayerInstantiateInNetwork;
        mCenterOn.onFinished += OnCentered;
        ResourceManager.Load("tournamentsettings.unity3d/" + RealTimeTournamentManager._Tournament._TournamentID, OnTrophyTextureLoaded, ResourceManager.ResourceType.Object);
    }

    public override void Update()
    {
        base.Update();
        // Checked every frame: the top object is active whenever the main trophy texture is not
        // visible.
        _TopObject.SetActive(!_TournamentTrophy.isVisible);
    }

    private void OnTrophyTextureLoaded(ResourceEvent inEvent, string inURL, object inObject, object inUserData)
    {
        if (inEvent == ResourceEvent.COMPLETE)
        {
            // The same loaded texture is used for both the main and the top trophy.
            _TournamentTrophy.mainTexture = inObject as Texture;
            _TopTrophy.mainTexture = inObject as Texture;
        }
        else if (inEvent == ResourceEvent.ERROR)
        {
            Debug.LogError("Error loading Texture :" + inURL);
        }
    }

    private void OnPlayerInstantiateInNetwork(Player player)
    {
        if (player.IsLocal)
        {
            mLocalPlayer = player as KOTournamentPlayer;
        }
    }

    /// <summary>
    /// Any centred object other than the quarter-final or semi-final set is reported as Final. The
    /// flag is cleared before notifying, so one request produces one report.
    /// </summary>
    void OnCentered()
    {
        if (mIsCenterOnCalled && OnCenterItemUpdated != null)
        {
            mIsCenterOnCalled = false;
            TournamentStages currentStage = TournamentStages.Final;
            if (mCenterOn.centeredObject == _QuarterFinalSet.transform.gameObject)
            {
                currentStage = TournamentStages.QuarterFinal;
            }
            else if (mCenterOn.centeredObject == _SemiFinalSet.transform.gameObject)
            {
                currentStage = TournamentStages.SemiFinal;
            }
            OnCenterItemUpdated(currentStage);
        }
    }

    public void HandleOnBackClicked()
    {
        // Once the run is over, leaving is immediate. Otherwise a popup asks first and calls
        // ExitTournament on yes, and mIsExitPopupOn lets OnHidden close that popup.
        if (mCanPlayerExitTournament)
        {
            ExitTournament();
        }
        else
        {
            GuiManager.Instance.Popup.ShowPanel(Localization.Get("exit_tournament"), Localization.Get("yes"), ExitTournament, Localization.Get("no"), null, true, onCloseClicked: null, inTitle: Localization.Get("exit_tournament_title"));
            mIsExitPopupOn = true;
        }
    }

    private void ExitTournament()
    {
        Hide(true);

        // Releases the profile pictures of other players according to where each came from; the
        // local player's picture is kept.
        for (int i = 0; i < PlayerManager.Players.Count; i++)
        {
            KOTournamentPlayer player = PlayerManager.Players[i] as KOTournamentPlayer;
            if (player != null && !player.IsLocal)
            {
                if (player.PicSource == PicSource.AvPhotoManager)
                {
                    Destroy(player.pAvatarPicture);
                }
                else
                    if (player.PicSource == PicSource.FriendManager)
                {
                    FriendManager.UnloadFriendPic(player.UserID);
                }
                else if (player.PicSource == PicSource.ResourceManager)
                {
                    ResourceManager.Unload(UIProfilePictureBase.Facebook.GetQuery(player.UserID), true);
                }
            }
        }

        // Leaving before the final is won or a match is lost breaks the KOTournament streak.
        if (!mCanPlayerExitTournament)
        {
            UserData.UpdateStreakFor("KOTournament", false);
        }

        UiCommonBackground.Instance.Show(true);
        if (OnClosingTournamentTree != null)
        {
            OnClosingTournamentTree();
        }
        mIsExitPopupOn = false;
    }

    public void SetButtonStatus(bool inStatus)
    {
        if (_BackButton != null)
        {
            _BackButton.gameObject.SetActive(inStatus);
        }
    }

    public void UpdateTree(bool hasQuarterFinal)
    {
        // Stored so that AddPlayerSearchAnims and ResetStageTree know whether the quarter-final or
        // the semi-final column is the first stage.
        mHasQuaterFinal = hasQuarterFinal;
        _QuarterFinalSet.gameObject.SetActive(hasQuarterFinal);
        AddPlayerSearchAnims();
    }

    public void OnStageMatchesAdded(KOTournamentStageMatch match)
    {
        // The match goes to the first slot whose stage and group both match. Even when no slot
        // matches, the status subscription below is still added.
        for (int i = 0; i < _KOTournamentStageInfo.Count; i++)
        {
            if (match.pStage == _KOTournamentStageInfo[i].Stage && match.pGroupId == _KOTournamentStageInfo[i]._Group)
            {
                _KOTournamentStageInfo[i].OnStageMatchAdded(match);
                break;
            }
        }
        match.OnMatchStatusChanged += OnMatchStatusChanged;
    }

    /// <summary>
    /// Runs for every added match, not only the local one. The local player's match is the one
    /// whose stage and group equal the local player's current stage and group. Winning a non-final
    /// match changes nothing here; winning the final shows the winner animation; losing hides it.
    /// Both end results allow leaving without confirmation.
    /// </summary>
    private void OnMatchStatusChanged(CGMatch match)
    {
        try
        {
            if (match.GetStatus() == CGMatch.Status.Ended)
            {
                bool isLocalMatch = false;
                mStageMatch = match as KOTournamentStageMatch;
                KOTournamentPlayer localPlayer = CGPhotonPlayer.LocalPlayer as KOTournamentPlayer;

                if (localPlayer.pCurrentStage == mStageMatch.pStage
                    && localPlayer.pGroupId == mStageMatch.pGroupId)
                {
                    isLocalMatch = true;
                }

                if (isLocalMatch)
                {
                    if (match.GetWinner().IsLocal)
                    {
                        if (mStageMatch.pStage == TournamentStages.Final)
                        {
                            _WinnerAnim.SetActive(true);
                            mCanPlayerExitTournament = true;
                        }
                    }
                    else
                    {
                        _WinnerAnim.SetActive(false);
                        mCanPlayerExitTournament = true;
                    }
                }

                // Set for any ended match, and it enables the Stage_Win sound in UpdateCenterItem.
                mFirstMatchPlayed = true; 
                
            }
        }
        catch (Exception e)
        {
            CGDebug.LogError(e.Message);
        }
    }

    public override void Show(bool animate = true)
    {
        mIsCenterOnCalled = false;
        base.Show(animate);
        // Paired with the unsubscribe in OnHidden, so each Show should be followed by a hide
        // before the next Show.
        _ScrollView.onDragStarted += OnScrollDragStarted;
        // The centring delay is animated only while the local player has not lost; after a loss
        // the grid recentres without the collider lock or the delay.
        StartCoroutine(UpdateCenterItem(!_PlayerLost));
        if (!UiCommonBackground.Instance.isShown)
        {
            UiCommonBackground.Instance.Show(true);
        }

        UiBottomBar.Instance.Hide(true);

        // The post-match kitty replaces the pre-match one only while a current match exists and
        // the final has ended.
        if (CGMatch.pCurrentMatch != null && _TournamentFinalMatchEnded)
        {
            _PreMatchKitty.gameObject.SetActive(false);
            _PostMatchKitty.gameObject.SetActive(true);
            _FinalRunnersUpRewardAmount.enabled = true;
        }

        // The searching sound starts only while no match has ended yet.
        if (mStageMatch == null)
        {
            mVSLoop = AudioController.PlaySFX("Versus_Searching_For_Opponent_Loop", true);
        }

    }

    protected override void OnHidden()
    {
        base.OnHidden();
        _ScrollView.onDragStarted -= OnScrollDragStarted;
        _TournamentFinalMatchEnded = false;
        if (mIsExitPopupOn)
        {
            GuiManager.Instance.popupPanel.Hide(true);
            mIsExitPopupOn = false;
        }

        if (AudioController.IsPlayingSound("Versus_Searching_For_Opponent_Loop"))
        {
            AudioController.Stop("Versus_Searching_For_Opponent_Loop");
        }
    }

    public void SetArenaData(CGMatchArenaSettings.CGMatchAreana arena)
    {
        SetBetAmount(arena._BetAmount);
        SetRewardAmount(arena._WinnerAmount);
        _FinalRunnersUpRewardAmount.text = Utilities.GetNumInUSFormat(arena._RunnerUpAmount);
        _PreRunnersRewardAmount.text = Utilities.GetNumInUSFormat(arena._RunnerUpAmount);
        _LeaguenameFinal.text = arena._Name;
        _LeagueNameTop.text = arena._Name;
        // Keeps the back button hidden while the run is in progress; the match-end hooks show it
        // again.
        SetButtonStatus(false);
        mPlayerToJoinCount = arena._PlayersCount;
    }

    public void SetBetAmount(int betAmount)
    {
        mBetAmmount = betAmount;
        if (_PlayerBetAmount != null)
        {
            _PlayerBetAmount.text = Utilities.GetNumInUSFormat(betAmount);
        }
        if (_OpponetBetAmount != null)
        {
            _OpponetBetAmount.text = Utilities.GetNumInUSFormat(betAmount);
        }
    }

    public void SetRewardAmount(int inAmount)
    {
        if (_RewardAmountFinal != null)
        {
            _RewardAmountFinal.text = Utilities.GetNumInUSFormat(inAmount);
        }
        _WinnerRewardAmount.text = Utilities.GetNumInUSFormat(inAmount);
        if (_PostMatchKitty != null)
        {
            _PostMatchKitty._Label.text = Utilities. GetNumInUSFormat(inAmount);
        }
        if(_PreMatchKitty != null)
        {
            _PreMatchKitty._Label.text = Utilities.GetNumInUSFormat(inAmount);
        }
    }

    public void OnMatchReadyAnimDone(KOStageMatchUI stageMatchUi)
    {
        // Only slots containing the local player raise OnLocalMatchAnimDone, which drives the
        // manager's move to the next stage.
        if (OnLocalMatchAnimDone != null && stageMatchUi != null)
        {
            if (stageMatchUi._Player1.pPlayer.IsLocal || stageMatchUi._Player2.pPlayer.IsLocal)
            {
                OnLocalMatchAnimDone();
            }
        }
    }

    public void OnNewMatchButtonClicked()
    {
        // A replay needs soft currency at least equal to the last bet set. For example, 500 coins
        // against a bet of 500 is enough; otherwise the soft currency shop opens.
        if (UserData.pInstance.SoftCurrency >= mBetAmmount)
        {
            ResetStageTree();
            if (OnNewMatchClicked != null)
            {
                OnNewMatchClicked();
            }
        }
        else
        {
            UiShop.LoadStoreWithType(CurrencyType.SoftCurrency);
        }
    }

    public void OnCashEffectAnimStart()
    {
        AudioController.PlaySFX("Get_Cash_Loop", false);
    }

    public void OnCashEffectAnimEnd()
    {
        AudioController.Stop("Get_Cash_Loop");
    }

    public void OnLocalPlayerWon()
    {
        if (mStageMatch != null)
        {
            if (mStageMatch.GetWinner().IsLocal)
            {
                AudioController.PlaySFX("Crowd_Cheer_3");
            }
        }
    }

    private IEnumerator UpdateCenterItem(bool animate = true)
    {
        // Records the scroll view's x before centring so that a real move can be detected
        // afterwards.
        float prevScrollViewX = _ScrollView.transform.localPosition.x;
        mIsCenterOnCalled = true;
        if (animate)
        {
            _ScrollViewCollider.enabled = false;
            // While animated, the collider is disabled so drags are blocked. The delay is zero
            // while the local player is unknown or their stage's numeric value is 0.
            yield return new WaitForSeconds(mLocalPlayer == null || (int)mLocalPlayer.pCurrentStage == 0 ? 0 : _CenterItemUpdateDelay);
            _ScrollViewCollider.enabled = true;
        }
        mIsCenterOnCalled = true;
        // With no local player, or a stage value of 0, the grid centres on the first visible
        // column: the quarter-final if it is shown, otherwise the semi-final.
        if (mLocalPlayer == null || (int)mLocalPlayer.pCurrentStage == 0)
        {
            if (_QuarterFinalSet.gameObject.activeSelf)
            {
                mCenterOn.CenterOn(_QuarterFinalSet.transform);
            }
            else
            {
                mCenterOn.CenterOn(_SemiFinalSet.transform);
            }
        }
        else if (mLocalPlayer.pCurrentStage == TournamentStages.QuarterFinal)
        {
            mCenterOn.CenterOn(_QuarterFinalSet.transform);
        }
        else
        if (mLocalPlayer.pCurrentStage == TournamentStages.SemiFinal)
        {
            mCenterOn.CenterOn(_SemiFinalSet.transform);
        }
        else
        if (mLocalPlayer.pCurrentStage == TournamentStages.Final)
        {
            mCenterOn.CenterOn(_FinalSet.transform);
        }
        yield return new WaitForSeconds(0.1f);

        // A move of more than 1 unit, measured 0.1 s after centring and only once a match has
        // ended, plays Stage_Win. For example, x going from 0 to -400 qualifies.
        if (UnityEngine.Mathf.Abs( _ScrollView.transform.localPosition.x - prevScrollViewX) > 1&&mFirstMatchPlayed)
        {
            AudioController.PlaySFX("Stage_Win", false);
        }
    }

    public void ResetStageTree()
    {
        // Clears challengers, slot visuals, counters and exit flags. Centring is requested once
        // per slot, always on the first-stage column.
        Singleton<ChallengerMannequin>.Instance.ResetChallengers();
        _WinnerAnim.SetActive(false);
        foreach (KOStageMatchUI stageMatch in _KOTournamentStageInfo)
        {
            ResetPlayerWidgets(stageMatch._Player1._ParentWidget);
            ResetPlayerWidgets(stageMatch._Player2._ParentWidget);
            stageMatch.Reset();
            if (mHasQuaterFinal)
            {
                mCenterOn.CenterOn(_QuarterFinalSet.transform);
            }
            else
            {
                mCenterOn.CenterOn(_SemiFinalSet.transform);
            }
        }
        AddPlayerSearchAnims();
        _Index = 1;
        mPlayersJoined = 0;
        SetButtonStatus(false);
        _PlayerLost = false;
        _PlayAgain.gameObject.SetActive(false);
        mCanPlayerExitTournament = false;
        // The searching loop restarts only if it is not already playing, so no second loop is
        // stacked.
        if (!AudioController.IsPlayingSound("Versus_Searching_For_Opponent_Loop"))
        {
            mVSLoop = AudioController.PlaySFX("Versus_Searching_For_Opponent_Loop", true);
        }        
    }

    void ResetPlayerWidgets(CGWidget widget)
    {
        // Puts one player widget back to the default texture, the localized waiting label and a
        // stopped sprite animation.
        widget._Texture.mainTexture = _DefaultTexture;
        widget._Label.text = Localization.Get("waiting");
        widget._Sprite.GetComponent<Anim3D>().Stop();
    }

    private void OnScrollDragStarted()
    {
        AudioController.PlaySFX("Whoosh_Small", false);
    }

    private void AddPlayerSearchAnims()
    {
        // Only first-stage slots get search animations.
        List<KOStageMatchUI> firstStageMatches = _KOTournamentStageInfo.FindAll((match) =>
        {
            return mHasQuaterFinal ? match.Stage == TournamentStages.QuarterFinal : match.Stage == TournamentStages.SemiFinal;
        });

        foreach (KOStageMatchUI stageMatch in firstStageMatches)
        {
            KOTreePlayerSearchAnim searchAnim = null;
            // Each player side gets an animation only when it lacks one, so repeated calls from
            // UpdateTree and ResetStageTree create no duplicates. Names combine the stage, group
            // and side.
            if (stageMatch._Player1._SearchAnim == null)
            {
                searchAnim = Utilities.Instantiate<KOTreePlayerSearchAnim>(_SearchAnim, "SearchAnim" + stageMatch.Stage + stageMatch._Group + "Player1", stageMatch._Player1._ParentWidget.transform);
                searchAnim.gameObject.SetActive(true);
                stageMatch._Player1._SearchAnim = searchAnim;
            }
            if (stageMatch._Player2._SearchAnim == null)
            {
                searchAnim = Utilities.Instantiate<KOTreePlayerSearchAnim>(_SearchAnim, "SearchAnim" + stageMatch.Stage + stageMatch._Group + "Player2", stageMatch._Player2._ParentWidget.transform);
                searchAnim.gameObject.SetActive(true);
                stageMatch._Player2._SearchAnim = searchAnim;
            }
        }
    }

    public void OnFoundAnimStarted()
    {
        // Each found animation counts one joined player. With an arena of 8 players, the eighth
        // call stops the searching loop.
        mPlayersJoined++;
        if (mPlayersJoined == mPlayerToJoinCount)
        {
            AudioController.Stop(mVSLoop);
        }
    }
}
