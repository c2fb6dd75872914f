/*
 * A reward bag on a map tile, driven through one integer animator parameter. UpdateBag sets the
 * bag's material and, if the tile's level is unlocked, plays the unlocking state. A click plays a
 * locked or unlocked click state; an unlocked click also waits for the rewards bag screen to
 * close, then blocks all map clicks and plays the collect state. While a flag is set, Update polls
 * the animator. When a watched state finishes, it resets or idles, raises OnClickAnimDone, or
 * raises OnBagAnimOut and destroys the bag.
 */
using System;
using SelneRa.SoccerHeroes.UI.Bag;
using UnityEngine;

public class MapTileBagItem : MapClickableItem 
{
    #region Public Params

    public Action<MapTileBagItem> OnClickAnimDone;
    public Action<MapTileBagItem> OnBagAnimOut;

    public Animator _Animator;
    public string _AnimatorParamId = "SetBagState";
    public string _DefaultStateTrigger = "SetDefault";
    public string _OnClickState = "Map-OnClick";
    public string _IdleState = "Map-Idle";
    public string _UnlockedState = "Map- GetActive";
    public string _LockedState = "Map-Lock";
    public string _OnCollectState = "Map-Collect";

    /// <summary>
    /// Values written to the integer parameter; 0 is the value ResetAnimatorState writes.
    /// </summary>
    public int _OnUnlocking = 1;
    public int _OnUnlockingIdle = 2;
    public int _OnClickUnlocked = 3;
    public int _OnClickLocked = 4;
    public int _OnCollect = 5;

    public Renderer _BagMateiral;
    public TextMesh _TextMesh;

    [HideInInspector]
    public int _LevelIdx;

    #endregion
    
    #region Private Params

    /// <summary>
    /// Locked when the level index is not below the recorded match count; with 3 entries, index 3
    /// is locked.
    /// </summary>
    private bool pIsLocked { get { return StageManager.CurrentStageMatchInfo.Length <= _LevelIdx; } }
    private AnimatorStateInfo pCurrentStateInfo { get { return _Animator.GetCurrentAnimatorStateInfo(0); } }
    private bool mCheckForAnimDone;

    #endregion

    private void Awake()
    {
        base.OnItemClicked += HandleOnBagClick;
        if (_TextMesh != null)
        {
            _TextMesh.text = Localization.Get("collect");
        }
    }

    private void OnDestroy ()
    {
        base.OnItemClicked -= HandleOnBagClick;
    }

    private void HandleOnBagClick(MapClickableItem inItem)
    {
        int animState = 0;
        if (pIsLocked)
        {
            animState = _OnClickLocked;
        }
        else
        {
            animState = _OnClickUnlocked;
            // The handler removes one registration each time it runs; an unlocked click adds one.
            RegisterForBagScreenCloseEvent();
        }

        SetAnimatorState(animState);

        mCheckForAnimDone = true;
    }

    private void HandleOnRewardsBagScreenClosed(string inBag)
    {
        // Clicks on every map item stay blocked until the collect animation ends in Update.
        MapClickableItem.pAllowClick = false;
        UiRewardsBagScreen.OnOpenBagPanelClosed -= HandleOnRewardsBagScreenClosed;
        mCheckForAnimDone = true;
        SetAnimatorState(_OnCollect);
    }

    public void RegisterForBagScreenCloseEvent()
    {
        UiRewardsBagScreen.OnOpenBagPanelClosed += HandleOnRewardsBagScreenClosed;
    }

    private void SetAnimatorState(int inState)
    {
        if (_Animator != null)
        {
            // The parameter is zeroed and the default trigger fired before the new value is
            // written.
            ResetAnimatorState();
            _Animator.SetInteger(_AnimatorParamId, inState);
        }
    }

    private void ResetAnimatorState()
    {
        if (_Animator != null)
        {
            _Animator.SetInteger(_AnimatorParamId, 0);
            _Animator.SetTrigger(_DefaultStateTrigger);
        }
    }

    private void Update()
    {
        if (mCheckForAnimDone)
        {
            // A normalizedTime of 1 or more means the state has played through once; each branch
            // clears the flag so its action runs once.
            if ((pCurrentStateInfo.IsName(_UnlockedState) || pCurrentStateInfo.IsName(_LockedState))
                && pCurrentStateInfo.normalizedTime >= 1f)
            {
                if (pCurrentStateInfo.IsName(_LockedState))
                {                    
                    ResetAnimatorState();
                }
                else if (!CareerMap.pMovePlayer)
                {
                    SetAnimatorState(_OnUnlockingIdle);
                }

                mCheckForAnimDone = false;
            }
            else if (pCurrentStateInfo.IsName(_OnClickState) && pCurrentStateInfo.normalizedTime >= 1f)
            {
                OnClick();
                mCheckForAnimDone = false;
            }
            else if (pCurrentStateInfo.IsName(_OnCollectState) 
                && pCurrentStateInfo.normalizedTime >= 1f)
            {                
                mCheckForAnimDone = false;

                if (OnBagAnimOut != null)
                {
                    OnBagAnimOut(this);
                }

                GameObject.Destroy(gameObject);
                // Destroy takes effect at the end of the frame, so this line still runs and clicks
                // are allowed again.
                MapClickableItem.pAllowClick = true;
            }
        }
    }

    public void UpdateBag(string id)
    {        
        bool isLocked = pIsLocked;
        _BagMateiral.gameObject.SetActive(true);
        _BagMateiral.material = UIBagController.GetSaga3DBagMaterialFor(id);
        if (!isLocked)
        {
            SetAnimatorState(_OnUnlocking);
            mCheckForAnimDone = true;
        }
        else
        {
            ResetAnimatorState();
        }
    }

    public void OnClick()
    {
        if (OnClickAnimDone != null)
        {
            OnClickAnimDone(this);
        }
    }

    public void SetCurrentStandingLevel()
    {
        // Has no effect while the tile's level is locked.
        if (!pIsLocked)
        {            
            SetAnimatorState(_OnUnlockingIdle);            
        }
    }

}
