/*
 * Keeps the Tutorial components found under this object and lets at most one be active at a time.
 * StartTutorial takes a passed instance or looks one up by GameObject name. It returns early when
 * paused, already completed or already active; otherwise it hooks the target's click to
 * OnTutorialTargetClicked, shows the overlays and raises OnTutorialStarted. Finishing by target
 * click, direct call, or DelayedFinishActiveTutorial on the next Update saves completion for
 * non-repeatable tutorials. It then unhooks and hides the tutorial, raises OnTutorialFinsihed and
 * chains to nextTutorial. OnSkipTutorial is a separate exit that raises OnTutorialSkipped.
 */
using System;
using UnityEngine;
using SelneRa;

/// <summary>
/// A manager class to handle all Tutorial instances in the game.
/// </summary>
public class TutorialManager : Singleton<TutorialManager>
{
#region Private members

    public event Action<Tutorial> OnTutorialStarted;
    public event Action<Tutorial> OnTutorialFinsihed;
    public event Action<Tutorial> OnTutorialSkipped;

    private const int TEAMMATE_TUTORIAL_SCENARIO = 2; 
    /// <summary>
    /// Compared against StageManager.currentMatch for outdoor Scenario_1 starts.
    /// </summary>
    private const int GOALIE_TUTORIAL_SCENARIO = 8;

	private Tutorial[]  mTutorials;
	private Tutorial 	mActiveTutorial;
	
	/// <summary>
	/// When true, IsTutorialComplete answers true for every name; set in Awake from config and by
	/// TutorialConsole.
	/// </summary>
	public static bool _TutorialsComplete = false;

    /// <summary>
    /// PlayerPrefs key holding a per-install value of 0 or 1.
    /// </summary>
    public const string _HostGuideKey = "HostGuide";

#endregion

	/// <summary>
	/// When true all story line tutorial will be unplayable
	/// </summary>
	public bool _IgnoreHistory;

    private void Awake()
	{
        RegisterSingleton(this);

		// Collected only once, and by default inactive children are excluded, so GetTutorial knows
		// only these; others must be passed as runTimeTutorial.
		mTutorials = GetComponentsInChildren<Tutorial>();
		
		// Overwrites any value set earlier, such as by the console, each time a manager wakes.
		_TutorialsComplete = GameDataConfig.GetBool("SkipTutorials",false);

        // Prepare hostGuide key
        if (!PlayerPrefs.HasKey(_HostGuideKey))
        {
            // The integer overload of Random.Range excludes its maximum, so the stored value is 0
            // or 1, chosen only on first run.
            PlayerPrefs.SetInt(_HostGuideKey, UnityEngine.Random.Range(0, 2));
            PlayerPrefs.Save();
        }
	}

    //////////////////////////////////////////////////////////////////

    private void HandleOnScenarioStart(string scenarioId, bool inClimaxShot)
    {
        // Only Scenario_1 triggers tutorials: outdoor match 8 starts TutorialGoalie and indoor
        // match 1 starts TutorialSpeedFlick.
        if (scenarioId == "Scenario_1")
        {
            if (StageManager.currentStage == Stage.Outdoor )
            {
                switch (StageManager.currentMatch)
                {
                    case GOALIE_TUTORIAL_SCENARIO:
                        StartTutorial("TutorialGoalie");
                        break;
                }
            }
            else if (StageManager.currentStage == Stage.Indoor && StageManager.currentMatch == 1)
            {
                StartTutorial("TutorialSpeedFlick");
            }
        }
    }

    private void HandleOnPostMatchSuccess(MatchData.Type matchType)
    {
        if (matchType == MatchData.Type.BallCompletion)
        {
            StartTutorial("TutorialMatchBallCompletion");
        }
    }

    private void HandleOnVaultRewardDisplayed(ItemListSlot itemListSlot)
    {
        // The reward slot's sprite collider becomes the target, so the tutorial finishes when that
        // sprite is clicked.
        var bc = itemListSlot.typeSprite.GetComponent<BoxCollider>();

        StartTutorial("TutorialVaultUnlock", false, bc);
    }

    public void HandleOnEnterHomeState( )
    {
        Data.Persistent.numTimesEnteringTheHomeMenu++;
    }

    //////////////////////////////////////////////////////////////////

    public void SetUseTicketCollider( BoxCollider bc )
    {
        // Sets the stored target so a later StartTutorial of this name hooks clicks on the given
        // collider.
        Tutorial ut = GetTutorial("TutorialUseTicket");
        ut.target = bc;
    }

	//Starts the powerup tutorial.
    public void StartPowerupTutorial(PowerupType powerup)
    {
        // Builds the name from the enum member, e.g. FreezeBall gives "TutorialFreezeBall".
        string tutorialName = "Tutorial" + Enum.GetName(typeof(PowerupType), powerup);

        bool tutComplete = Data.Persistent.IsTutorialComplete(tutorialName);
        // Completed powerups skip their tutorial unless the FTUE is running. FreezeBall still
        // plays "TutorialFreezeBallSilent"; any other completed powerup is activated directly.
        if (tutComplete && !Singleton<FTUEManager>.Instance.isActive)
        {
            // Freeze ball is the only one that wants to show the tutorial
            // if the other powerups have been done, just execute rather than play
            // the tutorial (unless this is the FTUE)
            if (powerup == PowerupType.FreezeBall)
            {
                // Use the silent variant of the tutorial
                tutorialName += "Silent";
                StartTutorial(tutorialName, true);
            }
            else
            {
                PowerupManager.ActivatePowerup(powerup);
            }
        }
        else
        {
            StartTutorial(tutorialName, true);
        }
    }
	
	public bool IsTutorialComplete(string inName)
	{
		// Short-circuits the persisted lookup for every name while the global flag is set.
		if (_TutorialsComplete)
		{
			return _TutorialsComplete;
		}
		return Data.Persistent.IsTutorialComplete(inName);
	}
	
	public bool DidTutorialPlay(string inName)
	{
		// pPlayed lives on the component and is set by finish or skip, unlike the persisted
		// completion; unknown names give false.
		Tutorial ut = GetTutorial(inName);
		bool played = false;
		if (ut != null)
		{
			played = ut.pPlayed;
		}
		return played;
	}

    public void StartTutorial(string tutorialIdString, bool forcePlay = false, BoxCollider target = null, string inText = "" , Tutorial runTimeTutorial = null)
    {
        Tutorial tutorial = null;

        // A passed instance overrides the lookup, but the completion check below still uses
        // tutorialIdString.
        if ( runTimeTutorial != null)
        {
            tutorial = runTimeTutorial;
        }
        else
        {
            tutorial = GetTutorial(tutorialIdString);
        }
		
		if (tutorial == null)
		{
            return;
        }

        if (PauseManager.PauseCallCount > 0)
		{
            // FinishTutorial ignores names that are not the active tutorial, so while paused this
            // only ends the tutorial if it is already active.
            FinishTutorial(tutorial.name);
			return;
        }

        // Skip tutorials that were already completed
        if (!_IgnoreHistory && !forcePlay)
        {
            // Repeatable tutorials ignore saved history; forcePlay and _IgnoreHistory bypass this
            // check entirely.
            if ((!tutorial.isRepeatable) && (IsTutorialComplete(tutorialIdString)))
            {
                return;
            }
        }

        // if the tutorial is already playing then don't start it
        if (tutorial == mActiveTutorial)
        {
            return;
        }

        // A current tutorial with no nextTutorial is finished normally, which saves it and raises
        // events. One that has a nextTutorial is only unhooked and hidden before being replaced.
        if (mActiveTutorial != null && !mActiveTutorial.nextTutorial)
        {
            FinishTutorial(mActiveTutorial.name);
        }
        else if (mActiveTutorial != null)
        {
            if (mActiveTutorial.target)
            {
                UIEventListener.Get(mActiveTutorial.target.gameObject).onClick -= OnTutorialTargetClicked;
            }
            if (mActiveTutorial.overlay)
            {
                mActiveTutorial.overlay.SetActive(false);
            }
            if (mActiveTutorial.overlay2)
            {
                mActiveTutorial.overlay2.SetActive(false);
            }
        }

        mActiveTutorial = tutorial;

        //Double check that the tutorial was found.  
        if (mActiveTutorial == null)
        {
            CGDebug.LogError("TutorialManager was told to play a tutorial named: '" + tutorialIdString + "', which does not seem to exist.");
            return;
        }

		// An empty inText keeps the existing instructions; a non-empty one stays on the component
		// afterwards.
		if (!string.IsNullOrEmpty(inText))
		{
			mActiveTutorial.SetTutorialText(inText);
		}
		
		// The override stays on the component, so later runs reuse this target unless another is
		// given.
		if (target != null)
		{
			mActiveTutorial.target = target;
		}
		
        if (mActiveTutorial.target != null)
        {
            // This handler is removed again in FinishTutorial or when a chained tutorial is
            // replaced above.
            UIEventListener.Get(mActiveTutorial.target.gameObject).onClick += OnTutorialTargetClicked;
            // If the target sits in an NGUI UICenterOnChild scroll view, it is scrolled to centre
            // so it is visible.
            UICenterOnChild child = NGUITools.FindInParents<UICenterOnChild>(mActiveTutorial.target.gameObject);
            if (child != null)
            {
                child.CenterOn(mActiveTutorial.target.transform);
                child.Recenter();
            }

        }
		
		
        if (mActiveTutorial.overlay)
		{
            mActiveTutorial.overlay.SetActive(true);
		}
		
		if (mActiveTutorial.overlay2)
		{
			mActiveTutorial.overlay2.SetActive(true);
		}

        if (OnTutorialStarted != null)
        {
            OnTutorialStarted(mActiveTutorial);
        }
    }

    public void FinishTutorial()
    {
        if (mActiveTutorial != null)
        {
            FinishTutorial(mActiveTutorial.name);
        }
    }
	
	public void FinishTutorial( string tutorialIdString , bool sentEvent = true)
	{
		if (mActiveTutorial == null)
		{
			return;
		}

		//Make sure the tutorial we think we are ending is the same as the one requested.
		//Otherwise we can have unexpected behavior due to UI receiving multiple events, but not
		//having processed them.
		if (mActiveTutorial.name != tutorialIdString)
		{
			return;
		}

        // Repeatable tutorials and _IgnoreHistory mode never write completion.
        if (!_IgnoreHistory && !mActiveTutorial.isRepeatable)
        {
            Data.Persistent.MarkTutorialComplete(tutorialIdString);
        }

        if (mActiveTutorial.target)
		{
			UIEventListener.Get(mActiveTutorial.target.gameObject).onClick -= OnTutorialTargetClicked;
		}

		if (mActiveTutorial.overlay)
		{
			mActiveTutorial.overlay.SetActive(false);
		}
		
		if (mActiveTutorial.overlay2)
		{
			mActiveTutorial.overlay2.SetActive(false);
		}

        // With sentEvent false, only the event is suppressed; saving, unhooking and chaining still
        // run.
        if (OnTutorialFinsihed != null && sentEvent)
        {
            OnTutorialFinsihed(mActiveTutorial);
        }

		mActiveTutorial.pPlayed = true;

        // Chaining goes through StartTutorial, so a next tutorial already saved as complete is
        // skipped and no tutorial stays active.
        Tutorial next = mActiveTutorial.nextTutorial;
        // Cleared before chaining so StartTutorial does not treat the finished tutorial as the
        // active one to replace or finish again.
        mActiveTutorial = null;
        if (next)
        {
            StartTutorial(next.name);
        }
	}
	
	public bool IsTutorialActive
	{
		get
		{
			return mActiveTutorial != null;
		}
	}
	
	public string GetActiveTutorialName()
	{
		if (mActiveTutorial != null)
		{
			return mActiveTutorial.name;
		}
		
		return string.Empty;
	}
	
	public bool IsBlockingInput
	{
		get
		{
			// A tutorial with a target blocks input even if blocksInput is false.
			return (mActiveTutorial != null && (mActiveTutorial.target != null || mActiveTutorial.blocksInput));
		}
	}
	
	public Tutorial GetTutorial(string tutorialIdString)
	{
		if (mTutorials != null)
		{
			// Returns the first tutorial whose GameObject name matches exactly; with duplicate
			// names, the earlier child wins.
			return Array.Find(mTutorials, delegate(Tutorial curTutorial) { return GetTutorial(curTutorial, tutorialIdString); });
		}
		
		return null;
	}
	
	private bool GetTutorial(Tutorial inTutorial, string inTutorialIdString)
	{
		if (inTutorial != null)
		{
			return inTutorial.name == inTutorialIdString;
		}
		
		return false;
	}
	
	public void OnTutorialTargetClicked(GameObject go)
	{
		// The clicked object is not checked, since only the active target's click is subscribed.
		if (mActiveTutorial != null)
		{
			FinishTutorial(mActiveTutorial.name);
		}
	}
	
	public void OnSkipTutorial()
	{
		// Skipping saves completion even for repeatable tutorials, leaves the click handler in
		// place, and ignores nextTutorial.
		if (mActiveTutorial != null && mActiveTutorial._Skippable)
		{
            Data.Persistent.MarkTutorialComplete(mActiveTutorial.name);

            if (mActiveTutorial.overlay)
            {
                mActiveTutorial.overlay.SetActive(false);
            }
            if (mActiveTutorial.overlay2)
            {
                mActiveTutorial.overlay2.SetActive(false);
            }

            if( OnTutorialSkipped != null)
            {
                OnTutorialSkipped(mActiveTutorial);
            }

            mActiveTutorial.pPlayed = true;
            mActiveTutorial = null;
        }
    }

    private bool mFinishTutorialOnNextUpdate = false;
    
    public void DelayedFinishActiveTutorial()
    {
        // Requests a finish on the next Update instead of finishing immediately.
        mFinishTutorialOnNextUpdate = true;
    }

    private void Update()
    {
        // Unity's object truth test treats a destroyed tutorial as absent.
        if (mFinishTutorialOnNextUpdate && mActiveTutorial)
        {
            FinishTutorial(mActiveTutorial.name);
        }

        // Cleared every frame, so a request made with no active tutorial is dropped instead of
        // waiting.
        mFinishTutorialOnNextUpdate = false;
    }
}
