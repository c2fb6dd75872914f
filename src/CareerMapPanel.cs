/*
 * Drives the career map panel: it gathers match slots into a static list, decides which slot is
 * highlighted as the current one, and plays the post-match sequence of hide animation, reward
 * particles and delays. After that sequence it hands control to the rating panel or the pre-level
 * UI. Showing the panel starts HandleShown, which waits for slots to appear and then picks between
 * marking the next slot or running PlayMoveAnim. Stage-named animation callbacks route into
 * OnFinish, which ends in PopPrelevelUI and finally raises OnMatchButtonPressed. The current match
 * index comes from StageManager throughout, and the static flags let later steps read and clear
 * state set by earlier ones.
 */
using UnityEngine;

using System.Collections;

using System.Collections.Generic;

using SelneRa;
using SelneRa.Facebook;

/// <summary>
/// Level selection Panel, the career mode panel used to chose between the world's level.
/// </summary>
public class CareerMapPanel : GuiPanel
{
    public static bool pShowPreLevelUI = true;
    
    /// <summary>
    /// Static and recreated empty in InitMatchSlots; position in the list is used as the match
    /// index, so slot n is the match after n played ones.
    /// </summary>
    public static List<MatchSlot> matchList;

    /// <summary>
    /// Reward flags read and cleared one by one in PlayMoveAnim, so each award spawns its particles
    /// at most once.
    /// </summary>
    public static bool pAwardedCash;
    public static bool pAwardedCoins;
    public static bool pAwardedClothes;

    public UiRateUs _RateUS;

    public GameObject _CoinsParticles;

    public GameObject _CashParticles;

    public GameObject _ClothingParticles;

    public GameObject _FriendProfile;
	
	public CareerMapLogic _CareermapLogic;

	GameObject[] mMultiplayerChallenge;

    private GameObject mCoinsParticles;

    private GameObject mCashParticles;

    private GameObject mClothingParticles;

    private const string mLastShown = "FBConnect";
    
    public static bool pMovePlayer;

    public static bool pStageCompleted;

    private Vector3 mPlayerIconPosition;

    public Vector3 _PlayerOffset = Vector3.zero;
	
	public float _PlayerMoveDuration = 1.0f;

    public float _WaitDelay = 1.0f;
    public float _UnlockingDelay = 0.5f;

    List<GateSlot> mGates;
    
    public GameObject _Player;
    public bool _SalePromoShown = false;

    private Vector3 mPlayerStartPos = Vector3.zero;
    public float _SpringStrength = 1000;

    
    public System.Action OnHidingTrasitionPanel;

    public event System.Action<int> OnMatchButtonPressed;

    private static CareerMapPanel mInstance;

    public static CareerMapPanel pInstance
    {
        get
        {
            return mInstance;
        }
    }

    /// <summary>
    /// Awake
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        // Assigned before anything else so pInstance is usable from the start; a later Awake
        // replaces the earlier instance.
        mInstance = this;

        //set initial state
        InitMatchSlots();

        if (_RateUS != null) {
            _RateUS.OnClose += HandleOnCloseRateUs;
            _RateUS.OnRateUs += HandleOnRateUs;
        }
		
		mMultiplayerChallenge = GameObject.FindGameObjectsWithTag("MultiplayerChallenge");
		
		// Click handlers are attached only when there is exactly one tagged challenge object per
		// stage.
		if(mMultiplayerChallenge != null && mMultiplayerChallenge.Length > 0 &&
		  StageManager.Instance != null && mMultiplayerChallenge.Length == StageManager.Instance.pNumberOfStages)
		{
			foreach(GameObject mChallenge in mMultiplayerChallenge)
			{
                UIEventListener.Get(mChallenge).onClickBegin += (go) => { OnMultiplayerChallengeClick(); };
			}
		}
		
		if(_CareermapLogic != null && _CareermapLogic.fsm != null)
		{
			_CareermapLogic.fsm.OnStateChange += HandleOnStateChange;
		}
    }
	
	void OnMultiplayerChallengeClick()
	{

	}
	
	void HandleOnStateChange()
	{

	}
    /// <summary>
    /// Raises the close rate us event.
    /// </summary>
    void HandleOnCloseRateUs()
    {
        // The played-match count is the index of the next slot. Example: three matches played
        // gives Length 3, so matchList[3], the fourth slot, is opened.
        int length = StageManager.CurrentStageMatchInfo.Length;
        if (matchList.Count > length)
        {
            MatchSlot cachedMatchSlot = matchList[length];
            StartCoroutine(PopPrelevelUI(cachedMatchSlot.GetMatchIndex()));
        }
    }

    /// <summary>
    /// Raises the on rate us handler.
    /// </summary>
    void HandleOnRateUs()
    {
        int length = StageManager.CurrentStageMatchInfo.Length;
        if (matchList.Count > length)
        {
            MatchSlot cachedMatchSlot = matchList[length];
            StartCoroutine(PopPrelevelUI(cachedMatchSlot.GetMatchIndex()));
        }
    }

    /// <summary>
    /// Start
    /// </summary>
    void Start()
    {
        UIScrollView scrollView = gameObject.GetComponentInChildren<UIScrollView>();

        if (scrollView != null && scrollView.panel != null)
        {
            //add the panel clip region to consider additional screen space with portrait orientation
            scrollView.panel.baseClipRegion = new Vector4(scrollView.panel.baseClipRegion.x, scrollView.panel.baseClipRegion.y, UIDisplay.ScreenWidth, scrollView.panel.baseClipRegion.w);
        }
        else
        {
            SelneRa.CGDebug.LogWarning("Could not update clipping range. Could lead to problems in different resolutions.", SelneRa.CGDebug.Mask.None, SelneRa.CGDebug.Priority.Mid);
        }
    }

    public void InitMatchSlots()
    {
        matchList = new List<MatchSlot>();
    }

    /// <summary>
    /// Series of actions to be performed when the player clears the match
    /// </summary>
    private void OnFinish()
    {
        // Runs when a stage-named animation finishes; the slot after the played matches becomes
        // the standing one, and the next step is chosen from the rating threshold and the Facebook
        // panel state.
        int length = StageManager.CurrentStageMatchInfo.Length;
        if (matchList.Count > length)
        {
            MatchSlot cachedMatchSlot = matchList[length];
           
            //Set the current match to standing
            cachedMatchSlot.SetCurrentLevelStanding(true);

            pMovePlayer = false;
            RemoveParticles();
            if (_RateUS != null)
            {
                // The threshold is read from config and falls back to 12; at or above it the
                // rating panel is shown instead, and its close or rate handlers reopen the
                // pre-level UI.
                if (length >= GameDataConfig.GetInt("RateusMinLevel", 12))
                {
                    EnableMask(false);
                    RequestRatingPanel();
                }
                else if (!FacebookConnectPanel.pIsShown)
                {
                    StartCoroutine(PopPrelevelUI(cachedMatchSlot.GetMatchIndex()));
                }
                else
                {
                    // When the Facebook connect panel is showing, only the mask is lifted and no
                    // pre-level UI opens.
                    EnableMask(false);
                }
            }
            else
            {
                StartCoroutine(PopPrelevelUI(cachedMatchSlot.GetMatchIndex()));
            }
        }
        else
        {
            SelneRa.CGDebug.Log("no more matches available", SelneRa.CGDebug.Mask.None, SelneRa.CGDebug.Priority.Low);
        }
    }

    /// <summary>
    /// Requests the rating panel.
    /// </summary>
    void RequestRatingPanel()
    {
        _RateUS.Show(true);
    }

    /// <summary>
    /// Starts to move the player model to the next match indicated by its index
    /// </summary>
    /// <param name="matchIdx">Match index.</param>
    void StartMoving(int matchIdx)
    {
    }

    /// <summary>
    /// Removes the particles.
    /// </summary>
    private void RemoveParticles()
    {
        if (mCashParticles != null)
        {
            Destroy(mCashParticles);
        }

        if (mCoinsParticles != null)
        {
            Destroy(mCoinsParticles);
        }

        if (mClothingParticles != null)
        {
            Destroy(mClothingParticles);
        }
    }
    

    /// <summary>
    /// Pops the prelevel UI.
    /// </summary>
    private IEnumerator PopPrelevelUI(int inMatchId)
    {
        // The match is opened only after _UnlockingDelay seconds, giving the unlock visuals time
        // to play first.
        yield return new WaitForSeconds(_UnlockingDelay);
        HandleMatchSlotPress(true, inMatchId);
        pShowPreLevelUI = true;
        EnableMask(false);
    }

    /// <summary>
    /// Raises when the panel is displayed.
    /// </summary>
    override protected void OnShown()
    {
        base.OnShown();

        // Cleared each time the panel opens.
        StageManager.pReduceEnergyForRound = false;

        if (Singleton<PlayerModelAligner>.Instance != null)
        {
            Singleton<PlayerModelAligner>.Instance.SetPositionMode(PositionMode.LockerRoom);
            
            if (_Player != null)
            {
                _Player.gameObject.SetActive(true);
                // The player stays active but is placed 2000 units below the origin.
                _Player.transform.position = Vector3.up * -2000;
            }
        }

        StartCoroutine(HandleShown());
    }

    /// <summary>
    /// Raises the level leaderboard loaded event.
    /// </summary>
    private void OnLevelLeaderboardLoaded()
    {
        // Unregisters first so that one registration handles one load.
        LeaderboardManager.UnRegisterOnLevelLeaderbardLoaded(OnLevelLeaderboardLoaded);

        for (int levelIndex = 0; levelIndex < matchList.Count; ++levelIndex)
        {
            MatchSlot matchSlot = matchList[levelIndex];
            if (FacebookManager.pIsLoggedIn)
            {
                List<string> levelLeaders = LeaderboardManager.GetLeadersForLevel(levelIndex);

                if (levelLeaders != null && levelLeaders.Count > 0)
                {
                    // Expects a sibling named "Marker" under each slot's parent; the friend panel
                    // is parented there.
                    GameObject placeMarker = matchSlot.transform.parent.Find("Marker").gameObject;
                    GameObject friendPanel = NGUITools.AddChild(placeMarker, _FriendProfile);
                    if (friendPanel != null)
                    {
                        SelneRa.UI.UIProfilePicture2D[] picComponents = friendPanel.GetComponentsInChildren<SelneRa.UI.UIProfilePicture2D>(true);

                        if (picComponents != null && picComponents.Length > 0)
                        {
                            friendPanel.gameObject.SetActive(true);

                            // The suffix is 1-based: level index 0 gives "-1".
                            friendPanel.name = _FriendProfile.name + "-" + (levelIndex + 1);

                            Vector3 pos = placeMarker.transform.localPosition;
                            // Mirrors and doubles the marker's x offset. Example: x = 10 becomes
                            // -20.
                            pos.x *= -2;

                            friendPanel.transform.localPosition = pos;

                            // Only the first leader's ID is shown.
                            picComponents[0].UserID = levelLeaders[0];

                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sets up the panel state.
    /// </summary>
    IEnumerator HandleShown()
    {

        // Blocks until at least one slot has been added to matchList, then waits one more frame
        // before reading it.
        yield return new WaitUntil(() => matchList.Count > 0);
        yield return new WaitForEndOfFrame();

        if (matchList != null && StageManager.Instance != null && StageManager.CurrentStageMatchInfo != null && matchList.Count >= StageManager.CurrentStageMatchInfo.Length)
        {
            if (!pMovePlayer)
            {
                var isNewStageUnlocked = false;
                // A new stage counts as unlocked if more Street matches exist than have been
                // played, or if the next match's stage name is in the unlocked gates.
                var records = StageManager.GetMatches(Stage.Street);
                if (records != null && records.Length > StageManager.CurrentStageMatchInfo.Length)
                {
                    isNewStageUnlocked = true;
                }
                else if ((StageManager.GetMatches() != null && StageManager.GetMatches().Length > StageManager.CurrentStageMatchInfo.Length))
                {
                    var match = StageManager.GetMatch(StageManager.CurrentStageMatchInfo.Length);
                    if(match != null && StageManager.Instance.UnlockedStageGates != null)
                    {
                        isNewStageUnlocked = StageManager.Instance.UnlockedStageGates.Contains(match.stage.ToString());
                    }
                }
                if (isNewStageUnlocked)
                {
                    // No slot is taken when the count equals the played length exactly.
                    MatchSlot slot = matchList.Count > StageManager.CurrentStageMatchInfo.Length ? matchList[StageManager.CurrentStageMatchInfo.Length] : null;
                    if (slot != null)
                    {
                        slot.SetCurrentLevelStanding(true);
                    }
                }
                else
                {
                    MatchSlot slot = matchList[StageManager.CurrentStageMatchInfo.Length-1];
                }
            }
            else
            {
                // pMovePlayer being set means a match was just finished, so the move sequence
                // plays instead.
                HandleCoroutine();
            }
        }

        yield return new WaitForSeconds(0.5f);
    }

    /// <summary>
    /// Called after the player logins in facebook
    /// </summary>
    /// <param name="obj">If set to <c>true</c> object.</param>
    void OnFBLogin(bool obj)
    {
        // Unsubscribes so the handler runs once per login subscription.
        FacebookManager.Instance.OnLogin -= OnFBLogin;

        StageManager.OnFacebookLogin();

        if (gameObject.activeInHierarchy)
        {
            // Re-runs the show logic only while the panel is active, so the slots pick up data
            // that changed after login.
            OnShown();
        }
    }

    /// <summary>
    /// Raises the coroutine event.
    /// </summary>
    private void HandleCoroutine()
    {
        if (mGates != null)
        {
            StartCoroutine(PlayMoveAnim(mGates));
        }
    }

    /// <summary>
    /// Coroutime to play move anim similar to the shown one
    /// </summary>
    /// <returns>The move anim.</returns>
    /// <param name="gates">Gates.</param>
    private IEnumerator PlayMoveAnim(List<GateSlot> gates)
    {
        EnableMask(true);

        // currentMatch is advanced by one, so matchIdx - 1 below addresses the slot of the match
        // just finished.
        int matchIdx = StageManager.currentMatch;

        //Add one level (to display the next match as completed)
        ++matchIdx;
    
        if (matchList != null) 
        {
            matchList[matchIdx - 1].PlayPopingAnimation("Hide");
        }

        //Wait for next match
        yield return new WaitForSeconds(0.5f);
        
        if (matchList != null) 
        {
            matchList[matchIdx - 1].SetCurrentLevelStanding(false);
            matchList[matchIdx - 1].PlayPopingAnimation(string.Empty);
            // Reward particles spawn at this slot's parent position.
            mPlayerStartPos = matchList[matchIdx - 1].transform.parent.position;
        }
        

        //Add wait time to allow match popping.
        yield return new WaitForSeconds(0.9f);
        // Each reward flag is cleared as its particle object is created, and the object is kept so
        // RemoveParticles can destroy it later.
        if (pAwardedCash && _CashParticles != null)
        {
            pAwardedCash = false;
            mCashParticles = Instantiate(_CashParticles, mPlayerStartPos, Quaternion.identity) as GameObject;
        }

        if (pAwardedCoins && _CoinsParticles != null)
        {
            pAwardedCoins = false;
            mCoinsParticles = Instantiate(_CoinsParticles, mPlayerStartPos, Quaternion.identity) as GameObject;
        }

        if (pAwardedClothes && _ClothingParticles != null)
        {
            pAwardedClothes = false;
            mClothingParticles = Instantiate(_ClothingParticles, mPlayerStartPos, Quaternion.identity) as GameObject;
        }

        yield return new WaitForSeconds(_WaitDelay);

        // While the stage continues, control passes to StartMoving. When the stage is complete,
        // the mask and movement flags are reset here and the pre-level UI is allowed again.
        if (!pStageCompleted)
        {
            StartMoving(matchIdx);
        }
        else
        {
            EnableMask(false);
            pShowPreLevelUI = true;
            pStageCompleted = false;
            pMovePlayer = false;
        }
    }
    
    /// <summary>
    /// Raises the anim done event.
    /// </summary>
    /// <param name="anim3D">Anim3 d.</param>
    /// <param name="inAnimName">In anim name.</param>
    protected override void OnAnimDone(Anim3D anim3D, string inAnimName)
    {
        base.OnAnimDone(anim3D, inAnimName);

        switch (inAnimName)
        {
            // Animation names that belong to a stage all end in OnFinish.
            case "Backlot":
            case "Junior":
            case "National":
            case "World":
                OnFinish();
                break;
            case "Achieved":
                // Forwards to the slot at currentMatch, which must exist in matchList.
                matchList[StageManager.currentMatch].OnAnimDone(inAnimName);
                break;
        }
    }

    public void EnableMask(bool inStatus)
    {
    }

    /// <summary>
    /// Handles the match slot press.
    /// </summary>
    /// <param name="loadMatch">If set to <c>true</c> load match.</param>
    /// <param name="matchIndex">Match index.</param>
    private void HandleMatchSlotPress(bool loadMatch, int matchIndex)
    {
        if (loadMatch)
        {
            // Raised only when loadMatch is true; a handler must be subscribed, since invoking an
            // event with no subscribers throws a NullReferenceException.
            OnMatchButtonPressed(matchIndex);
        }
    }
}
