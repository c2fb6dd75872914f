/*
 * Drives one defender obstacle: it is dressed from an outfit and a random face, then strafes or
 * idles depending on its obstacle type, and it reacts when the player's ball comes near or touches
 * it. Initialize must run before Update does anything, because it sets the type, the strafe
 * bounds, the difficulty ranges and the initialized flag. Deinitialize undoes the freeze
 * subscriptions and resets the animator and the face. A kick event sets mBallKicked, after which
 * Update calls TryBlockBall for the stationary types. A chosen reaction sets _Blocking, so
 * FixedUpdate moves the defender toward the ball.
 */
using SelneRa;
using SelneRa.SoccerHeroes.Gameplay.Avatar;
using System.Collections.Generic;
using UnityEngine;

public class Defender : BaseBehaviour
{
    /// <summary>
    /// Raised from ChangeDir with the new strafe direction, which Initialize and Strafe only ever
    /// set to -1 or 1.
    /// </summary>
    public event System.Action<int> OnDirectionChange;
    /// <summary>
    /// Static, so the Start handler of every Defender sees each invocation; the reacting defender
    /// passes itself, and all the others clear their kick flag.
    /// </summary>
    public static System.Action<Defender> OnDefenderReactingToBall;

    public Animator animator;
    /// <summary>
    /// SetupReferences writes slots 0 to 3 (right calf, left calf, head, spine), so the array needs
    /// at least four entries before it runs.
    /// </summary>
    public CollisionAnnouncer[] colliders;
    public Transform shadowTarget;
    public float ballDeflectPower = 15f;
    /// <summary>
    /// The ball must be within this straight-line distance of the defender's origin before
    /// TryBlockBall reacts at all.
    /// </summary>
    public float _MinDistanceToDetect = 2.5f;
    /// <summary>
    /// Set by RefreshDifficulty; it is the extra distance, measured inward from a proximity edge,
    /// within which a ball triggers a reaching reaction rather than a leg block.
    /// </summary>
    private float mBallReactionRange;

    /// <summary>
    /// RefreshDifficulty searches these lists for the entry whose difficulty matches the one passed
    /// to Initialize.
    /// </summary>
    public List<DefenderStats> _DefenderAttributes;

    /// <summary>
    /// Half-width of the side checks and height of the jump check in TryBlockBall;
    /// RefreshDifficulty overwrites it.
    /// </summary>
    private float mProximityCheckRange = 1.2f;
    /// <summary>
    /// _Blocking turns true once TryBlockBall picks a reaction. FixedUpdate then runs ApproachBall,
    /// and later block checks return early until Initialize clears it.
    /// </summary>
    public bool _Blocking = false, _Moving;

    public float _LegBlockForBallThreshold = 0.8f;
    public int _NumOfIdleVariation = 3;
    /// <summary>
    /// Seconds after Initialize before a stationary defender switches to its chosen idle variation;
    /// it is copied into mChangeIdleAnimationAfter.
    /// </summary>
    public float _ChangeIdleAnimationAfter = 0.15f;
    /// <summary>
    /// Direction of the current reaction. It chooses the movement in ApproachBall and lets
    /// HandleOnTrigger still play hit reactions during an UP block.
    /// </summary>
    private ReactDirection mDefenderApproach = ReactDirection.NONE;
    private int mCurrentVariation = 0;
    private float mChangeIdleAnimationAfter = 0f;
    public Vector3 _BlobShadowOffset = Vector3.zero;

    /// <summary>
    /// Full width of the strafe range; leftPos and rightPos sit half of it on either side of the
    /// spawn point.
    /// </summary>
    private float mStrafeDistance;
    /// <summary>
    /// Random turnaround distance between 0 and half of mStrafeDistance, rerolled on every
    /// direction change so the strafing isn't identical each pass.
    /// </summary>
    private float mStrafingVariation;
    public Transform _BlobShadow;

    public float _ApproachSpeed = 2f;
	/// <summary>
	/// Working copy of _ApproachSpeed that ApproachBall decays each physics step; Start and
	/// Initialize reset it.
	/// </summary>
	private float mApproachSpeed = 2f;

    private bool Stationary
    {
        // Every type except StrafingDefender counts as stationary.
        get { return type != ObstacleType.StrafingDefender; }
    }

    private ObstacleType type;
    private bool initialized;
    private bool frozen;
    /// <summary>
    /// Set between rightPos and leftPos by normalizedPos; only its y is used, to pin the animator's
    /// height while strafing.
    /// </summary>
    private Vector3 initPos;
    public Vector3 LeftPos { get { return leftPos; } }
    public Vector3 RightPos { get { return rightPos; } }
    public bool IsFrozen { get { return frozen; } }

    private Transform mTransform;
    /// <summary>
    /// Last direction given to ChangeDir; Strafe compares against it so the animator is only told
    /// about real changes.
    /// </summary>
    private int curDir;
    private Transform animatorTransform;
    public SkinnedMeshRenderer skinRenderer, shirtRenderer, shortsRenderer, shoesRenderer, socksRenderer;
    /// <summary>
    /// Set once a hit animation plays, so later contacts don't trigger another one; it also stops
    /// Strafe for a strafing defender.
    /// </summary>
    private bool
        didHitReact;

    private Vector3 leftPos, rightPos;

    private Vector3 target;
    /// <summary>
    /// Set by the kick event and cleared when another defender reacts or the ball gets behind this
    /// one; Update only checks for blocks while it is set.
    /// </summary>
    private bool mBallKicked;
    private Transform ball;


    // Use this for initialization
    void Start()
    {
        if (!areRefsSet)
        {
            SetupReferences();
        }
        mApproachSpeed = _ApproachSpeed;
        // Caches the current player's ball; TryBlockBall and ApproachBall read its position every
        // frame.
        ball = AvatarManager.pCurrentPlayer.ballRigidbody.transform;
        ScenarioLogic.OnKick += HandleOnKick;

        // Clears this defender's kick flag whenever a different defender starts reacting, so only
        // the reacting one keeps trying to block that kick.
        OnDefenderReactingToBall += delegate (Defender inDefender)
        {
            if (inDefender != this)
            {
                mBallKicked = false;
            }
        };
    }

    private float initLocalZ;
    private bool areRefsSet;
    /// <summary>
    /// Finds the rig parts by fixed child paths under the first child and subscribes
    /// HandleOnTrigger to every CollisionAnnouncer in the hierarchy. The areRefsSet guard stops
    /// Start and Initialize from subscribing twice.
    /// </summary>
    private void SetupReferences()
    {
        Transform wrapper = transform.GetChild(0);
        animator = wrapper.GetComponent<Animator>();
        shadowTarget = wrapper.Find("ROOT/Bip001/Bip001_Pelvis/Bip001_Spine");
        colliders[0] = shadowTarget.Find("Bip001_R_Thigh/Bip001_R_Calf").GetComponent<CollisionAnnouncer>();
        colliders[1] = shadowTarget.Find("Bip001_L_Thigh/Bip001_L_Calf").GetComponent<CollisionAnnouncer>();
        colliders[2] = shadowTarget.Find("Bip001_Spine1/Bip001_Spine2/Bip001_Neck/Bip001_Head").GetComponent<CollisionAnnouncer>();
        colliders[3] = shadowTarget.GetComponent<CollisionAnnouncer>();
        shirtRenderer = wrapper.Find("Shirt_Geo").GetComponent<SkinnedMeshRenderer>();
        shortsRenderer = wrapper.Find("Pants_Geo").GetComponent<SkinnedMeshRenderer>();
        socksRenderer = wrapper.Find("Socks_Geo").GetComponent<SkinnedMeshRenderer>();
        shoesRenderer = wrapper.Find("Shoe_Geo").GetComponent<SkinnedMeshRenderer>();
        skinRenderer = wrapper.Find("Player_Geo").GetComponent<SkinnedMeshRenderer>();
        CollisionAnnouncer[] bodyColliders = GetComponentsInChildren<CollisionAnnouncer>();
        for (int i = 0; i < bodyColliders.Length; i++) {
            bodyColliders [i].OnTrigger += HandleOnTrigger;
        }
        if (mTransform == null) {
            mTransform = transform;
        }
        if (animator != null) {
            animatorTransform = animator.transform;
        }
        areRefsSet = true;
    }

    /// <summary>
    /// Called when a body-part collider touches the ball. A moving ball whose direction opposes the
    /// defender's forward (dot product below zero) is sent straight back along forward at
    /// ballDeflectPower, or at a tenth of it with MagnetBall active. For example, power 15 with
    /// MagnetBall gives a velocity of 1.5 along forward.
    /// </summary>
    private void HandleOnTrigger(Collider ballCol, Collider bodyPart)
    {
        // With FireBall active the ball passes through: there is no deflection and no hit
        // reaction.
        if (PowerupManager.PowerupIsActive(PowerupType.FireBall))
        {
            return;
        }

        string s = bodyPart.name.ToLower();

        Rigidbody ballRigidBody = ballCol.GetComponent<Rigidbody>();

        // Stays 0 for a kinematic ball, which also skips the hit reaction below, because that
        // needs a negative value.
        float dotProduct = 0;

        if (!ballRigidBody.isKinematic)
        {
            float power = ballDeflectPower;

            if (PowerupManager.PowerupIsActive(PowerupType.MagnetBall))
            {
                power *= 0.1f;
            } 
                
            dotProduct =
                Vector3.Dot(ballCol.GetComponent<Rigidbody>().velocity.normalized, transform.forward);

            if (dotProduct < 0)
            {
                ballCol.GetComponent<Rigidbody>().velocity = transform.forward * power;
            }
        }

        // During a side block by a non-strafing defender, contact only deflects the ball; an UP
        // block or a strafer still gets a hit reaction.
        if (_Blocking && type != ObstacleType.StrafingDefender && mDefenderApproach != ReactDirection.UP)
        {
            return;
        }
        
		if (!didHitReact && dotProduct < 0) {
            // With any powerup active, a generic powerup hit plays: the low one for a calf,
            // otherwise one of two variants picked at random.
            if (PowerupManager.ActivePowerups.Length > 0)
            {
                if (s.Contains("calf"))
                {
                    animator.SetTrigger("HitPowerupLow");
                }
                else
                {
                    // Integer Random.Range excludes its upper bound, so the selector is 0 or 1.
                    animator.SetFloat("HitPowerupSel", (float)UnityEngine.Random.Range(0, 2));
                    animator.SetTrigger("HitPowerup");
                }
                didHitReact = true;
            }
            else
            {
                // The name was lower-cased above, so these checks ignore case; the spine collider
                // from SetupReferences triggers HitCenter.
                if (s.Contains("spine")) animator.SetTrigger("HitCenter");

                if (s.Contains("head")) animator.SetTrigger("HitHead");

                if (s.Contains("l_clavicle")) animator.SetTrigger("HitLeft");

                if (s.Contains("r_clavicle")) animator.SetTrigger("HitRight");

                if (s.Contains("r_calf")) animator.SetTrigger("HitRightLeg");

                if (s.Contains("l_calf")) animator.SetTrigger("HitLeftLeg");

                didHitReact = true;
            }

		    // The vibration length comes from game config as a string, defaulting to "100";
		    // long.Parse throws if the configured value isn't numeric.
		    if (global::Utilities.GetPrefBool("GamePlayVibrate",true)) {
				string vibrateDuration = SelneRa.GameDataConfig.GetString ("VibrateDuration" , "100");
				Vibration.Vibrate (long.Parse (vibrateDuration));
			}

		}
    }

    /// <summary>
    /// Freeze and Thaw are subscribed to the FreezeBall events in Initialize; frozen also halts
    /// Strafe.
    /// </summary>
    private void Freeze()
    {
        CGDebug.Log(name + " Freeze", CGDebug.Mask.None, CGDebug.Priority.Low);
        animator.speed = 0;
        frozen = true;
    }

    private void Thaw()
    {
        CGDebug.Log(name + " Thaw", CGDebug.Mask.None, CGDebug.Priority.Low);
        frozen = false;
        animator.speed = 1;
    }

    public void Initialize(ObstacleType type)
    {
    }

    /// <summary>
    /// Prepares a defender for play. normalizedPos places it along the strafe range, with 0 at
    /// rightPos and 1 at leftPos, and values up to 0.5 start a strafer moving with direction -1.
    /// Deinitialize is its counterpart and removes the freeze subscriptions added here.
    /// </summary>
    public void Initialize(ObstacleType type, ObstaclesDifficulty inDifficulty, float strafeDistance, float normalizedPos, DefenderOutfit outfit)
    {
        if (!areRefsSet)
        {
            SetupReferences();
        }
        // A missing outfit falls back to a male face and leaves the current clothing materials in
        // place.
        string gender = outfit == null ? "Male" : outfit._Gender;

        List<AbstractArticle> faces = CatalogueManager.GetArticleList(ArticleType.face).FindAll(delegate (AbstractArticle p)
        {
            return p._Gender.ToString() == gender;
        });

        // Integer Random.Range excludes the count, so any face in the filtered list can be chosen.
        Face face = faces[Random.Range(0, faces.Count)] as Face;

        if (face != null)
        {
            // Applies the face by matching blend-shape names on the skin mesh; shapes the face
            // doesn't name keep their current weight.
            for (int i = 0; i < skinRenderer.sharedMesh.blendShapeCount; i++)
            {
                for (int j = 0; j < face._BlendWeights.Count; j++)
                {
                    if (skinRenderer.sharedMesh.GetBlendShapeName(i) == face._BlendNames[j])
                    {
                        skinRenderer.SetBlendShapeWeight(i, face._BlendWeights[j]);
                    }
                }
            }
        }

        skinRenderer.materials = ContentLoader.skinLoader.GetPlayerSkin(face.ID);

        if (outfit != null)
        {
            shirtRenderer.materials = outfit.shirt;
            shoesRenderer.materials = outfit.shoes;
            shortsRenderer.materials = outfit.shorts;
            socksRenderer.materials = outfit.socks;
        }

        if (mTransform == null)
        {
            mTransform = transform;
        }

        this.type = type;

        // The sign is dropped so that leftPos always lies to the defender's left. For example,
        // strafeDistance -4 becomes 4, placing the bounds 2 units on each side.
        mStrafeDistance = Mathf.Abs(strafeDistance);
        mStrafingVariation = Random.Range(0, mStrafeDistance / 2);

        rightPos = mTransform.position + mTransform.right * mStrafeDistance / 2;
        leftPos = mTransform.position - mTransform.right * mStrafeDistance / 2;

        // Lerp runs from rightPos toward leftPos: normalizedPos 0.25 puts initPos a quarter of the
        // way toward leftPos.
        initPos = Vector3.Lerp(rightPos, leftPos, normalizedPos);

        if (Stationary)
        {
            CGDebug.Log("Defender stationary initialized -- " + type.ToString(), CGDebug.Mask.None, CGDebug.Priority.Low);
            if (animator != null)
            {
                // Starts the countdown that Update uses to call PlayNextIdle once.
                mChangeIdleAnimationAfter = _ChangeIdleAnimationAfter;
            }
        }
        else
        {
            if (normalizedPos <= 0.5)
            {
                ChangeDir(-1);
            }
            else
            {
                ChangeDir(1);
            }
        }

        if (animator != null)
        {
            initLocalZ = animator.transform.localPosition.z;
            // A random start time keeps defenders that share a state from animating in step.
            animator.ForceStateNormalizedTime(Random.value);
        }

        FreezeBall.OnFreezeActivated += Freeze;
        FreezeBall.OnFreezeDeactivated += Thaw;

        initialized = true;
        _Blocking = false;
        mBallKicked = false;
        _BlobShadow.gameObject.SetActive(true);
        mDefenderApproach = ReactDirection.NONE;
        mApproachSpeed = _ApproachSpeed;
        // Loads the ranges for this difficulty; if no entry matches, the values from earlier use
        // remain.
        RefreshDifficulty(inDifficulty);
        target = transform.position;
    }

    /// <summary>
    /// Undoes Initialize so the defender can be reused. It removes the freeze subscriptions only if
    /// they were added, clears hit and freeze state, resets the animator parameters for this type
    /// and zeroes every blend shape.
    /// </summary>
    public void Deinitialize()
    {
        if (initialized)
        {
            FreezeBall.OnFreezeActivated -= Freeze;
            FreezeBall.OnFreezeDeactivated -= Thaw;
        }
        initialized = false;

        didHitReact = false;
        frozen = false;
        mCurrentVariation = 0;
        if (animator != null && animator.isInitialized)
        {
            if (type == ObstacleType.AlertDefender || type == ObstacleType.WallDefender || type == ObstacleType.StationaryDefender)
            {
                // Restores the animator speed in case the defender was released while frozen.
                animator.speed = 1;
                animator.SetInteger("IdleVariation", 0);
            }
            else if (type == ObstacleType.StrafingDefender)
            {
                animator.SetInteger("Direction", 0);
            }
        }
        for (int i = 0; i < skinRenderer.sharedMesh.blendShapeCount; i++)
        {
            skinRenderer.SetBlendShapeWeight(i, 0);

        }
    }

    private void OnDestroy()
    {
        if (initialized)
        {
            Deinitialize();
        }
    }

    /// <summary>
    /// Scans every stats list for an entry with the given difficulty. The break only leaves the
    /// inner loop, so a matching entry in a later list overrides an earlier one.
    /// </summary>
    private void RefreshDifficulty(ObstaclesDifficulty inDifficulty)
    {
        for (int i = 0; i < _DefenderAttributes.Count; i++)
        {
            for (int j = 0; j < _DefenderAttributes[i]._Attributes.Count; j++)
            {
                if (inDifficulty == _DefenderAttributes[i]._Attributes[j]._DefenderDifficulty)
                {
                    mProximityCheckRange = _DefenderAttributes[i]._Attributes[j]._ProximityCheckRange;
                    mBallReactionRange = _DefenderAttributes[i]._Attributes[j]._BallReactionRange;
					mPercentageAppraoch = _DefenderAttributes [i]._Attributes [j]._PercentageDifficulty;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Places the blob shadow on the ground plane (y = 0) under the spine, plus the offset.
    /// </summary>
    private void ShowBlobShadow()
    {
        if (_BlobShadow != null && shadowTarget != null)
        {
            Vector3 _shadowCenterPos = shadowTarget.position;
            _shadowCenterPos.y = 0;
            _BlobShadow.position = _shadowCenterPos + _BlobShadowOffset;
        }
    }

    private float mPercentageAppraoch;

    // Update is called once per frame
    void Update()
    {
        if (!initialized)
        {
            return;
        }

        ShowBlobShadow();

        // Counts down the idle timer set in Initialize and plays the idle variation once when it
        // runs out.
        if (type == ObstacleType.StationaryDefender || type == ObstacleType.AlertDefender || type == ObstacleType.WallDefender)
        {
            if (mChangeIdleAnimationAfter > 0)
            {
                mChangeIdleAnimationAfter -= Time.deltaTime;
                if (mChangeIdleAnimationAfter <= 0)
                {
                    PlayNextIdle();
                }
            }
        }

        if (type == ObstacleType.StrafingDefender && !didHitReact)
        {
            Strafe();
        }

        // Block checks only run after a kick, until the ball passes or another defender reacts.
        if (!mBallKicked)
        {
            return;
        }

        if (type == ObstacleType.WallDefender || type == ObstacleType.AlertDefender || type == ObstacleType.StationaryDefender)
        {
            TryBlockBall();
        }
    }

    /// <summary>
    /// Animation moves the animator child sideways. This method watches the child's local x and
    /// flips direction once x passes ±mStrafingVariation. For example, with a variation of 0.8, an
    /// x of 0.9 sets direction -1.
    /// </summary>
    private void Strafe()
    {
        if (frozen)
        {
            return;
        }

        int dirToSet = curDir;

        if (animatorTransform.localPosition.x > mStrafingVariation)
        {
            dirToSet = -1;
        }
        else if (animatorTransform.localPosition.x < -mStrafingVariation)
        {
            dirToSet = 1;
        }

        // Pins the animated child's height and depth so that only its x changes.
        animatorTransform.localPosition = new Vector3(animatorTransform.localPosition.x, initPos.y, initLocalZ);
        if (dirToSet != curDir)
        {
            ChangeDir(dirToSet);
        }
    }

    private void ChangeDir(int d)
    {
        // Picks a new turnaround distance for the next pass before announcing the change.
        mStrafingVariation = Random.Range(0, mStrafeDistance / 2);
        if (animator != null)
        {
            animator.SetInteger("Direction", d);
        }
        if (OnDirectionChange != null)
        {
            OnDirectionChange(d);
        }
        curDir = d;
    }

    /// <summary>
    /// Editor view of TryBlockBall's zones: red for the proximity checks to each side and above,
    /// green for the extra reaction range.
    /// </summary>
    void OnDrawGizmos()
    {
        Gizmos.color = Color.red;

        Gizmos.DrawLine(transform.position, transform.position + transform.right * mProximityCheckRange);
        Gizmos.DrawLine(transform.position, transform.position + transform.up * (mProximityCheckRange + 0.5f));
        Gizmos.DrawLine(transform.position, transform.position - transform.right * mProximityCheckRange);

        Gizmos.color = Color.green;

        Gizmos.DrawLine(transform.position - transform.right * mProximityCheckRange, transform.position - transform.right * (mProximityCheckRange + mBallReactionRange));
        Gizmos.DrawLine(transform.position + transform.right * mProximityCheckRange, transform.position + transform.right * (mProximityCheckRange + mBallReactionRange));
    }

    /// <summary>
    /// Once a block has started, movement toward the ball runs in the physics step.
    /// </summary>
    private void FixedUpdate()
    {
        if (_Blocking)
        {
            ApproachBall();
        }
    }

    /// <summary>
    /// Picks at most one reaction per call and keeps it by setting _Blocking. A ball behind the
    /// defender (local z below zero) ends the kick for it. Otherwise nothing happens until the ball
    /// is within _MinDistanceToDetect; then the checks run in order: above, right, then left.
    /// </summary>
    private void TryBlockBall()
    {
        if (_Blocking)
        {
            return;
        }

        // These locals hide the strafe-bound fields of the same names; here they mark the
        // proximity edges on each side.
        Vector3 rightPos = transform.position + transform.right * mProximityCheckRange;
        Vector3 leftPos = transform.position - transform.right * mProximityCheckRange;
        Vector3 localBallPos = transform.InverseTransformPoint(ball.transform.position);

        Vector3 directionRight = ball.transform.position - rightPos;
        Vector3 directionLeft = ball.transform.position - leftPos;
        Vector3 posTop = ball.transform.position - (transform.position + transform.up * mProximityCheckRange);


        float xDirection = localBallPos.normalized.x;
        float zDirection = localBallPos.normalized.z;

        // The ball is behind the defender, so this kick is over for it.
        if (zDirection < 0)
        {
            mBallKicked = false;
            _Blocking = false;
            return;
        }

        float distance = (ball.transform.position - transform.position).magnitude;

        if (distance > _MinDistanceToDetect)
        {
            return;
        }

        // The ball is higher than mProximityCheckRange above the origin. This is checked before
        // the sides, so a high ball always gets a jump.
        if (posTop.y > 0)
        {
            if (OnDefenderReactingToBall != null)
            {
                OnDefenderReactingToBall(this);
            }
            mDefenderApproach = ReactDirection.UP;
            animator.SetTrigger("JumpUp");
            _Blocking = true;
        }
        else if (directionRight.x > 0 && xDirection > 0) // HIT
        {
            _Blocking = true;
            if (OnDefenderReactingToBall != null)
            {
                OnDefenderReactingToBall(this);
            }
            mDefenderApproach = ReactDirection.RIGHT;
            animator.SetTrigger("HitRightLeg");
        }
        else if (directionRight.x < 0 && xDirection > 0 && directionRight.x > -mBallReactionRange)
        {
            _Blocking = true;
            mApproachSpeed = 0;
            if (OnDefenderReactingToBall != null)
            {
                OnDefenderReactingToBall(this);
            }
            mDefenderApproach = ReactDirection.RIGHT;
            animator.SetTrigger("ReactToRight");
        }
        else if (directionLeft.x < 0 && xDirection < 0) // HIT
        {
            _Blocking = true;
            if (OnDefenderReactingToBall != null)
            {
                OnDefenderReactingToBall(this);
            }
            mDefenderApproach = ReactDirection.LEFT;
            animator.SetTrigger("HitLeftLeg");
        }
        else if (directionLeft.x > 0 && xDirection < 0 && directionLeft.x < mBallReactionRange)
        {
            _Blocking = true;
            mApproachSpeed = 0;
            if (OnDefenderReactingToBall != null)
            {
                OnDefenderReactingToBall(this);
            }
            mDefenderApproach = ReactDirection.RIGHT;
            animator.SetTrigger("ReactToLeft");
        }
        else
        {
            _Blocking = false;
        }
    }

    /// <summary>
    /// Eases the defender toward the ball each physics step while speed remains. The lerp factor is
    /// speed times the difficulty percentage times the frame time. Speed decays by 10% (left), 20%
    /// (right) or 30% (up) per step; for example, speed 2 reacting right becomes 1.6, then 1.28.
    /// Side reactions move only x.
    /// </summary>
    private void ApproachBall()
    {
        if (mApproachSpeed > 0)
        {
			if (mDefenderApproach == ReactDirection.LEFT) {
				target = Vector3.Lerp (transform.position, ball.transform.position, (mApproachSpeed * mPercentageAppraoch) * Time.deltaTime);
				transform.position = new Vector3 (target.x, transform.position.y, transform.position.z);
				mApproachSpeed -= mApproachSpeed * 0.1f;
			} else if (mDefenderApproach == ReactDirection.RIGHT) {
				target = Vector3.Lerp (transform.position, ball.transform.position, (mApproachSpeed * mPercentageAppraoch) * Time.deltaTime);
				transform.position = new Vector3 (target.x, transform.position.y, transform.position.z);
				mApproachSpeed -= mApproachSpeed * 0.2f;
			} else if (mDefenderApproach == ReactDirection.UP) {
				target = Vector3.Lerp (transform.position, ball.transform.position, (mApproachSpeed * mPercentageAppraoch) * Time.deltaTime);
				transform.position = new Vector3 (transform.position.x, transform.position.y * mApproachSpeed * Time.deltaTime, transform.position.z);
				mApproachSpeed -= mApproachSpeed * 0.3f;
			}
			else 
			{
				// With no reaction direction, approaching stops.
				mApproachSpeed = 0;
			}
        }
    }

    private void HandleOnKick()
    {
        mBallKicked = true;
    }

    /// <summary>
    /// Stores the idle variation; it only reaches the animator when PlayNextIdle runs.
    /// </summary>
    public void SetVariation(int variation)
    {
        mCurrentVariation = variation;
    }

    public void PlayNextIdle()
    {
        if (animator != null)
        {
            animator.SetInteger("IdleVariation", mCurrentVariation);
        }
    }
}
