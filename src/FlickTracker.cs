using UnityEngine;
using System;
using SelneRa;

public class FlickTracker : BaseBehaviour {
	public event Action<FlickData> OnSwipeComplete;
	public event Action<FlickData> OnSwipeContinue;
	public event Action OnSwipeStart;
	public event Action OnSwipeCanceled;

	/// <summary>
	/// Distance in inches that a sample must move from the last kept point to enter dataPoints; at
	/// 72 DPI, the default 0.0625 is 4.5 pixels.
	/// </summary>
	[Range(0.001f, 0.1f)]
	public float minDataPointDistance = 0.0625f;

	public FlickData currentFlickData;

	private bool initialized;
	Vector3 ballKickPos;

	Camera cam;

	Vector2 mLastTouch;

	Vector2 _lastTouchPos;
	Vector2 LastTouchPos {
		get {
			return _lastTouchPos;
		}
		set {
			_lastTouchPos = value;
		}
	}

	/// <summary>
	/// True only while touching after a flick has started, so a touch that never went below the
	/// start line is not tracked.
	/// </summary>
	public bool IsTracking {
		get { return touchState == TouchState.Touching && flickStarted; }
	}

	public enum TouchState {
		None,
		Touching
	}

	TouchState touchState = TouchState.None;


	bool flickStarted;


	/// <summary>
	/// Computed once and shared by all instances; a Screen.dpi of 0 falls back to 72.
	/// </summary>
	static float _dpi = 0;
	public static float DPI {
		get {
			if (_dpi == 0) {
				if (Screen.dpi == 0) {
					_dpi = 72;
				} else {
					_dpi = Screen.dpi;
				}
			}
			return _dpi;
		}
	}

	/// <summary>
	/// Start line: the ball's viewport height plus 0.1, so a ball at 0.2 gives 0.3; without a
	/// camera the line is 0.1.
	/// </summary>
	private float CalcFlickStartYThreshold() {
		if (cam != null)
			return cam.WorldToViewportPoint(ballKickPos).y + 0.1f;

		return 0.1f;
	}


	public void Initialize(Camera specificCamera, Vector3 ballKickPos) {
		if (specificCamera != null) {
			cam = specificCamera;
		} else {
			cam = Camera.main;
		}

		flickStarted = false;
		this.ballKickPos = ballKickPos;
		initialized = true;
	}

	/// <summary>
	/// Initializes using the Camera.main;
	/// </summary>
	/// <param name="ballKickPos">Ball kick position.</param>
	public void Initialize(Vector3 ballKickPos) {
		Initialize(Camera.main, ballKickPos);
	}

	/// <summary>
	/// IsTracking is read before the flags are cleared, so OnSwipeCanceled fires only when a flick
	/// was in progress.
	/// </summary>
	public void Deinitialize() {
		bool wasTracking = IsTracking;

		initialized = false;
		currentFlickData = null;

		flickStarted = false;

		if (wasTracking) {
			if (OnSwipeCanceled != null)
				OnSwipeCanceled();
		}
	}

	private void Update() {
		if (!initialized)
			return;

		// Input is ignored while either panel blocks it, and in single matches while the tutorial
		// blocks input and stage match info is present.
		if (GesturePanel.isBlockingInput
            || SettingsPanel.isBlockingInput)
            return;

		if (StageManager.CurrentMatchType == MatchType.Single && 
			Singleton<TutorialManager>.Instance.IsBlockingInput &&
			StageManager.CurrentStageMatchInfo != null &&
			StageManager.CurrentStageMatchInfo.Length > 0)
			return;

		UpdateTouchData();
		Track();

	}

	void UpdateTouchData() {
		// Records the latest mouse press, which Track uses to skip gestures that began above the
		// start line.
		if (Input.GetMouseButtonDown(0)) {
			mLastTouch = Input.mousePosition;
		}

		// Only the first touch counts, and every phase keeps the state Touching, so the flick ends
		// on the first frame with no touches, which also zeroes LastTouchPos.
		if(Input.touchCount > 0) {
			Touch t = Input.GetTouch(0);
			switch (t.phase) {
				case TouchPhase.Began:
				case TouchPhase.Moved:
				case TouchPhase.Stationary:
				
				touchState = TouchState.Touching;
				
					
				break;
				case TouchPhase.Ended:
				case TouchPhase.Canceled:
				
				touchState = TouchState.Touching;
				
				break;
			}
			
			LastTouchPos = t.position;
		}
		else {
			touchState = TouchState.None;
			LastTouchPos = Vector2.zero;
		}
	}



	/// <summary>
	/// Scales device pixels by the camera's pixel rect relative to the screen before converting; a
	/// camera 540 pixels wide on a 1080-pixel screen halves x.
	/// </summary>
	Vector3 DeviceScreenToCameraViewport(Camera cam, Vector3 src) {
		Vector3 srcMod = src;

		srcMod.Scale(
			new Vector3(cam.pixelRect.width / Screen.width,
			            cam.pixelRect.height / Screen.height,
			            1));
	
		return cam.ScreenToViewportPoint(srcMod);
	}
	
	private void Track() {

		// A gesture whose press was above the start line is skipped entirely, with no start,
		// continue or end this frame.
		if (cam != null && DeviceScreenToCameraViewport(cam, mLastTouch).y > CalcFlickStartYThreshold()) {
			return;
		}

		float flickStartYThreshold = CalcFlickStartYThreshold();

		if (touchState == TouchState.Touching && !flickStarted) {
			Vector3 viewportPosition = Vector3.zero;
			if (cam != null) {
				viewportPosition = DeviceScreenToCameraViewport(cam, LastTouchPos);
			}

			if (viewportPosition.y < flickStartYThreshold) {
				StartFlick();
			}
		}

		bool endFlick = false;
		if (IsTracking) {

			Vector3 viewportPosition = Vector3.zero;
			if(cam != null) {				
				viewportPosition = DeviceScreenToCameraViewport(cam, LastTouchPos);
			}


			// While only one point exists and the touch is still below the start line, that point
			// is dropped along with the duration, so the origin moves up with the finger.
			if(currentFlickData.dataPoints.Count == 1) {
				if (viewportPosition.y < flickStartYThreshold) {
					currentFlickData.dataPoints.Clear();
					currentFlickData.duration = 0;
				}
			}

			bool addingFirstDataPoint = (currentFlickData.dataPoints.Count == 0);

			// Comparing squared distances avoids a square root; the first point is always added.
			if (addingFirstDataPoint || 
			    (LastTouchPos - (Vector2)currentFlickData.LastScreenPos).sqrMagnitude >=
			    	Mathf.Pow(minDataPointDistance * DPI, 2)) {

				FlickDataPoint realDataPoint = (new FlickDataPoint(LastTouchPos, viewportPosition));
				currentFlickData.dataPoints.Add(realDataPoint);
				currentFlickData.unfilteredDataPoints.Add(realDataPoint);
				currentFlickData.numNewDataPointsSinceLastContinue = 1;
			} else {
				currentFlickData.unfilteredDataPoints.Add(new FlickDataPoint(LastTouchPos, viewportPosition));
			}

			// Duration grows by the frame time on every tracked frame, whether or not the sample
			// was kept.
			currentFlickData.duration += Time.deltaTime;

			ContinueFlick();

		} else if(touchState == TouchState.None && flickStarted) {
			endFlick = true;
		}

		// The flick is marked complete before the event, so the interpreter's final update can
		// lock a heading even on a short swipe.
		if (endFlick) {
			currentFlickData.isComplete = true;
			EndFlick();
		}
	}
	
	private void StartFlick() {		
		currentFlickData = new FlickData();

		flickStarted = true;

		if (OnSwipeStart != null)
			OnSwipeStart();
	}

	private void ContinueFlick() {
		if (OnSwipeContinue != null)
			OnSwipeContinue(currentFlickData);
		else
			CGDebug.Log("No Listener - FlickTracker.ContinueFlick");

		// Reset after the listeners run, so they see 1 only when this frame added a kept point.
		currentFlickData.numNewDataPointsSinceLastContinue = 0;
	}
	
	public void EndFlick() {
		CGDebug.Log("FlickTracker.EndFlick");
		
		flickStarted = false;
		
		if (OnSwipeComplete != null)
			OnSwipeComplete(currentFlickData);
	}
}
