/*
 * Drives a player's shot animation with a legacy Animation component. ResetAndStart picks a body
 * state from the kick type, chooses matching approach, kick and followthrough clips, and plays the
 * approach. A coroutine waits out the approach length and then switches to the kick phase. In that
 * phase the kick clip is not played; each FixedUpdate samples it at a normalized time eased toward
 * a goal set through SetScrubGoal. FlickKickTakeover lets the clip play out, and when playback
 * stops the followthrough pose is applied and the static impact event fires. Meanwhile a kinematic
 * ball rigidbody copies the animated ball bone, and a ghost ball marks where the kick clip ends
 * with the ball.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SelneRa;


public class PrototypePlayer : BaseBehaviour {

	/// <summary>
	/// Shot phases as set in this class: StartMove sets Approach, the approach coroutine sets Kick,
	/// FlickKickTakeover sets KickTakeOver, LerpScrub sets Followthrough once playback stops, and
	/// Reset returns to None.
	/// </summary>
	public enum KickAnimState
	{
		None,
		Approach,
		Kick,
		KickTakeOverReady,
		KickTakeOver,
		Followthrough
	}
	
	public PlayerState state;

	public Transform animatedBallRoot;
	public bool gesture;
	public GameObject 	ghostBall;
	public Transform	rightToe;
	public Transform	leftToe;
    public Transform    centerBrow;
	public Transform	SpineCenter;
    public Rigidbody ballRigidbody;

    public AnimationCurve ballFadeCurve;
    public Material BallMatTrans, BallMatSolid;
    private Renderer ballRenderer;


	public GameObject _FollowBone;

	public TrailRenderer _BallTrailRenderer;
	public Color _CommonBall;
	public Color _RareBall;
	public Color _PremiumBall;

	public bool _EnableBallApproach;

	/// <summary>
	/// Goal for the kick clip's normalized time, set by SetScrubGoal; LerpScrub eases the clip's
	/// actual time toward it.
	/// </summary>
	private float normalizedScrubTime = 0.0f;
	/// <summary>
	/// Fraction of the remaining gap closed per second of step time, used by LerpScrub and
	/// FlickKickTakeover.
	/// </summary>
	public float scrubDamping = 8;

    public Animation _PlayerGeoAnimation;

    /// <summary>
    /// True from StartMove until the approach timer runs out; DoBallApproach uses it to decide
    /// whether the ghost ball follows the animated ball.
    /// </summary>
    private bool _approaching = false;
	public float _ApproachSpeed = 5.0f;

    
	
	public Animation pAnimation
    {
        get
        {
            if (mAnimation == null)
            {
                mAnimation = gameObject.GetComponent<Animation>();
            }
            return mAnimation;
        }
    }
	private Animation		mAnimation;
	
	private KickAnimState	currentKickState = KickAnimState.None;

	/// <summary>
	/// A run-up shot leaves the ghost ball visible when StartMove begins.
	/// </summary>
	private bool			mIsRunupshot = false;

	/// <summary>
	/// Cached clip choices; null makes the matching getter search again, and Reset clears all three
	/// so each shot can pick new clips.
	/// </summary>
	private AnimationClip	mCurrentApproachClip = null;
	private AnimationClip	mCurrentKickClip = null;
	private AnimationClip	mCurrentFollowThroughClip = null;

	private ParticleSystem	pGhostBallParticles
    {
        get
        {
            if (mGhostBallParticles == null)
            {
                mGhostBallParticles = ghostBall.GetComponent<ParticleSystem>();
            }
            return mGhostBallParticles;
        }
    }
	private ParticleSystem	mGhostBallParticles = null;

	public AnimationClip	ApproachClip
    {
        get
        {
            if (mCurrentApproachClip != null)
            {
                return mCurrentApproachClip;
            }
            // Find all clips under animator of the format [STATE][ANIM].  There are either one or two options available
            string searchKey = state.ToString() + "Approach";
            // With state Header the key is "HeaderApproach", and every state whose name begins
            // with it is a candidate; at least one must match because the single-option branch
            // reads clips[0].
            List<AnimationClip> clips = new List<AnimationClip>();
            // Iterates the mAnimation field directly, so it relies on Start or pAnimation having
            // filled it first.
            foreach (AnimationState it in mAnimation)
            {
                if (it != null && it.name.StartsWith(searchKey))
                {
                    clips.Add(it.clip);
                }
            }
            // If there are two options, attempt to pair them to model visually
            if (clips.Count > 1)
            {
                // Precedence to match Approach to the Kick clip
                if (mCurrentKickClip != null)
                {
                    // Pairing reads the other cached clips, so whichever getter runs first for a
                    // shot picks freely and the later ones follow its model.
                    mCurrentApproachClip = GetClipOfSameModel(mCurrentKickClip, clips);
                }
                // Otherwise match to the followthrough clip
                else if (mCurrentFollowThroughClip != null)
                {
                    mCurrentApproachClip = GetClipOfSameModel(mCurrentFollowThroughClip, clips);
                }
                // Fallback random selection
                else
                {
                    // Random.Range with ints excludes the upper bound, so any index from 0 to
                    // Count-1 can be chosen.
                    mCurrentApproachClip = clips[UnityEngine.Random.Range(0, clips.Count)];
                }
                
            }
            // Else use the clip you've found
            else
            {
                mCurrentApproachClip = clips[0];
            }
            return mCurrentApproachClip;
        }
    }

	/// <summary>
	/// Same search as ApproachClip with the "Kick" suffix; it pairs with the approach clip first,
	/// then with the followthrough clip.
	/// </summary>
	public AnimationClip	KickClip
    {
        get
        {
            if (mCurrentKickClip != null)
            {
                return mCurrentKickClip;
            }
            // Find all clips under animator of the format [STATE][ANIM].  There are either one or two options available
            string searchKey = state.ToString() + "Kick";
            List<AnimationClip> clips = new List<AnimationClip>();
            foreach (AnimationState it in mAnimation)
            {
                if (it != null && it.name.StartsWith(searchKey))
                {
                    clips.Add(it.clip);
                }
            }
            // If there are two options, attempt to pair them to model visually
            if (clips.Count > 1)
            {
                //Precedence to match Kick to the Approach clip
                if (mCurrentApproachClip != null)
                {
                    mCurrentKickClip = GetClipOfSameModel(mCurrentApproachClip, clips);
                }
                // Otherwise match to the followthrough clip
                else if (mCurrentFollowThroughClip != null)
                {
                    mCurrentKickClip = GetClipOfSameModel(mCurrentFollowThroughClip, clips);
                }
                // Fallback random selection
                else
                {
                    mCurrentKickClip = clips[UnityEngine.Random.Range(0, clips.Count)];
                }

            }
            // Else use the clip you've found
            else
            {
                mCurrentKickClip = clips[0];
            }
            return mCurrentKickClip;
        }
    }

	/// <summary>
	/// Same search with the "Followthrough" suffix; it pairs with the approach clip first, then
	/// with the kick clip.
	/// </summary>
	public AnimationClip	FollowthroughClip
    {
        get
        {
            if (mCurrentFollowThroughClip != null)
            {
                return mCurrentFollowThroughClip;
            }
            // Find all clips under animator of the format [STATE][ANIM].  There are either one or two options available
            string searchKey = state.ToString() + "Followthrough";
            List<AnimationClip> clips = new List<AnimationClip>();
            foreach (AnimationState it in mAnimation)
            {
                if (it != null && it.name.StartsWith(searchKey))
                {
                    clips.Add(it.clip);
                }
            }
            // If there are two options, attempt to pair them to model visually
            if (clips.Count > 1)
            {
                // Precedence to match FollowThrough to the Approach clip
                if (mCurrentApproachClip != null)
                {
                    mCurrentFollowThroughClip = GetClipOfSameModel(mCurrentApproachClip, clips);
                }
                // Otherwise match to the Kick clip
                else if (mCurrentKickClip != null)
                {
                    mCurrentFollowThroughClip = GetClipOfSameModel(mCurrentKickClip, clips);
                }
                // Fallback random selection
                else
                {
                    mCurrentFollowThroughClip = clips[UnityEngine.Random.Range(0, clips.Count)];
                }

            }
            // Else use the clip you've found
            else
            {
                mCurrentFollowThroughClip = clips[0];
            }
            return mCurrentFollowThroughClip;
        }
    }

	/// <summary>
	/// Bone that meets the ball: the brow for headers, the left toe for both volley states, and the
	/// right toe otherwise.
	/// </summary>
	public Transform ImpactBone
    {
        get
        {
            if (state == PlayerState.Header)
            {
                return centerBrow;
            }
            if (state == PlayerState.Low_Volley || state == PlayerState.High_Volley)
            {
                return leftToe;
            }
            else
            {
                return rightToe;
            }

        }
    }

	/// <summary>
	/// Ball position at the end of the kick clip, filled by UpdateGhostBallPosition; reading it
	/// before that fails the assert, and Value throws on the empty nullable.
	/// </summary>
	public Vector3 GhostBallPosition
    {
        get
        {
            CGDebug.Assert(ghostBallPosition.HasValue);
            return ghostBallPosition.Value;
        }
        set
        {
            ghostBallPosition = value;
        }
    }
	private Vector3? ghostBallPosition = null;

	/// <summary>
	/// Euler rotation of the animated ball at the kick clip's end; DoBallApproach eases the ghost
	/// ball toward it.
	/// </summary>
	private Vector3 mPostBallRotation;

    public event Action<float, PrototypePlayer> OnApproachAnimationStart;
    public event Action<PrototypePlayer> OnApproachAnimationComplete;
    public event Action OnGhostBallApproachComplete;
    public event Action OnBulletTimeAnimTrigger;
    /// <summary>
    /// Static, so one subscription hears impacts from every player instance; LerpScrub raises it on
    /// entering Followthrough unless the kick is a mock.
    /// </summary>
    public static event Action OnKickImpactTrigger;


	public bool IsApproaching
    {
        get
        {
            return _approaching;
        }
    }


	/// <summary>
	/// Returns the time of the first playing state in enumeration order, or -1 when nothing plays;
	/// AnimSpeed and NormalizedAnimTime follow the same rule, and the speed setter changes only
	/// that first state.
	/// </summary>
	public float AnimTime
    {
        get
        {
            foreach (AnimationState state in GetComponent<Animation>())
            {
                if (GetComponent<Animation>().IsPlaying(state.name))
                    return state.time;
            }
            return -1;
        }
    }

	public float AnimSpeed
    {
        get
        {
            foreach (AnimationState state in GetComponent<Animation>())
            {
                if (GetComponent<Animation>().IsPlaying(state.name))
                    return state.speed;
            }
            return -1;
        }
        set
        {
            foreach (AnimationState state in GetComponent<Animation>())
            {
                if (GetComponent<Animation>().IsPlaying(state.name))
                {
                    state.speed = value;
                    return;
                }
            }
        }
    }

	public float NormalizedAnimTime
    {
        get
        {
            foreach (AnimationState state in GetComponent<Animation>())
            {
                if (GetComponent<Animation>().IsPlaying(state.name))
                    return state.normalizedTime;
            }
            return -1;
        }
    }

	/// <summary>
	/// Set by FlickKickTakeover; a mock kick hides the real ball and withholds the impact event.
	/// </summary>
	private bool mIsMockKick;

	private void Start() 
	{
        if (mAnimation == null)
        {
            mAnimation = gameObject.GetComponent<Animation>();
        }

		// Bones are found by fixed hierarchy paths; the toe paths are relative to the spine, so
		// SpineCenter must resolve first.
		animatedBallRoot = transform.Find("ROOT/Ball_root");
		SpineCenter = transform.Find("ROOT/Bip001/Bip001_Pelvis/Bip001_Spine");
		rightToe = SpineCenter.Find("Bip001_R_Thigh/Bip001_R_Calf/Bip001_R_Foot/Bip001_R_Toe0");
		leftToe = SpineCenter.Find("Bip001_L_Thigh/Bip001_L_Calf/Bip001_L_Foot/Bip001_L_Toe0");

        UserData.OnPlayerCustomizationUpdate += OnPlayerCustomizationUpdated;
        Singleton<Mannequin>.Instance.OnLoadingPlayerOutfitFromDatabase += OnLoadingOutfitData;

        if(ballRigidbody != null) {
            ballRenderer = ballRigidbody.GetComponent<MeshRenderer>();
            // Copying the material lets the _Trans changes in LerpScrub and ResetBallTransparency
            // affect this ball alone.
            ballRenderer.material = new Material(ballRenderer.material);
        }
	}

    private AnimationClip GetClipOfSameModel(AnimationClip inClip, List<AnimationClip> inIdenticalClips)
    {
        AnimationClip target = null;
        if(inClip.name.Contains("@"))
        {
            string current_type = inClip.name.Split('@')[1];
            target = inIdenticalClips.Find((c) => { return c.name.Contains("@" + current_type); });
        }
        else
        {
            target = inIdenticalClips.Find((c) => { return !c.name.Contains("@"); });
        }
        return target;
    }

	public void Reset(bool isRunupshot = false)
	{
        mCurrentKickClip = null;
        mCurrentApproachClip = null;
        mCurrentFollowThroughClip = null;
        // For run-up shots the ball transparency and the ghost ball are left as they are.
        if (!isRunupshot) {
            ResetBallTransparency();
        }
        normalizedScrubTime = 0;
		if (!isRunupshot) {
			HideGhostBall();
		}

		ResetKickState();
	}

	public void ResetKickState()
	{
		currentKickState = KickAnimState.None;
	}
	
	/// <summary>
	/// Zeroes the player's own transform and moves its parent instead; outside SnowCliff the height
	/// comes from goalPos rather than pos, and then the player turns toward lookAt.
	/// </summary>
	public void SetPosition(Vector3 pos, Vector3 lookAt, Vector3 goalPos)
	{

		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;


        if(StageManager.currentStage != Stage.SnowCliff) {
            transform.parent.position = new Vector3(pos.x, goalPos.y, pos.z);
        }
        else {
            transform.parent.position = new Vector3(pos.x, pos.y, pos.z);
        }
        

		transform.LookAt(lookAt);
	}

	
	private void StartMove(KickType kickType, bool isRunupshot)
	{	
		// FreeKick and any unlisted kick type both use the Volley state.
		switch(kickType)
		{
			case KickType.BicycleKick:
				state = PlayerState.Bicycle_Kick;
				break;
			case KickType.ScissorKick:
				state = PlayerState.Scissor_Kick;
				break;
			case KickType.HighVolley:
				state = PlayerState.High_Volley;
				break;
			case KickType.LowVolley:
				state = PlayerState.Low_Volley;
				break;
			case KickType.FreeKick:
				state = PlayerState.Volley;
				break; 
            case KickType.Header:
                state = PlayerState.Header;
                break;
            default:
				state = PlayerState.Volley;
				break;
		}
		
		// The state must be set before any clip getter runs, since their search keys come from it,
		// and Reset has already cleared the cached clips.
		currentKickState = KickAnimState.Approach;
		mIsRunupshot = isRunupshot;
		if (!mIsRunupshot) {
			HideGhostBall();
		}
        _approaching = true;

		// Stopping every clip first keeps the sampling in UpdateGhostBallPosition from mixing with
		// a clip still playing.
		mAnimation.Stop();

		// Runs before ApproachClip is read, so the kick clip is chosen first and the approach clip
		// is then paired to its model.
		UpdateGhostBallPosition();
		

		float animDuration = ApproachClip.length;
        mAnimation.Play(ApproachClip.name);

        // Cancels the previous shot's approach timer and ball approach coroutine so they cannot
        // act on this shot; on an inactive object the timer is not started, and nothing here then
        // moves the shot past Approach.
        StopAllCoroutines();
        if(gameObject.activeInHierarchy)
            StartCoroutine(AnimEvent_AnnounceApproach(animDuration));
        // The real ball stays hidden through the approach; FlickKickTakeover shows it again unless
        // the kick is a mock.
        if (ballRenderer != null)
            ballRenderer.enabled = false;

        if (OnApproachAnimationStart != null)
        {
            OnApproachAnimationStart(animDuration, this);
        }

        if (OnBulletTimeAnimTrigger != null)
            OnBulletTimeAnimTrigger();

        // With ball approach on, the ghost ball rides the animated ball and then eases to the kick
        // position, instead of appearing there in TranstionFromApproachToKick.
        if (_EnableBallApproach)
		{
            StartCoroutine(DoBallApproach());
		}
    }
   

    //inbetween value is from 0 to 1
    public void SetScrubGoal(float normalizedScrubTime)
    {
        // Goals outside the Kick phase are dropped; the value is clamped only for the ball fade,
        // not for the clip time.
        if (currentKickState != KickAnimState.Kick)
        {
            return;
        }

        //Invoked by other classes to advance the player motion shown
        this.normalizedScrubTime = normalizedScrubTime;
    }

    //Set ball transparency back to normal
    //currently turning the renderer on/off because there is a strange vfx error (orange shirt) if we just turn off transparency
    private void ResetBallTransparency()
    {
        if (ballRenderer != null)
        {
            ballRenderer.material.SetFloat("_Trans", 1f);
            ballRenderer.enabled = true;
        }
    }

    //scubbing the kick animation so that it appears to change as the player looks left and right
    //scubbing by virtue of lerping the state animation's time (using inbetween/normalizeTime) AND sampling manually

    private void LerpScrub()
    {
        // Eases by Time.deltaTime * scrubDamping per call; in FixedUpdate that is the fixed step,
        // so with a step of 0.02 and damping 8 the clip closes 16% of the gap each step, going
        // from 0 toward 1 as 0.16, then about 0.29.
        float scrubNormalziedTime = Mathf.Lerp(mAnimation[KickClip.name].normalizedTime, normalizedScrubTime, Time.deltaTime * scrubDamping);

        if (currentKickState == KickAnimState.Kick)
        {
            mAnimation[KickClip.name].normalizedTime = scrubNormalziedTime;
            mAnimation[KickClip.name].weight = 1.0f;
            // The clip is enabled only for the Sample call, so it holds the scrubbed pose instead
            // of advancing through playback.
            mAnimation[KickClip.name].enabled = true;
            mAnimation.Sample();
            mAnimation[KickClip.name].enabled = false;

            //Fade out the ball Movement
            if (ballRenderer != null)
            {
                // The fade follows the goal rather than the eased time, mapped through
                // ballFadeCurve over 0 to 1.
                ballRenderer.material.SetFloat("_Trans", ballFadeCurve.Evaluate(Mathf.Clamp(normalizedScrubTime, 0, 1)));
            }
        }

        else if (currentKickState == KickAnimState.KickTakeOver && mAnimation.isPlaying == false)
        {
            // Reached once the kick clip started by FlickKickTakeover has stopped playing: the
            // ghost ball goes away and the followthrough clip takes over at full weight.
            currentKickState = KickAnimState.Followthrough;
            HideGhostBall();

            mAnimation[KickClip.name].enabled = false;

            mAnimation[FollowthroughClip.name].enabled = true;
            mAnimation[FollowthroughClip.name].weight = 1.0f;
            mAnimation.Sample();

            if (!mIsMockKick && OnKickImpactTrigger != null)
            {
                OnKickImpactTrigger();
            }
        }
    }

	/// <summary>
	/// Hands the kick clip from scrubbing to playback: it applies one more eased step, enables the
	/// clip so it plays on from there, and zeroes the scrub goal; LerpScrub then waits for playback
	/// to end.
	/// </summary>
	public void FlickKickTakeover(bool isMock)
	{
        float scrubNormalziedTime = Mathf.Lerp(mAnimation[KickClip.name].normalizedTime, normalizedScrubTime, Time.deltaTime * scrubDamping);

        currentKickState = KickAnimState.KickTakeOver;
        // The real ball shows only for a real kick; isMock is also stored so LerpScrub can
        // withhold the impact event.
        ballRenderer.enabled = !isMock;

		mAnimation[KickClip.name].normalizedTime = scrubNormalziedTime;
		normalizedScrubTime = 0;
        mAnimation[KickClip.name].weight = 1.0f;
        mAnimation[KickClip.name].enabled = true;
        mAnimation.Sample();

		mIsMockKick = isMock;
	}

    /// <summary>
    /// Scrubbing runs in the fixed loop, so the easing rate is tied to the fixed step.
    /// </summary>
    private void FixedUpdate()
    {
        if(currentKickState != KickAnimState.None)
        {
            LerpScrub();
        }

        // While the ball rigidbody is kinematic, the animated ball bone drives it, and its shadow
        // sits on the ground at y 0 whenever the ghost ball is hidden.
        if (ballRigidbody != null && ballRigidbody.isKinematic)
        {
            ballRigidbody.position = animatedBallRoot.position;
            ballRigidbody.rotation = animatedBallRoot.rotation;

            if (mShowBlobShadow && !ghostBall.activeSelf)
            {
                _BallBlobShadow.transform.position = new Vector3(ballRigidbody.transform.position.x, 0, ballRigidbody.transform.position.z);
            }
        }

        // In Followthrough the ball shadow keeps tracking the ball whatever the rigidbody mode.
        if (mShowBlobShadow && currentKickState == KickAnimState.Followthrough)
        {
            _BallBlobShadow.transform.position = new Vector3(ballRigidbody.transform.position.x, 0, ballRigidbody.transform.position.z);
        }

        // The player's shadow sits on the ground under the spine, shifted by _BlobShadowOffset.
        if (mShowBlobShadow && _BlobShadow != null && SpineCenter != null)
        {
            Vector3 shadowPosition = SpineCenter.position;
            shadowPosition.y = 0;
            _BlobShadow.position = shadowPosition + _BlobShadowOffset;
        }
    }

	/// <summary>
	/// Attaches an event that calls functionName at time seconds into the named clip.
	/// </summary>
	private void AddAnimEvent(string clipName, string functionName, float time)
    {
        AnimationEvent animEvent = new AnimationEvent();
        animEvent.functionName = functionName;
        animEvent.time = time;
        mAnimation.GetClip(clipName).AddEvent(animEvent);
    }

    public void ExitFreezeFrame()
    {
        CGDebug.LogWarning("Defunct");
    }

    private void HideGhostBall()
    {
        // Particles are stopped and cleared before deactivation so none already emitted remain
        // when the ghost ball is shown again.
        pGhostBallParticles.Stop();
        pGhostBallParticles.Clear();
        ghostBall.SetActive(false);
    }

    /// <summary>
    /// Counts inWait down by each frame's delta; the WaitUntil after the loop is already satisfied
    /// when reached.
    /// </summary>
    private IEnumerator AnimEvent_AnnounceApproach(float inWait)
    {
        while (inWait > 0)
        {
            inWait -= Time.deltaTime;
            yield return null;
        }

        yield return new WaitUntil(() => {return inWait <= 0;});

        _approaching = false;
        // In turn-based multiplayer the kick phase starts before listeners hear that the approach
        // ended; otherwise listeners run first, while the state is still Approach.
        if (StageManager.CurrentMatchType == MatchData.Type.TurnBasedMultiplayer)
        {
            TranstionFromApproachToKick();
            if(OnApproachAnimationComplete != null)
                OnApproachAnimationComplete(this);
        }
        else
        {
            if(OnApproachAnimationComplete != null)
                OnApproachAnimationComplete(this);

            TranstionFromApproachToKick();
        }
        
       
    }

	/// <summary>
	/// Samples the kick clip at its last frame (normalizedTime 1) to read where the animated ball
	/// ends, stores that as the ghost target and rotation, and then rewinds the clip to 0; the
	/// character is left in the last sampled pose.
	/// </summary>
	public void UpdateGhostBallPosition()
	{
		// Sample kick start pos
		mAnimation[KickClip.name].weight = 1.0f;
        mAnimation[KickClip.name].normalizedTime = 1.0f;
        mAnimation[KickClip.name].enabled = true;
        mAnimation.Sample();
        mAnimation[KickClip.name].enabled = false;

        // Set the ghost ball
		ghostBallPosition = animatedBallRoot.position;
		mPostBallRotation = animatedBallRoot.rotation.eulerAngles;

		mAnimation[KickClip.name].normalizedTime = 0;
		// With ball approach on, the approach clip's first frame places the ghost ball where the
		// animated ball starts.
		if (_EnableBallApproach)
        {
            // Sample approach start pos
            mAnimation[ApproachClip.name].weight = 1.0f;
            mAnimation[ApproachClip.name].normalizedTime = 0;
            mAnimation[ApproachClip.name].enabled = true;
            mAnimation.Sample();
            mAnimation[ApproachClip.name].enabled = false;

            // Set the ghostBall
            ghostBall.transform.position = animatedBallRoot.position;
		}
	}

	/// <summary>
	/// The flag also gates the ball shadow in FixedUpdate and TranstionFromApproachToKick.
	/// </summary>
	public void ShowBlobShadow(bool inShowShadow = true)
    {
        mShowBlobShadow = inShowShadow;
        _BlobShadow.gameObject.SetActive(mShowBlobShadow);
    }

	private bool mShowBlobShadow;

	public Transform _BlobShadow;
	public Transform _BallBlobShadow;
	public Vector3 _BlobShadowOffset = Vector3.zero;

	private void TranstionFromApproachToKick()
    {
		// Play starts the kick clip, but from the next FixedUpdate LerpScrub samples and disables
		// it, so its pose follows the scrub goal, starting at 0.
		mAnimation.Play(KickClip.name);
		
        normalizedScrubTime = 0;
        currentKickState = KickAnimState.Kick;

        // Without ball approach the ghost ball appears straight at the sampled kick position, with
        // its shadow on the ground beneath it.
        if (!_EnableBallApproach)
        {
            ghostBall.transform.position = GhostBallPosition;
            ghostBall.SetActive(true);

            pGhostBallParticles.Play();

            _BallBlobShadow.gameObject.SetActive(mShowBlobShadow);
            _BallBlobShadow.transform.position = new Vector3(ghostBallPosition.Value.x, 0, ghostBallPosition.Value.z);
        }
	}

	public void ResetAndStart(KickType kickType, bool isRunUpShot = false)
    {
		Reset(isRunUpShot);
		StartMove(kickType, isRunUpShot);

		// The ball shadow stays hidden until TranstionFromApproachToKick shows it.
		_BallBlobShadow.gameObject.SetActive(false);
	}

	void OnLoadingOutfitData()
    {
		// Treats loading an outfit as a ball change, using the mannequin's current ball ID.
		OnPlayerCustomizationUpdated(ArticleType.ball, Singleton<Mannequin>.Instance.ball.ID);
	}

	void OnPlayerCustomizationUpdated(ArticleType type, string id)
    {
		if (_BallTrailRenderer != null
		    && type == ArticleType.ball)
		{
			BallData ball = CatalogueManager.GetArticleByID(id) as BallData;
			// The rarity text picks the trail's start color; any other value leaves the color
			// unchanged.
			switch (ball._RarityType)
			{
			case "Common":
				_BallTrailRenderer.startColor = _CommonBall;
				break;
			case "Rare":
				_BallTrailRenderer.startColor = _RareBall;
				break;
			case "Premium":
				_BallTrailRenderer.startColor = _PremiumBall;
				break;
			}
		}
	}

	/// <summary>
	/// Hides the ghost ball and waits for the frame's end before showing it, moves it with the
	/// animated ball during the approach, and then eases it to the kick position.
	/// </summary>
	IEnumerator DoBallApproach()
	{
        HideGhostBall();
        bool end_coroutine = false;
        yield return new WaitForEndOfFrame();
        ghostBall.SetActive(true);
        while (_EnableBallApproach && !end_coroutine)
        {
            if (_approaching)
            {
                ghostBall.transform.position = animatedBallRoot.position;
                ghostBall.transform.rotation = animatedBallRoot.rotation;
            }
            else
            {
                // Each frame closes _ApproachSpeed * deltaTime of the gap, about 8% at speed 5 and
                // 60 fps, until it is within 0.01; any state other than Kick also ends the loop.
                if (currentKickState == KickAnimState.Kick && (GhostBallPosition - ghostBall.transform.position).magnitude > 0.01f)
                {
                    ghostBall.transform.position = Vector3.LerpUnclamped(ghostBall.transform.position, GhostBallPosition, _ApproachSpeed * Time.deltaTime);
                    ghostBall.transform.rotation = Quaternion.LerpUnclamped(ghostBall.transform.rotation, Quaternion.Euler(mPostBallRotation), _ApproachSpeed * Time.deltaTime);
                }
                else
                {
                    // On arrival the rotation resets to identity, the completion event fires once
                    // and the loop exits.
                    ghostBall.transform.rotation = Quaternion.Euler(Vector3.zero);
                    end_coroutine = true;
                    if (OnGhostBallApproachComplete != null)
                        OnGhostBallApproachComplete();
                }

            }
            yield return null;
        }
	}
}
