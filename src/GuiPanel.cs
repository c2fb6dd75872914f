using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using SelneRa;

/// <summary>
/// Unity adds a UIPanel and a GuiPanelControl when this is attached. Init reads the UIPanel into
/// uipanel, and Fade writes its alpha.
/// </summary>
[RequireComponent(typeof(UIPanel))]
[RequireComponent(typeof(GuiPanelControl))]
public abstract class GuiPanel : CGUI
{
    [HideInInspector]
    public enum State { Idle = 0, AnimateIn, AnimateOut }
    public bool    mute;
    public string  _InSFX;
    public string  _OutSFX;

	/// <summary>
	/// Counts the shown panels that have _CanSetToExclusive set. Show raises it, and Hide lowers it
	/// but never below zero.
	/// </summary>
	public static int _ExclusiveCount = 0;

    public bool isShown=false;
    public bool _DestroyOnHide=false;
    public bool _CanSetToExclusive=false;
    public Vector3 showPosition = new Vector3(0, 0, 0);
    public float _Volume = 1f;
    public bool _AllowiPhoneXScaling = true;
    public State currentState = State.Idle;
    [HideInInspector]
    public UIPanel uipanel;       //PanelBehaviour's panel, cache for performance;
    public bool isInteractive = true;
    bool _isInteractive = true;
    /// <summary>
    /// Child tweeners are sorted by tweenGroup. Those matching inTweenGroup play on show and those
    /// matching outTweenGroup play on hide; tweeners in any other group are left alone.
    /// </summary>
    public int inTweenGroup = 1;    public int outTweenGroup = 2;

    bool hasInTweens = false, hasOutTweens = false;
    int tweenInCompleteCount = 0, tweenOutCompleteCount = 0;
    int mAnimInCompleteCount = 0, mAnimOutCompleteCount = 0;
    /// <summary>
    /// Totals of In and Out category entries across all child Anim3D. A value of -1 rather than 0
    /// means there are none, and DoShow and DoHide treat that as already complete.
    /// </summary>
    int mTotalAnimInCount = 0, mTotalAnimOutCount = 0;
    List<UITweener> inTweens = new List<UITweener>();
    List<UITweener> outTweens = new List<UITweener>();

    public String _InAnimName = "In";
    public String _OutAnimName = "Out";
    List<Anim3D> mAnims = new List<Anim3D>();

    Transform _transform;
    /// <summary>
    /// Guards the one-time setup in Init. CacheAnims still runs on every call.
    /// </summary>
    bool inited = false;

    // This keeps track of GuiPanels that are currently in active state.
    // Useful for activating and deactivating GuiPanels that are still open when a modal screen is up.
    // (like options or the pause menu)
    public static List<GuiPanel> activePanels = new List<GuiPanel>();

    //allows us to graba  static reference to the last panel that was shown.
    //useful when other GUI things key off of the last panel shown.
    public static GuiPanel lastPanel;

    //wrappers for subclasses, in case they don't care about all the different events

    public event System.Action OnTweenInComplete, OnTweenOutComplete;

    public event System.Action OnShow;
    public event System.Action OnHide;
    public event System.Action<GuiPanel> OnDidShow;
    public event System.Action<GuiPanel> OnDidHide;

    protected override void Awake()
    {
        base.Awake(); // Must call base method
        Init();
    }

    public override void Update()
    {
        base.Update(); // Must call base method
        // Only copies the public flag. Colliders change only when UpdateColliders is called.
        if (_isInteractive != isInteractive)
        {
            _isInteractive = isInteractive;
        }
    }

    /// <summary>
    /// Sets every child collider to the value Update last copied from isInteractive.
    /// </summary>
    public void UpdateColliders()
    {
        Collider[] colliders = GetComponentsInChildren<Collider>();
        foreach (Collider collider in colliders)
        {
            collider.enabled = _isInteractive;
        }
    }
    public virtual void Show(bool animate = true)
    {
        // We need to call Init() because Show() might be called
        // for GuiPanels that have been deactivated (an inactive GameObject only
        // gets its Awake() function called once). Public so
        // we can show panels that gets destoryed after hide.
        Init();
        // The in-sound plays before the checks below, so a repeated Show during the in-animation
        // still plays it.
        if (!mute) AudioController.PlaySFX(_InSFX);
        // In edit mode this only places and activates the panel: no tweens, no exclusivity and no
        // change to activePanels.
        if (!Application.isPlaying)
        {
            _transform.localPosition = showPosition;
            gameObject.SetActive(true);
            return;
        }

        if (currentState == State.AnimateIn) { return; }

        // Handle active GameObject state.
        gameObject.SetActive(true);

        if (_CanSetToExclusive)
        {
			_ExclusiveCount++;
            SetExclusive(this);
        }
            
        _transform.localPosition = showPosition;

        // mTotalAnimInCount is -1 when there are none, hence the > 0 test. With nothing to play,
        // the show completes at once even if animate is true.
        if (animate && (hasInTweens || mTotalAnimInCount>0))	// If we're animating...
        {
            AnimateIn();
        }
        else
        {
            // Find all tweeners and sample them at the end position.
            if (hasInTweens)
            {
                // Marking every in-tween as finished lets DoShow see the tween side as complete.
                tweenInCompleteCount = inTweens.Count;
                foreach (UITweener tweener in inTweens)
                {
                    // Factor 1 jumps each tweener straight to its end pose.
                    tweener.Sample(1f, true);
                }
            }

            // Handle Show logistics immediately.
            mAnimInCompleteCount = mTotalAnimInCount;
            DoShow();
        }

        lastPanel = this;
        // Removing before adding moves the panel to the end, so it is never listed twice and the
        // last entry is the most recently shown. For example, [A, B] becomes [B, A] after A is
        // shown.
        if (activePanels.Contains(this))
        {
            activePanels.Remove(this);
        }

        activePanels.Add(lastPanel);
        OnShown();
        if (OnShow != null) OnShow();
    }
    public virtual void HideAndAnimate()
    {
        Hide(true);
    }
    public virtual void Hide(bool animate = true)
    {
        // We need to call Init() because Hide() might be called
        // for GuiPanels that have been deactivated (an inactive GameObject only
        // gets its Awake() function called once).
        Init();
        // Only a panel that was shown plays the out-sound, so the Hide(false) that Init runs on
        // hidden panels is silent.
        if (!mute && isShown) AudioController.PlaySFX(_OutSFX);
        // Stops any running tweens before choosing between an animated and an immediate hide.
        if (hasInTweens)
        {
            foreach (UITweener tweener in inTweens)
            {
                tweener.enabled = false;
            }
        }

        if (hasOutTweens)
        {
            foreach (UITweener tweener in outTweens)
            {
                tweener.enabled = false;
            }
        }
        
        // Interaction is cut at once, even while an out-animation is still playing.
        isInteractive = false;
        if (_CanSetToExclusive)
        {
            // Init calls Hide(false) on panels that never showed, and this check keeps the count
            // from going negative.
            if (_ExclusiveCount > 0)
            {
                _ExclusiveCount--;
            }
            RemoveExclusive(this);
        }
        if (!Application.isPlaying)
        {
            gameObject.SetActive(false);
            return;
        }

        if (animate && (hasOutTweens || mTotalAnimOutCount>0))	// If we're animating...
        {
            AnimateOut();
        }
        else
        {
            // Handle Hide logistics immediately.
            if (OnTweenOutComplete != null) OnTweenOutComplete();
            currentState = State.Idle;
            gameObject.SetActive(false);
            if (OnDidHide != null) OnDidHide(this);

            // isShown still holds its value from before this call, because it is only cleared at
            // the end.
            if (isShown && _DestroyOnHide)
            {
                Destroy(gameObject);
            }
        }

        // Runs for both paths, so an animating panel leaves the list before its out-animation
        // finishes.
        activePanels.Remove(this);
        OnHidden();
        if (_BackButton != null)
            RemoveExclusive(this);
        if (OnHide != null) OnHide();
        // Cleared last so that the checks above still see whether the panel was shown.
        isShown = false;
    }

    protected void AnimateIn()
    {
        currentState = State.AnimateIn;
        // Resets the counter so that completions from an earlier show are not counted.
        tweenInCompleteCount = 0;

        // Begin animation.
        if (hasInTweens)
        {
            foreach (UITweener tweener in inTweens)
            {
                tweener.enabled = true;
                tweener.Play(true);
            }
        }

        foreach (Anim3D anim in mAnims)
        {
            // The listener is added only when the event reports no OnAnimDone handler, so repeated
            // shows do not stack handlers.
            if (!anim._OnAnimationDone.HasEventName("OnAnimDone"))
            {
                anim._OnAnimationDone.AddListener(OnAnimDone);
            }
        }

        mAnimInCompleteCount = 0;
        foreach (Anim3D anim in mAnims)
        {
            if (MobileUtilities.IsIPhoneX())
            {
                if (anim._Anims.Find(animName => animName._Name == "XIn") != null)
                {
                    // Once any Anim3D has an "XIn" entry, this panel uses "XIn" from then on, and
                    // OnAnimDone matches completions against that name.
                    _InAnimName = "XIn";
                }
            }
            anim.SilentPlay(_InAnimName);
        }
    }

    protected void AnimateOut()
    {
        currentState = State.AnimateOut;
        tweenOutCompleteCount = 0;

        // Begin animation.
        foreach (Anim3D anim in mAnims)
        {
            if (!anim._OnAnimationDone.HasEventName("OnAnimDone"))
            {
                anim._OnAnimationDone.AddListener(OnAnimDone);
            }
        }

        if (hasOutTweens)
        {
            foreach (UITweener tweener in outTweens)
            {
                tweener.enabled = true;
                tweener.ResetToBeginning();
                tweener.Play(true);
            }
        }
        
        mAnimOutCompleteCount = 0;
        for (int i = 0; i < mAnims.Count; i++)
        {
            if (MobileUtilities.IsIPhoneX())
            {
                if (mAnims[i]._Anims.Find(animName => animName._Name == "XOut") != null)
                {
                    _OutAnimName = "XOut";
                }
            }

            if (mAnims[i].gameObject.activeInHierarchy)
            {
                mAnims[i].SilentPlay(_OutAnimName);
            }
            else
            {
                // An inactive Anim3D will not play, so it is counted as finished up front;
                // otherwise the completion count could never reach the total.
                mAnimOutCompleteCount++;
            }
        }
    }


    #region Static utility
    // Solo this menu by hiding all others in the scene.
    // NOTE: This cannot be used at run-time, unless you properly restore each panel afterwards.
    // (useful for editing purposes only though)
    public void EditorSolo()
    {
        // Everything is hidden first, then this panel is shown without animation.
        EditorHideAll();
        Show(false);
    }

	// Hide all panels that are shown.
	public void EditorHideAll()
	{
		GuiPanel[] allPanels = FindObjectsOfType(typeof(GuiPanel)) as GuiPanel[];
		foreach( GuiPanel panel in allPanels)
		{
            // Each panel's Init runs first so its tweens and state are set up before Hide uses
            // them.
            panel.Init();
			panel.Hide(false);
		}
	}

    // Fades the UIPanel.
    public void Fade(float startAlpha, float endAlpha, float duration, float delay, System.Action completeCallback = null)
    {
        // Stops any earlier fade, and also every other coroutine running on this component.
        StopAllCoroutines();
        StartCoroutine(DoFade(startAlpha, endAlpha, duration, delay, completeCallback));
    }

    // Fades the UIPanel. Start alpha set to current
    public void Fade(float endAlpha, float duration, float delay, System.Action completeCallback = null)
    {
        StopAllCoroutines();
        StartCoroutine(DoFade(uipanel.alpha, endAlpha, duration, delay, completeCallback));
    }

    #endregion



    /// <summary>
    /// Sorts child tweeners into the in and out lists and puts the panel into the state isShown
    /// describes. It can be called repeatedly, but the setup below runs only once.
    /// </summary>
    public virtual void Init()
    {
        CacheAnims();
        if (inited)
            return;
        inited = true;
        currentState = State.Idle;
        // Activated first because GetComponentsInChildren without includeInactive skips inactive
        // objects.
        gameObject.SetActive(true);
        _transform = transform;

        uipanel = GetComponent<UIPanel>();

        UITweener[] tweeners = GetComponentsInChildren<UITweener>();
        
        inTweens.Clear();
        outTweens.Clear();
        if (tweeners.Length > 0)
		{
            foreach (UITweener tweener in tweeners)
			{
                if (tweener.tweenGroup == inTweenGroup)
                {
                    hasInTweens = true;
                    inTweens.Add(tweener);
                    EventDelegate.Add(tweener.onFinished, HandleTweenInComplete);
                    // Disabled so the tweener stays idle until AnimateIn or AnimateOut enables it.
                    tweener.enabled = false;
                }
                else if (tweener.tweenGroup == outTweenGroup)
                {
                    hasOutTweens = true;
                    outTweens.Add(tweener);
                    EventDelegate.Add(tweener.onFinished, HandleTweenOutComplete);
                    tweener.enabled = false;
                }
                    
			}
		}

        // Applies the stored visibility without animation. The nested Init call only reruns
        // CacheAnims, because inited is already true.
        if (isShown)
            Show(false);
        else
            Hide(false);
	}

    /// <summary>
    // Hide all panels that are shown.
    /// </summary>
    public static void HideAll(bool animate)
	{
		// We need to temporarily preserve order of panels when closing.
		List<GuiPanel> panelOrder = new List<GuiPanel>();
		// Works on a copy because Hide removes panels from activePanels, and changing a List while
		// enumerating it throws.
		panelOrder.AddRange( activePanels);
		foreach( GuiPanel panel in panelOrder)
		{
            panel.Hide(animate);
        }
		activePanels.Clear();

	}

    public virtual void CacheAnims()
    {
        mAnims.Clear();

        mTotalAnimInCount = 0;
        mTotalAnimOutCount = 0;

        Anim3D[] animList = GetComponentsInChildren<Anim3D>();
        if (animList != null)
        {
            mAnims.AddRange(animList);
        }

        foreach (Anim3D anim in mAnims)
        {
            mTotalAnimInCount += anim._Anims.FindAll(e => e._Category == AnimBase.Category.In).Count;
            mTotalAnimOutCount += anim._Anims.FindAll(e => e._Category == AnimBase.Category.Out).Count;
        }

        // -1 rather than 0 marks "none", which the ready checks in DoShow and DoHide accept.
        if (mTotalAnimInCount == 0)
        {
            mTotalAnimInCount = -1;
        }

        if (mTotalAnimOutCount == 0)
        {
            mTotalAnimOutCount = -1;
        }
    }

	/// <summary>
    // Hide last active panel.
    /// </summary>
    public static void HideLastPanel(bool animate)
	{
		// lastPanel must not be null. Afterwards it becomes the newest remaining entry, or null
		// when the list is empty.
		lastPanel.Hide( animate);
		activePanels.Remove( lastPanel);
		lastPanel = activePanels.Count > 0 ? activePanels[activePanels.Count-1] : null;
	}

    /// <summary>
    // Deactivate all panels on scene.
    /// </summary>
    public static void DeactivateAllPanels()
	{
        // Only flips the flags; colliders follow once UpdateColliders runs.
        foreach(GuiPanel panel in activePanels)
        {
            panel.isInteractive = false;
        }
	}

    /// <summary>
    // Activate all panels on scene.
    /// </summary>
	public static void ActivateAllPanles()
	{
        foreach (GuiPanel panel in activePanels)
        {
            panel.isInteractive = true;
        }
	}

    /// <summary>
    /// Completes the show only when both tweens and animations report done; otherwise it waits for
    /// the next completion call. For example, with 2 in-tweens and an animation count of -1, it is
    /// ready once tweenInCompleteCount reaches 2.
    /// </summary>
    private void DoShow()
    {
        // If there are no in-tweens, we're done.
        // If we've successfully handled the in-tweens, we're done.
        bool tweenCountReady = inTweens.Count == 0 || inTweens.Count == tweenInCompleteCount;
        bool animCountReady = mTotalAnimInCount == -1 || mTotalAnimInCount == mAnimInCompleteCount;
        bool isDone = tweenCountReady && animCountReady;
        if (isDone)
        {
            isInteractive = true;
            currentState = State.Idle;
            if (OnDidShow != null) OnDidShow(this);
        }
    }

    private void DoHide()
    {
        bool tweenCountReady = outTweens.Count == 0 || outTweens.Count == tweenOutCompleteCount;
        bool animCountReady = mTotalAnimOutCount == -1 || mTotalAnimOutCount == mAnimOutCompleteCount;
        bool isDone = tweenCountReady && animCountReady;
        if (isDone)
        {
            currentState = State.Idle;

            // Reset in-tweeners to their pre-play states (animation can leave them in a different state).
            foreach (UITweener tweener in inTweens)
            {
                tweener.ResetToBeginning();
            }

            // Safety measure just to make sure panel is out of active list.
            if (activePanels.Contains(this))
            {
                activePanels.Remove(this);
            }

            // NOTE: We cannot assign a callback to the finished event and still be able to animate again in the future.
            gameObject.SetActive(false);
            if (OnDidHide != null) OnDidHide(this);

            if (_DestroyOnHide)
            {
                Destroy(gameObject);
            }
        }
    }

    private void HandleTweenInComplete()
    {
        tweenInCompleteCount++;
        if (tweenInCompleteCount == inTweens.Count)
        {
            DoShow();
            isInteractive = true;
            // Extra event for custom handling.
            if (OnTweenInComplete != null) OnTweenInComplete();
        }
    }
    private void HandleTweenOutComplete()
    {
        tweenOutCompleteCount++;
        if (tweenOutCompleteCount == outTweens.Count)
        {
            DoHide();
            // Extra event for custom handling.
            if (OnTweenOutComplete != null) OnTweenOutComplete();
        }
    }

    protected virtual void OnAnimDone(Anim3D anim3D, string animName)
    {
        // The comparison ignores case, and names other than the current in and out names are
        // ignored.
        if (animName.Equals(_InAnimName, StringComparison.OrdinalIgnoreCase))
        {
            mAnimInCompleteCount++;
            if (mAnimInCompleteCount == mTotalAnimInCount)
            {
                DoShow();
                OnAnimInComplete();
                isInteractive = true;

                // Extra event for custom handling.
                if (OnTweenInComplete != null) OnTweenInComplete();
            }
        }
        else if (animName.Equals(_OutAnimName, StringComparison.OrdinalIgnoreCase))
        {
            mAnimOutCompleteCount++;
            if (mAnimOutCompleteCount == mTotalAnimOutCount)
            {
                DoHide();
                OnAnimOutComplete();
                // Extra event for custom handling.
                if (OnTweenOutComplete != null) OnTweenOutComplete();
            }
        }
    }

    /// <summary>
	// Coroutine for handling fading over time.
	/// </summary>
    IEnumerator DoFade(float startAlpha, float endAlpha, float duration, float delay, System.Action completeCallback)
    {
        if (delay > 0)
        {
            // With a delay, the start alpha is applied at once so the panel holds it during the
            // wait.
            uipanel.alpha = startAlpha;

            yield return new WaitForSeconds(delay);
        }
        
        // Uses real time, so the fade still runs while Time.timeScale is 0. For example, with
        // duration 0.5 and 0.25 s elapsed, the percentage is 0.5 and alpha sits halfway; Lerp
        // clamps anything past 1.
        float startTime = Time.realtimeSinceStartup;
        do
        {
            float percentage = (Time.realtimeSinceStartup - startTime) / duration;
            uipanel.alpha = Mathf.Lerp(startAlpha, endAlpha, percentage);

            if (percentage >= 1f)
            {
                // A fade whose start and end alpha are equal finishes without calling
                // completeCallback.
                if (startAlpha != endAlpha)
                {
                    if (completeCallback != null) completeCallback();
                }
                break;
            }
            yield return null;
        } while (true);

    }



    [ContextMenu("Play In Anim")]
    public void PlayInAnim()
    {
        Show(true);
    }

    [ContextMenu("Play Out Anim")]
    public void PlayOutAnim()
    {
        Hide(true);
    }

    protected virtual void OnShown()
    {
        isShown = true;
        Vector3 tPreviousScale = transform.localScale;

        //For iPhoneX
        if (Singleton<GuiManager>.Instance._iPhoneXScaler != null && _AllowiPhoneXScaling && MobileUtilities.IsIPhoneX())
        {
            // SetParent keeps the world transform by default, which changes localScale, so the
            // previous local scale is put back.
            transform.SetParent(Singleton<GuiManager>.Instance._iPhoneXScaler);
            transform.localScale = tPreviousScale;
        }
    }

    protected virtual void OnHidden() { }

    protected virtual void OnDestroy()
    {
        // Unhooks this panel so that Anim3D components do not keep calling into a destroyed panel.
        for (int i = 0; i < mAnims.Count; i++)
            mAnims[i]._OnAnimationDone.RemoveListener(OnAnimDone);
    }

    protected virtual void OnAnimInComplete() { }

    protected virtual void OnAnimOutComplete() { }

    public override void SetVisibility(bool inVisibility) { base.SetVisibility(inVisibility); }

    /// <summary>
    /// The next CacheAnims call rebuilds mAnims from the children anyway.
    /// </summary>
    protected virtual void OnAnimDestroy(Anim3D inAnim) { mAnims.Remove(inAnim); }
}
