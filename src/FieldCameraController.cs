/*
 * Drives the field camera through a small state machine: a match intro that flies along a
 * quadratic Bezier from two per-stage keyframes to the live kick camera pose, then a pre-kick pose
 * framed on the current player and ghost ball and aimed at the goal, then a post-kick follow of
 * the ball. SetState is the entry point: it runs the matching Start routine, which sets mState,
 * and then raises OnFieldCamStateChange. Each frame, LateUpdate reads mState and the static Goal
 * and StageManager flags to pick an update routine. StartPreKickLocked freezes the framing matrix
 * that the locked and post-kick poses reuse. StartPostKick captures the ball offset that the
 * follow routines then keep.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SelneRa;

public partial class FieldCameraController : MonoBehaviour
{
	
	#region Public
	public Transform 		m_goal;
	public PrototypePlayer	m_ghostPlayer;
	public Transform		m_ghostPlayerFollowBone;

	public Transform m_debugMatchIntroKeyframe0;
	public Transform m_debugMatchIntroKeyframe1;
	[Range(-60, 60)]
	public float 	m_kickCameraPitch;
	public Vector3	m_kickCameraOffset;
	/// <summary>
	/// Per-axis blend between the player's spine bone and the ghost ball when picking the focus
	/// point: 0 takes the bone coordinate, 1 takes the ball coordinate.
	/// </summary>
	public Vector3	m_framingBallWeight;
	public bool		m_loopMatchIntro;

	public FieldCamSwipeRecognizer _CamSwipeRecognizer;

	public float _CamSmoothSpeed = 1.0f;
	public float _OnMissorGoalSmoothStep = 10.0f;
	public float _InitialSpeed = 1.0f;
	public float _CameraStopDelay = 1.0f;
	public float _PostKickLookDuration = 1.5f;
	public float _EaseinPower = 0.5f;
	public float _FreeKick_CameraPitch = 4.0f;

    [System.Serializable]
	public class Keyframe
	{
		public Vector3 		position;
		public Quaternion 	rotation;
	}

	public enum State 
	{
		Invalid, 
		MatchIntro, 
		ScenarioIntro, 
		PreKickUnlocked, 
		PreKickLocked, 
		PostKick
	}

    #region Setting up camera
    [System.Serializable]
	public class StageCameraRecord
	{
		public 		Keyframe[]		matchIntroKeyframes;
		[Range(0, 10)]
		public float 				matchIntroDuration = 1;
		[Range(-1, 1)]
		public float 				curveAcceleration = -0.2f;

		public StageCameraRecord()
		{
			matchIntroKeyframes = new Keyframe[2];
		}
	}

	public List<StageCameraRecord> m_stageCameraRecords = new List<StageCameraRecord>();
	#endregion

    /// <summary>
    /// Receives the state that was passed to SetState, which can differ from mState afterwards
    /// (ScenarioIntro ends in PreKickUnlocked).
    /// </summary>
    public event System.Action<State> OnFieldCamStateChange;
	public event System.Action OnPreKickUnlockedStart;

	/// <summary>
	/// These accessors go through AvatarManager.pCurrentPlayer on every read, so they always follow
	/// whichever player is current at that moment.
	/// </summary>
	public PrototypePlayer 	m_player 			{ get { return SelneRa.SoccerHeroes.Gameplay.Avatar.AvatarManager.pCurrentPlayer; } }
	public Transform m_playerFollowBone 		{ get { return SelneRa.SoccerHeroes.Gameplay.Avatar.AvatarManager.pCurrentPlayer.SpineCenter; } }
	public Transform m_ball						{ get { return SelneRa.SoccerHeroes.Gameplay.Avatar.AvatarManager.pCurrentPlayer.ballRigidbody.transform; } }
	public Transform m_ghostBall				{ get { return SelneRa.SoccerHeroes.Gameplay.Avatar.AvatarManager.pCurrentPlayer.ghostBall.transform; } }
	#endregion

	#region private
	private bool 			mMatchEnded 				= false;
	/// <summary>
	/// Post-kick ramp speed; it grows by _InitialSpeed each frame until it passes _CamSmoothSpeed.
	/// </summary>
	private float 			mPostCamSmoothSpeed;
	/// <summary>
	/// Seconds spent in the goal/miss follow; it is reset by StartPostKick and compared against
	/// _CameraStopDelay.
	/// </summary>
	private float 			mCamStopTimer;
	private State 			mState						= State.Invalid;
	/// <summary>
	/// Framing matrix captured once when the kick is locked. The PreKickLocked and PostKick states
	/// reuse it instead of recomputing from the moving player.
	/// </summary>
	private Matrix4x4 	  	mMatKickCamLocked;
	/// <summary>
	/// Camera-minus-ball vector taken when the kick starts. The follow routines aim for ball
	/// position plus this vector.
	/// </summary>
	private Vector3			mPostKickOffsetFromBall;
	private Coroutine 		mMatchIntroCoroutine;

	#endregion

	#region mono
	void Start ()
	{
		MatchLogic.OnMatchEnded 	+= HandleOnMatchEnded;
		MatchLogic.StageLoaded 		+= HandleOnStageLoaded;
	}

	// Update is called once per frame
	void LateUpdate()
	{
		if(mMatchEnded)
		{
			return;
		}

		if(mState == State.PreKickUnlocked  ||  mState == State.PreKickLocked)
		{
			PreKickUpdate();
		}
		else if(mState == State.PostKick && !Goal.goal && !Goal.miss && StageManager.CurrentMatchType != MatchData.Type.FREEKICK)
		{
			PostKickUpdate();
		}
		else if(Goal.miss || Goal.goal)
		{
			if(mCamStopTimer <= _CameraStopDelay && StageManager.CurrentMatchType != MatchData.Type.FREEKICK)
			{
				MissOrGoalUpdate();
				mCamStopTimer += Time.deltaTime;
			}
		}
	}
	#endregion

	#region Public Camera Functions

	public void StartPreKickLocked()
	{
		ComputeKickCameraUnlockedBaseTransform (out mMatKickCamLocked);
		mState = State.PreKickLocked;
	}

	/// <summary>
	/// Snaps the camera to the stage's first intro keyframe; FTUE borrows the SnowCliff record. If
	/// no record exists at that index, the transform is left unchanged.
	/// </summary>
	public void SetupCamera (Stage stage)
	{
		int stageIdx = ((stage == Stage.FTUE) ? (int)Stage.SnowCliff : (int)stage);
		if (m_stageCameraRecords.Count > stageIdx) {
			StageCameraRecord stageCamRec = m_stageCameraRecords [stageIdx];
			transform.position = stageCamRec.matchIntroKeyframes [0].position;
			transform.rotation = stageCamRec.matchIntroKeyframes [0].rotation;
		}
	}

	public void SetupScenarioData (ScenarioData newData)
	{

	}

	public State GetState ()
	{
		return mState;
	}

	/// <summary>
	/// Quality changes are blocked only while the requested state is ScenarioIntro. Invalid has no
	/// case here, so mState keeps its value and only listeners are notified. ScenarioIntro stops a
	/// running intro coroutine so it cannot later force its own state change, and then moves
	/// straight to PreKickUnlocked.
	/// </summary>
	public void SetState (State inState)
	{
		SelneRa.QualityManager._CanChangeQuality = (inState != State.ScenarioIntro);

		switch (inState) {
		case State.MatchIntro:
				StartMatchIntro (StageManager.currentStage);
			break;
		case State.PostKick:
			StartPostKick ();
			break;
		case State.PreKickLocked:
			StartPreKickLocked ();
			break;
		case State.PreKickUnlocked:
			StartPreKickUnlocked ();
			break;
		case State.ScenarioIntro:
			if (mMatchIntroCoroutine != null) {
				StopCoroutine (mMatchIntroCoroutine);
			}

			StartPreKickUnlocked ();
			break;
		}

		if (OnFieldCamStateChange != null) {
			OnFieldCamStateChange (inState);
		}
	}
	#endregion

	#region private
	private void StartMatchIntro (Stage stage)
	{
		// FTUE and Career have no records of their own and reuse the SnowCliff intro.
		if (stage == Stage.FTUE || stage == Stage.Career)
			stage = Stage.SnowCliff;

		int stageIdx = ((int)stage);

        gameObject.SetActive (true);
		mMatchIntroCoroutine = StartCoroutine (DoMatchIntroCoroutine (stageIdx));
	}

	private void StartPreKickUnlocked ()
	{
		mState = State.PreKickUnlocked;

        if (OnPreKickUnlockedStart != null) {
            OnPreKickUnlockedStart ();
        }
	}

	private void StartPostKick ()
	{
		mState = State.PostKick;
		// Must run while the camera still holds its pre-kick pose, because later follow frames
		// preserve exactly this offset.
		mPostKickOffsetFromBall = transform.position - m_ball.position;
		mPostCamSmoothSpeed = 0;
		mCamStopTimer = 0;
	}

	private void PreKickUpdate ()
	{
		Vector3 position;
		Quaternion rotation;

		ComputeKickCameraPositionAndRotation(out position, out rotation);
		// Overwrites the serialized value on every pre-kick frame. This restores the speed that
		// MissOrGoalUpdate wears down after each kick.
		_CamSmoothSpeed = 1.5f;

		transform.position = position;
		transform.rotation = rotation;
	}

	private void PostKickUpdate ()
	{
		// Ease-in of the follow. With _InitialSpeed 1 and _CamSmoothSpeed 1.5, the first frame
		// lerps by 1*dt, and from the second frame (speed 2) the lerp is capped at 1.5*dt.
		mPostCamSmoothSpeed += _InitialSpeed;

		Vector3 position = transform.position;
		Vector3 targetPosition = m_ball.position + mPostKickOffsetFromBall;

		float SpeedFac = mPostCamSmoothSpeed * Time.deltaTime;

		if (mPostCamSmoothSpeed < _CamSmoothSpeed) {
			position = Vector3.Lerp (position, targetPosition, SpeedFac);
		} else {
			position = Vector3.Lerp (position, targetPosition, _CamSmoothSpeed * Time.deltaTime);
		}

		transform.position = position;

		// Rotation turns toward the ball with its own slower factor _EaseinPower*dt, independent
		// of the position ramp.
		Quaternion targetRotation = Quaternion.LookRotation (m_ball.transform.position - transform.position);
		float SlowDownSmoothness = _EaseinPower * Time.deltaTime;
		transform.rotation = Quaternion.Lerp (transform.rotation, targetRotation, SlowDownSmoothness);
	}

	private void MissOrGoalUpdate ()
	{
		// Decays the shared _CamSmoothSpeed by _InitialSpeed every frame. Starting at 1.5 with
		// step 1: the first frame gives 0.5, so position falls back to the _InitialSpeed floor and
		// rotation uses 0.5*dt. The next frame gives -0.5, which Quaternion.Lerp clamps to 0, so
		// the rotation holds.
		_CamSmoothSpeed -= _InitialSpeed;

		Vector3 targetPosition = m_ball.position + mPostKickOffsetFromBall;
		if (_CamSmoothSpeed > _InitialSpeed) {
			transform.position = Vector3.Lerp (transform.position, targetPosition, _CamSmoothSpeed * Time.deltaTime);
		} else {
			transform.position = Vector3.Lerp (transform.position, targetPosition, _InitialSpeed * Time.deltaTime);
		}
		Quaternion targetRotation = Quaternion.LookRotation (m_ball.transform.position - transform.position);
		transform.rotation = Quaternion.Lerp (transform.rotation, targetRotation, _CamSmoothSpeed * Time.deltaTime);
	}

	#endregion

	#region Events
	private void HandleOnMatchEnded()
	{
		mMatchEnded = true;
		SetState(State.Invalid);
	}

	private void HandleOnStageLoaded()
	{
		mMatchEnded = false;
	}
	#endregion

	#region Private Functions go here
	/// <summary>
	/// mState stays MatchIntro while the loop runs, so ComputeKickCameraPositionAndRotation uses
	/// the live unlocked framing. A zero duration or a missing record skips straight to
	/// PreKickUnlocked.
	/// </summary>
	private IEnumerator DoMatchIntroCoroutine(int stage)
	{
		mState = State.MatchIntro;
		if(stage == -1)
		{
			SetState(State.PreKickUnlocked);
			yield break;
		}

		if(m_stageCameraRecords != null  &&  m_stageCameraRecords.Count > 0  &&  m_stageCameraRecords.Count > stage)
		{
			SelneRa.CGDebug.Assert(stage < m_stageCameraRecords.Count);
			StageCameraRecord curStageCamRecord = m_stageCameraRecords[stage];
			SelneRa.CGDebug.Assert(curStageCamRecord.matchIntroKeyframes.Length == 2);
			
			Vector3[] 		keyframePositions 	= new Vector3[3];
			Quaternion[] 	keyframeRotations 	= new Quaternion[3];
			Vector3 tmpPos;
			Quaternion tmpRot;

			float t = 0;
			
			while(curStageCamRecord.matchIntroDuration > 0  &&  t < 1)
			{
				for(int i = 0; i < 2; ++i)
				{
					keyframePositions[i] = curStageCamRecord.matchIntroKeyframes[i].position;
					keyframeRotations[i] = curStageCamRecord.matchIntroKeyframes[i].rotation;
				}

				// The third control point is recomputed every frame, so the curve ends wherever
				// the kick camera is at that moment, even if the player moved.
				ComputeKickCameraPositionAndRotation(out tmpPos, out tmpRot);
				keyframePositions[keyframePositions.Length - 1] = tmpPos;
				keyframeRotations[keyframeRotations.Length - 1] = tmpRot;

				t = Mathf.Min(t + Time.deltaTime / curStageCamRecord.matchIntroDuration, 1);

				// Cosine ease: (1 - cos(pi*t))/2. With t=0.5 this gives 0.5. With
				// curveAcceleration -0.2 the power is lerp(1,6,0.2)=2, and since the value is
				// negative it becomes 1-(1-0.5)^2=0.75. With +0.2 it would be 0.5^2=0.25.
				float adjustedT = Mathf.InverseLerp(1, -1, Mathf.Cos(t * Mathf.Deg2Rad * 180));
				float power = Mathf.Lerp(1, 6, Mathf.Abs(curStageCamRecord.curveAcceleration));
				adjustedT = ((curStageCamRecord.curveAcceleration > 0) ? Mathf.Pow(adjustedT, power) : (1 - Mathf.Pow(1 - adjustedT, power)));

				// The final frame is not written here. The PreKickUnlocked update that follows
				// places the camera on the exact kick pose.
				if(adjustedT >= 0.99998f)
				{
					break;
				}

					transform.position = BezierInterpolate(keyframePositions[0], keyframePositions[1], keyframePositions[2], adjustedT);
					transform.rotation = BezierInterpolate(keyframeRotations[0], keyframeRotations[1], keyframeRotations[2], adjustedT);

				yield return null;
			}
		}
		
		SetState(State.PreKickUnlocked);
	}
	
	/// <summary>
	/// Copies the stage's two intro keyframes onto the optional debug transforms.
	/// PullFromDebugMatchIntroKeyframes below does the reverse, writing the transforms back into
	/// the record. An unassigned transform tests false and is skipped.
	/// </summary>
	private void PushToDebugMatchIntroKeyframes(int stage)
	{
		if(stage == -1)
		{
			return;
		}
		SelneRa.CGDebug.Assert(stage < m_stageCameraRecords.Count);
		StageCameraRecord curStageCamRecord = m_stageCameraRecords[stage];
	
		if(m_debugMatchIntroKeyframe0)
		{
			m_debugMatchIntroKeyframe0.position = curStageCamRecord.matchIntroKeyframes[0].position;
			m_debugMatchIntroKeyframe0.rotation = curStageCamRecord.matchIntroKeyframes[0].rotation;
		}

		if(m_debugMatchIntroKeyframe1)
		{
			m_debugMatchIntroKeyframe1.position = curStageCamRecord.matchIntroKeyframes[1].position;
			m_debugMatchIntroKeyframe1.rotation = curStageCamRecord.matchIntroKeyframes[1].rotation;
		}
	}
	
	private void PullFromDebugMatchIntroKeyframes(int stage)
	{
		if(stage == -1)
		{
			return;
		}
		SelneRa.CGDebug.Assert(stage < m_stageCameraRecords.Count);
		StageCameraRecord curStageCamRecord = m_stageCameraRecords[stage];
		
		if(m_debugMatchIntroKeyframe0)
		{
			curStageCamRecord.matchIntroKeyframes[0].position = m_debugMatchIntroKeyframe0.position;
			curStageCamRecord.matchIntroKeyframes[0].rotation = m_debugMatchIntroKeyframe0.rotation;
		}
		
		if(m_debugMatchIntroKeyframe1)
		{
			curStageCamRecord.matchIntroKeyframes[1].position = m_debugMatchIntroKeyframe1.position;
			curStageCamRecord.matchIntroKeyframes[1].rotation = m_debugMatchIntroKeyframe1.rotation;
		}
	}

	/// <summary>
	/// The focus point is a per-axis blend set by m_framingBallWeight. With weight (0.5,0,0.5), x
	/// and z take the bone-to-ball midpoint and y stays at the bone. The goal's y replaces the
	/// focus y in the look direction, so the rotation is yaw only.
	/// </summary>
	private void ComputeKickCameraUnlockedBaseTransform(out Matrix4x4 baseTransform) 
	{
		Vector3 playerGhostballPosition = m_player.GhostBallPosition;
		Vector3 focusPosition = new Vector3(Mathf.Lerp(m_playerFollowBone.transform.position.x, playerGhostballPosition.x, m_framingBallWeight.x), 
		                                    Mathf.Lerp(m_playerFollowBone.transform.position.y, playerGhostballPosition.y, m_framingBallWeight.y), 
		                                    Mathf.Lerp(m_playerFollowBone.transform.position.z, playerGhostballPosition.z, m_framingBallWeight.z));
		Quaternion focusRotation = Quaternion.LookRotation(m_goal.position - new Vector3(focusPosition.x, m_goal.position.y, focusPosition.z), Vector3.up);

		ToMatrix(focusPosition, focusRotation, out baseTransform); 
	}

	/// <summary>
	/// The offset and pitch are applied in the focus frame, because the local matrix is multiplied
	/// on the right. An offset of (0,1,-3) places the camera 3 units behind the focus along the
	/// goal-facing direction and 1 unit up, then tilts it by the pitch.
	/// </summary>
	private void ComputeKickCameraPositionAndRotation(out Vector3 position, out Quaternion rotation) 
	{
		// Compute up matrix
		Matrix4x4 baseTransform;
		if(mState == State.PreKickLocked  ||  mState == State.PostKick)
		{
			baseTransform = mMatKickCamLocked;
		}
		else
		{
			ComputeKickCameraUnlockedBaseTransform(out baseTransform);
		}

		// Compute camera down matrix
		float pitch = m_kickCameraPitch;
		if(StageManager.CurrentMatchType == MatchData.Type.FREEKICK)
        	pitch = _FreeKick_CameraPitch;
        
		Matrix4x4 localTransform;
		ToMatrix(m_kickCameraOffset, Quaternion.Euler(pitch, 0, 0), out localTransform);
		
		Matrix4x4 transform = baseTransform * localTransform;
		FromMatrix(transform, out position, out rotation);
	}
	#endregion

	#region math functions
	/// <summary>
	/// Quadratic Bezier built from nested lerps. In one dimension, points 0,2,0 at t=0.5 give
	/// lerp(1,1)=1, so the curve bends toward src1 without passing through it.
	/// </summary>
	private static Vector3 BezierInterpolate(Vector3 src0, Vector3 src1, Vector3 src2, float t)
	{
		return Vector3.Lerp(Vector3.Lerp(src0,src1, t), Vector3.Lerp(src1,src2, t), t);
	}
	
	private static Quaternion BezierInterpolate(Quaternion src0, Quaternion src1, Quaternion src2, float t)
	{
		return Quaternion.Slerp(Quaternion.Slerp(src0, src1, t), Quaternion.Slerp(src1, src2, t), t);
	}
	
	/// <summary>
	/// Takes each component's magnitude from the matrix diagonal; Max(0, ...) keeps rounding error
	/// out of Sqrt. The signs of x, y and z come from the off-diagonal differences, and w stays
	/// non-negative.
	/// </summary>
	private static Quaternion QuaternionFromMatrix(Matrix4x4 m) 
	{ 
		Quaternion q = new Quaternion();
		q.w = Mathf.Sqrt( Mathf.Max( 0, 1 + m[0,0] + m[1,1] + m[2,2] ) ) / 2; 
		q.x = Mathf.Sqrt( Mathf.Max( 0, 1 + m[0,0] - m[1,1] - m[2,2] ) ) / 2; 
		q.y = Mathf.Sqrt( Mathf.Max( 0, 1 - m[0,0] + m[1,1] - m[2,2] ) ) / 2; 
		q.z = Mathf.Sqrt( Mathf.Max( 0, 1 - m[0,0] - m[1,1] + m[2,2] ) ) / 2; 
		q.x *= Mathf.Sign( q.x * ( m[2,1] - m[1,2] ) );
		q.y *= Mathf.Sign( q.y * ( m[0,2] - m[2,0] ) );
		q.z *= Mathf.Sign( q.z * ( m[1,0] - m[0,1] ) );
		return q; 
	}

	private static void ToMatrix(Vector3 pos, Quaternion rot, out Matrix4x4 mat) 
	{
		mat = Matrix4x4.TRS(pos, rot, Vector3.one);
	}

	/// <summary>
	/// Worked value: t=0.5 with power 2 gives 1-0.25=0.75.
	/// </summary>
	private static float EaseIn(float t, float power)
	{
		return 1.0f - Mathf.Pow(1.0f - t, power);
	}
	#endregion
}
