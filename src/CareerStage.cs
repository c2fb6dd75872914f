/*
 * Builds one stage of the career map from marker transforms: a map slot per level, bag tiles and
 * gift boxes on matching gift markers, and a level-requirement wall while the stage's gate is
 * locked. Awake builds the slots before the bags, because bag placement reads the level range that
 * slot building sets. OnEnable adds the gifts and the wall, and OnDisable removes them, so both
 * are rebuilt from current save data each time the stage is shown. A tapped slot passes a gate
 * check and a static loading guard before the pre-level panel is loaded. Play then hands control
 * to the single-player state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SelneRa;
using SelneRa.SoccerHeroes.Gameplay.Bag;
using SelneRa.SoccerHeroes.UI.Bag;

[RequireComponent(typeof(SelneRa.SoccerHeroes.UI.UIMapAvatarController))]
public class CareerStage : MonoBehaviour
{
    /// <summary>
    /// UserData key that holds the collected gift level indices as one dash-separated string, for
    /// example "3" after the first gift and "3-7" after the next.
    /// </summary>
    private const string GIFT_KEY = "GiftRewardKey";

    public GameObject       _MatchSlotPrefab;
    public GameObject       _BagItemPrefab;
    public Transform        _MarkerParent;
    public GameObject       _GiftPrefab;
    public Transform        _GiftMarkerParent;
    public GameObject       _CrownObject;
    /// <summary>
    /// Absolute index of this stage's first level, so marker k under _MarkerParent belongs to level
    /// _StartIndex + k.
    /// </summary>
    public int              _StartIndex = 0;
    public GameObject _LevelRequirementPrefab;
    public Transform        _StartMarker;
    public Transform        _EndMarker;
    public Stage            _Stage = Stage.National;
    public AudioClip        _Music;
    //Internals
    private int                     mNumLevels;
    [Tooltip("Mesh Renderer of the ground, used to auto align all stages/worlds")]
    public MeshRenderer             _GroundMeshRenderer;

    /// <summary>
    /// Gift boxes now on the map. ShowGiftItems fills it, and it is emptied by ClearGiftBoxes or
    /// one item at a time when a box is collected.
    /// </summary>
    private List<MapClickableItem>  mMapItems = new List<MapClickableItem>();
    private LevelRequirements mLevelRequirementPanel;
    /// <summary>
    /// Static, so it is shared by every stage on the map. It blocks a second pre-level panel load
    /// from any stage while one is pending or shown.
    /// </summary>
    private static bool             mLoadingPrelevelPanel = false;
    private List<MapTileBagItem>    mBagItems = new List<MapTileBagItem>();
    
    /// <summary>
    /// Exclusive end level index rather than a count. With _StartIndex 20 and 10 slots it is 30.
    /// </summary>
    public int pNumLevels { get { return mNumLevels;} }

	private List<Transform>         mMatchSlots = new List<Transform>();

    void Awake()
    {
        // Must run first: InitBagItems loops up to mNumLevels, which is only set here.
        InitMatchSlots();
        InitBagItems();
    }

    void InitMatchSlots()
    {
        mMatchSlots = Utilities.GetChildList(_MarkerParent, true);
        // Markers are ordered by name, so names need fixed-width numbering. "Slot10" sorts before
        // "Slot2" and would put the wrong level on those markers.
        mMatchSlots.Sort(delegate (Transform go1, Transform go2) {
            return String.Compare(go1.name, go2.name);
        });
        
        // Clamped so a stage never builds more levels than the quest data holds. Example:
        // _StartIndex 20, 15 markers and 30 total matches gives 30, so levels 20..29 use markers
        // 0..9 and the last five markers stay empty.
        mNumLevels = Mathf.Min(mMatchSlots.Count + _StartIndex, QuestManager.Instance.GetTotalQuestMatches());
        for( int i = _StartIndex; i < mNumLevels; i++ )
        {
            // The slot name is one-based and zero-padded, so level index 4 becomes "MapSlot-005".
            MapSlot slot = Utilities.Instantiate<MapSlot>(   _MatchSlotPrefab, 
                                                            "MapSlot-" + ( i + 1 ).ToString( "000" ), 
                                                            mMatchSlots[i - _StartIndex].transform );
            
            slot.OnMatchSlotPressed += OnMatchButtonPressed;
            Transform nextSlot = null;
            // The stage's last level gets a null next slot, because there is no marker after it.
            if ( i < mNumLevels - 1 )
            {
                nextSlot = mMatchSlots[i - _StartIndex + 1].transform;
            }
            slot.Init( i, nextSlot );
            CareerMap.MapSlots.Add( slot );
            // The crown goes on the stage's last built level. It is zeroed locally so it sits
            // exactly on that marker.
            if(i == mNumLevels - 1 && _CrownObject != null) {
                GameObject crown = GameObject.Instantiate(_CrownObject,Vector3.zero, Quaternion.identity, mMatchSlots[i-_StartIndex].transform);
                if(crown != null) {
                    crown.transform.localEulerAngles = Vector3.zero;
                    crown.transform.localPosition = Vector3.zero;
                }
            }
        }
        // The length of CurrentStageMatchInfo is used as a stage index. That stage counts as
        // unlocked only if its gate was opened or it is Beginner; otherwise the previous stage is
        // the current unlocked one.
        Stage currentStage = StageManager.Instance.GetStageByIndex(StageManager.CurrentStageMatchInfo.Length);
        if(UserData.pInstance.pUnlockedGates.Contains(currentStage.ToString()) || currentStage == Stage.Beginner) {
            StageManager.pCurrentUnlockedStage = currentStage;
        } else {
            StageManager.pCurrentUnlockedStage = StageManager.GetPreviousStage(currentStage);
        }
    }

    /* Check if gate is unlocked
     * If not unlocked spawn the wall containing the Levels Requirement panel after first node of current map
     */
    void ShowLevelRequirements() {
        if(_LevelRequirementPrefab != null){
            if(!UserData.pInstance.pUnlockedGates.Contains(_Stage.ToString())) {
                StageData inData = StageManager.Instance.Database.GetStageDataFromID(_Stage.ToString());
                // The shared CareerMap.MapSlots list is indexed by the absolute level here. This
                // only points at this stage's first slot if slots were added in level order
                // starting at level zero.
                if(inData != null &&  CareerMap.MapSlots.Count > _StartIndex) { 
                    GameObject panel = Utilities.AddChild(CareerMap.MapSlots[_StartIndex].transform,_LevelRequirementPrefab);
                    if(panel != null) {
                        mLevelRequirementPanel = panel.GetComponentInChildren<LevelRequirements>();
                    
                        if(mLevelRequirementPanel != null) {
                            // Both skip and unlock lead to HandleOnGameUnlocked, which also
                            // removes the panel.
                            mLevelRequirementPanel.OnSkip += HandleOnSkipClicked;
                            mLevelRequirementPanel.OnUnlockGate += HandleOnGameUnlocked;
                            if(inData != null) {
                                mLevelRequirementPanel.SetStageData(_Stage,inData);
                            }
                        }
                    }
                }
            }
        }
    }

    void HandleOnSkipClicked(bool inStatus)
    {
        // Only a true status unlocks the gate; false leaves the wall in place.
        if(inStatus)
        {
        HandleOnGameUnlocked();
    }
    }

    void HandleOnGameUnlocked() {
        // The gate is added once only, so repeated unlock events do not duplicate the entry.
        // Energy data is reread after saving.
        if(!UserData.pInstance.pUnlockedGates.Contains(_Stage.ToString()))
        {
            UserData.pInstance.pUnlockedGates.Add(_Stage.ToString());
            UserData.Save();
            if(EnergyManager.pIsReady)
                EnergyManager.GetInstance().ReadEnergyData();
        }
        DestroyLevelRequirements();
        // The panel is destroyed first, and the stage's first level is then opened at once, as if
        // its slot had been tapped.
        OnMatchButtonPressed(_StartIndex);
    }

    void InitBagItems()
    {
        if(_GiftMarkerParent == null)
        {
            return;
        }
        
        //Spawn a bag tile after each match.
        if( _BagItemPrefab != null )
        {
            // Bags use the same marker offset as match slots. GetChild throws if _GiftMarkerParent
            // has fewer children than levels.
            for( int i = _StartIndex; i < mNumLevels; i++ )
            {
                if(CanShowBagItem(i)){
                    int iIndex = i - _StartIndex;
                    // The marker index is i - _StartIndex for every i, so the first level of the
                    // stage uses marker zero.
                    if(i > _StartIndex)
                    {
                        iIndex = i - _StartIndex;
                    }
                    // Unlike map slots, the name uses the zero-based index, so level 4 is
                    // "BagItem-004".
                    MapTileBagItem bagItem = Utilities.Instantiate<MapTileBagItem>(_BagItemPrefab, 
                                            "BagItem-" + ( i ).ToString( "000" ), 
                                            _GiftMarkerParent.GetChild(iIndex).transform );
                    bagItem._LevelIdx = i;
                    // _LevelIdx is zero-based while bag lookups take the one-based level number,
                    // hence the + 1.
                    bagItem.UpdateBag(BagManager.GetSagaBagFor(i + 1));
                    bagItem.OnClickAnimDone += HandleOnBagSlotClick;
                    mBagItems.Add(bagItem);
                    bagItem.gameObject.SetActive(true);
                }
            }
        }
    }
    
    void HandleOnBagSlotClick(MapClickableItem inItem)
    {
        MapTileBagItem slot = inItem as MapTileBagItem;
        // Taps on bags of levels not yet reached are ignored.
        if(!IsBagItemLocked(slot._LevelIdx)) {
            MatchInfo matchInfo = UserData.pInstance.CareerProgress.Find(m => m.index == slot._LevelIdx);
            if(matchInfo != null)
                matchInfo.bagAwarded = true;
            // bagAwarded makes CanShowBagItem skip this bag on the next build. Save still runs
            // when the level has no progress entry, and then nothing is marked.
            UserData.Save();
            UIBagController.ShowSagaBagForLeve(slot._LevelIdx + 1);
            // Unsubscribing makes later taps on the same tile do nothing until the tile is
            // rebuilt.
            slot.OnClickAnimDone -= HandleOnBagSlotClick;
        }
    }

    void HandleOnBagAnimOut(MapTileBagItem inItem)
    {
        inItem.OnBagAnimOut -= HandleOnBagAnimOut;
        // Also indexes the shared slot list by absolute level index, so the same ordering rule
        // applies.
        CareerMap.MapSlots[inItem._LevelIdx]._Ball.SetActive(true);
    }

    bool CanShowBagItem(int inLvl)
    {
        MatchInfo matchInfo = UserData.pInstance.CareerProgress.Find(m => m.index == inLvl);
        // A level with no saga bag id never gets a tile. A level with no progress entry yet still
        // shows its bag if one exists.
        bool bagItemCanBeAdded = !string.IsNullOrEmpty(BagManager.GetSagaBagFor(inLvl + 1));
        if(matchInfo != null)
        {
            bagItemCanBeAdded &= !matchInfo.bagAwarded;
        }
        return bagItemCanBeAdded;
    }

    bool IsBagItemLocked(int inLvl) {
        // Levels at or beyond the number of CurrentStageMatchInfo entries are locked. With 5
        // entries, levels 0–4 are open and level 5 is locked.
        return StageManager.CurrentStageMatchInfo.Length <= inLvl;
    }

    void OnEnable()
    {
        // Resets the static guard, so a load left pending when the map was hidden cannot block
        // taps.
        mLoadingPrelevelPanel = false;
        ShowGiftItems();
        ShowLevelRequirements();
    }

    void DestroyLevelRequirements()
    {
        if(mLevelRequirementPanel != null)
        {
            GameObject.Destroy(mLevelRequirementPanel.gameObject);
            mLevelRequirementPanel = null;
        }
    }

    void OnDisable()
    {
        mLoadingPrelevelPanel= false;
        DestroyLevelRequirements();
        // Gift boxes are rebuilt on every enable, so they are cleared here to avoid duplicates.
        ClearGiftBoxes();
    }

    void ShowGiftItems()
    {
        for( int i = _StartIndex; i < mNumLevels; i++ )
        {
            CGQuest quest = QuestManager.Instance.GetXMLQuestData(i + 1);
            // Each step guards the next index. A gift appears only when the current saga round
            // exists, is flagged _ShowGift, and the level's gift is not yet collected.
            if(quest != null && quest._QuestRoundData != null && quest._QuestRoundData.Count > 0 && 
               quest._QuestRoundData[0]._SagaRound != null && 
               quest._QuestRoundData[0]._SagaRound.Count > StageManager.pCurrentSagaRound && 
               quest._QuestRoundData[0]._SagaRound[StageManager.pCurrentSagaRound]._ShowGift &&
               !CareerMap.CheckIsGiftCollected(i))
            {
                GameObject giftBox = GameObject.Instantiate(_GiftPrefab) as GameObject;
                if(giftBox != null)
                {
                    // The name is one-based, while SetID keeps the zero-based level index that the
                    // collect handler relies on.
                    giftBox.name = "GiftBox_" + (i + 1);
                    // The gift marker is taken by i - _StartIndex, as bag markers are.
                    giftBox.transform.parent = _GiftMarkerParent.GetChild(i - _StartIndex);
                    giftBox.transform.localPosition = Vector3.zero;
                    giftBox.transform.localEulerAngles = Vector3.zero;
                    giftBox.transform.localScale = Vector3.one;
                    MapClickableItem item = giftBox.GetComponent<MapClickableItem>();
                    if(item != null)
                    {
                        item.SetID(i);
                        item.OnItemClicked += HandleOnGiftBoxCollected;
                        mMapItems.Add(item);
                    }
                }
            }
        }
    }

    public void ClearGiftBoxes()
    {
        if(mMapItems != null && mMapItems.Count > 0)
        {
            for(int i = 0; i < mMapItems.Count; i++)
            {
                // Destroy is deferred to the end of the frame. Detaching first takes the box off
                // its marker at once.
                mMapItems[i].gameObject.transform.parent = null;
                GameObject.Destroy(mMapItems[i].gameObject);
            }
            mMapItems.Clear();
        }
    }

    void HandleOnGiftBoxCollected(MapClickableItem inItem)
    {
        //get the quest based on id
        if(inItem._ID >= 0)
        {
            // _ID is the zero-based level index, so the quest lookup uses the one-based number.
            CGQuest quest = QuestManager.Instance.GetXMLQuestData(inItem._ID + 1);

            if(quest != null && quest._QuestRoundData != null && quest._QuestRoundData.Count > 0 && 
               quest._QuestRoundData[0]._SagaRound != null && 
               quest._QuestRoundData[0]._SagaRound.Count > StageManager.pCurrentSagaRound && 
               quest._QuestRoundData[0]._SagaRound[StageManager.pCurrentSagaRound]._ShowGift)
            {
                List<CollectibleRewards> rewards = quest._QuestRoundData[0]._SagaRound[StageManager.pCurrentSagaRound]._GiftBoxData;
                if(rewards != null)
                {
                    foreach(CollectibleRewards aReward in rewards)
                    {
                        // Only these three reward types are granted; any other type is ignored.
                        if(aReward._RewardType == ItemListType.CROWNS)
                        {
                            // int.Parse throws if the reward string is not a whole number, and the
                            // loop then stops before the gift is recorded.
                            UserData.pInstance.AddCurrency(CurrencyType.SoftCurrency,int.Parse(aReward._Reward));
                        }else if(aReward._RewardType == ItemListType.CASH)
                        {
                            UserData.pInstance.AddCurrency(CurrencyType.HardCurrency, int.Parse(aReward._Reward));
                        }else if(aReward._RewardType == ItemListType.EQUIPMENT)
                        {
                            UserData.pInstance.AddToOwnedItems(aReward._Reward, 1, true);
                        }
                    }
                    // Appends to the stored list. Example: stored "3" plus gift 7 becomes "3-7".
                    if (UserData.HasKey(GIFT_KEY))
                    {
                        string data = UserData.GetString(GIFT_KEY);
                        data = data + "-" + inItem._ID;
                        UserData.AddData(GIFT_KEY, data);
                        
                    } else
                    {
                        UserData.AddData(GIFT_KEY, inItem._ID.ToString());
                    }
                    UserData.Save();
                }


                //remove gift item from the list of map items.
                mMapItems.Remove(inItem);
                
                // Same marker offset as ShowGiftItems. If the round data no longer passes the
                // check above, the box stays on the map.
                Transform parent = _GiftMarkerParent.GetChild(inItem._ID - _StartIndex);
                // Only the collected gift box is destroyed. It is
                // detached first so childCount drops at once.
                if(parent != null && parent.childCount > 0)
                {
                    Transform child = inItem.transform;
                    child.transform.parent = null;
                    GameObject.Destroy(child.gameObject);
                }
            }
        }
    }

    public void ReInitMatchSlots() {
        for(int i = 0; i < mBagItems.Count; i++)
        {
            if(mBagItems[i] != null) {
                // Refreshes each bag tile from the current saga bag data without rebuilding tiles
                // or markers.
                mBagItems[i].UpdateBag(BagManager.GetSagaBagFor(mBagItems[i]._LevelIdx + 1));
            }
        }
    }

    public void SetCurrentStandingLevelForBag()
    {
        // Only tiles of reached levels are told to mark the player's current standing.
        List<MapTileBagItem> bagItems = mBagItems.FindAll(p => !IsBagItemLocked(p._LevelIdx));
        if(bagItems.Count > 0)
        {
            for(int i = 0; i < bagItems.Count; i++) {
                bagItems[i].SetCurrentStandingLevel();
            }
        }
    }

    public bool CheckForBagReward() {
        bool bagAvailable = false;
        if(StageManager.CurrentStageMatchInfo != null && StageManager.CurrentStageMatchInfo.Length > 0) {
            // Looks at the bag of the last level index that has an entry. With 5 entries that is
            // level 4, which is always unlocked by IsBagItemLocked's rule.
            MapTileBagItem bagSlot = mBagItems.Find(p => p._LevelIdx == StageManager.CurrentStageMatchInfo.Length - 1);
            if(bagSlot != null && !IsBagItemLocked(bagSlot._LevelIdx)) {
                bagAvailable = true;
                // Opens the bag as if tapped, marking it awarded and showing the bag screen.
                // Returns true so the caller knows a bag screen is up.
                HandleOnBagSlotClick(bagSlot);
                bagSlot.RegisterForBagScreenCloseEvent();
            }
        }
        return bagAvailable;
    }

    void OnMatchButtonPressed(int id)
    {
        // A tap is allowed when every match is unlocked, on the Beginner stage, or once this
        // stage's gate is open. Otherwise the requirement panel is shown instead.
        if((StageManager.Instance.UnlockAllMatches || _Stage == Stage.Beginner || UserData.pInstance.pUnlockedGates.Contains(_Stage.ToString())))
        {
            // The guard is set before the asynchronous load, so repeated taps during loading are
            // dropped.
            if(mLoadingPrelevelPanel) return;
            mLoadingPrelevelPanel = true;
            // Shared match state is set before the panel loads, so the pre-level panel and
            // gameplay read this match.
            StageManager.currentMatch = id;
            StageManager.CurrentMatchType = MatchData.Type.Career;
            
            
            StageManager.shouldIntroduceStage = true;
            // When the pre-level UI is turned off, nothing is loaded here.
            if(CareerMapPanel.pShowPreLevelUI) {
                UiLoadingCursor.Show(true);
                ResourceManager.Load("prelevelpanel.unity3d/Panel - PreLevelUI",OnPreLevelUILoaded);
            }
        }else {
            if(mLevelRequirementPanel != null)
                mLevelRequirementPanel.ShowLevelRequirementsPanel();
        }
    }

    void OnPreLevelUILoaded(ResourceEvent inEvent,string inUrl,object inObj, object inData) 
    {
        if(inEvent.Equals(ResourceEvent.COMPLETE))
        {
            GameObject obj = Instantiate((GameObject)inObj) as GameObject;
            GameObject StatePanels = GameObject.Find("[UI]/Anchor/StatePanels");
            obj.transform.parent = StatePanels.transform;
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localScale = Vector3.one;
            
            //Show Prelevel Details
            PreLevelPanel panel = obj.GetComponent<PreLevelPanel>();
            panel.OnPlayPressed += HandleOnPlayPressed;
            panel.OnClosePressed += HandleOnClosePressed;
            panel.Show(true);
			// The guard is released only after the panel finishes closing, so no second panel can
			// open over it.
			panel.OnTweenOutComplete += () => {
				mLoadingPrelevelPanel = false;
			};
            UiLoadingCursor.Show(false);
        }else if(inEvent.Equals(ResourceEvent.ERROR))
        {
            // A failed load releases the guard so the player can tap again.
            mLoadingPrelevelPanel = false;
            UiLoadingCursor.Show(false);
        }
    }

    private void HandleOnPlayPressed()
    {
        GuiSingleton<UICareerHud>.Instance.Hide(true);
        // The HUD is hidden first. Then the state machine moves to single-player play with friend
        // notifications held back, and a loading transition shows if a GUI manager exists.
        DalvarenFSM.pInstance.ChangeState("Single Player");
        FriendManager.pCanShowNotification = false;
		if(Singleton<GuiManager>.Instance != null)
        {
            GuiManager.ShowTransitionPanel("loading", UiTransitionPanel.TextPriority.Overridable);
        }
    }

    private void HandleOnClosePressed()
    {
    }
}
