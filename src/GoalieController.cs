/*
 * Drives a soccer goalkeeper that idles, side-steps or gets bored before a kick, then reacts to
 * the predicted ball path once PlayerKicked sets _ballMoved. Awake builds or reuses the goalie
 * body and hooks the freeze and goal events; Init resets the animator and per-kick state, picks an
 * idle, and starts GuardRoutine. Each frame after a kick, GuardRoutine asks the kick handler where
 * the ball meets the goal plane, then strafes, dives or swipes by hand according to the difficulty
 * level. Difficulty is turned into a 0..1 fraction that blends each min/max tuning pair in
 * RefreshDifficulty. A goalie outfit is chosen at most once per match from the entries for the
 * current stage.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using SelneRa;
using static Data;
using SelneRa.SoccerHeroes.Gameplay.Avatar;

using FyberPlugin;

public class GoalieController : BaseBehaviour
{
#region ENUMS
	/// <summary>
	/// Per-kick state; only Idle lets CheckProximity and StrafeToLocation start a new reaction, and
	/// Init puts it back to Idle.
	/// </summary>
	public enum GoalieState
	{
		Idle,
		Diving,
		Swipping,
	}

	/// <summary>
	/// The integer values matter: GuardRoutine compares the applied level with 1, 2 and 3, and
	/// EasiestMoving jumps to 3, so Stationary is 1 and Manual ends at 11.
	/// </summary>
	public enum Difficulty
	{
		NoGoalie,
		Stationary,
		EasiestMoving = 3,
		MovingTwo,
		MovingThree,
		MovingFour,
		MovingFive,
		MovingSix,
		MovingSeven,
		HardestMoving,
		Manual,
	}
#endregion

	/// <summary>
	/// Bounds checked by SetGoalieDifficulty; MAX_DIFFICULTY (11) is also the divisor that turns a
	/// level into a blend fraction.
	/// </summary>
	private const int MIN_DIFFICULTY = (int) Difficulty.NoGoalie;
	private const int MAX_DIFFICULTY = (int) Difficulty.Manual;

	public bool InitOnAwake;
	public LayerMask goalCastMask;
	
	/// <summary>
	/// Local x range for RandomizeGoaliePlacement; the upper bound gets 1 added there, so the
	/// default gives x in -2.5..3.5.
	/// </summary>
	public Vector2 goaliePosRange = new Vector2(-2.5f, 2.5f);
	/// <summary>
	/// Seconds without a kick, counted from the start of GuardRoutine, before the goalie switches
	/// to the bored animation.
	/// </summary>
	public float boredTime = 30.0f;

	public bool experimentalFollow = false;

	public KickHandler _kickHandler;

#region DIFFICULTY
	/// <summary>
	/// Inspector level; Update applies it only when difficultyOverride or Persistent.hardGoalies is
	/// set.
	/// </summary>
	[Range(0, 11)]
	public int difficulty = 10;
	public bool difficultyOverride = false;
	/// <summary>
	/// Blend fraction for every min/max pair below; 10 / 11 gives about 0.91.
	/// </summary>
	private float _difficultyPercent = 1.0f;

	/// <summary>
	/// Each setting below is a min/max pair plus a private live value that RefreshDifficulty
	/// blends; with equal min and max the level has no effect, so 5.11 stays 5.11 at any level.
	/// </summary>
	public float minGoalieCheckRadius = 5.11f;
	public float maxGoalieCheckRadius = 5.11f;
	private float _goalieCheckRadius = 5.11f;
	
	public float minGoalieStrafeRadius = 25.5f;
	public float maxGoalieStrafeRadius = 25.5f;
	private float _goalieStrafeRadius = 25.5f;
	
	public float minStrafeDeadDistance = 0.5f;
	public float maxStrafeDeadDistance = 0.5f;
	/// <summary>
	/// Starts at 1.0, unlike its 0.5 bounds, and keeps that value until RefreshDifficulty first
	/// runs.
	/// </summary>
	private float _strafeDeadDistance = 1.0f;
	
	public float minJumpDeadDistance = 1.14f;
	public float maxJumpDeadDistance = 1.14f;
	private float _jumpDeadDistance = 1.14f;
	
	public float minJumpCheckThreshHold = 0.36f;
	public float maxJumpCheckThreshHold = 0.36f;
	private float _jumpCheckThreshHold = 0.36f;
	
	public float minGoalieReactionDelay = 0.000001f;
	public float maxGoalieReactionDelay = 0.000001f;
	private float _goalieReactionDelay = 0.000001f;
#endregion
	
	public bool drawMinGizmos = true;
	public bool drawMaxGizmos = true;

	/// <summary>
	/// Set by PlayerKicked or TestKick; GuardRoutine only predicts and reacts while it is true.
	/// </summary>
	private bool _ballMoved = false;

	private Transform mTransform;

	public Transform testPerdictLocation;

	private GoalieState _goalieState = GoalieState.Idle;

	public GoalieStageOutfits[] _GoalieOutfitsForStages;
	public GameObject goalieModelPrefab;
	public GameObject _GoalieRightThreshold;
	public GameObject _GoalieLeftThreshold;
	public int _NumberOfIdleVariations = 4;
	public float forwardPushThreshhold = 0.5f;
	/// <summary>
	/// Compared with the predicted spot's world y in CheckProximity: lower shots may be dived for.
	/// </summary>
	public float _MinRangeToDiveAfterBall = 1.0f;
	/// <summary>
	/// Compared with the normalised hand height in CloseCourtersReact, not with a world height.
	/// </summary>
	public float _MinRangeToJumpHigh = 1.5f;
	/// <summary>
	/// Together with mIsOutfitDecided, limits outfit selection to once per match until
	/// DeInit("OnFinalScenarioOver") clears both.
	/// </summary>
	private bool mIsFreshMatch = true;
	private OutfitData mGoalieOutfitData = new OutfitData();

	public GoalieBody goalieBody = null;
	
	public UnityEngine.Color[] difficultyColors = new UnityEngine.Color[10];

	private bool _frozen = false;
	/// <summary>
	/// When set, CalculatePredictSpot uses this point instead of asking the kick handler.
	/// </summary>
	private Vector3? _debugPredictedSpot = null;

	/// <summary>
	/// Ensures the reaction delay is waited only once per kick; Init clears it.
	/// </summary>
	private bool _waited = false;
	private int mCurrentIdleVariation;
	
	/// <summary>
	/// The level actually applied, separate from the inspector field so Update can detect a change.
	/// </summary>
	private	int		_difficulty;
	private bool _useHands = false;
	private bool _useDive = false;
	private bool _canMove = false;
	private bool mDoSideStep = false;
	private	Vector3	_predictedSpot;
	/// <summary>
	/// False for the first prediction frame after Init, which StrafeToLocation uses to skip one
	/// strafe decision.
	/// </summary>
	private bool _perdictionSkipped = false;

	private bool mIsOutfitDecided = false;
#region PROPERTIES
	public GameObject goalieRoot { get { return goalieBody.gameObject; } }
	public Transform goalieLookRoot { get { return goalieBody.head; } }
	public Transform centerMass { get { return goalieBody.CenterMass; } }
	public SkinnedMeshRenderer shirt { get { return goalieBody.shirt; } }
	public SkinnedMeshRenderer shorts { get { return goalieBody.shorts; } }
	public SkinnedMeshRenderer skin { get { return goalieBody.skin; } }
	
	/// <summary>
	/// Fetches and caches the Animator from the body the first time it is missing.
	/// </summary>
	public Animator animator
	{
		get
		{
			if (goalieBody.animator == null)
			{
				goalieBody.animator = goalieBody.GetComponent<Animator>();
			}
			return goalieBody.animator;
		}
	}
	
	public GoalieHandControler handController
	{
		get
		{
			return goalieBody.handController;
		}
	}

	public CollisionAnnouncer[] colliders { get { return goalieBody.colliders; } }
	
	/// <summary>
	/// Transform of the current player's ball rigidbody; all ball distances in this class are
	/// measured to it.
	/// </summary>
	public Transform lookAtTarget { get { return AvatarManager.pCurrentPlayer.ballRigidbody.transform; } }
#endregion

	// ============================================================================================
	/// <summary>
	///		Common first entry point of the script
	/// </summary>
	private void Awake()
	{
		// Freeze and Thaw toggle animator speed and the _frozen flag that GuardRoutine reads.
		FreezeBall.OnFreezeActivated += Freeze;
		FreezeBall.OnFreezeDeactivated += Thaw;
		mTransform = transform;
		// The body must exist before Init or any property that goes through goalieBody.
		ReplaceGoalie();

		if (InitOnAwake)
		{
			bool noRealDataButRequired = true;
			// The asserted condition is false by construction, so this path is reported whenever
			// InitOnAwake is used.
			CGDebug.Assert(noRealDataButRequired == false);
#pragma warning disable 219
			KickHandler dummyData = null;
#pragma warning restore 219
			// Runs Init with no kick handler.
			Init(null);
		}

		Goal.OnGoal += HandleOnGoal;
		Goal.OnMiss += HandleOnMiss;
	}

	// ============================================================================================
	/// <summary>
	///		Making sure that strafing is turned off at the end of the kick
	/// </summary>
	/// <param name="ball">Ball.</param>
	private void HandleOnGoal(Rigidbody ball)
	{
		// Started as a coroutine so the check runs half a second after the goal or miss.
		StartCoroutine(ResetStrafingState());
	}

	// ============================================================================================
	/// <summary>
	///		Making sure that strafing is turned off at the end of the kick
	/// </summary>
	private void HandleOnMiss()
	{
		StartCoroutine(ResetStrafingState());
	}

	// ============================================================================================
	/// <summary>
	///		Resetting the strafing state if we end up in it without a ball being kicked
	/// </summary>
	/// <returns>The strafing state.</returns>
	private IEnumerator ResetStrafingState()
	{
		yield return new WaitForSeconds(0.5f);

		// Only clears strafing if the base layer is actually in a strafe state after the delay.
		if (animator.GetCurrentAnimatorStateInfo(0).IsName("left_strafe") ||
		    animator.GetCurrentAnimatorStateInfo(0).IsName("right_strafe"))
		{
			animator.SetInteger("StrafeDirection", 0);
			animator.SetTrigger("Reset");
		}
	}

	// ============================================================================================
	/// <summary>
	///		Play Blocking sound if the ball hits the leg/hand of the goalie
	/// </summary>
    /// <param name="col">Collider</param>
    /// <param name="other">Other.</param>
	private void HandleOnTrigger(Collider col, Collider other)
	{
		// While Freeze Ball or Fire Ball is active, contacts with the goalie do nothing here.
		if (PowerupManager.PowerupIsActive(PowerupType.FreezeBall) || PowerupManager.PowerupIsActive(PowerupType.FireBall))
			return;
		
		CGDebug.Log("Goalie Block");
		// Sends a non-kinematic body on col away at 10 units per second along the controller's
		// negative forward axis.
		if (!col.GetComponent<Rigidbody>().isKinematic)
		{
			col.GetComponent<Rigidbody>().velocity = -transform.forward * 10f;
		}
	}

	// ============================================================================================
	/// <summary>
	///		Create a new goalie instance if no prefab has been created already
	/// </summary>
	private void ReplaceGoalie()
	{
		GameObject newGoalieModel = null;

		// Reuses the existing body when there is one, so the prefab is instantiated only the first
		// time.
		if (goalieBody == null)
		{
	    	newGoalieModel = Instantiate(goalieModelPrefab);		
		}
		else
		{
			newGoalieModel = goalieBody.gameObject;
		}

	    ReplaceGoalie(newGoalieModel);
	}

	// ============================================================================================
	/// <summary>
	///		Replace the goalie 
	/// </summary>
	/// <param name="newGoalie">Game object representation of the goalie</param>
	public void ReplaceGoalie(GameObject newGoalie)
	{
		// A passed object is only used when no body is assigned yet; otherwise the current body is
		// re-seated.
		if (goalieBody == null)
		{
			goalieBody = newGoalie.GetComponent<GoalieBody>();
		}

		goalieBody.transform.parent = transform;
		goalieBody.transform.localPosition = Vector3.zero;
		// The model is turned 180 degrees inside the controller, which is why ResetAnimator and
		// SetGoaliePosition restore the same local yaw.
		goalieBody.transform.localRotation = Quaternion.Euler(0.0f, 180.0f, 0.0f);
        goalieBody.handController.ball = lookAtTarget;
		
		// Each call adds HandleOnTrigger to every collider announcer on the body.
		foreach (CollisionAnnouncer col in colliders)
		{
			col.OnTrigger += HandleOnTrigger;
		}

		// Applies an outfit only on the first placement of a fresh match.
		UpdateOutfit();
	}

	// ============================================================================================
	/// <summary>
	///		Initialize the goalie for a new kick
	/// </summary>
	/// <param name="kickHandler">Kick handler used to predict the ball target</param>
	public void Init(KickHandler kickHandler)
	{
		// Resets animator parameters first so no trigger from the previous kick fires after the
		// new setup.
		ResetAnimator();

		// Turn-based multiplayer keeps the current body placement; other modes re-seat it each
		// kick.
		if (StageManager.CurrentMatchType != MatchData.Type.TurnBasedMultiplayer)
			ReplaceGoalie();

		// Stops the previous GuardRoutine, side-step loop and TurnOffIK before a new guard routine
		// starts.
		StopAllCoroutines();
		_goalieState = GoalieState.Idle;
		_perdictionSkipped = false;
		_debugPredictedSpot = null;
		_waited = false;
		_canMove = true;
        _ballMoved = false;
		mDoSideStep = false;
		handController.blocking = false;
		
		// The handler is read every frame by CalculatePredictSpot after the kick.
		_kickHandler = kickHandler;
		goalieBody.SetBlobShadow();
		
		PlayGoalieIdle();
		StartCoroutine(GuardRoutine());
	}

	/// <summary>
	/// Returns every animator parameter this class drives to a neutral value; BallPosX and BallPosY
	/// go to 1, and Rebind runs last.
	/// </summary>
	public void ResetAnimator()
	{
		animator.StopPlayback();
		animator.SetTrigger("Reset");
		animator.SetBool("Bored", false);
		animator.ResetTrigger("DiveLeft");
		animator.ResetTrigger("DiveRight");
		animator.ResetTrigger("ShuffleLeft");
		animator.ResetTrigger("ShuffleRight");
		animator.ResetTrigger("ReactToBall");
		animator.SetFloat("BallPosX", 1f);
		animator.SetFloat("BallPosY", 1f);
		animator.SetInteger("StrafeDirection", 0);
		animator.speed = 1f;
		animator.Rebind();
    
	}

    // ============================================================================================
    /// <summary>
    /// Deinit the goalie for reseting your resources for (next) use
    /// </summary>
    /// <param name="context">context - state from which the function will be called</param>
    public void DeInit(string context = "")
    {
        CGDebug.Log("GOALIE DE-INIT - " + context);
        _ballMoved = false;
        StopAllCoroutines();
		// Only this context starts a new match, so the next ReplaceGoalie picks a new outfit.
		if (context == "OnFinalScenarioOver")
		{
			mIsFreshMatch = true;
			mIsOutfitDecided = false;
		}
    }

	// ============================================================================================
	/// <summary>
	///		State in which the goalie animator no longer plays 
	/// </summary>
    private void Freeze()
    {
        CGDebug.Log(name + " Freeze");
        // Speed 0 pauses every animation; Thaw restores speed 1, and GuardRoutine reads _frozen.
        animator.speed = 0.0f;
        _frozen = true;
    }

    // ============================================================================================
	/// <summary>
	///		State in which the goalie animator resumes playing
	/// </summary>
    private void Thaw()
    {
        animator.speed = 1.0f;
        _frozen = false;
    }

	// ============================================================================================
	/// <summary>
	///		Set the goalie a `position`
	/// </summary>
	/// <param name="position"></param>
	public void SetGoaliePosition(Vector3 position)
	{
		Vector3 position1 = position;
        // A spot at or beyond z = 0 is moved to world z = -1.5 before the goal check.
        if (position1.z >= 0)
		{
			position1.z = -1.5f;
		}
		mTransform.position = position1;

		float offset = -0.5f;
		int count = 0;
		// Counts half-unit steps along -forward until the test spot is clear of the goal, giving
		// up after count passes 500; 3 steps mean a shift of 1.5 units.
		while (GoalieAtPositionWouldRunIntoGoal(mTransform.position + (mTransform.forward * offset * count)) && count <= 500)
		{
			CGDebug.Log("Scooting Goalie forward, away from goal");
			count++;
		}
#pragma warning disable 219
		if (count > 0)
		{
			CGDebug.LogWarning("Scooted Goalie " + count + " times. " + (count * offset) + " meters");
		}

		if (count >= 500)
		{
			CGDebug.LogError("Count > 500");
		}
 #pragma warning restore 219
		// The shift is applied once, after the search, using the final count.
		mTransform.position += mTransform.forward * offset * count;
		animator.transform.localPosition = Vector3.zero;
		animator.transform.localEulerAngles = new Vector3(0, 180f, 0);
		
		_ballMoved = false;
		
		// Stops any running guard or side-step coroutine; Init must run again before the goalie
		// reacts.
		DeInit("SetGoaliePosition");
	}

	// ============================================================================================
	/// <summary>
	///		State to check if to move the goalie a little away from the goal
	/// </summary>
	/// <param name="testPos">Current goalie position</param>
	/// <returns>is true if the goalie needs to be moved away from the goal</returns>
	private bool GoalieAtPositionWouldRunIntoGoal(Vector3 testPos)
	{
		// Side ray length: with the default settings max(1.14, 0.5) × 1.5 = 1.71.
		float farthestDist = Mathf.Max(maxJumpDeadDistance, maxStrafeDeadDistance) * 1.5f;
		// A spot is clear only when its z is negative and neither sideways ray, cast one unit up,
		// hits goalCastMask; anything else asks for another step.
		if ((testPos.z < 0) &&
		    (!Physics.Raycast(testPos + Vector3.up, mTransform.right, farthestDist, goalCastMask)) &&
		    (!Physics.Raycast(testPos + Vector3.up, -mTransform.right, farthestDist, goalCastMask)))
		{
			return false;
		}


		return true;
	}

	// ============================================================================================
	/// <summary>
	///		Set `goaliePosition` and `rotation` of the goalie
	/// </summary>
	/// <param name="position"></param>
	/// <param name="rotation"></param>
	public void SetGoaliePosition(Vector3 position, Quaternion rotation)
	{
		// Rotation is set first because the goal check and scoot use the new right and forward
		// axes.
		transform.rotation = rotation;
		SetGoaliePosition(position);
	}

	// ============================================================================================
	/// <summary>
	///		Function to set generate a random location for the goalie
	/// </summary>
	public void RandomizeGoaliePlacement()
	{
		// Float Random.Range, so x is any value from the lower bound to the upper bound plus 1.
		float xPos = UnityEngine.Random.Range(goaliePosRange.x, goaliePosRange.y + 1);
		transform.localPosition = new Vector3(xPos, 0, transform.localPosition.z);
	}

	// ============================================================================================
	/// <summary>
	///		Set the difficulty of the goalie
	/// </summary>
	/// <param name="difficulty"></param>
	public void SetGoalieDifficulty(int difficulty)
	{
		CGDebug.Log("SetGoalieDifficulty: " + difficulty);
		CGDebug.Assert(difficulty >= MIN_DIFFICULTY && difficulty <= MAX_DIFFICULTY);
		_difficulty = difficulty;
		// The fraction is taken from the inspector field difficulty, not from the parameter.
		_difficultyPercent = (float)this.difficulty / MAX_DIFFICULTY;
		
		// Diving is switched off until GuardRoutine sees level 3 or more again.
		_useDive = false;
		RefreshDifficulty();
	}

	// ============================================================================================
	/// <summary>
	///		Update the outfit of the goalie
	/// </summary>
	private void UpdateOutfit()
	{
		if (mIsFreshMatch)
		{
			goalieBody.UpdateOutfit(GetOutfitData());
			mIsFreshMatch = false;
		}
	}

	// ============================================================================================
	/// <summary>
	///		Get the foutfit data for the current goalie foutfit
	/// </summary>
	/// <returns>The foutfit data.</returns>
	public OutfitData GetOutfitData()
	{
		// Once decided, the cached outfit is returned; if no entry matches the current stage
		// nothing is marked decided and the search runs again on the next call.
		if (!mIsOutfitDecided)
		{
			for (int i=0; i<_GoalieOutfitsForStages.Length; i++)
			{
				if (_GoalieOutfitsForStages[i]._Stage == StageManager.currentStage)
				{
					GoalieStageOutfits.StageOutfits[] tempStageOutfits = new GoalieStageOutfits.StageOutfits[_GoalieOutfitsForStages[i]._StageOutfitData.Count];
					_GoalieOutfitsForStages[i]._StageOutfitData.CopyTo(tempStageOutfits);
					List<int> availableOutfits = new List<int> ();
					for (int j=0; j<tempStageOutfits.Length; j++)
					{
						// Each candidate outfit is judged by its shirt entry.
						string shirtId = tempStageOutfits[j]._Outfit.Find((o) => { return o._Type == ArticleType.shirt; })._ID;

						// Before the bot tutorial is done, only shirts shipped with the app are
						// allowed.
						if(Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialvsBot")
							||ArticleCatalogue.IsShippedWithApp(shirtId, ArticleType.shirt))
						{
							// Shirts worn by the player's mannequin or by any challenger are
							// skipped so the goalie looks different from both.
							if (shirtId != Singleton<Mannequin>.Instance.shirt.ID)
							{
								List<PrototypeChallenger> tempData = Singleton<ChallengerMannequin>.Instance.GetAllChallenger();
								PrototypeChallenger tempChallenger = tempData.Find((ch) => { return shirtId == ch._OutfitData.shirt.ID; });
								if (tempChallenger == null)
									availableOutfits.Add(j);
							}
						}
					}

					// With no candidate the previous mGoalieOutfitData is kept, and the choice is
					// still marked decided.
					if (availableOutfits.Count > 0)
					{
						List<GoalieStageOutfits.StageOutfits.OutfitData> selected = tempStageOutfits [availableOutfits [UnityEngine.Random.Range (0, availableOutfits.Count)]]._Outfit;
						if (selected != null)
						{
							// Each article slot is looked up by the ID of the entry with the
							// matching type.
							mGoalieOutfitData.shirt = CatalogueManager.GetArticleByID (selected.Find ((s) => {
								return s._Type == ArticleType.shirt;
							})._ID) as Shirt;
							mGoalieOutfitData.shorts = CatalogueManager.GetArticleByID (selected.Find ((s) => {
								return s._Type == ArticleType.shorts;
							})._ID) as Shorts;
							mGoalieOutfitData.socks = CatalogueManager.GetArticleByID (selected.Find ((s) => {
								return s._Type == ArticleType.socks;
							})._ID) as Socks;
							mGoalieOutfitData.hair = CatalogueManager.GetArticleByID (selected.Find ((s) => {
								return s._Type == ArticleType.hair;
							})._ID) as Hair;
							mGoalieOutfitData.shoes = CatalogueManager.GetArticleByID (selected.Find ((s) => {
								return s._Type == ArticleType.shoes;
							})._ID) as Shoes;
						}
					}
					mIsOutfitDecided = true;
					break;
				}
			}
		}
		return mGoalieOutfitData;
	}

	// ============================================================================================
	/// <summary>
	///		State when ball is kicked. Reset the goalie from idle to play kick animations and states
	/// </summary>
    public void PlayerKicked()
    {
		// A side step in progress is ended and the animator reset; otherwise a bored goalie
		// returns to its chosen idle variation.
		if (animator.GetCurrentAnimatorStateInfo(0).IsName("Idle_SideStep_L") || 
		    animator.GetCurrentAnimatorStateInfo(0).IsName("Idle_SideStep_R"))
		{
			animator.SetInteger("SideStep", 0);
			animator.SetTrigger("Reset");
		}
		else if (animator.GetBool("Bored") == true)
		{
			animator.SetBool("Bored", false);
			animator.SetInteger("IdleVariation", mCurrentIdleVariation);
		}
		// Ends the SideStepCoroutine loop and lets GuardRoutine start reacting.
		mDoSideStep = false;
        _ballMoved = true;    	
    }

 #region DIFFICULTY
	/// <summary>
	/// Blends each live tuning value between its min and max by _difficultyPercent; at 0.5 a
	/// 1.0..2.0 pair gives 1.5.
	/// </summary>
	private void RefreshDifficulty()
	{
		_goalieCheckRadius = Mathf.Lerp(minGoalieCheckRadius, maxGoalieCheckRadius, _difficultyPercent);
		_goalieStrafeRadius = Mathf.Lerp(minGoalieStrafeRadius, maxGoalieStrafeRadius, _difficultyPercent);
		_strafeDeadDistance = Mathf.Lerp(minStrafeDeadDistance, maxStrafeDeadDistance, _difficultyPercent);
		_jumpDeadDistance = Mathf.Lerp(minJumpDeadDistance, maxJumpDeadDistance, _difficultyPercent);
		_jumpCheckThreshHold = Mathf.Lerp(minJumpCheckThreshHold, maxJumpCheckThreshHold, _difficultyPercent);
		_goalieReactionDelay = Mathf.Lerp(minGoalieReactionDelay, maxGoalieReactionDelay, _difficultyPercent);
	}
#endregion
	
#region START COROUTINE
	// ============================================================================================
	/// <summary>
	///		Main coroutine that runs before I player kicks the ball
	/// </summary>
	/// <returns></returns>
	IEnumerator GuardRoutine()
	{
		CGDebug.Log("Starting Guarding");
		// Waits one frame so the position set this frame is in place before guarding starts.
		yield return null;//one frame so goalie position is initialized
		_ballMoved = false;
		float startTime = Time.time;
		
		while (true)
		{
			// While frozen, each pass waits one extra frame before running the checks below.
			if (_frozen)
			{
				yield return null;
			}
			
			// Before a kick, once boredTime has passed, the bored animation is requested on every
			// frame.
			if (!_ballMoved && Time.time - startTime > boredTime)
			{
				mDoSideStep = false;
				animator.SetInteger("IdleVariation", -1);
				animator.SetBool("Bored", true);
			}
			
			if (_ballMoved)
			{
				// The first frame after the kick waits one frame plus the reaction delay, and only
				// once per kick.
				if (!_waited)
				{
					yield return null;
					yield return new WaitForSeconds(_goalieReactionDelay);
				}
				_waited = true;
				
				CalculatePredictSpot();

				// Levels build on each other: 1 allows hand saves, 2 adds strafing, 3 and above
				// add diving.
				if (_difficulty >= 1)
				{
					_useHands = true;
				}
				
				if (_difficulty >= 2)
				{
					StrafeToLocation();
				}
				
				if (_difficulty >= 3)
				{
					_useDive = true;
				}
				
				// Runs every frame after the kick; the Idle check inside it allows only one dive
				// or swipe per kick.
				CheckProximity();
			}
			
			yield return null;
		}
	}
#endregion

	// ============================================================================================
	/// <summary>
	///		State to calculate the position at which the ball will enter the goal
	/// </summary>
	private void CalculatePredictSpot()
	{
		// A debug spot from TestKick takes priority over the kick handler.
		if (_debugPredictedSpot != null)
		{
			_predictedSpot = _debugPredictedSpot.Value;
		}
		else
		{
			Transform goalTransform = transform;
			// The goal plane passes through the controller's position and faces back along
			// -forward; the kick handler writes where the ball path meets it.
			Plane goalPlane = new Plane(-goalTransform.forward, goalTransform.position);
			if (!_kickHandler.GetPredictedWorldTarget(goalPlane, out _predictedSpot))
			{
				return;
			}
		}
	}

	// ============================================================================================
	/// <summary>
	///		State to make the goalie strafe at the location deserved by the predicted z-pos
	/// </summary>
	private void StrafeToLocation()
	{
		// Strafing only happens while Idle, before any dive or swipe.
		if (_canMove && _goalieState == GoalieState.Idle )
		{
			// The first call after Init only sets the flag, so the first prediction frame never
			// moves the goalie.
			if (_perdictionSkipped)
			{
				//don't strafe if the ball is too far away
				float distToBallSqr = (centerMass.position - lookAtTarget.position).sqrMagnitude;
				
				// Squared distances avoid a square root: with the 25.5 radius the ball must be
				// within 650.25 squared units.
				if ((distToBallSqr) > (_goalieStrafeRadius * _goalieStrafeRadius))
				{
					return;
				}

				Vector3 localDest = centerMass.InverseTransformPoint(_predictedSpot);
				CGDebug.Log(localDest.x + " - " + _strafeDeadDistance);
				// Inside the dead zone the goalie stops; with 0.5, a target 0.3 units to the side
				// gives direction 0.
				if (Mathf.Abs(localDest.x) < _strafeDeadDistance)
				{
					animator.SetInteger("StrafeDirection", 0);
				}
				else if (localDest.x > 0)
				{
					animator.SetInteger("StrafeDirection", -1);
				}
				else if (localDest.x < 0)
				{
					animator.SetInteger("StrafeDirection", 1);
				}
			}
			else
			{
				_perdictionSkipped = true;
			}
		}
	}

	// ============================================================================================
	/// <summary>
	///		State to let the goalie react based on the closeness of the ball
	/// </summary>
	private void CheckProximity()
	{
		//determine if goalie is close to ball	
		float distToBallSqr = (centerMass.position - lookAtTarget.position).sqrMagnitude;
		// Distance from center mass to the predicted entry point decides between diving and a hand
		// save.
		float distToTargetSqr = (centerMass.position - _predictedSpot).sqrMagnitude;

		// True while the ball's z is still less than the predicted spot's z.
		bool heading = lookAtTarget.position.z < _predictedSpot.z;
		// Compares the distance along z only, matching the dive box drawn in the gizmos. Example:
		// a threshold of 0.36 means the ball must be within 0.36 units in front of center mass.
		bool close = (centerMass.position.z - lookAtTarget.position.z) < _jumpCheckThreshHold && heading;

		// Needs Idle, a ball that is close and still heading, and a ball within _goalieCheckRadius
		// (5.11, compared squared).
		if (_goalieState == GoalieState.Idle && close)
		{
			if (distToBallSqr <= (_goalieCheckRadius * _goalieCheckRadius))
			{
				// Example: a spot 2 units to the side at height 0.5 is beyond 1.14 and under 1.0,
				// so a dive; a spot 0.8 away goes to the hand branch.
				if (distToTargetSqr > (_jumpDeadDistance * _jumpDeadDistance) && _predictedSpot.y < _MinRangeToDiveAfterBall)
				{
					// If diving is not enabled yet, nothing happens and the goalie stays Idle, so
					// the check runs again next frame.
					if (_useDive)
					{
						DiveAfterBall();
					}
				}
				else
				{
					if (_useHands)
					{
						CloseCourtersReact();
					}
				}
			}
		}
	}

	// ============================================================================================
	/// <summary>
	///		State to animate the goalie think to bring up one hand and catch the ball
	/// </summary>
	private void CloseCourtersReact()
	{
		// Leaving Idle here stops all further reactions and strafing until the next Init.
		_goalieState = GoalieState.Swipping;
		CGDebug.Log("CloseCourtersReact");

		Vector3 localDest = centerMass.InverseTransformPoint(_predictedSpot);
		CGDebug.Log(localDest.ToString());

		// Each axis works out to local offset ÷ _jumpDeadDistance with its sign kept; a local x of
		// 0.57 with 1.14 gives 0.5.
		float x = Mathf.Abs(localDest.x) / _jumpDeadDistance * (localDest.x / Mathf.Abs(localDest.x));
		float y = Mathf.Abs(localDest.y) / _jumpDeadDistance * (localDest.y / Mathf.Abs(localDest.y));
		CGDebug.Log("BallPosX" + x);
		CGDebug.Log("BallPosY" + y);
		animator.SetFloat("BallPosX", x);
		animator.SetFloat("BallPosY", y);

		// Normalised height under 1.5, which with 1.14 is a local height under 1.71, gives the
		// normal reaction; higher balls get JumpHigh only if the spot is within 1 unit of center
		// mass in x.
		if (y < _MinRangeToJumpHigh)
		{
			mDoSideStep = false;
			animator.SetTrigger("ReactToBall");
		}
		else if (_predictedSpot.x - centerMass.transform.position.x >= -1.0f && 
		         _predictedSpot.x - centerMass.transform.position.x <= 1.0f)
		{
			mDoSideStep = false;
			animator.SetTrigger("JumpHigh");
		}
		// Started by name so StopCoroutine by name can cancel a previous timer and restart the
		// one-second countdown.
		StopCoroutine("TurnOffIK");
		StartCoroutine("TurnOffIK");
	}

	// ============================================================================================
	/// <summary>
	///		State when the goalie is in Idle state
	/// </summary>
	private void PlayGoalieIdle()
	{
		// Integer Random.Range excludes the upper bound, so with 4 variations the result is 0 to
		// 3.
		mCurrentIdleVariation = UnityEngine.Random.Range(0, _NumberOfIdleVariations);

		int currentSidestept = animator.GetInteger("SideStep");
		float delta_z_right = _GoalieRightThreshold.transform.position.x - goalieBody.transform.position.x;
		float delta_z_left = _GoalieLeftThreshold.transform.position.x - goalieBody.transform.position.x;

		// If the body's x is less than the right threshold's x plus 1, or more than the left
		// threshold's x minus 1, only variation 0 or 1 is used.
		if (delta_z_right > -1f || delta_z_left < 1f)
		{
			mCurrentIdleVariation = UnityEngine.Random.value > 0.5f ? 1 : 0;
		}

		// Variations 0 and 1, or any variation before the bot tutorial is done, use a plain idle;
		// higher ones start side-stepping.
		if (mCurrentIdleVariation <= 1 || !Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialvsBot"))
		{
			if (currentSidestept > 0 || currentSidestept < 0)
			{
				// -2 is written when a side step is still set, before the idle variation is
				// applied.
				animator.SetInteger("SideStep", -2);
			}
			animator.SetInteger("IdleVariation", mCurrentIdleVariation);
		}
		else
		{
			PlaySideStepAnimations();
		}
	}

	// ============================================================================================
	/// <summary>
	///		State to play left and right goalie sidestep animations
	/// </summary>
	private void PlaySideStepAnimations()
	{			
		// IdleVariation -1 and SideStep 0 clear any idle pose before the random first direction is
		// set.
		animator.SetInteger("IdleVariation",-1);
		animator.SetInteger("SideStep", 0);
		int startDir = UnityEngine.Random.value < 0.5f ? 1 : -1;
		animator.SetInteger("SideStep", startDir);
		// Keeps SideStepCoroutine looping until PlayerKicked, CloseCourtersReact, DiveAfterBall or
		// the bored switch clears it.
		mDoSideStep = true;
		StartCoroutine(SideStepCoroutine(startDir));		
	}

	// ============================================================================================
	/// <summary>
	///		Handle the sidestep animation and only trigger the reverse animation once the current animation state is completed
	/// </summary>
	/// <returns></returns>
	/// <param name="inCurrentDir">Current direction of the sidestep animation</param>
	private IEnumerator SideStepCoroutine(int inCurrentDir)
	{
		// The next direction starts opposite to the first step.
		int new_dir = inCurrentDir > 0 ? -1 : 1;
		bool change_dir = false;
		int interations = 0;
		while (mDoSideStep)
		{
			// Acts only when the current base-layer state has reached the end of its clip.
			if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f)
			{
				float delta_z_right = _GoalieRightThreshold.transform.position.x - goalieBody.transform.position.x;
				float delta_z_left = _GoalieLeftThreshold.transform.position.x - goalieBody.transform.position.x;

				// Using the same threshold test as PlayGoalieIdle, a hit forces a direction away
				// from that side and sets a counter of 2.
				if (delta_z_right > -1f)
				{
					change_dir = true;
					new_dir = -1;
					interations = 2;
				} 
				else if (delta_z_left < 1f)
				{
					change_dir = true;
					new_dir = 1;
					interations = 2;
				}
				else
				{
					change_dir = false;
				}

				// Normal case: request the next step and flip the direction for the one after.
				if (change_dir == false && interations == 0)
				{
					animator.SetInteger("SideStep", new_dir);
					new_dir = new_dir > 0 ? -1 : 1;
				}
				else
				{
					// Forced case: replay the step state from its start in the chosen direction
					// without flipping, then count down; alternation resumes when the counter
					// reaches 0.
					animator.SetInteger("SideStep", new_dir);
                    string animState = new_dir > 0 ? "Idle_SideStep_R" : "Idle_SideStep_L";
					animator.Play(animState, 0, 0);
					interations = interations - 1;
				}
				// Yields twice after acting so the newly started state is running before
				// normalizedTime is read again.
				yield return null;
			}
			yield return null;
		}
	}

	/// <summary>
	/// Started and stopped by name from CloseCourtersReact; clears hand blocking one second after a
	/// swipe.
	/// </summary>
	private IEnumerator TurnOffIK()
	{
		yield return new WaitForSeconds(1.0f);
		handController.blocking = false;
	}

	// ============================================================================================
	/// <summary>
	///		State to let the goalie dive for the ball down to the ground
	/// </summary>
	private void DiveAfterBall()
	{
		CGDebug.Log("Diving after ball");

		_goalieState = GoalieState.Diving;

		// Picks the dive trigger from which side of center mass the predicted x falls; an equal x
		// sets no trigger but the state still becomes Diving.
		if (centerMass.position.x < _predictedSpot.x)
		{
			mDoSideStep = false;
			animator.SetTrigger("DiveLeft");
		}
        else if (centerMass.position.x > _predictedSpot.x)
		{	
			mDoSideStep = false;
			animator.SetTrigger("DiveRight");
		}
	}

	// ============================================================================================
	/// <summary>
	///		Updates called for when the difficulty is updated in the inspector in the Editor
	/// </summary>
	private void Update()
	{
		// The Q key starts the side-step loop directly.
		if (Input.GetKeyDown(KeyCode.Q))
		{
			PlaySideStepAnimations();
		}
		
		if (difficultyOverride || Persistent.hardGoalies)
		{
			// Applies the inspector level only when it differs from the applied one, so the blend
			// is not redone every frame.
			if ((int)_difficulty != difficulty)
			{
				SetGoalieDifficulty(difficulty);
				RefreshDifficulty();
			}
		}
	}

	// ============================================================================================
	/// <summary>
	///		Test
	/// </summary>
	private void TestKick()
	{
		CGDebug.Log("Test Kick");
		_debugPredictedSpot = testPerdictLocation.position;
		_ballMoved = true;

	}

	void OnDrawGizmos()
	{
		// Draws nothing until a goalie body is assigned.
		if (goalieBody == null)
		{
			return;
		}
		
		if (drawMinGizmos)
		{
			DrawGizmos(minGoalieCheckRadius, minJumpCheckThreshHold, minJumpDeadDistance, minStrafeDeadDistance, minGoalieStrafeRadius);
		}
		
		if (drawMaxGizmos)
		{
			DrawGizmos(maxGoalieCheckRadius, maxJumpCheckThreshHold, maxJumpDeadDistance, maxStrafeDeadDistance, maxGoalieStrafeRadius);
		}

		// Red lines show the sideways goal check at twice the larger dead distance, longer than
		// the 1.5 factor used by the raycasts.
		float dist = Mathf.Max(maxJumpDeadDistance, maxStrafeDeadDistance) * 2f;
		// mTransform is only assigned in Awake, so these lines are drawn only in play mode.
		if (Application.isPlaying)
		{
			Gizmos.color = Color.red;
			Gizmos.DrawLine(mTransform.position + Vector3.up, Vector3.up + mTransform.position + mTransform.right * dist);
			Gizmos.DrawLine(mTransform.position + Vector3.up, Vector3.up + mTransform.position - mTransform.right * dist);
		}
	}
	
	/// <summary>
	/// Parameters are the check radius, jump threshold, jump and strafe dead distances and strafe
	/// radius, in that order.
	/// </summary>
	void DrawGizmos(float gcr, float jct, float jdd, float sdd, float gsr)
	{
		if (centerMass != null)
		{
			// Also refreshes the live tuning values from the current blend fraction.
			RefreshDifficulty();
			Gizmos.color = Color.yellow;
			Gizmos.DrawWireSphere(centerMass.position, gcr);
			float zDist = 0.25f;
			// Yellow box: as wide and tall as the check sphere, 0.25 deep, centred jct + 0.25
			// units behind center mass in z.
			Vector3 diveSize = new Vector3(gcr*2.0f, gcr*2.0f, zDist);
			Vector3 pos = centerMass.position;
			pos.z -= jct + zDist;
			Gizmos.DrawWireCube(pos, diveSize);
			
			Gizmos.color = Color.red;
			Gizmos.DrawWireSphere(centerMass.position, jdd);
			
			Gizmos.color = Color.green;
			Gizmos.DrawWireSphere(centerMass.position, sdd);
			
			Gizmos.color = Color.white;
			Gizmos.DrawWireSphere(centerMass.position, gsr);

			if (handController != null)
			{
				Gizmos.color = Color.cyan;
				Gizmos.DrawWireSphere(centerMass.position, handController.reachDistance);
			}
		}
	}

	/// <summary>
	/// Inspector data listing, per stage, several outfits, each a list of article type and
	/// catalogue ID pairs that GetOutfitData picks from.
	/// </summary>
	[Serializable]
	public class GoalieStageOutfits
	{
		public Stage _Stage;
		public List<StageOutfits> _StageOutfitData = new List<StageOutfits>();

		[Serializable]
		public class StageOutfits
		{
			public List<OutfitData> _Outfit = new List<OutfitData>();

			[Serializable]
			public class OutfitData
			{
				public ArticleType _Type;
				public string _ID;
			}
		}
	}
}
