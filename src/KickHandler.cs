using UnityEngine;
using SelneRa;

[RequireComponent(typeof(FlickInterpreter))]
public class KickHandler: MonoBehaviour
{
	public string kickSFX;
	public bool debugKickInfo;
	public bool debugAsError;  // If true shows red Error message. Otherwise show yellow warning message.
	
	private FlickInterpreter flickInterpreter;
	
	private KickData kickData; // Latest kick data received from the flick interpreter.
	private bool bounced;
	private bool kicked;
	
	public float ballDistanceBounceThreshold = 3f;
	
	public float minNormalKickDistance = 20f;
	public float maxNormalKickDistance = 40f;
	
	public float minNormalHeaderDistance = 15f;
	public float maxNormalHeaderDistance = 30f;
	
	public float curlMaxForceX = 1.0f;
	public float curlMaxForceY = 1.0f;
	public float displayBallSpinScale = 1000.0f;
	
	public float curlRampDownDuration = 2f;  // Allow curl direction to rotate during this time after kick.
	private float kickElapsedTime;  // Time since last kicked.
	private Vector3 currentCurlForce = Vector3.zero;  // Used to allow changing the curl direction during the flight time.
	
	public event System.Action OnFlickStart;
	
	public event System.Action<KickData> OnKickDataReady;
	public event System.Action<Vector3> OnKickImpactApplied;
	public event System.Action<float> OnKickScrubUpdate;
	
	private struct PredictionRecord
	{
		public bool hasSample0;
		public bool hasSample1;
		public Vector3 ballPos0;
		public Vector3 ballVel0;
		public Vector3 ballPos1;
		public Vector3 ballVel1;
		public void Clear() { hasSample0 = false; hasSample1 = false; }
	}
	
	private PredictionRecord predictionRecord;
	
	public KickData TheKickData {
		get {
			return kickData;
		}
	}
	public FlickInterpreter TheFlickInterpreter {
		get {
			return flickInterpreter;
		}
	}
	
	private bool initialized;
	
	private Rigidbody ball;
	private CollisionAnnouncer ballCA;
	
	private Vector3 playerPos;
	private Vector3 playerForward;
	
	private Vector3 kickImpulse;
	
	private bool ballInAir;
	private bool autoKick;
	private bool stopNewKicks;
	
	void Awake() {
		flickInterpreter = GetComponent<FlickInterpreter>();
		
		flickInterpreter.OnFlickStart += HandleInterpreterOnFlickStart;
		flickInterpreter.OnCurlDataUpdated += HandleOnCurlDataUpdated;
		flickInterpreter.OnKickFlickContinue += HandleOnKickFlickContinue;
		flickInterpreter.OnFlickEnd += HandleOnFlickEnd;
		flickInterpreter.OnKick += HandleInterpreterOnKick;
	}

	void HandleOnFlickEnd ()
	{
		
	}

	void HandleOnKickFlickContinue (FlickData fd) {
		
		if(OnKickScrubUpdate != null) {
			// Vertical swipe travel from the first raw point to the latest, as a fraction of
			// maxSwipeDistance. It can be negative, and above 1 for long swipes.
			var diff = (Vector2)(fd.unfilteredDataPoints[fd.unfilteredDataPoints.Count-1].viewportPos -
				fd.unfilteredDataPoints[0].viewportPos);
			var normalizedDistance = diff.y/flickInterpreter.maxSwipeDistance;
			OnKickScrubUpdate(normalizedDistance);
		}
		
		
	}

	void HandleInterpreterOnKick(KickData kickData)
	{
		// Kicks that arrive before Initialize, after Deinitialize or while new flicks are stopped
		// are dropped, and kickData keeps its previous value.
		if(!initialized || stopNewKicks) {
			return;
		}
		
		this.kickData = kickData;
		
		if (debugKickInfo)
 		{
			if(debugAsError) {
				SelneRa.CGDebug.LogError(kickData.ToString(), SelneRa.CGDebug.Mask.None, SelneRa.CGDebug.Priority.High);
			}
			else {
				SelneRa.CGDebug.LogWarning(kickData.ToString(), SelneRa.CGDebug.Mask.None, SelneRa.CGDebug.Priority.Mid);
			}
 		}

        // With autoKick the impulse goes on at once and OnKickDataReady is not raised. Otherwise a
        // listener must call ApplyKickImpact itself.
        if(autoKick) {
			ApplyKickImpact();
		}
		else if(OnKickDataReady != null) {
			OnKickDataReady(kickData);
		}
	}
	
	public Vector3 GetWorldTarget() {
		SelneRa.CGDebug.Assert(kickData.isValid);
		return kickData.worldTarget;
	}

	/// <summary>
	/// Returns false until two velocity samples exist, or once the ball is level with or past the
	/// plane, or when the newest step moved the ball away from it. The crossing from the latest
	/// sample is pushed further along the drift between the two crossings, by 35% of the remaining
	/// distance measured in step lengths. Example: 2 m to go and 0.5 m closed last step gives
	/// percent 4, so the drift is added 1.4 times.
	/// </summary>
	public bool GetPredictedWorldTarget(Plane targetPlane, out Vector3 predictedTarget) {
		if(!predictionRecord.hasSample0 || !predictionRecord.hasSample1) {
			predictedTarget = Vector3.zero;
			return false;
		}
		
		var x1 = targetPlane.GetDistanceToPoint(predictionRecord.ballPos1);
		if(x1 <= 0) {
			predictedTarget = Vector3.zero;
			return false;
		}
		
		var ray1 = new Ray(predictionRecord.ballPos1, predictionRecord.ballVel1);
		float dist1;
		targetPlane.Raycast(ray1, out dist1);
		if(dist1 > 0) {
			var intersect1 = ray1.GetPoint(dist1);
			var ray0 = new Ray(predictionRecord.ballPos0, predictionRecord.ballVel0);
			targetPlane.Raycast(ray0, out dist1);
			if(dist1 > 0) {
				var intersect0 = ray0.GetPoint(dist1);

				var proj = -Vector3.Dot(predictionRecord.ballPos1-predictionRecord.ballPos0, targetPlane.normal);
				if(proj > 0) {
					SelneRa.CGDebug.Assert(x1 >= 0);
					var percent = x1/proj;
					var adjusted = (intersect1 + (intersect1-intersect0) * percent*0.35f);
					
					predictedTarget.x = adjusted.x;
					predictedTarget.z = adjusted.z;
					
					
					// Compute the expected intersection Y
					var proj1 = -Vector3.Dot(predictionRecord.ballVel1, targetPlane.normal);
					SelneRa.CGDebug.Assert(proj1 > 0);
					var t = x1/proj1;
					var y = 0.5f*(Physics.gravity.y)*t*t;
					predictedTarget.y = intersect1.y + y;
					return true;
				}
			}
		}
		
		predictedTarget = Vector3.zero;
		return false;

	}
	private void HandleOnCurlDataUpdated (CurlData curlData)
	{
		ApplyCurlForce(curlData);
	}

	public void Initialize(Rigidbody ball, Transform playerTransform, Vector3 ballKickPos, bool ballInAir, bool autoKick, Vector3 goalBottomCenterPosition)
	{
		playerPos = playerTransform.position;
		playerForward = playerTransform.forward;
		
		this.ballInAir = ballInAir;
		this.autoKick = autoKick;
		// Unsubscribing before subscribing stops the bounce handler from being added twice when
		// Initialize runs again with the same ball.
		if(!initialized || this.ball != ball) {
			this.ball = ball;
			ballCA = ball.GetComponent<CollisionAnnouncer>();
			ballCA.OnCollision -= HandleBallBounce;
			ballCA.OnCollision += HandleBallBounce;
		}
		stopNewKicks = false;
		initialized = true;
		flickInterpreter.Initialize(playerForward, ballKickPos, ballInAir, goalBottomCenterPosition);
	}

	public void StopNewFlicks() {
		stopNewKicks = true;
	}
	
	public void ResumeNewFlicks () {
		stopNewKicks = false;
	}
	
	void HandleBallBounce (Collision col, GameObject thisGO)
	{
		if(!bounced && Vector3.Distance(ball.position, playerPos) > ballDistanceBounceThreshold) {
			bounced = true;
		}
	}
	
	public void Deinitialize()
	{
		if(initialized) {
			initialized = false;
			// Marks the stored kick as invalid, so GetWorldTarget and GetKickImpulse assert if
			// they are called before the next kick.
			kickData.isValid = false;
			ballCA.OnCollision -= HandleBallBounce;
			flickInterpreter.Deinitialize();
		}
	}
	
	void HandleInterpreterOnFlickStart()
	{
		// Clears the bounce, curl timing and prediction state left from the previous shot before
		// the new flick is processed.
		if(initialized) {
			bounced = false;
			kicked = false;
			kickElapsedTime = 0;
			currentCurlForce = Vector3.zero;
			predictionRecord.Clear();
			if(OnFlickStart != null) {
				OnFlickStart();
			}
		}
	}
	
	public void ApplyKickImpact()
	{
		bounced = false;
		kicked = true;
		ball.isKinematic = false;
		
		kickImpulse = GetKickImpulse();
		ball.velocity = kickImpulse;
		
		// If active, makes more balls after applying kick impact.
		// Ignore if in practice mode.
		if (QuickPlay.pInstance == null && PowerupManager.PowerupIsActive(PowerupType.MultiBall))
		{
			MultiBall mb = (MultiBall) PowerupManager.FindFirstPowerupOfType<MultiBall>();
			mb.ApplyKick(kickImpulse);
		}
		
		UpdatePredictionRecord();
		
		SelneRa.AudioController.PlaySFX(kickSFX);
		
		if(OnKickImpactApplied != null) {
			OnKickImpactApplied(kickImpulse);
		}
	}

	Vector3 GetKickImpulse() {
		SelneRa.CGDebug.Assert(kickData.isValid);
		Vector3 directionVector = kickData.worldTarget - ball.position;
		Vector2 groundVector = new Vector2(directionVector.x, directionVector.z);
		float ballDistance = groundVector.magnitude;
		
		SelneRa.CGDebug.Assert(ballDistance >= 0.01f);  // Since we're dividing by it later.
		
		
		// Calculate the total time of flight.
		//
		// √(2 * Height / Acceleration.Y)
		//
		// Multiply by a root two to compensate for the darum proportion.
		// Where Acceleration.Y will be the kick gravity.
		// Height will be 2.3M. (at the apex of the curve for heading, 2.3 meters high seems to be the average path)
		//
		float TT = 1.4142f * Mathf.Sqrt(2.3f) / Mathf.Sqrt(-Physics.gravity.y);	// (2H/v0.y)
		float distanceOut;
		
		bool headerFlick = ballInAir;
		
		float minDist = headerFlick ? minNormalHeaderDistance : minNormalKickDistance;
		float maxDist = headerFlick ? maxNormalHeaderDistance : maxNormalKickDistance;

		// Velocity.XZ is a function of distance.
		// So V0.XZ * 2H/v0.Y = Distance
		// so when the distance is within the normal value range we need to make
		// some adjustments to the flight time of the flick, so the velocity doesn't
		// become too great
		if(ballDistance < minDist) {
			// Adjust our flight time by the ratio of the distance.
			TT = (ballDistance/minDist)*TT;
		}
		
		Vector3 relevantDV;
		
		// The force needed to kick the distance is too great, we need to adjust this
		// by using a distance if it's maxxed out, other wise leave it alone.
		if(ballDistance > maxDist) {
			// If we're above the max distance, we'll need to make the target
			// closer so the force won't be too great.
			Vector2 normalizedDist = groundVector.normalized * maxDist;
			
			relevantDV = new Vector3(normalizedDist.x, directionVector.y, normalizedDist.y);
			distanceOut = maxDist;
		}
		else {
			relevantDV = directionVector;
			distanceOut = ballDistance;
		}
		
		// Headers stretch the flight time linearly past minDist, so a 30 m header against a 15 m
		// minimum flies twice as long.
		if(headerFlick) {
			// if it's a header, we do another distance adjustment based on
			// a sliding factor. farther means the kick flights longer.
			if(distanceOut > minDist) {
				TT = (distanceOut/minDist)*TT;
			}
		}
		
		// Calculate the adjusted velocity.
		float groundSpeed = distanceOut/TT;
		
		// Scales the whole direction vector so its ground part covers distanceOut in TT.
		// distanceOut is never zero here, given the 0.01 m assertion above.
		Vector3 adjImpulse = relevantDV.normalized * (groundSpeed * relevantDV.magnitude / distanceOut);
		
		// Compensate for the initial upwards gravity curve.
		adjImpulse -= Physics.gravity  * TT * .5f;
		
		return adjImpulse;
	}
	
	void FixedUpdate()
	{
		// Curl only acts between the kick and the first bounce that happens beyond
		// ballDistanceBounceThreshold from the player. Bounces closer than that leave it running.
		if(initialized && !bounced && kicked) {
			// Calculate rotated "up" and "forward" using current curlForce.
			var sideAxis = Vector3.Cross(kickImpulse, Vector3.up).normalized;
			var upAxis = Vector3.up;
			
			Vector2 realCurl;
			// Each axis is clamped to its own maximum while keeping its sign. The X part bends the
			// ball around the vertical axis, the Y part around the horizontal side axis.
			var curlSign = new Vector2(Mathf.Sign(currentCurlForce.x), Mathf.Sign(currentCurlForce.y));
			realCurl.x = Mathf.Min(Mathf.Abs(currentCurlForce.x), curlMaxForceX) * curlSign.x;
			realCurl.y = Mathf.Min(Mathf.Abs(currentCurlForce.y), curlMaxForceY) * curlSign.y;
			
			// Ramp the curl down to zero over curlRampDownDuration after the kick.
			kickElapsedTime += Time.fixedDeltaTime;
			// Goes from 1 at the kick down to 0 at curlRampDownDuration and stays at 0 after that.
			// Example: with 2 s, the curl is at half strength after 1 s.
			float rampDownFactor = Mathf.Clamp01(Mathf.InverseLerp(curlRampDownDuration, 0f, kickElapsedTime));
			realCurl *= rampDownFactor;
			
			var curlForce = upAxis * realCurl.x + sideAxis * realCurl.y;
			
			// Calculate the side force we need to apply.
			var force = Vector3.Cross(curlForce, ball.velocity);
			
			if(!ball.isKinematic) {
				// If active, turns ball if multiball power up still active.
				if(PowerupManager.PowerupIsActive(PowerupType.MultiBall))
				{
					MultiBall mb = (MultiBall) PowerupManager.FindFirstPowerupOfType<MultiBall>();
					mb.ApplyCurl(force * Time.fixedDeltaTime);
				}
				ball.velocity += force * Time.fixedDeltaTime;
			}
			
			// Runs on every physics step during curl, so the prediction always uses the last two
			// steps.
			UpdatePredictionRecord();
		}
	}
	
	void UpdatePredictionRecord()
	{
		// Moves the newest sample into the older slot before taking a new one. A resting ball
		// clears the newest sample, so prediction reports nothing until it moves again.
		if(predictionRecord.hasSample1) {
			predictionRecord.ballPos0 = predictionRecord.ballPos1;
			predictionRecord.ballVel0 = predictionRecord.ballVel1;
			predictionRecord.hasSample0 = true;
		}
		else {
			predictionRecord.hasSample0 = false;
		}
		
		if(ball.velocity != Vector3.zero) {
			predictionRecord.ballPos1 = ball.transform.position;
			predictionRecord.ballVel1 = ball.velocity;
			predictionRecord.hasSample1 = true;
		}
		else {
			predictionRecord.hasSample1 = false;
		}
	}

	void ApplyCurlForce(CurlData cd)
	{
		if(initialized) {
			currentCurlForce = cd.curlForce;
		}
	}
	
	public void Reset()
	{
		bounced = false;
		kicked = false;
	}
	
	public enum NaturalDirection
	{
		Up,
		Down,
		Left,
		Right,
		DownLeft,
		UpLeft,
		UpRight,
		DownRight,
		None,
	}
	
	public NaturalDirection GetNaturalDirection(Vector2 heading, bool upDownLeftRightOnly=false)
	{
		Vector2 normalizedHeading = heading.normalized;
		NaturalDirection naturalDirection = NaturalDirection.None;
		// A component only counts when its size is over 0.25, so near-axis headings map to a
		// single direction and tiny or zero input gives None.
		float bufferDirection = 0.25f;
		
		if(normalizedHeading.x > bufferDirection) {
			
			naturalDirection = NaturalDirection.Right;

			if(!upDownLeftRightOnly) {
				
				if(normalizedHeading.y > bufferDirection) {
					naturalDirection = NaturalDirection.UpRight;
				}
				else if(normalizedHeading.y < -bufferDirection) {
					naturalDirection = NaturalDirection.DownRight;
				}
			}
		}
		else if(normalizedHeading.x < -bufferDirection) {
			naturalDirection = NaturalDirection.Left;
			
			if(!upDownLeftRightOnly) {
				if(normalizedHeading.y > bufferDirection) {
					naturalDirection = NaturalDirection.UpLeft;
				}
				else if(normalizedHeading.y < -bufferDirection) {
					naturalDirection = NaturalDirection.DownLeft;
				}
			}
		}
		else if(normalizedHeading.y > bufferDirection) {
			naturalDirection = NaturalDirection.Up;
		}
		else if(normalizedHeading.y < -bufferDirection) {
			naturalDirection = NaturalDirection.Down;
		}
		
		return naturalDirection;
	}
}
