/*
 * Turns the touch samples gathered by FlickTracker into at most one kick per flick, plus a curl
 * force that builds up while the finger keeps moving. FlickTracker fills a FlickData and raises
 * start, continue and complete events, and FlickInterpreter handles each one. Once the swipe has
 * risen far enough at a steep enough angle, it locks a kick heading. It then raises OnKick with a
 * world target whose height grows with swipe length, and it publishes curl after every update.
 * Initialize must run first, because Swipe and the start handler return early until it has.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using SelneRa;

/// <summary>
/// One touch sample: the touch position in device pixels, and the same point in camera viewport
/// coordinates.
/// </summary>
public class FlickDataPoint {
	public Vector3 screenPos;
	public Vector3 viewportPos;

	public FlickDataPoint(Vector3 screenPos, Vector3 viewportPos) {
		this.screenPos = screenPos;
		this.viewportPos = viewportPos;
	}

	public override string ToString() {
		return string.Format("[FlickDataPoint]\n    -  screenPos: {0}\n    -  viewportPos: {1}", screenPos, viewportPos);
	}
}

public partial class FlickData {
	/// <summary>
	/// Holds every sample taken while tracking, whereas dataPoints keeps only samples that moved
	/// far enough from the previous kept one; each kept sample is the same instance in both lists.
	/// </summary>
	public List<FlickDataPoint> unfilteredDataPoints = new List<FlickDataPoint>();
	public List<FlickDataPoint> dataPoints = new List<FlickDataPoint>();

	/// <summary>
	/// FlickTracker sets this to 1 when a sample enters dataPoints and resets it to 0 after each
	/// continue event, so UpdateCurl can skip updates that added no kept point.
	/// </summary>
	public int numNewDataPointsSinceLastContinue;

	//total time over the entire flick motion
	public float duration;

	//has the user lifted their finger
	public bool isComplete;


	/// <summary>
	/// This is -1 while dataPoints is empty, so LastScreenPos and LastDataPoint throw until the
	/// first sample arrives.
	/// </summary>
	public int LastIndex {
		get {
			return dataPoints.Count - 1;
		}
	}

	public Vector3 LastScreenPos {
		get { return dataPoints[LastIndex].screenPos; }
	}

	public bool HasData {
		get {
			return (dataPoints != null && dataPoints.Count > 0);
		}
	}

	public FlickDataPoint FirstDataPoint {
		get {
			return dataPoints[0];
		}
	}

	public FlickDataPoint LastDataPoint {
		get {
			return dataPoints[LastIndex];
		}
	}

	/// <summary>
	/// Gives the last movement in inches as the pixel difference of the final two points divided by
	/// DPI; with fewer than two points the indexing throws and the catch yields zero. Example: 36
	/// pixels up at 72 DPI gives (0, 0.5).
	/// </summary>
	public Vector2 LastScreenInches {
		get {
			try {
				return (LastScreenPos - dataPoints[dataPoints.Count - 2].screenPos) / FlickTracker.DPI;
			} catch {
				return Vector2.zero;
			}
		}
	}

	/// <summary>
	/// Cache for ScreenHeading, rebuilt only when the point count differs from the count it was
	/// built from.
	/// </summary>
	private Vector3? _screenHeading = null;
	private int lastDataPointsCount_ScreenHeading;
	public Vector3 ScreenHeading {
		get {
			if (!_screenHeading.HasValue || lastDataPointsCount_ScreenHeading != dataPoints.Count) {
				Vector3 avg = Vector3.zero;
				lastDataPointsCount_ScreenHeading = dataPoints.Count;
				foreach(FlickDataPoint dp in dataPoints) {
					avg += dp.screenPos;
				}
				avg /= (float)dataPoints.Count;
				// The heading is the mean of all points minus the first, so a swipe through (0,0),
				// (0,10), (0,20) gives (0,10); with no points, dataPoints[0] throws.
				_screenHeading = avg - dataPoints[0].screenPos;
			}
			return _screenHeading.Value;
		}
	}

	/// <summary>
	/// Viewport movement between the final two points, or zero until there are two.
	/// </summary>
	public Vector3 LastViewportDelta {
		get {
			if (dataPoints.Count >= 2)
				return (dataPoints[dataPoints.Count - 1].viewportPos - dataPoints[dataPoints.Count - 2].viewportPos);
			else
				return Vector3.zero;
		}
	}

	public override string ToString() {
		return string.Format(@"[FlickData:
DataPoints={0}
RawDataPoints={1}
FirstDataPoint={3}
LastDataPoint={4}
LastScreenInches={5}
ScreenHeading={6}
LastViewportDelta={7}]",
			dataPoints.Count, unfilteredDataPoints.Count, 
			HasData, FirstDataPoint, LastDataPoint,
			LastScreenInches, ScreenHeading, LastViewportDelta);
	}
	
}

/// <summary>
/// Result of a kick: isValid carries the result of GetWorldTarget, and viewportHeading is the
/// normalized heading locked during the swipe.
/// </summary>
public struct KickData {
	public FlickData flickData;
	public bool isValid;

	public Vector3 worldTarget;
	public Vector2 viewportHeading;

	public override string ToString() {
		return string.Format(@"[KickData]
FlickData:
{0}

IsValid:{1}
worldTarget:{2}
viewportHeading:{3}


", flickData, isValid, worldTarget, viewportHeading) ;
	}
}

[RequireComponent(typeof(FlickTracker))]
public class FlickInterpreter : BaseBehaviour {
	public event Action OnFlickStart;
	public event Action<FlickData> OnKickFlickContinue;
	public event Action<CurlData> OnCurlDataUpdated;
	public event Action OnFlickEnd;
	public event Action<KickData> OnKick;

	/// <summary>
	/// Vertical viewport travel at which the kick heading locks; it is also the low end of the
	/// power range, with maxSwipeDistance as the high end.
	/// </summary>
	[Range(0.05f, 0.75f)]
	public float aimSwipeVerticalDistance = 0.25f;

	[Range(0.25f, 1.0f)]
	public float maxSwipeDistance = 0.7f;

	private FlickTracker flickTracker;

	[Range(0, 3)]
	public float powerForShortSwipe;

	[Range(0, 3)]
	public float powerForLongSwipe = 1.5f;

	/// <summary>
	/// Minimum swipe time before a kick can fire mid-swipe; the completing update ignores it.
	/// </summary>
	public float preKickSwipeDuration = 0.22f;

	[Range(1, 4)]
	public float goalHeight = 2.6f;

	/// <summary>
	/// Largest angle from straight up, in degrees, that the swipe's screen direction may have for a
	/// heading to be accepted.
	/// </summary>
	[Range(0, 85)]
	public float maxKickScreenAngle = 45;

	//CURL
	public bool curlEnabled = true;

	/// <summary>
	/// Scales every curl increment; vertical increments are scaled further by upwardBallCurlRate or
	/// downwardBallCurlRate, chosen by the sign of the finger's vertical movement.
	/// </summary>
	public float baseCurlRate = 1;
	public float upwardBallCurlRate = 0.125f;
	public float downwardBallCurlRate = 0.7f;

	private bool initialized;

	public bool HasValidKickViewportHeading {
		get { return hasValidKickViewportHeading; }
	}

	public FlickData LatestFlickData {
		get { return latestFlickData; }
	}

	/// <summary>
	/// Moves to PostKickImpact once TryKick commits, which stops heading and kick processing until
	/// the next swipe start sets PreKickImpact again.
	/// </summary>
	FlickInterpState flickInterpState;
	FlickData latestFlickData;
	Vector3 ballKickPos;
	Vector3 goalBottomCenterPosition;

	bool hasValidKickViewportHeading;
	Vector2 kickViewportHeading;

	CurlData currentCurl;



	/// <summary>
	/// The tracker's events are wired in Awake so they are in place before Initialize; the cancel
	/// handler only logs.
	/// </summary>
	private void Awake() {
		flickTracker = GetComponent<FlickTracker>();
		flickTracker.OnSwipeStart += HandleOnSwipeStart;
		flickTracker.OnSwipeContinue += HandleOnSwipeContinue;
		flickTracker.OnSwipeComplete += HandleOnSwipeComplete;
		flickTracker.OnSwipeCanceled += () => { 
			CGDebug.LogWarning("SwipeCanceled - FlickTracker Deinitialized while tracking.",
			                 CGDebug.Mask.None, CGDebug.Priority.Mid);
		};
	}
	/// <summary>
	/// Stores the kick origin and goal position that ComputeKickData reads, and passes the ball
	/// position to the tracker, which places its flick start line from it.
	/// </summary>
	public void Initialize(Vector3 playerForward, Vector3 ballKickPos, bool ballInAir, Vector3 goalBottomCenterPosition) {
		flickInterpState = FlickInterpState.Idle;
		this.ballKickPos = ballKickPos;
		this.goalBottomCenterPosition = goalBottomCenterPosition;

		flickTracker.Initialize(ballKickPos);

		initialized = true;
	}

	public void Deinitialize() {
		initialized = false;
		flickTracker.Deinitialize();
		flickInterpState = FlickInterpState.Idle;
	}

	/// <summary>
	/// Keeps the state in step with the tracker: tracking that begins from Idle moves to
	/// PreKickImpact, and tracking that stops before a kick returns to Idle, while PostKickImpact
	/// is left alone.
	/// </summary>
	private void Update() {
		if (!initialized)
			return;

		if (flickTracker.IsTracking && flickInterpState == FlickInterpState.Idle) {
			flickInterpState = FlickInterpState.PreKickImpact;
		} else if (!flickTracker.IsTracking && 
				   flickInterpState == FlickInterpState.PreKickImpact) {
			flickInterpState = FlickInterpState.Idle;
		}


	}

	private void Label(object text) {
		GUILayout.Label(text.ToString());
	}

	private void HandleOnSwipeStart () {
		if (!initialized)
			return;

		if (OnFlickStart != null)
			OnFlickStart();

		flickInterpState = FlickInterpState.PreKickImpact;

		// Each new swipe clears the previous heading and curl, so nothing carries over between
		// flicks.
		hasValidKickViewportHeading = false;
		currentCurl = new CurlData();
	}

	private void HandleOnSwipeContinue(FlickData fd) {
		Swipe(fd);

		if (OnKickFlickContinue != null)
			OnKickFlickContinue(latestFlickData);

	}

	private void HandleOnSwipeComplete(FlickData fd) {
		Swipe(fd, true);

		if (OnFlickEnd != null)
			OnFlickEnd();

	}

	/// <summary>
	/// Shared by the continue and complete updates: heading and kick are tried only while the kick
	/// is pending, but curl is updated and published on every call.
	/// </summary>
	private void Swipe(FlickData fd, bool endOfFlick = false) {
		if (!initialized)
			return;

		latestFlickData = fd;


		//if the kick hasn't been processed yet
		if (flickInterpState == FlickInterpState.PreKickImpact) {
			UpdateKickViewportHeading();			
			TryKick(endOfFlick);
		}

		UpdateCurl();

		CGDebug.Assert(OnCurlDataUpdated != null);
		OnCurlDataUpdated(currentCurl);
	}

	/// <summary>
	/// Commits to PostKickImpact before computing, so even an invalid result ends kick attempts for
	/// this flick; mid-swipe it waits until duration exceeds preKickSwipeDuration.
	/// </summary>
	private void TryKick(bool ignoreMinDuration = false) {
		CGDebug.Assert(OnKick != null);
		if (!hasValidKickViewportHeading)
			return;

		if (!ignoreMinDuration && latestFlickData.duration <= preKickSwipeDuration) {
			return;
		}

		flickInterpState = FlickInterpState.PostKickImpact;

		KickData data = ComputeKickData();

		if (data.isValid)
			OnKick(data);

	}

	private void UpdateKickViewportHeading() {
		// Once locked, the heading stays fixed for the rest of the flick.
		if (hasValidKickViewportHeading) return;

		if (latestFlickData.dataPoints.Count >= 2) {
			Vector2 viewportHeading = latestFlickData.
				LastDataPoint.viewportPos - latestFlickData.
				FirstDataPoint.viewportPos;

			//if past the vertical distance limit or if it's the last swipe update
			if (viewportHeading.y >= aimSwipeVerticalDistance || latestFlickData.isComplete) {
				//find the angle of this direction from the vertical direction and
				//ensure that it's not too steep for a direct kick (lobs can be pulled)
				Vector2 screenHeading = ((Vector2)latestFlickData.
					LastDataPoint.screenPos - latestFlickData.
					FirstDataPoint.screenPos).normalized;
				// The dot of the unit screen direction with up is the cosine of its angle from
				// vertical; at 45 degrees the limit is about 0.707, so (0.6, 0.8) passes with 0.8,
				// (0.8, 0.6) fails with 0.6, and a downward swipe never passes.
				if (Vector2.Dot(screenHeading, Vector2.up) >= 
					Mathf.Cos(maxKickScreenAngle * Mathf.Deg2Rad)) {
					
					kickViewportHeading = viewportHeading.normalized;
					hasValidKickViewportHeading = true;
				}
			}
		}
	}

	public KickData ComputeKickData() {
		KickData data = new KickData();
		data.flickData = latestFlickData;

		CGDebug.Assert(hasValidKickViewportHeading);
		data.viewportHeading = kickViewportHeading;

		float viewY;
		// Vertical viewport travel maps linearly onto 0 to 1, clamped, between
		// aimSwipeVerticalDistance and maxSwipeDistance: with 0.25 and 0.7, a travel of 0.475
		// gives 0.5, and a completed swipe shorter than 0.25 gives 0.
		viewY = latestFlickData.LastDataPoint.viewportPos.y - latestFlickData.FirstDataPoint.viewportPos.y;
		float viewLowThreshold = aimSwipeVerticalDistance;
		float viewHighThreshold = maxSwipeDistance;
		
		float percent = (viewY - viewLowThreshold) / (viewHighThreshold - viewLowThreshold);
		percent = Mathf.Clamp(percent, 0, 1);
		
		// Example: percent 0.5 between 0 and 1.5 gives power 0.75, so worldY is 2.6 * 0.75 = 1.95;
		// because the lerp below is unclamped, a power above 1 aims higher than goalHeight.
		float power = Mathf.Lerp(powerForShortSwipe, powerForLongSwipe, percent);
		
		float worldY = LerpUnclamped(0, goalHeight, power);
		float z = goalBottomCenterPosition.z;

		// The target's height and the goal's z plane are chosen here; GetWorldTarget returns
		// whether a target was found, and that becomes isValid.
		bool success = latestFlickData.GetWorldTarget(Camera.main, ballKickPos, data.viewportHeading, worldY, z, out data.worldTarget);

		data.isValid = success;
		return data;
	}

	float LerpUnclamped(float srcA, float srcB, float t) {
		return srcA + (srcB - srcA) * t;
	}


	/// <summary>
	/// if(Curl) UpdateCurl enable curl forces.
	/// </summary>
	public void UpdateCurl() {
		// With curl disabled or no heading locked, the force is zeroed instead of added to.
		if (!curlEnabled || !hasValidKickViewportHeading) {
			currentCurl.curlForce = Vector2.zero;
			return;
		}

		// Curl only changes on updates that added a kept point.
		if (latestFlickData.numNewDataPointsSinceLastContinue == 0) {
			//no update;
			return;
		}

		//check that only updated once since last continue
		CGDebug.Assert(latestFlickData.numNewDataPointsSinceLastContinue == 1);

		Vector2 viewportDelta = latestFlickData.LastViewportDelta;

		CGDebug.Assert(kickViewportHeading.y >= 0.1f);
		// The slope is the heading's sideways viewport movement per unit of upward movement;
		// subtracting delta.y * slope removes the sideways part that just follows the heading.
		// Example: heading (0.6, 0.8) gives 0.75, so a delta of (0.06, 0.08) leaves x at 0 and
		// adds only 0.08 * 0.125 = 0.01 to vertical curl.
		float slope = kickViewportHeading.x / kickViewportHeading.y;

		Vector2 filteredViewportDelta = viewportDelta;
		filteredViewportDelta.x -= viewportDelta.y * slope;

		
		// Curl adds up over the swipe rather than being replaced on each update.
		currentCurl.curlForce.x += filteredViewportDelta.x * baseCurlRate;
		if (filteredViewportDelta.y > 0) {
			currentCurl.curlForce.y += filteredViewportDelta.y * baseCurlRate * upwardBallCurlRate;
		} else {
			currentCurl.curlForce.y += filteredViewportDelta.y * baseCurlRate * downwardBallCurlRate;
		}
	}
}
