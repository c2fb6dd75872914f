/*
 * Holds the ball's rigidbody kinematic until a kick impact arrives, then launches it with the
 * impact velocity and bends its path each physics step with a capped curl force that fades out
 * over time. Init subscribes to the kick handler's and flick interpreter's events, Start finds the
 * rigidbody, and FixedUpdate does nothing until a kick has landed. OnScenarioComplete freezes the
 * ball again, and ResetToPosition moves it locally and mirrors the move to the other clients by
 * RPC.
 */
using UnityEngine;
using SelneRa;

// tracks the ball's kick and spin
public class BallTracker : MonoBehaviour
{
	private Rigidbody mBallRigidbody;
	private CurlData mCurlData;
	/// <summary>
	/// Kick velocity used to derive the sideways curl axis; it stays fixed after the kick even
	/// though the ball's own velocity changes.
	/// </summary>
	private Vector3 mKickImpulse;
	/// <summary>
	/// Seconds since the last impact; reset on each kick and fed to the curl ramp-down.
	/// </summary>
	private float mKickElapsedTime;
	private KickHandler mKickHandler;
	private bool mIsKicked;
	private CGPhotonView mTransformView;
	public Rigidbody pRigidBody
	{
		get {return mBallRigidbody;}
	}

	public void Init(KickHandler kickHandlerRef, FlickInterpreter flickInterpreterRef)
	{
		mKickHandler = kickHandlerRef;
		kickHandlerRef.OnKickDataReady += OnKickReady;
		kickHandlerRef.OnKickImpactApplied += OnKickImpactApplied;
		flickInterpreterRef.OnCurlDataUpdated += OnCurlDataUpdated;
	}

	void Start()
	{
		mTransformView = GetComponent<CGPhotonView>();
		mBallRigidbody = GetComponentInChildren<Rigidbody>();
		mBallRigidbody.isKinematic = true;		
	}	

	void OnCurlDataUpdated (CurlData curlData)
	{
		mCurlData = curlData;
	}

	void OnKickReady (KickData kickData)
	{
	}

	// Kick is actually applied
	void OnKickImpactApplied (Vector3 impactVelocity)
	{
		mBallRigidbody.isKinematic = false;
		mBallRigidbody.velocity = impactVelocity;
		mKickImpulse = impactVelocity;
		mKickElapsedTime = 0.0f;
		mIsKicked = true;
	}

	public void OnScenarioComplete ()
	{
		mIsKicked = false;
		mBallRigidbody.isKinematic = true;		
	}

	// Curl is applied
	void FixedUpdate ()
	{
		if (mIsKicked == false)
			return;

		// Horizontal axis perpendicular to the kick. A kick straight up gives a zero cross
		// product, which normalizes to zero, so the y curl then has no effect.
		Vector3 horzDir = Vector3.Cross(mKickImpulse, Vector3.up).normalized;
		Vector3 vertDir = Vector3.up;
		
		Vector2 signData = new Vector2 (Mathf.Sign(mCurlData.curlForce.x), Mathf.Sign(mCurlData.curlForce.y));
		Vector2 curlForceDataCapped;
		// Keeps the sign but caps the size; for example, curlForce.x of -7 with a max of 5 becomes
		// -5.
		curlForceDataCapped.x = Mathf.Min(Mathf.Abs(mCurlData.curlForce.x), mKickHandler.curlMaxForceX) * signData.x;
		curlForceDataCapped.y = Mathf.Min(Mathf.Abs(mCurlData.curlForce.y), mKickHandler.curlMaxForceY) * signData.y;
		
		mKickElapsedTime += Time.fixedDeltaTime;
		// Ramp down the curl over time
		float curlRampFactor = Mathf.Clamp01(Mathf.InverseLerp(mKickHandler.curlRampDownDuration, 0.0f, mKickElapsedTime));
		curlForceDataCapped = curlForceDataCapped * curlRampFactor;

		Vector3 curlImpulse = (vertDir * curlForceDataCapped.x) + (horzDir * curlForceDataCapped.y);
		
		// The cross product with the current velocity is perpendicular to the motion, so the added
		// velocity turns the ball rather than pushing it along its path.
		Vector3 velocityToAdd = Vector3.Cross(curlImpulse, mBallRigidbody.velocity);
		if (mBallRigidbody.isKinematic == false)
		{
			mBallRigidbody.velocity += (velocityToAdd * Time.fixedDeltaTime); 
		}
	}

	public void ResetToPosition (Vector3 position, Quaternion rotation)
	{
		transform.position = position;
		transform.rotation = rotation;
		mTransformView.RPC("SyncPosition", PhotonTargets.Others, position, rotation);
	}

	[PunRPC]
	public void SyncPosition (Vector3 position, Quaternion rotation)
	{
		transform.position	 =  position;
		transform.rotation	 =  rotation;
	}
}
