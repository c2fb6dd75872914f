/*
 * Runs one shot of a match. It places the player, goalie, defenders, scenery obstacles and
 * collectibles from a ScenarioData, plays the approach animation, opens swipe input through
 * KickHandler, and turns the kick into a goal or a miss. Initialize calls DoInitialization, which
 * calls SetupScenario; SetupScenario first clears the previous shot's objects, re-parenting them
 * under holder transforms for reuse, and HandleOnObjectiveUIClosed then starts the approach and
 * the camera intro. The approach-complete and camera-state callbacks both lead to
 * TryStartAcceptingSwipes, which opens input once the approach is over and the camera is in
 * PreKickUnlocked. Kick impact makes the ball dynamic and starts a timeout. HandleGoal or
 * HandleMiss then updates the ScoringSystem, raises the static events and calls EndScenario, which
 * records the outcome once. Cancel clears this shared state and releases the spawned objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SelneRa;
using SelneRa.SoccerHeroes.Gameplay.Booster;
using UnityEngine;
using SelneRa.SoccerHeroes.Gameplay.Avatar;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

/// <summary>
/// KickHandler is required because Awake reads it with GetComponent and subscribes to its events
/// without a null check.
/// </summary>
[RequireComponent (typeof(KickHandler))]
public class ScenarioLogic : BaseBehaviour
{
	// Delegates
	// Params string - type of a scenario started
	public static event Action<string, bool> OnScenarioStart;

	/// <summary>
	/// Raised by the AcceptingSwipes setter with the assigned value on every assignment, including
	/// one that repeats the current value.
	/// </summary>
	public static event Action<bool> OnAcceptingSwipes;

	// Params Float - score per goals, Vector2 - from the goal post the ball landed, int - bottomMetric / hitpoint value
	public static event Action<ScenarioLogic,float, Vector2, int> OnGoal;

	/// <summary>
	/// Raised from HandleMiss after ScoringSystem has counted the miss, and only while the scenario
	/// is initialized and unresolved.
	/// </summary>
	public static event Action<ScenarioLogic> OnMiss;

	/// <summary>
	/// Raised by EndScenario with the climax flag and whether the shot scored. It is not raised for
	/// a climax shot outside a kick quest; EndMatch shows the final UI instead.
	/// </summary>
	public event Action<ScenarioLogic, bool, bool> OnScenarioComplete;

	/// <summary>
	/// Raised last in HandlePlayerOnKickImpactTrigger, after the ball is released and the post-kick
	/// camera state is set.
	/// </summary>
	public static event Action OnKick;

	/// <summary>
	/// Raised once for each child Collectibles component that a FREEKICK collectible prefab yields
	/// in ProcessCollectible.
	/// </summary>
	public static event Action<Collectibles> OnProcessCollectible;

	public UiObjectivePanel			_ObjectivePanel;
	public CountDown				_Countdown;
	public LifeCountPanel			_LifeCountPanel;
	public BonusPopUp				_ObjectiveCompletePanel;
	
	/// <summary>
	/// Delay before the transition panel is hidden: ShowObjectivesPanel waits this long, and
	/// FREEKICK and FTUE pass it to GuiManager.HideTransitionPanel.
	/// </summary>
	public float 					_ObjectivePanelDelay 					= 0.1f;
	/// <summary>
	/// Seconds FailMissCountdown waits after kick impact before it forces a miss through
	/// goal.TriggerMissHelper(3).
	/// </summary>
	public float goalTimeout 												= 1.0f;
    /// <summary>
    /// Trail length given to the ball at kick impact. The trail time goes back to 0 when the
    /// approach completes and when the scenario ends.
    /// </summary>
    public float ballTrailTime 												= 0.42f;
    public float bulletTimeScale 											= .05f;
	public float bulletTimeTransitionSpeed 									= 3f;
    /// <summary>
    /// Field of view that Update eases Camera.main toward while isInBulletTime. The blend factor is
    /// Time.deltaTime with no damping multiplier.
    /// </summary>
    public float bulletTimeFOV 												= 55f;
    /// <summary>
    /// Field of view used outside bullet time. Update approaches it FOVToNormalDamp times faster
    /// than it zooms in: with 2.5, a 60 fps frame closes about 4.2% of the gap instead of 1.7%.
    /// </summary>
    public float normalFOV 													= 43.5f;
    public float FOVToNormalDamp 											= 2.5f;
	/// <summary>
	/// Each climax loop pass waits this long twice, so one converted kick or block of time takes
	/// twice this value (10 s with the default of 5).
	/// </summary>
	public float _ClimaxEffectsDelay = 5;
	/// <summary>
	/// Seconds taken off the quest timer on each pass of the timed climax loop.
	/// </summary>
	public int _SecondsPerMultiplier = 3;
	/// <summary>
	/// Added to mStreakBonus on each climax pass. With the default of 5 and three kicks left, the
	/// streak bonus ends at 15.
	/// </summary>
	public int _ClimaxMultiplierPerShot = 5;

	public Goal goal;
	public PrototypePlayer player;
	public FieldCameraController cam;
	public Transform _TeammatesParent;
	public Transform _DefendersParent;
	public Transform _CollectibleParent;
	public ObstaclesParent _ObstaclesParent;

	/// <summary>
	/// Resource paths looked up by obstacle type and difficulty. SetUpObstacle consults it only
	/// when no cached obstacle matches.
	/// </summary>
	public List<ObstcalesPath> _ObstaclesPath = new List<ObstcalesPath>();
	public GameObject teammatePrefab;
	public GameObject _SeaPlayerPlatform;
	public GameObject _CliffPlayerPlatform;
	public GameObject _ContentObject;
	public GoalieController goalieController;
	public CrowdAudioController matchCrowdAudio;

	/// <summary>
	/// Motion blur amount restored on the camera when the climax effects finish.
	/// </summary>
	public float _MinBlurAmount = 0.5f;
	/// <summary>
	/// Motion blur amount applied to the camera while the climax effects play.
	/// </summary>
	public float _MaxBlurAmount = 0.8f;
	/// <summary>
	/// Local offset given to _FailCam each time OnPlayerInitialized moves it under the player's
	/// parent.
	/// </summary>
	public Vector3 _PostMatchCamPos = Vector3.zero;
	public Vector3 _PostMatchCamRotation = Vector3.zero;
	/// <summary>
	/// Animation-rate curves sampled over normalized bullet time. CalcWeightedAnimRate blends the
	/// easy and hard curves by the scenario's gestureDifficulty.
	/// </summary>
	public AnimationCurve            btAnimRate_Easy;
    public AnimationCurve            btAnimRate_Hard;

    public GesturePanel            gesturePanel;
    public ShotFeedbackPanel       shotFeedbackPanel;

    public Transform                animatedBallRoot;

    /// <summary>
    /// Result of the last bullet-time gesture. HandleMapOnGestureComplete sets it and EndScenario
    /// clears it to null.
    /// </summary>
    public GestureResult?           gestureResult;

	public Camera					screenShotCamera;
	public Hud						hud;
	public MatchLogic				_MatchLogic;
	public GameObject 				_ClimaxEffects;
	/// <summary>
	/// Streak values that count as a bonus combo. ReachedBonusCombo needs an exact match, so a
	/// streak that passes a listed value without landing on it does not count.
	/// </summary>
	public int[] 					_BonusValues;

	[HideInInspector]
	public Rigidbody				ball
	{
		// Alias for _BallRigidbody. OnPlayerInitialized fills that field from the current avatar
		// when it is not assigned in the scene.
		get{ return _BallRigidbody; }
	}
	public int pMultiplier
	{
		// Multiplier currently held by ScoringSystem. It grows through OnGoal and changes again on
		// a miss or a retake.
		get{ return mScoringSystem.pCurrentMultiplier; }
	}
	/// <summary>
	/// Scene Defender objects used as templates by CreateNewDefender. OnPlayerInitialized finds
	/// them by tag and deactivates them.
	/// </summary>
	private GameObject					maledefenderPrefab = null;
	private GameObject					femaleDefenderPrefab = null;
	public Transform pPlayerPlatformParent
	{
		get
		{
			// Returns null until SetupSeaItems has created a platform, which happens only on the
			// OverSea and SnowCliff stages.
			if(mPlayerPlatformParent != null)
			{
				return mPlayerPlatformParent.transform;
			}
			return null;
		}
	}
	public bool 					pGoalHappened
	{
		get{ return mGoalHappened;}
	}
	public KickHandler	pKickHandler
	{
		get{return kickHandler;}
	}
	/// <summary>
	/// Defenders spawned for the current shot. RemoveDefendersAndTeammates empties this list and
	/// parks each object under _DefendersParent.
	/// </summary>
	private List<GameObject>					defenders			= new List<GameObject>();
	private List<GameObject>					teammates			= new List<GameObject>();
	/// <summary>
	/// Collectibles and scenery obstacles active in the current shot. RemoveCollectibles and
	/// RemoveBoats release them.
	/// </summary>
	private List<GameObject>					mCollectibleItems	= new List<GameObject>();
	private List<ScenarioObstacles>				mObstacles			= new List<ScenarioObstacles>();

	/// <summary>
	/// Latest quest timer value from QuestTimer.OnTimerUpdate. The timed climax loop keeps
	/// converting time while this stays above one second, so it relies on that event to lower the
	/// value.
	/// </summary>
	private float								mTimer = 0;
	public 	UnityEngine.Rigidbody				_BallRigidbody;
	private bool 								isInBulletTime		= false;
	private bool 								ShouldDoBulletTime
    {
        // False whenever no scenario data is set, so bullet-time logic stays off before the first
        // setup.
        get{ return data == null ? false : data.HasBulletTimeGesture; }
    }
	public ScenarioCamSettings					_ScenariosCamSettings;

    private float 								NormalizedBulletTimeStamp
	{
		// Fraction of the bullet-time window elapsed, measured in player animation time. Example:
		// bullet time starts at 1.2 in a 2.0 approach, so the length is 0.8; at animation time 1.6
		// this gives 0.4 / 0.8 = 0.5.
		get { return TimeInBulletTime / BulletTimeLength; }
	}
    private float 								TimeInBulletTime
	{
		get{ return player.AnimTime - animTimeWhenBulletTimeStarted; }
	}
    private float 								animTimeWhenBulletTimeStarted;
    /// <summary>
    /// Set by HandleOnBulletTimeStart to the approach time remaining after the trigger.
    /// </summary>
    private float 								BulletTimeLength;
	private ScenarioData 						data;
	private GameObject							mPlayerPlatformParent;
	private Transform							mPlatform;
	private DefenderOutfit 						defenderOutfit;
    /// <summary>
    /// Set to 0 whenever input opens and increased in Update while AcceptingSwipes is true.
    /// HandleOnKickScrubUpdate ignores drags during the first 0.5 s.
    /// </summary>
    private float 								timeSinceAcceptingSwipes = 0;
    private const float 						minTimeBeforeAudioScrub = 0.8f;
    private KickHandler   						kickHandler;
	/// <summary>
	/// Set true at the end of DoInitialization and false by Cancel. HandleGoal and HandleMiss
	/// return early while it is false, and Update and bullet time need it true.
	/// </summary>
	private bool 								initialized 	= false;
    private float 								currentApproachAnimLength;
    private bool 								kicked 			= false;
	public bool					Kicked
	{
		get{ return kicked; }
	}
    private bool 								goalHappened 	= false;
    private bool 								misshappened 	= false;
	/// <summary>
	/// Kept apart from goalHappened: the GoalMissHappened setter does not touch it, so
	/// pGoalHappened keeps reporting the last outcome across DoInitialization until the next
	/// EndScenario or Cancel.
	/// </summary>
	private bool 								mGoalHappened 	= false;
    public bool 								GoalMissHappened
	{
		get { return goalHappened || misshappened; }
		// Assigning sets both flags to the same value. The code only assigns false, to clear both
		// outcomes for a new shot.
		set { goalHappened = misshappened = value; }
	}
	public bool 								GoalHappened
	{
		get { return goalHappened; }
		set { goalHappened = value; }
	}
	public bool 								Misshappened
	{
		get { return misshappened; }
		set { misshappened = value; }
	}
    private bool 								_acceptingSwipes = false;
	/// <summary>
	/// True when the current shot is the climax shot. It changes how countdown end, scoring,
	/// EndScenario and climax effects behave.
	/// </summary>
	private bool 								mClimaxShot 	 = false;
	/// <summary>
	/// Lets HandleOnObjectiveUIClosed start the approach only once per setup; that method clears it
	/// when it acts.
	/// </summary>
	private bool 								mStartIntro 	 = false;
	/// <summary>
	/// Passed to ShowCountDown when the approach starts. It is forced false in RealTimeMultiplayer.
	/// </summary>
	private bool 								mShowingObjective 	= false;
	/// <summary>
	/// Set when the camera enters MatchIntro, so the next PreKickUnlocked state initializes
	/// powerups if PowerupManager is not yet initialized.
	/// </summary>
	private bool 								mCamIntroHappened 	= false;
	private GameObject 							mClimaxEffects;
	/// <summary>
	/// Outside a climax shot, counts consecutive goals: each goal adds one and a miss sets it to 0.
	/// During the climax it collects _ClimaxMultiplierPerShot per pass and becomes the climax
	/// shot's score.
	/// </summary>
	private int									mStreakBonus = 0;
	/// <summary>
	/// Holds the effective AcceptingSwipes value from when currency ran out, so
	/// HandleOnOutOfCurrency can restore it later.
	/// </summary>
	private bool								mPreviousSwipeFlag;
	private ScoringSystem						mScoringSystem;

	public bool AcceptingSwipes
    {
        get
        {
            // The getter reports whether input is open right now. It can differ from
            // _acceptingSwipes, which only holds the last assigned value: it is false once kicked
            // or resolved.
            if (kicked || GoalMissHappened || !_acceptingSwipes)
            {
                return false;
            }
            // In scenarios with a bullet-time gesture, input stays closed while bullet time runs;
            // the gesture panel handles that phase.
            if (ShouldDoBulletTime)
            {
                return !isInBulletTime;
            }
            return true;
        }

		set
		{
			// Assigning true prepares KickHandler for this shot from the ball, player, ghost ball,
			// header flag and goal position, so data and player must already be set. Assigning
			// false deinitializes the KickHandler.
			bool newIsAccepting = value;

			if(newIsAccepting)
			{
				// The power-up panel opens only for scenario index 0 or 1 of a match. Quests also
				// open the lives panel; multiplayer and FREEKICK open neither.
				if(StageManager.matchStateData.currentScenario <= 1)
				{
					if (StageManager.CurrentMatchType == MatchData.Type.Quest)
					{
						hud.powerUpPanel.TogglePowerupPanelOpen(true);
						hud.lifeCountPanel.ToggleLivesPanelOpen(true);
					}
					else if(StageManager.CurrentMatchType != MatchData.Type.RealTimeMultiplayer && StageManager.CurrentMatchType != MatchData.Type.TurnBasedMultiplayer && StageManager.CurrentMatchType != MatchData.Type.FREEKICK)
					{
						hud.powerUpPanel.TogglePowerupPanelOpen(true);
					}
				}
				// Restarts the scrub grace period each time input opens.
				timeSinceAcceptingSwipes = 0;
				kickHandler.Initialize(ball, player.transform, player.GhostBallPosition, data.kickType == KickType.Header, false, goal.bottomCenter.position);
			}
			else
			{
				kickHandler.Deinitialize();
			}

			_acceptingSwipes = newIsAccepting;
			
			if (OnAcceptingSwipes != null)
			{
				OnAcceptingSwipes(newIsAccepting);
			}
		}
    }

	/// <summary>
	/// Counted by HandleOnGoodGoalViz and set back to 0 in DoInitialization.
	/// </summary>
	private int					goodGoalCount = 0;

	/// <summary>
	/// Static, so it is shared by every ScenarioLogic. OnScoreMultiplier sets it, and HandleGoal
	/// adds it once to the next goal's score and then sets it to 0.
	/// </summary>
	private static int 			mScoreMultiplier = 0;

	/// <summary>
	/// Cleared when an approach starts and set when it completes. TryStartAcceptingSwipes and the
	/// quest countdown check it before opening input.
	/// </summary>
	private bool 				approachComplete = false;

    /// <summary>
    /// Wires all event handlers and creates the ScoringSystem before any goal or miss can arrive.
    /// goal must be assigned before Awake because it is dereferenced here; cam and gesturePanel are
    /// optional.
    /// </summary>
    void Awake()
    {
		kickHandler = GetComponent<KickHandler>();

		AvatarManager.OnPlayerInitialized += OnPlayerInitialized;

		UiObjectivePanel.OnObjectiveUIClosed += HandleOnObjectiveUIClosed;
		
		kickHandler.OnKickDataReady         += HandleOnKickDataReady;
        PrototypePlayer.OnKickImpactTrigger += HandlePlayerOnKickImpactTrigger;

		PowerupManager.OnOutOfCurrency += HandleOnOutOfCurrency;
		PowerupManager.OnPowerupActivated += HandleOnPowerupActivated;
		
		if (cam)
		{
			cam.OnFieldCamStateChange       += HandleCameraOnStateChange;
		}

        if(gesturePanel != null)
            gesturePanel.OnGestureComplete += HandleMapOnGestureComplete;

        Goal.OnGoal += HandleGoal;
        Goal.OnMiss += HandleMiss;

		QuestTimer.OnTimerUpdate += HandleQuestTimer;

		goal.OnGoodGoalViz 	+= HandleOnGoodGoalViz;

		PlayerModelAligner.OnPositionModeChanges += OnPoistionModeChange;
		mScoringSystem = new ScoringSystem();
    }

	/// <summary>
	/// Runs when the avatar is ready. It takes the current player, rebinds that player's animation
	/// events, resets the player to idle, moves the fail camera next to the player, and caches the
	/// defender templates and the ball rigidbody.
	/// </summary>
	private void OnPlayerInitialized()
	{
		player = AvatarManager.pCurrentPlayer;
		// Unsubscribing first keeps repeated calls for the same player from subscribing the
		// handlers twice.
		player.OnBulletTimeAnimTrigger      -= HandleOnBulletTimeStart;
		player.OnApproachAnimationStart     -= HandleOnApproachAnimationStart;
		player.OnApproachAnimationComplete  -= HandleOnApproachComplete;
		player.OnBulletTimeAnimTrigger      += HandleOnBulletTimeStart;
		player.OnApproachAnimationStart     += HandleOnApproachAnimationStart;
		player.OnApproachAnimationComplete  += HandleOnApproachComplete;
		
		// resets to idle
		player.Reset();

		// Looks up _FailCam by object name when it is not assigned.
		if(_FailCam == null)
		{
			_FailCam = GameObject.Find("FailCameraNode").GetComponent<Camera>();
		}
		
		// The offsets are reapplied only when the parent changes, so a fail camera already in
		// place is not moved.
		if(_FailCam.transform.parent != player.transform.parent)
		{
			_FailCam.transform.parent = player.transform.parent.transform;
			_FailCam.transform.localPosition = _PostMatchCamPos;
			_FailCam.transform.localEulerAngles = _PostMatchCamRotation;
		}

		// The search repeats on later calls until both templates exist. A scene with only one
		// gender searches again every time.
		if (maledefenderPrefab == null || femaleDefenderPrefab == null)
		{
			Defender[] defenders = FindObjectsOfType<Defender>();
			for (int i = 0; i < defenders.Length; i++)
			{
				// Only the Male and Female tags are used; if several defenders share a tag, the
				// last one found becomes the template.
				if (defenders[i].transform.tag.Equals("Male"))
				{
					maledefenderPrefab = defenders[i].gameObject;
				}
				else if (defenders[i].transform.tag.Equals("Female"))
				{
					femaleDefenderPrefab = defenders[i].gameObject;
				}
			}
			if (maledefenderPrefab != null)
			{
				maledefenderPrefab.SetActive(false);
			}
			if (femaleDefenderPrefab != null)
			{
				femaleDefenderPrefab.SetActive(false);
			}
		}
		if (_BallRigidbody == null)
		{
			//Finding RigidBody via AvatarManager
			_BallRigidbody = AvatarManager.pCurrentPlayer.ballRigidbody;
		}
	}

	/// <summary>
	/// A false status means currency ran out: input is remembered and closed. A true status
	/// restores what was remembered. mPreviousSwipeFlag starts false, so a true that arrives first
	/// leaves input closed.
	/// </summary>
	void HandleOnOutOfCurrency(bool inStatus)
	{
		if(!inStatus)
		{
			mPreviousSwipeFlag = AcceptingSwipes;
			AcceptingSwipes = inStatus;
		}
		else
		{
			AcceptingSwipes = mPreviousSwipeFlag;
		}
	}
	/// <summary>
	/// Opens input once any countdown is over. While the countdown still runs it returns and stays
	/// subscribed, so the countdown's done event calls it again.
	/// </summary>
	void HandleOnCountDownDone()
	{
		if (_Countdown != null)
		{
			if (_Countdown.IsCountingDown())
			{
				return;
			}
			// Hides the pause button during a climax shot and shows it otherwise.
			hud._PauseBtn.SetActive(!mClimaxShot);
			_Countdown.OnCountDownDone -= HandleOnCountDownDone;
		}

		if (mClimaxShot)
		{
			// The climax shot activates the BonusShot power-up before input opens. Outside a
			// climax, input stays closed if the match is already ending.
			PowerupManager.ActivatePowerup(PowerupType.BonusShot, true, ball.transform, player.ImpactBone, goal.bottomCenter.position);
			AcceptingSwipes = true;
		}
		else if (!MatchLogic.pIsMatchingEndingNow)
		{
			AcceptingSwipes = true;
		}
	}

	public void StartClimaxShot()
	{
		StartCoroutine(ShowClimaxEffects());
	}

	public void ShowObjectiveCompletePanel()
	{
		if (_ObjectiveCompletePanel != null)
		{
			_ObjectiveCompletePanel.ShowRoundComplete();
		}
	}
	/// <summary>
	/// Plays the climax sequence. It clears the field, hides the player and goalie, shows the
	/// round-complete panel, then turns each remaining kick or block of quest time into streak
	/// bonus, restores the blur and hands control back to MatchLogic.
	/// </summary>
	IEnumerator ShowClimaxEffects()
	{
		RemoveDefendersAndTeammates();
		RemoveCollectibles();
		RemoveBoats();
		player.gameObject.SetActive(false);
		if (StageManager.currentMatch == 0)
		{
			CGAnalyticsManager.SendFunnelEvent(CGAnalyticEventsData.pInstance._GameProgressFunnel, "level1_climax_activated");
		}
		// Moving the goalie to z = -1000 is how this class takes it off the field, here and in
		// SetupScenario.
		goalieController.SetGoaliePosition(new Vector3(0, 0, -1000));

		ShowObjectiveCompletePanel();
		cam.SetState(FieldCameraController.State.ScenarioIntro);
		// Together with the next wait, gives the intro camera 3.5 s before the blur and effects
		// start.
		yield return new WaitForSeconds(3.0f);
		yield return new WaitForSeconds(0.5f);
		MotionBlur blur = null;
		if (cam != null)
		{
			blur = cam.GetComponent<MotionBlur>();
		}
		if (blur != null)
		{
			blur.blurAmount = _MaxBlurAmount;
		}

		ScoreParticles3D particles = null;
		mClimaxEffects = Instantiate(_ClimaxEffects) as GameObject;
		if (mClimaxEffects != null)
		{
			particles = mClimaxEffects.GetComponent<ScoreParticles3D>();
		}

		mStreakBonus = 0;

		if(QuestManager.Instance.IsKickQuest())
		{
			// Runs until currentScenario reaches ScenariosPerMatch. Example: at scenario 7 of 10
			// it loops three times, uses up three kicks and ends with mStreakBonus at 15 with the
			// default of 5.
			while(StageManager.matchStateData.currentScenario != StageManager.matchStateData.ScenariosPerMatch)
			{
				if (_LifeCountPanel != null)
				{
					_LifeCountPanel.PlayClimaxAnimations("Baloon");
				}
				yield return new WaitForSeconds(_ClimaxEffectsDelay);
				StageManager.matchStateData.currentScenario++;
				_LifeCountPanel._KicksLeft--;
				mStreakBonus += _ClimaxMultiplierPerShot;
				
				// Shows the running bonus total on the climax effect after each converted kick.
				particles.SetValues(0, mStreakBonus, "Baloon", null, false, -1);
				yield return new WaitForSeconds(_ClimaxEffectsDelay);	
			}
		}
		else
		{
			// Each pass takes _SecondsPerMultiplier seconds off through QuestManager. The loop
			// ends only when a timer update has lowered mTimer to 1 s or less.
			while(mTimer > 1.0f)
			{
				if (_LifeCountPanel != null)
				{
					_LifeCountPanel.PlayClimaxAnimations("Baloon");
				}
				yield return new WaitForSeconds(_ClimaxEffectsDelay);
				QuestManager.Instance.OnTimerCollected(-_SecondsPerMultiplier);
				mStreakBonus += _ClimaxMultiplierPerShot;
				particles.SetValues(0, mStreakBonus, "Baloon", null, false, -1);
				yield return new WaitForSeconds(_ClimaxEffectsDelay);
			}
		}
		
		if (_LifeCountPanel != null)
		{
			_LifeCountPanel.HideCounters();
		}
		if (blur != null)
		{
			blur.blurAmount = _MinBlurAmount;
		}
		if (_MatchLogic != null)
		{
			_MatchLogic.ClimaxEffectComplete();
		}
	}

	// NOTE: called externally! not only within this class!
	public void ShowCountDown(bool inStatus, bool inTimePurchased=false)
	{
		if(inStatus)
		{
			if(_Countdown != null)
			{
				AcceptingSwipes = false;
				if (StageManager.currentStage != Stage.FTUE && StageManager.CurrentMatchType != MatchData.Type.Quest && !QuestManager.Instance.IsKickQuest())
				{
					hud._PauseBtn.SetActive(false);
					_Countdown.ShowCountDown();
				}
				else if(StageManager.CurrentMatchType == MatchData.Type.Blitz)
				{
					_Countdown.ShowCountDown();
				}
				if (_Countdown != null)
				{
					_Countdown.OnCountDownDone += HandleOnCountDownDone;
				}
			}
		}

		if (StageManager.CurrentMatchType == MatchData.Type.Quest)
		{
			// counting down...
			if (inStatus)
			{
				AcceptingSwipes = approachComplete;
			}
			
			if (_LifeCountPanel != null)
			{
				if (inStatus && !QuestManager.Instance.IsKickQuest())
				{
					_LifeCountPanel.ShowingWorldTour(true, inTimePurchased);
				}
				else
				{
					_LifeCountPanel.ShowingWorldTour(false, inTimePurchased);
				}
			}
		}
	}

	public void ShowCountDown()
	{
		// Shows the countdown with inTimePurchased set; the quest lives panel receives that flag.
		ShowCountDown(true, true);
	}


	/// <summary>
	/// Empties both lists front to back, deinitializing each component. Each object is parked under
	/// its holder transform, where GetDefender can reuse defenders; with no holder the object stays
	/// where it is.
	/// </summary>
	public void RemoveDefendersAndTeammates()
	{
		while(teammates.Count>0)
		{
			GameObject mate = teammates[0];
			teammates.Remove( mate );
			mate.GetComponent<Teammate>().Deinitialize();
			if(_TeammatesParent != null)
			{
				mate.transform.parent = _TeammatesParent;
			}
		}

		while(defenders.Count>0)
		{
			GameObject player = defenders[0];
			defenders.Remove( player );
			player.GetComponent<Defender>().Deinitialize();
			if(_DefendersParent != null)
			{
				player.transform.parent = _DefendersParent;
			}
		}
	}

	public void HandleOnObjectiveUIClosed()
	{
		// Starts the shot only when mStartIntro is set. Clearing it means a second close event or
		// direct call does nothing until the next setup. The approach starts before the camera
		// intro and the countdown.
		if(mStartIntro)
		{
			mStartIntro = false;
			ApproachStart();
			CameraOnStartScenario();
			ShowCountDown(mShowingObjective, false);
		}
	}

	public void SetupScenario(bool doAppraoch = true)
	{
		// Rebuilds the layout from the current data and arms the intro. With doAppraoch false, the
		// caller must trigger HandleOnObjectiveUIClosed later to start the approach.
		SetupScenario(data);
		mStartIntro = true;
		if(doAppraoch)
		{
			HandleOnObjectiveUIClosed();
		}
	}

	void HandleOnGoodGoalViz()
	{
		++goodGoalCount;
	}

	void Start()
	{
		// Subscribes to scrub updates and loads the score setup; the ScoringSystem object itself
		// was already created in Awake.
		kickHandler.OnKickScrubUpdate += HandleOnKickScrubUpdate;
		ScoringSystem.LoadScoreSetup();
	}

	public void Initialize(ScenarioData newData, DefenderOutfit defenderOutfit = null, bool showObjectiveUI = false, bool inClimaxShot = false)
	{
		// Null data ignores the call entirely. A null outfit keeps the one from the previous
		// scenario.
		if(newData == null)
		{
			return;
		}
		// Copies the scenario's camera settings from the shared camera-settings table before setup
		// uses the data.
		newData.GrabCamSettings(_ScenariosCamSettings._CamSettings);
		if(defenderOutfit != null)
		{
			this.defenderOutfit = defenderOutfit;
		}
		DoInitialization(newData, showObjectiveUI, inClimaxShot);
	}

	void DoInitialization(ScenarioData newData, bool showObjectiveUI = false, bool inClimaxShot = false)
	{
		if(QuickPlay.pInstance == null)
		{
			PowerupManager.Deinitialize();
		}

		// Stops leftover coroutines from the previous shot, such as the miss timeout or climax
		// effects. It must run before this method starts ShowObjectivesPanel.
		StopAllCoroutines();

		if (StageManager.CurrentMatchType != MatchData.Type.FREEKICK)
		{
			player.gameObject.SetActive(true);
			ball.gameObject.SetActive(true);
			
		}

		mStartIntro 			= true;
		mShowingObjective		= StageManager.CurrentMatchType == MatchData.Type.RealTimeMultiplayer ? false : showObjectiveUI;
		if (StageManager.CurrentMatchType == MatchData.Type.RealTimeMultiplayer || StageManager.CurrentMatchType == MatchData.Type.TurnBasedMultiplayer || StageManager.CurrentMatchType == MatchData.Type.Blitz)
		{
			SetupScenario(newData, inClimaxShot);
			HandleOnObjectiveUIClosed();
		}
		else if (StageManager.CurrentMatchType == MatchData.Type.FREEKICK)
		{
			player.gameObject.SetActive(true);
			ball.gameObject.SetActive(true);
			SetupScenario(newData, inClimaxShot);
			ApproachStart();
			CameraOnStartScenario();
			player.ghostBall.transform.position = player.GhostBallPosition;
		}
		else if (StageManager.CurrentMatchType == MatchData.Type.FTUE)
		{
			SetupScenario(newData, inClimaxShot);
            HandleOnObjectiveUIClosed();
		}
		else if(_ObjectivePanel != null && showObjectiveUI == true)
		{
			cam.SetupCamera( StageManager.currentStage );
			StartCoroutine(ShowObjectivesPanel());
			SetupScenario(newData, inClimaxShot);
		}
		else
		{
			SetupScenario(newData, inClimaxShot);
		}

		if(StageManager.CurrentMatchType == MatchData.Type.FREEKICK || StageManager.CurrentMatchType == MatchData.Type.FTUE)
		{
			GuiManager.HideTransitionPanel(_ObjectivePanelDelay);
		}
		goodGoalCount = 0;
		// These resets run after the branch above, so input is closed even if the approach already
		// started. Input opens later through TryStartAcceptingSwipes or the countdown.
		AcceptingSwipes = false;
		GoalMissHappened 	= false;
		kicked 				= false;
		isInBulletTime 		= false;
		if (!showObjectiveUI && StageManager.CurrentMatchType == MatchData.Type.Quest)
		{
			HandleOnObjectiveUIClosed();
		}
		if(QuickPlay.pInstance == null)
		{
			Singleton<CrowdManager>.Instance.ScenarioInitialized();
		}
		if (OnScenarioStart != null)
		{
			OnScenarioStart(newData.name, inClimaxShot);
		}
		//used for failed screen
		if(_FailCam.enabled)
		{
			_FailCam.enabled = false;
		}

		// From here on, goal and miss events are processed for this scenario.
		initialized = true;
		CGDebug.Log("Scenario Initialized");
		// Tells the target objective display that the climax shot is active.
		if (hud._TargetObjective != null && inClimaxShot)
		{
			hud._TargetObjective.HandleOnClimaxActivated(true);
		}
	}

	/// <summary>
	/// Shows the named tutorial after a delay. As a coroutine, it is cancelled by StopAllCoroutines
	/// in DoInitialization or Cancel.
	/// </summary>
	private IEnumerator StartTutorial(string inTutName, float inDelay)
	{
		yield return new WaitForSeconds(inDelay);
		Singleton<TutorialManager>.Instance.StartTutorial(inTutName);
	}

	private IEnumerator ShowObjectivesPanel()
	{
		// Waits the panel delay, hides the transition panel, then waits 0.3 s more before showing
		// the objectives. Closing the panel raises OnObjectiveUIClosed, which starts the approach.
		yield return new WaitForSeconds(_ObjectivePanelDelay);
		GuiManager.HideTransitionPanel();
		yield return new WaitForSeconds(0.3f);
		_ObjectivePanel.Show(true);
	}


	private void CameraOnStartScenario()
	{
		
		CGDebug.Assert(this.cam != null);
		// The first scenario after a stage change plays MatchIntro once and clears the stage flag;
		// later scenarios play ScenarioIntro.
		if(this.cam != null && StageManager.Instance != null)
		{
			if(StageManager.shouldIntroduceStage)
			{
				cam.SetState(FieldCameraController.State.MatchIntro);
				StageManager.shouldIntroduceStage = false;
			}
			else
			{
				this.cam.SetState(FieldCameraController.State.ScenarioIntro);
			}
		}
	}

	public void RemoveBoats()
	{
		// Returns each obstacle to the holder's cache, where SetUpObstacle can find it again, or
		// destroys it when there is no holder.
		while(mObstacles.Count > 0)
		{
			GameObject boat = mObstacles[0].gameObject;
			if (_ObstaclesParent != null)
			{
				boat.transform.parent = _ObstaclesParent.transform;
				_ObstaclesParent._ObstaclesCached.Add(mObstacles[0]);
			}
			else
			{
				Destroy(boat);
			}
			mObstacles.Remove(mObstacles[0]);
		}
	}

	public void RemoveCollectibles()
	{
		// In FREEKICK collectibles are always destroyed. Elsewhere they are parked under
		// _CollectibleParent, where SetUpCollectibles finds them by name.
		while(mCollectibleItems.Count > 0)
		{
			GameObject obj = mCollectibleItems[0];
			mCollectibleItems.Remove( obj );
			if(_CollectibleParent != null && StageManager.CurrentMatchType != MatchData.Type.FREEKICK)
			{
				obj.transform.parent = _CollectibleParent;
			}
			else
			{
				Destroy(obj);
			}
		}
	}
	private GameObject GetDefender(Vector3 inPos, Quaternion inRot, string inGender)
	{
		// Reuses only the first child of the defender holder, and only if its tag matches the
		// gender. Otherwise it creates a new defender, even if a matching child sits further down.
		if (_DefendersParent != null && _DefendersParent.childCount > 0)
		{
			Transform trans = _DefendersParent.GetChild(0);
			if (trans != null && trans.tag.Equals(inGender))
			{
				trans.transform.parent = null;
				// Zeroes the model child's local position and rotation so the defender lines up
				// with its root.
				Transform child = trans.GetChild(0);
				if (child != null)
				{
					child.transform.localPosition = Vector3.zero;
					child.transform.localRotation = Quaternion.Euler(Vector3.zero);
				}
				trans.transform.position = inPos;
				trans.transform.rotation = inRot;
				return trans.gameObject;
			}
			else
			{
				return CreateNewDefender(inGender, inPos, inRot);
			}
		}
		else
		{
			return CreateNewDefender(inGender, inPos, inRot);
		}
	}

	private GameObject CreateNewDefender(string inGender, Vector3 inPos, Quaternion inRot)
	{
		// Any gender other than "Male" uses the female template.
		GameObject newDefender = Instantiate(inGender == "Male" ? maledefenderPrefab : femaleDefenderPrefab, inPos, inRot) as GameObject;
		Transform child = newDefender.transform.GetChild(0);
		if (child != null)
		{
			child.transform.localPosition = Vector3.zero;
			child.transform.localRotation = Quaternion.Euler(Vector3.zero);
		}
		return newDefender;
	}

	private void SetUpObstacle(ObstacleData od)
	{
		// Reuses a cached obstacle with the same type and difficulty. Otherwise it starts an
		// asynchronous load from _ObstaclesPath. A combination with no path entry spawns nothing.
		ScenarioObstacles cachedObstacle = _ObstaclesParent._ObstaclesCached.Find(obs =>
			obs._Type == od.type && obs._Difficulty == od._DefenderDifficulty );
		if(cachedObstacle == null)
		{
			ObstcalesPath obj = _ObstaclesPath.Find( ob=>
											ob._Type == od.type && ob._Difficulty == od._DefenderDifficulty );
			if(obj != null)
			{
				ResourceManager.Load(obj._Path, OnObstacleLoaded,ResourceManager.ResourceType.Object, od );
			}
		}
		else
		{
			_ObstaclesParent._ObstaclesCached.Remove( cachedObstacle );
			UpdateObstacles(cachedObstacle.gameObject, od);
		}
	}
	
	/// <summary>
	/// Load callback. The ObstacleData passed as user data to ResourceManager.Load comes back here
	/// and places the new instance; a null object or a load error is only logged.
	/// </summary>
	private void OnObstacleLoaded(ResourceEvent inEvent, string inURL, System.Object inObject, System.Object inUserData)
	{
		if(inEvent == ResourceEvent.COMPLETE )
		{
			if(inObject != null)
			{
				GameObject obj = Instantiate ( inObject as GameObject ) as GameObject;
				ObstacleData o = (ObstacleData)inUserData;
				UpdateObstacles(obj, o);
			}
			else
			{
				CGDebug.LogError(inURL + " : object is null", CGDebug.Mask.None, CGDebug.Priority.High);
			}
		}
		else if(inEvent == ResourceEvent.ERROR)
		{
			CGDebug.LogError(inURL + " : failed to load", CGDebug.Mask.None, CGDebug.Priority.High);
		}
	}
	
	private void UpdateObstacles(GameObject inObj, ObstacleData inData)
	{
		// Detaches the obstacle from any holder and places it from the data. Adding it to
		// mObstacles lets RemoveBoats release it later.
		inObj.transform.parent = null;
		inObj.transform.position = inData.position;
		inObj.transform.eulerAngles = inData.rotation;
		ScenarioObstacles so = inObj.GetComponent<ScenarioObstacles>();
		mObstacles.Add( so );
		// need to make sure boat lightmaps stay - they will break if the stage isn't loaded
		if(inData.type == ObstacleType.Boat || inData.type == ObstacleType.CliffObstacles)
		{
			LightMapUtilities.RestoreAll(new GameObject[]{_MatchLogic.GetLoadedStage(), mPlayerPlatformParent, inObj});
		}
	}

	public void SetupSeaItems(ScenarioData inData)
	{
		// Runs only on OverSea and SnowCliff. It creates that stage's platform once and reuses it
		// afterwards. Each call moves the platform to the scenario position, attaches the player's
		// parent to its PlayerPlatform_Gr child and fires the platform animation if one is named.
		if((StageManager.currentStage == Stage.OverSea) || (StageManager.currentStage == Stage.SnowCliff))
		{
			if(mPlayerPlatformParent == null)
			{
				GameObject obstacle 		= null;
				if(StageManager.currentStage == Stage.OverSea)
				{
					obstacle 				= _SeaPlayerPlatform;
				}
				else if(StageManager.currentStage == Stage.SnowCliff)
				{
					obstacle 				= _CliffPlayerPlatform;
				}
				mPlayerPlatformParent 		= Instantiate(obstacle, inData._PlayerPlatformPosition, Quaternion.identity) as GameObject;
			}

			if(mPlayerPlatformParent != null)
			{
				// Lightmaps are restored on the platform and loaded stage before the platform is
				// moved and shown.
				LightMapUtilities.RestoreAll(new GameObject[]{ mPlayerPlatformParent, _MatchLogic.GetLoadedStage()});
				mPlayerPlatformParent.transform.position 			= 	inData._PlayerPlatformPosition; 
				if(mPlatform == null)
				{
					mPlatform 										= 	Utilities.FindChildTransform(mPlayerPlatformParent, "PlayerPlatform_Gr");
				}
				if(mPlatform != null)
				{
					player.transform.parent.transform.parent		= 	mPlatform;
				}
				mPlayerPlatformParent.gameObject.SetActive(true);
				
				Animator platformAnim 								= 	mPlayerPlatformParent.GetComponent<Animator>();
				if(platformAnim != null && !string.IsNullOrEmpty(inData._PlatformAnimName))
				{
					platformAnim.SetTrigger(inData._PlatformAnimName);
				}
			}
		}
	}


	public void RemovePlayerPlatform(bool inDestroy = true)
	{
		// Moves the player's parent back under _ContentObject at the world origin. Then it
		// destroys the platform or only hides it; SetupScenario hides it so it can be reused.
		if(mPlayerPlatformParent != null)
		{
			player.transform.parent.transform.parent			= 	_ContentObject.transform;
			player.transform.parent.transform.position			= 	Vector3.zero;
			if(inDestroy)
			{
				DestroyImmediate(mPlayerPlatformParent, true);
			}
			else
			{
				mPlayerPlatformParent.gameObject.SetActive(false);
			}
		}
	}

	void SetupScenario(ScenarioData newData, bool inClimaxShot = false)
	{		
		RemovePlayerPlatform(false);
		
		// Scenarios that are not positionFixed are shifted 53 units toward negative z. The shift
		// applies to goalie and obstacle positions, while playerPosition goes to the player
		// unchanged.
		float playerPosZ = newData.positionFixed ? 0 : -53.0f;
		Vector3 posOffset = new Vector3(0, 0, playerPosZ);
		
		data = newData;
		mClimaxShot = inClimaxShot;

		bool canObstaclesSpawn = true;

		RemoveDefendersAndTeammates();
		RemoveCollectibles();
		RemoveBoats();
		SetupSeaItems(newData);
		
		// In quests the goalie difficulty comes from the match data, not the scenario. The goalie
		// is removed on a climax shot or at difficulty 0, and collectibles are set up only in
		// quests here.
		if (StageManager.CurrentMatchType == MatchData.Type.Quest)
		{
			MatchData[] quests =  StageManager.GetMatches();
			if(quests != null && quests.Length > StageManager.currentMatch)
			{
				MatchData uiQuestData = quests[StageManager.currentMatch];
				if(uiQuestData != null && uiQuestData.goalieDifficulty > 0 && canObstaclesSpawn && !mClimaxShot)
				{
					// The rotation looks along the direction from the player to the goalie; the
					// shared offset cancels out of that difference.
					goalieController.SetGoaliePosition(newData.goaliePos + posOffset, Quaternion.LookRotation(newData.goaliePos + posOffset - (newData.playerPosition + posOffset), Vector3.up));
					goalieController.SetGoalieDifficulty( uiQuestData.goalieDifficulty );
					goalieController.Init(kickHandler);
				}
				else
				{
					goalieController.SetGoaliePosition(new Vector3(0, 0, -1000));
				}
			}
			SetUpCollectibles( newData._CollectibleData );
		}
		else if(newData.goalieDifficulty > 0 && canObstaclesSpawn)
		{
			goalieController.SetGoaliePosition(newData.goaliePos + posOffset, Quaternion.LookRotation(newData.goaliePos + posOffset - (newData.playerPosition + posOffset), Vector3.up));
			goalieController.SetGoalieDifficulty( newData.goalieDifficulty );
			goalieController.Init(kickHandler);
		}
		else
		{
			goalieController.SetGoaliePosition(new Vector3(0, 0, -1000));
		}


		cam.SetupScenarioData(newData);
		player.SetPosition(newData.playerPosition, newData.lookAt, newData.goaliePos);

		if(canObstaclesSpawn)
		{
			int count = 0;
			if (defenderOutfit != null)
			{
				if (StageManager.CurrentMatchType == MatchData.Type.Quest)
				{
					// In quests the defender gender is chosen at random on each setup. The change
					// is written into the shared outfit object.
					defenderOutfit._Gender = UnityEngine.Random.value > 0.5f ? "Male" : "Female";
				}
				if (string.IsNullOrEmpty(defenderOutfit._Gender))
				{
					defenderOutfit._Gender = "Male";
				}
			}
			foreach( ObstacleData obj in newData.obstacles )
			{
				//Increment relative to Boat and CliffObstacles types in its enum location > 3
				if( (int)obj.type > 3 )
				{
					// Types above 3 are scenery obstacles, pooled or loaded by SetUpObstacle;
					// lower types become Defenders.
					SetUpObstacle (obj);
				}
				else
				{

					// Defenders face the player's current position, so player.SetPosition must run
					// before this loop.
					Quaternion defRot = Quaternion.LookRotation( player.transform.position - (obj.position + posOffset), Vector3.up);
					GameObject def = GetDefender(Vector3.zero, defRot, (defenderOutfit == null ? "Male" : defenderOutfit._Gender));
					def.transform.parent = Singleton<ContentLoader>.Instance.contentParent;
					Defender defender = def.GetComponent<Defender>();

					count++;

					if(obj.type != ObstacleType.StrafingDefender)
					{
						StartCoroutine(Utilities.WaitAndActivateAfterFrameEnd(def, false));
						StartCoroutine(Utilities.WaitAndActivateAfterFrameEnd(def, true));

						// count includes every defender, so odd-numbered ones (1st, 3rd, ...) get
						// variation 1. Odd-numbered strafing defenders instead start at normalized
						// position 0.7.
						if(count % 2 != 0)
						{
							defender.SetVariation(1);
						}

					}
					else if(obj.type == ObstacleType.StrafingDefender && count % 2 != 0)
					{
						// Writes into the ObstacleData itself, so the change stays in the scenario
						// data for later setups.
						obj.normalizedPos = 0.7f;
					}

					def.SetActive(true);
					def.transform.position = obj.position + posOffset;


					// Added to the list before Initialize so RemoveDefendersAndTeammates can
					// release it.
					defenders.Add( def );
					defender.Initialize( obj.type, obj._DefenderDifficulty, obj.moveDistance, obj.normalizedPos, defenderOutfit );
				}
			}
		}
	}

	public void SetCollectiblesForFreeKick()
	{
		// Builds a shuffled copy of the scenario's collectibles and spawns it only in FREEKICK
		// matches.
		List<CollectibleData> shuffledList = ShuffleCollectables();
		if (StageManager.CurrentMatchType == MatchData.Type.FREEKICK)
		{
			SetUpCollectibles(shuffledList);
		}
	}

	private List<CollectibleData> ShuffleCollectables()
	{
		// Builds new CollectibleData objects, leaving the scenario's entries as they are, and
		// randomly hands out the original starting positions among them. Example: three entries at
		// A, B and C may come out at C, A and B. Returns an empty list when the data has no
		// collectibles.
		List<CollectibleData> shuffledList = new List<CollectibleData>();
		
		if(data._CollectibleData != null && data._CollectibleData.Count > 0)
		{
			List<Vector3> Position = new List<Vector3>();
			//Copy all collection data to a new list
			foreach(CollectibleData oldData in data._CollectibleData)
			{
				Position.Add(oldData._StartingPosition);
				CollectibleData newData = new CollectibleData();
				newData._Type			= oldData._Type;
				newData._Rewards		= oldData._Rewards;
				newData._Speed			= oldData._Speed;
				newData._MovementDirection = oldData._MovementDirection;
				newData._FloatingValues	= oldData._FloatingValues;
				newData._Rewards		= oldData._Rewards;
				shuffledList.Add(newData);
			}
			
			//Shuffle position
			if(Position!=null && Position.Count > 0 )
			{
				Utilities.ShuffleList<Vector3>(Position);
				for(int i=0; i<shuffledList.Count; ++i)
               	{
               	 // if player has full energy, swap out energy drink for another collectible 50/50
               	 if(EnergyManager.GetInstance().pHasFullEnergy && shuffledList[i]._Type == CollectibleType.ENERGY)
               	 {
               		// Random.Range with int bounds excludes the upper bound, so this yields 0 or 1
               		// with equal chance.
               		int whichCollectible = UnityEngine.Random.Range(0,2);

               		CollectibleData replacement = null;
               		if(whichCollectible == 1)
					{
						// With full energy, an ENERGY entry takes the type and rewards of a random
						// cash or game-currency entry. If the data has none of that type, it stays
						// ENERGY.
						replacement = GetRandomCollectData(CollectibleType.CASH_CURRENCY);
						
						if(replacement != null)
						{
							shuffledList[i]._Type = replacement._Type;
							shuffledList[i]._Rewards = replacement._Rewards;
						}
					}
					else
					{
						replacement = GetRandomCollectData (CollectibleType.GAME_CURRENCY);

						if(replacement != null)
						{
							shuffledList[i]._Type = replacement._Type;
							shuffledList[i]._Rewards = replacement._Rewards;
						}
					}
               	}
                
                shuffledList[i]._StartingPosition = Position[i];
               }
			}
		}
		
		return (shuffledList);
	}

	CollectibleData GetRandomCollectData(CollectibleType inType)
	{
		// Uniform pick among the scenario's entries of the given type; returns null when none
		// match.
		List<CollectibleData> collectibles = new List<CollectibleData>();
		if(data._CollectibleData != null && data._CollectibleData.Count > 0 )
		{
			foreach(CollectibleData d in data._CollectibleData)
			{
				if(d._Type == inType)
				{
					collectibles.Add( d );
				}
			}
			if(collectibles.Count > 0)
			{
				return collectibles[UnityEngine.Random.Range(0, collectibles.Count)];
			}
		}
		return null;
	}
	
	void SetUpCollectibles(List<CollectibleData> inCollectiblesData)
	{
		if(inCollectiblesData != null)
		{
			CGQuestData tourData = null;
			if (StageManager.CurrentMatchType == MatchData.Type.Quest)
			{
				if (QuickPlay.pInstance == null)
				{
					MatchData[] quests =  StageManager.GetMatches();
					if(quests != null && quests.Length > StageManager.currentMatch)
					{
						tourData = quests[StageManager.currentMatch]._QuestData;
					}
				}
				else
				{
					tourData = QuickPlay.pInstance._MatchData._QuestData;
				}
			}

			if (tourData != null)
			{
				// Round data is indexed by StageManager.pCurrentRound.
				if(inCollectiblesData.Count >= 1 && tourData._RoundData[StageManager.pCurrentRound]._CollectData != null && tourData._RoundData[StageManager.pCurrentRound]._CollectData.Count >= 1)
				{
					inCollectiblesData[0]._Type = tourData._RoundData[StageManager.pCurrentRound]._CollectData[0]._Type;
				}
				if(inCollectiblesData.Count >= 2)
				{
					if(tourData._RoundData[StageManager.pCurrentRound]._BonusCollectData != null)
					{
						inCollectiblesData[1]._Type = tourData._RoundData[StageManager.pCurrentRound]._BonusCollectData._Type;
					}
					else
					{
						inCollectiblesData[1]._Type = CollectibleType.NONE;
					}
				}
			}
			
			foreach( CollectibleData inData in inCollectiblesData)
			{
				//If this is a Quest Item, check the completion of the matches and show/hide as necessary
				QuestCollectData questData = null;
				if(tourData != null)
				{
					questData = tourData._RoundData[StageManager.pCurrentRound]._CollectData.Find( p=>p._Type == inData._Type );
					// An objective already collected its required number of times, for example 3
					// of 3, is not spawned again.
					if( questData != null && questData.GetCollectCount() >= questData._CollectCount)continue;
					
					BonusCollectData bonusCollectData = tourData._RoundData[StageManager.pCurrentRound]._BonusCollectData;
					
					if(bonusCollectData != null && bonusCollectData._Type == inData._Type)
					{
						// The bonus spawns only if CanShow passes and then Show also returns true.
						if(!bonusCollectData.CanShow())continue;
						
						if(!bonusCollectData.Show())continue;
					}
				}
				
				
				if (questData == null)
				{
					// This type filter applies only to entries that are not round objectives; an
					// objective of one of these types still spawns.
					if (inData._Type == CollectibleType.NONE || inData._Type == CollectibleType.DRINK_BOTTLE || inData._Type == CollectibleType.STUDS || 
						inData._Type == CollectibleType.TARGET_BOARD)
					{
						continue;
					}
				}


				if(_CollectibleParent != null && _CollectibleParent.childCount > 0)
				{
					bool foundChild = false;
					for( int i=0; i<_CollectibleParent.childCount; i++)
					{
						// Pooled objects are matched by name, which OnCollectibelLoaded sets to
						// the collectible type's name.
						if(inData._Type.ToString().Equals(_CollectibleParent.GetChild(i).name))
						{
							foundChild = true;
							ProcessCollectible(_CollectibleParent.GetChild(i).gameObject, inData);
							break;
						}
					}
					if( !foundChild )
					{
						LoadCollectible(inData);
					}
				}
				else
				{
					LoadCollectible(inData);
				}
			}
		}
	}
	
	private void LoadCollectible(CollectibleData inData)
	{
		// Assets are loaded by the bundle path QuestManager gives for the type; a missing path is
		// logged and nothing spawns.
		string path = QuestManager.Instance.GetBundlePathByType(inData._Type);
		if(!string.IsNullOrEmpty(path))
		{
			ResourceManager.Load(path, OnCollectibelLoaded,ResourceManager.ResourceType.Object, inData );
		}
		else
		{
			CGDebug.LogError("Collectible bundle path is null :" + inData._Type.ToString(), CGDebug.Mask.Gameplay, CGDebug.Priority.High);
		}
	}

	private void HandleQuestTimer(float inTime, int inValue, bool inBoolean, bool inWarning)
	{
		mTimer = inTime;
	}
	
	private void OnCollectibelLoaded(ResourceEvent inEvent, string inURL, System.Object inObject, System.Object inUserData)
	{
		if(inEvent == ResourceEvent.COMPLETE )
		{
			if(inObject != null)
			{
				// Names the instance after its type so RemoveCollectibles and SetUpCollectibles
				// can reuse it by name later.
				GameObject ins = Instantiate ( inObject as GameObject ) as GameObject;
				CollectibleData d = (CollectibleData)inUserData;
				ins.name = d._Type.ToString();
				ProcessCollectible(ins, d);
			}
			else
			{
				CGDebug.LogError(inURL + " : object is null", CGDebug.Mask.None, CGDebug.Priority.High);
			}
		}
		else if(inEvent == ResourceEvent.ERROR)
		{
			CGDebug.LogError(inURL + " : failed to load", CGDebug.Mask.None, CGDebug.Priority.High);
		}
	}

	private void ProcessCollectible(GameObject inObj, CollectibleData inData)
	{
		inObj.transform.parent = null;
		inObj.SetActive(true);
		mCollectibleItems.Add(inObj);
		
		Collectibles item = inObj.GetComponent<Collectibles>();
		if(item != null)
		{

			if (StageManager.CurrentMatchType == MatchData.Type.Quest)
			{
				item.Init(inData, QuestManager.Instance.ItemCollected, this);
			}
		}
		else if(StageManager.CurrentMatchType == MatchData.Type.FREEKICK)
		{
			// loop through all the collectibles in the prefab and add them to the list
			Collectibles[] fkCollectibles = inObj.GetComponentsInChildren<Collectibles>();
			for(int i = 0; i < fkCollectibles.Length; i++)
			{
				fkCollectibles[i].Init(inData, FreeKickManager.Instance.ItemCollected, this);

				if (OnProcessCollectible != null)
				{
					OnProcessCollectible(fkCollectibles[i]);
				}
			}
		}
	}

    public void Cancel()
    {
        SelneRa.CGDebug.Log("Canceling Scenario");

		// Closes the power-up panel once the match has three or more misses.
		if(StageManager.matchStateData.misses >= 3)
		{
			hud.powerUpPanel.TogglePowerupPanelOpen(false);
		}
		
		StopAllCoroutines();
		
		isInBulletTime      = false;
		kicked              = false;
		GoalMissHappened    = false;
		initialized         = false;
		mGoalHappened = false;
		
		AcceptingSwipes     = false;
		RemoveDefendersAndTeammates();
		RemoveCollectibles();
		RemoveBoats();
		goalieController.DeInit("Scenario Cancel");
		player.Reset();

		PowerupManager.Deinitialize();
		
		if(gesturePanel != null)
		{
			gesturePanel.RemoveMap();
		}
		goal.Deinitialize();

        SelneRa.CGDebug.Log("Canceled Scenario");
		ResetScoringSystem();
		mScoreMultiplier = 0;
		mStreakBonus = 0;
		
		if (mClimaxEffects != null)
		{
			Destroy(mClimaxEffects);
		}
    }

	public void HandleOnRetake(bool inGoalHappened)
	{
		// Lets ScoringSystem adjust the score for a retaken shot, then refreshes the HUD.
		mScoringSystem.OnShotRetake(inGoalHappened);
		hud.OnPlayerShotCompleted(mScoringSystem, true);
	}

    private void HandleOnKickScrubUpdate(float obj)
    {
        // Drag progress is ignored for 0.5 s after input opens and after the kick; otherwise it
        // drives the player's scrub pose and the crowd pitch.
        if (timeSinceAcceptingSwipes < 0.5f) return;
        if (kicked) return;
        player.SetScrubGoal(obj);
        matchCrowdAudio.UpdateCrowdPitch(obj);
    }

	// NOTE: called externally! not only within this class!
    public void SetAnimationSpeeds(float speed)
	{
		player.AnimSpeed = speed;
		for(var i = 0; i < defenders.Count; i++)
		{
			if (i > 15) { SelneRa.CGDebug.LogWarning("Lots of Defenders to loop through"); }
		}
	}

    void Update()
    {
        if (initialized && AcceptingSwipes)
        {
            // The scrub grace timer grows only while input is actually open.
            timeSinceAcceptingSwipes += Time.deltaTime;
        }
        if (Camera.main != null && isInBulletTime)
        {
            // Lerp with deltaTime closes a fraction of the gap each frame; at 60 fps about 1.7%
            // toward bulletTimeFOV.
            Camera.main.fieldOfView = Mathf.Lerp(Camera.main.fieldOfView, bulletTimeFOV, Time.deltaTime);
        }
        else if (Camera.main != null)
        {
            Camera.main.fieldOfView = Mathf.Lerp(Camera.main.fieldOfView, normalFOV, Time.deltaTime * FOVToNormalDamp);
        }
        DoApproachBulletTime();
    }

    void FixedUpdate()
    {
        // After a kick with no outcome yet, and with no MagnetBall or MultiBall power-up active, a
        // ball moving backward (z velocity 0 or less) while still short of the goal's z is
        // reported as a miss.
        if (kicked && !GoalMissHappened && !PowerupManager.PowerupIsActive(PowerupType.MagnetBall) && !PowerupManager.PowerupIsActive(PowerupType.MultiBall))
        {
            if (ball.velocity.z <= 0)
            {
                if (ball.position.z < goal.bottomCenter.position.z)
                {
                    goal.TriggerMissHelper(1);
                }
            }
        }
    }

	#region Approach

	private void ApproachStart()
	{
		// The ball stays kinematic during the approach so it does not move until kick impact makes
		// it dynamic.
		ball.isKinematic = true;
		player.ResetAndStart( data.kickType );
		SetAnimationSpeeds(1f);
	}

	private void HandleOnApproachAnimationStart(float len, PrototypePlayer playerApproached)
	{
		// Only this player's approach outside turn-based multiplayer records the length used for
		// the bullet-time window.
		approachComplete = false;
		bool isTurnBasedMP = StageManager.CurrentMatchType == MatchData.Type.TurnBasedMultiplayer;
		if(!isTurnBasedMP && playerApproached == player)
		{
			currentApproachAnimLength = len;
		}
	}
	
	private void HandleOnKickDataReady(KickData kickData)
	{
		// Turn-based multiplayer restarts the approach with the extra flag set. Elsewhere the
		// player takes over the kick, the goalie reacts and KickHandler accepts no further flicks.
		if(StageManager.CurrentMatchType == MatchData.Type.TurnBasedMultiplayer)
		{
			player.ResetAndStart( data.kickType, true );
		}
		else
		{
			player.FlickKickTakeover(false);
			goalieController.PlayerKicked();
			kickHandler.StopNewFlicks();
		}
	}

    private void HandlePlayerOnKickImpactTrigger()
    {
        SelneRa.CGDebug.Assert(kickHandler.TheKickData.isValid);
        // Makes the ball dynamic before KickHandler applies the kick impact below.
        ball.isKinematic    = false;
		if(QuickPlay.pInstance == null)
		{
			PowerupManager.Instance._HasCompletedApproachAnimation = false;
		}
		TrailRenderer trail = ball.GetComponent<TrailRenderer>();
        trail.enabled = true; // false when ball is reset.
        trail.time = ballTrailTime;
        matchCrowdAudio.UpdateCrowdPitch(1f);

		// disable cash, and bonus integrated here
		if(QuickPlay.pInstance == null)
		{
			PowerupManager.DisablePurchasing();
		}
		// The quest timer starts counting from the first kick.
		QuestTimer.pStartTimer = true;

		if(hud.gameObject.activeInHierarchy)
        {
            hud.powerUpPanel.DisablePowerUpSlot();
        }

        if(hud.mulliganPanel.mulliganShown)
        {
            if(hud.mulliganPanel.mulliganActive && StageManager.matchStateData.currentScenario == StageManager.matchStateData.ScenariosPerMatch - 1)
            {

            }
            else
            {
                SelneRa.CGDebug.Log("working as intended");
            }
        }

        // Setting kicked closes AcceptingSwipes, stops scrub updates and turns on the miss check
        // in FixedUpdate.
        kicked = true;

		if (QuickPlay.pInstance == null)
		{
			PowerupManager.HandleOnKick();
		}
       
        // Fallback: if nothing else resolves the shot within goalTimeout seconds, a miss is
        // forced.
        StartCoroutine(FailMissCountdown());
		
        //Camera start following and pan on post kick
		kickHandler.ApplyKickImpact();
		// The camera switches to PostKick after the impact is applied, and FTUE is then notified.
		cam.SetState(FieldCameraController.State.PostKick);
		Singleton<FTUEManager>.Instance.HandleOnKick();

		if (OnKick != null)
		{
			OnKick();			
		}
    }

	private void HandleOnApproachComplete(PrototypePlayer playerCompleted)
	{
		//As multiplat bundle contains all animation state from all matchType,
		//we need to prevent singleplay entering multiplat's flow
		bool isTurnBasedMP = StageManager.CurrentMatchType == MatchData.Type.TurnBasedMultiplayer;
		if(!isTurnBasedMP && playerCompleted == player)
		{
			SetAnimationSpeeds(0f);

			// Scenarios without a gesture start the crowd bullet-time audio here; gesture
			// scenarios start it in HandleOnBulletTimeStart.
			if(!data.HasBulletTimeGesture)
			{
				matchCrowdAudio.StartBulletTimeAudio();
			}
			if (!mClimaxShot && StageManager.CurrentMatchType == MatchData.Type.Quest)
			{
				hud.powerUpPanel.UpdateAllPowerUpSlots();
			}
			
			if(QuickPlay.pInstance == null)
			{
				if(cam.GetState() == FieldCameraController.State.PreKickUnlocked || cam.GetState() == FieldCameraController.State.ScenarioIntro)
				{
					PowerupManager.Initialize(ball.transform, player.ImpactBone, goal.bottomCenter.position);
					PowerupManager.Instance._HasCompletedApproachAnimation = true;
				}
			}

			// Powerup - FTUE hint
			if(StageManager.currentStage == Stage.FTUE &&
				StageManager.Instance._matchStateData.currentScenario == 4)
			{
				// In the FTUE scenario with index 4, the power-up panel is forced open and the
				// FireBall tutorial starts.
				if(!hud.powerUpPanel.gameObject.activeSelf)
				{
					hud.powerUpPanel.gameObject.SetActive(true);
					hud.powerUpPanel.TogglePowerupPanelOpen(true);
				}
				Singleton<TutorialManager>.Instance.StartPowerupTutorial(PowerupType.FireBall);
			}

			approachComplete = true;
			TryStartAcceptingSwipes();
			isInBulletTime = false;
			// A zero trail time keeps the resting ball from drawing a trail before the kick.
			ball.GetComponent<TrailRenderer>().time = 0;
			// turn on the collider
			goal.Initialize();
		}
		else if(isTurnBasedMP && playerCompleted == player)
		{
			player.FlickKickTakeover(false);
			goalieController.PlayerKicked();
			kickHandler.StopNewFlicks();
		}
	}

	private void HandleCameraOnStateChange(FieldCameraController.State inState)
	{
		// A second way to open input, for when the camera reaches PreKickUnlocked after the
		// approach has already finished.
		if(inState == FieldCameraController.State.PreKickUnlocked || inState == FieldCameraController.State.ScenarioIntro)
		{
			TryStartAcceptingSwipes();
		}
		if(inState == FieldCameraController.State.MatchIntro)
		{
			mCamIntroHappened = true;
		}
		// Only the first PreKickUnlocked after a MatchIntro initializes powerups, and only if
		// PowerupManager is not yet initialized.
		if(mCamIntroHappened && inState == FieldCameraController.State.PreKickUnlocked)
		{
			if(!PowerupManager.Initialized)
			{
				PowerupManager.Initialize(ball.transform, player.ImpactBone, goal.bottomCenter.position);
			}
			mCamIntroHappened = false;
		}
	}

	private void TryStartAcceptingSwipes()
	{
		// Needs input closed, no approach running and the camera in PreKickUnlocked, so whichever
		// of the approach or camera event comes last succeeds. The camera is then locked, so later
		// calls do nothing.
		if(!_acceptingSwipes && !player.IsApproaching && cam.GetState() == FieldCameraController.State.PreKickUnlocked)
		{
			// Kick quests with a countdown, or other modes once the approach is complete, open
			// input through HandleOnCountDownDone. FTUE does so when its objective was shown.
			if((_Countdown != null && StageManager.currentStage != Stage.FTUE && QuestManager.Instance.IsKickQuest())
				|| (approachComplete && !QuestManager.Instance.IsKickQuest()))//for the normal game flow, don't run coundown again after retake
			{
				HandleOnCountDownDone();
			}
			else if(StageManager.currentStage == Stage.FTUE && mShowingObjective)
			{
				HandleOnCountDownDone();
			}
			cam.SetState(FieldCameraController.State.PreKickLocked);
		}
	}

	void DoSetItemPowerups(string[] freePowerups)
	{
		if(freePowerups != null && QuickPlay.pInstance == null)
		{
			// apply powerups
			for(int i = 0; i < freePowerups.Length; i++)
			{
				// Enum.Parse throws on a name that is not a PowerupType member.
				PowerupType type = (PowerupType)System.Enum.Parse(typeof(PowerupType), freePowerups[i]);
				PowerupManager.ActivatePowerup(type, 0, true);
			}
		}
	}

    private void DoApproachBulletTime()
    {
        // During bullet time in gesture scenarios, the player's animation speed follows the
        // weighted curve rate every frame.
        if (initialized && data != null && data.HasBulletTimeGesture && isInBulletTime)
        {
            float   rate = CalcWeightedAnimRate();
            SetAnimationSpeeds(rate);
        }
    }

	// takes the timestamp, and based on the user settings for bullet time AND gesture difficulty
    // returns the time scale we want to use
    private float CalcWeightedAnimRate()
    {
        // our 2 bullet time data versions
        float   easyBT = btAnimRate_Easy.Evaluate(NormalizedBulletTimeStamp);
        float   hardBT = btAnimRate_Hard.Evaluate(NormalizedBulletTimeStamp);

        // weight the 2 based on the gesture difficulty
        float   weightedBT = easyBT * (1 - data.gestureDifficulty) + hardBT * data.gestureDifficulty;
        // Example: easy 0.2, hard 0.05 and difficulty 0.4 give 0.2 × 0.6 + 0.05 × 0.4 = 0.14.
        return weightedBT;
    }

	private void HandleOnBulletTimeStart()
    {
        // Records the animation time at the trigger and treats the rest of the approach as the
        // window: a trigger at 1.2 in a 2.0 approach gives 0.8. Ignored in scenarios without a
        // gesture.
        if (!data.HasBulletTimeGesture) return;
        SelneRa.CGDebug.Log("ScenarioLogic Handling BulletTime Anim Event");
        matchCrowdAudio.StartBulletTimeAudio();
        animTimeWhenBulletTimeStarted = player.AnimTime;
        BulletTimeLength = currentApproachAnimLength - animTimeWhenBulletTimeStarted;
        isInBulletTime = true;
    }

	#endregion

    #region Handle Gestures and Powerups

    private void HandleMapOnGestureComplete(GestureResult result)
    {
        SelneRa.CGDebug.Log("ScenarioLogic - Handling Gesture Complete");
        // Only an exactly complete gesture (1.0) grants GoldenBall. Any result ends bullet time
        // and restores normal speed.
        if(result.percentComplete == 1f)
        {
            PowerupManager.ActivatePowerup(PowerupType.GoldenBall, true, ball.transform, player.ImpactBone, goal.bottomCenter.position);
        }

        gestureResult = result;
        isInBulletTime = false;
        SetAnimationSpeeds(1f);

    }

    public void EndBulletTime()
    {
        // Restores normal animation speed and stops the crowd bullet-time audio.
        SetAnimationSpeeds(1f); // non-scaled time
        matchCrowdAudio.StopBulletTimeAudio();
    }

    #endregion

    #region Handle Goals and Misses

    private IEnumerator FailMissCountdown()
    {
        // Started at kick impact. StopAllCoroutines cancels it, in Cancel or in the next
        // DoInitialization.
        yield return new WaitForSeconds(goalTimeout);
        goal.TriggerMissHelper(3);
    }

	public static void OnScoreMultiplier(int inValue)
	{
		// Static, so a value set from anywhere applies to the next goal of whichever ScenarioLogic
		// scores.
		mScoreMultiplier = inValue;
	}

	public int GetStreakBonus()
	{
		return mStreakBonus;
	}

	public float GetMultiplierProgressValue()
	{
		return mScoringSystem.pMultiplierInProgress;
	}

	private void RecordClimaxCompleted()
	{
		// Reports climax completion only for match indexes 1 to 3 and 9, using a 1-based level:
		// index 2 is reported as 3.
		if(StageManager.currentMatch > 0)
		{
			if(StageManager.currentMatch <= 3 || StageManager.currentMatch == 9)
			{
				int levelOfGame = StageManager.currentMatch;
				levelOfGame++;
				string totalEvent = string.Format(CGAnalyticEventsData.pInstance._ClimaxComplete, (levelOfGame).ToString());
				CGAnalyticsManager.SendFunnelEvent(CGAnalyticEventsData.pInstance._GameProgressFunnel, totalEvent);
			}
		}
	}

	private bool ReachedBonusCombo()
	{
		// True only when the streak equals one of the configured values exactly.
		for(int i = 0; i < _BonusValues.Length; i++)
		{
			if(mStreakBonus == _BonusValues[i])
			{
				return true;
			}
		}
		return false;
	}

    private void HandleGoal(Rigidbody scoredBall)
    {

		// The streak and climax handling run before the guard below, so they also apply when the
		// guard returns early.
		if(!mClimaxShot)
		{
			mStreakBonus++;
		}
		else
		{
			mClimaxEffects.GetComponent<Animator>().Play("BonusHit");
			// Climax Completion for climax shots
			RecordClimaxCompleted();
		}
		// Ignores the goal before initialization, or when this kick already has an outcome.
		if(!initialized || (GoalMissHappened && kicked) )
        {
            return;
        }
        //Hit point value can be negative if it is on back-panel
        Vector3 goalPostTouch = goal.bottomCenter.InverseTransformPoint(scoredBall.position);
        int GoalMultiplierValue = goal.ShowHitPointSprite(goalPostTouch, scoredBall.position);

		float finalScore;
		if(!mClimaxShot)
		{
			mScoringSystem.OnGoal(GoalMultiplierValue);
			// Normal score is the multiplier after OnGoal plus the external multiplier: 3 and 2
			// give 5. A climax shot scores the streak bonus instead.
			finalScore = mScoringSystem.pCurrentMultiplier + (float)mScoreMultiplier;
		}
		else
		{
			finalScore = mStreakBonus;
		}
		ShotFeedbackPanel.ShowScoreParticleAtPosition(scoredBall.position, mScoringSystem.pCurrentMultiplier);
        
		if (OnGoal != null)
		{
			OnGoal(this, finalScore, goalPostTouch, GoalMultiplierValue);
		}
		// The external multiplier applies to one goal only.
		mScoreMultiplier = 0;
		
		if(QuickPlay.pInstance == null)
		{
			PowerupManager.HandleOnGoal();
		}

        matchCrowdAudio.AddGoal(ReachedBonusCombo());

        // The outcome is recorded before the goal is deinitialized and the HUD is told the shot is
        // over.
        EndScenario(goal: true);

		if(StageManager.CurrentMatchType != MatchData.Type.FREEKICK)
		{
			UserData.pInstance.TotalGoals++;
		}
		if (StageManager.CurrentMatchType == MatchData.Type.Quest)
		{
			shotFeedbackPanel.HandleOnGoal();
		}
        goal.Deinitialize();
		hud.OnPlayerShotCompleted(mScoringSystem, true);
    }

	private void HandleMiss()
	{
		//Reset
		if (mClimaxShot)
		{
			RecordClimaxCompleted();
		}
		// The scoring reset and streak reset run before the guard, so they also apply to a miss
		// that is otherwise ignored.
		mScoringSystem.OnMiss();
		mStreakBonus = 0;
		
		if(!initialized || (GoalMissHappened && kicked))
		{
			return;
		}

		if (OnMiss != null)
		{
			OnMiss(this);
		}
		if(QuickPlay.pInstance == null)
		{
			PowerupManager.HandleOnMiss();
		}
		matchCrowdAudio.AddMiss();

		// Records the miss before the goal is deinitialized and the HUD is told the shot is over.
		EndScenario(goal: false);

		if (StageManager.CurrentMatchType == MatchData.Type.Quest)
		{
			shotFeedbackPanel.HandleOnMiss();
		}
		goal.Deinitialize();
		hud.OnPlayerShotCompleted(mScoringSystem, false);
	}
	#endregion
	private void EndScenario(bool goal)
	{
		// Runs once per shot; a second goal or miss after the outcome is recorded does nothing
		// here.
		if (GoalMissHappened)
		{
			return;
		}
		goalHappened = goal;
		misshappened = !goal;
		mGoalHappened = goal;

		if(QuickPlay.pInstance == null)
		{
			PowerupManager.HandleScenarioEnd();
		}

		ball.GetComponent<TrailRenderer>().time = 0f;
		gestureResult = null;

		// Climax effects are destroyed after a miss outside a climax shot; they are kept after
		// goals.
		if(mClimaxEffects && !mClimaxShot && !goal)
		{
			Destroy (mClimaxEffects);
		}

		// A climax shot outside a kick quest ends the match after 0.5 s instead of raising
		// OnScenarioComplete.
		if(QuestManager.Instance.IsKickQuest() || !mClimaxShot)
		{
			if (OnScenarioComplete != null)
			{
				OnScenarioComplete(this, mClimaxShot, goal);
			}
		}
		else
		{
			StartCoroutine(EndMatch());
		}
	}

	IEnumerator EndMatch()
	{
		yield return new WaitForSeconds(0.5f);
		if (_MatchLogic != null)
		{
			_MatchLogic.DisplayFinalUI();
		}
	}

    public void OnFinalScenarioOver()
    {
        // Releases the goalie once the match's final scenario has finished.
        goalieController.DeInit("OnFinalScenarioOver");
    }

	/// <summary>
	/// Camera for the post-match and fail views. OnPlayerInitialized finds it by name when
	/// unassigned and attaches it to the player's parent.
	/// </summary>
	public Camera _FailCam;
	
	
	private void OnPoistionModeChange(PositionMode positionMode)
	{
		// Enabled only in the PostMatch and FailMatch position modes; DoInitialization turns it
		// off for each new scenario.
		bool shouldUseCamera = (positionMode == PositionMode.PostMatch || positionMode == PositionMode.FailMatch);
		_FailCam.enabled = shouldUseCamera;
	}

	void HandleOnPowerupActivated(PowerupType inType)
	{
		// ComboBooster sets the scoring combo bonus from the booster's percentage, except in
		// quests.
		if (inType == PowerupType.ComboBooster &&
			StageManager.CurrentMatchType != MatchData.Type.Quest)
		{
			mScoringSystem.SetComboBonus(BoosterManager.pBoosterDetails.GetPercentageIncreaseInStatFor(inType));
		}
	}

	public void ResetScoringSystem()
	{
		// Returns the scoring system to its defaults; Cancel calls this as part of its reset.
		mScoringSystem.ResetToDefault();
	}

}
