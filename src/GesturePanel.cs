/*
 * Runs one traced-gesture round: it shows a spline picked by GestureManager, spawns a GesturePoint
 * per control point and animates the drawn path, then times the player while the points are hit in
 * order. Serve or Show leads to OnShown, and Update then steps through GesturePanelState from
 * WAITING_FOR_SPLINE to ANIMATING_RESULT. The static GesturePoint.activeIndex is shared by all
 * points and lets only the next point in order be entered. FinishGesture ends the round, either
 * when every point is hit or from TimeOut. The end of the feedback tween fires OnGestureComplete
 * and hides the panel, and OnHidden then resets it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SelneRa;

public class GesturePanel : GuiPanel 
{
	/// <summary>
	/// Set while the panel is shown and cleared in OnHidden; because it is static, one flag serves
	/// every panel.
	/// </summary>
	public static bool isBlockingInput;
	public GestureManager gestureManager;
	public GesturePoint point;
	public UILabel feedbackLabel;
	public SplinePathMeshBuilder meshMaker;
	public Material meshMakerMaterial;
	public ParticleSystem fingerFollowFx;
	/// <summary>
	/// Runtime copy of fingerFollowFx that exists only while a touch is down during
	/// ACCEPTING_INPUT.
	/// </summary>
	public ParticleSystem fingerFollowFxClone;
	public ParticleSystem[] popFxList;

	private List<GesturePoint> _gesturePoints;
	private float _meshMakerAnimPercent,_meshMakerAnimTime, _meshMakerAnimStartTime, _timerAnimStartTime;
	/// <summary>
	/// Seconds between the appearance of consecutive points; AnimateTimerUI also uses it as the
	/// per-frame step that trims the path's start.
	/// </summary>
	private const float DELAY_PER_ANIM = 0.1f;
	private UILabel feedbackLabelClone;

	private GestureResult result;

	public event Action<GestureResult> OnGestureComplete;
	public event Action OnTimeout;

	public CurvySpline spline;
	public string forceGestureName;

	public enum GesturePanelState
	{
		WAITING_FOR_SPLINE = 0,
		ANIMATING_SPLINE = 1,
		ACCEPTING_INPUT = 2,
		ANIMATING_RESULT = 3,
		NONE
	}
	public GesturePanelState state;

	public int HitCount
	{
		get
		{
			int num = 0;
			if (_gesturePoints != null)
			{
				foreach (GesturePoint gesturePoints in _gesturePoints)
				{
					if (gesturePoints.wasHit)
						num++;
				}
			}
			return num;
		}
	}

	public bool AllHit
	{
		get
		{
			return _gesturePoints.Count == HitCount;
		}
	}

	/// <summary>
	/// Set only by Serve; while false, neither TimeOut nor OnTweenFinished raises
	/// OnGestureComplete.
	/// </summary>
	private bool _broadcastEvent;
	/// <summary>
	/// Set by TimeOut after it has raised OnGestureComplete, so OnTweenFinished does not raise it
	/// again; Reset clears it.
	/// </summary>
	private bool _resultSent;
	public GesturePanel Serve(GesturePattern pattern, float difficulty)
	{
		// The enum member's name must match a child name under gestureManager, or
		// ActivateGestureSpline falls back to the first child.
		forceGestureName = Enum.GetName(typeof(GesturePattern), pattern);
		_difficulty = difficulty;
		Show(true);
		_broadcastEvent = true;
		return this;
	}
	
	public void RemoveMap()
	{
		if (gameObject.activeSelf)
			Hide(true);
	}


	protected override void OnHidden()
	{
		Reset();
		if(spline != null)
			spline.gameObject.SetActive(false);
		isBlockingInput = false;
	}

	protected override void OnShown()
	{
		Reset();
		// A null or empty name picks a random spline.
		if(forceGestureName != null && forceGestureName != string.Empty)
			spline = gestureManager.ActivateGestureSpline(forceGestureName);
		else
			spline = gestureManager.ActivateGestureSpline();
		// Points are built later in Update, once the spline reports control points.
		state = GesturePanelState.WAITING_FOR_SPLINE;
		isBlockingInput = true;
	}

	void BuildSplineUI()
	{
		// Restarts the shared ordering so that only the first point, index 0, can be entered.
		GesturePoint.activeIndex = 0;
		// The template point stays hidden; only its copies are shown.
		point.gameObject.SetActive(false);
		int i = 0;
		float scaleX = spline.transform.localScale.x;
		float scaleY = spline.transform.localScale.y;
		foreach (CurvySplineSegment segment in spline.ControlPoints)
		{
			GesturePoint p = NGUITools.AddChild(gameObject,point.gameObject).GetComponent<GesturePoint>();
			// Control point positions are scaled by the spline's own scale to land in panel space,
			// with z fixed at -1.
			Vector3 pos = new Vector3( segment.transform.localPosition.x * scaleX, segment.transform.localPosition.y *scaleY, -1);
			p.transform.localPosition = pos;
			p.Init(this, i);
			p.GetComponent<UIPanel>().alpha = 0;
			UITweener[] tweens = p.gameObject.GetComponents<UITweener>();
			AudioController.PlaySFX("GestureTrackAppear", false, "SFX", 1, 1, 0);
			foreach (UITweener tween in tweens)
			{
				// Point i starts its tweens after 0.1*(i+1) seconds, so with 5 points they appear
				// at 0.1, 0.2 and so on up to 0.5 s.
				tween.delay = DELAY_PER_ANIM * (i+1);
			}
			p.gameObject.SetActive(true);
			_gesturePoints.Add(p);
			i++;
		}

		meshMaker.Spline = spline;
		meshMaker.gameObject.SetActive(true);
		_meshMakerAnimStartTime = Time.time;
		// Matches the last point's delay: 5 points give a 0.5 s path draw.
		_meshMakerAnimTime = i * DELAY_PER_ANIM;
		_meshMakerAnimPercent = 0;
		meshMaker.ToTF = 0;

		state = GesturePanelState.ANIMATING_SPLINE;
	}

	void AnimateSplineUI()
	{
		float delta = Time.time - _meshMakerAnimStartTime;
		// Fraction of the draw time elapsed: 0.25 s into a 0.5 s draw gives 0.5, so the mesh
		// covers the first half of the spline.
		_meshMakerAnimPercent = delta / _meshMakerAnimTime;

		meshMaker.FromTF = 0;
		// Past 1 the whole path is drawn and input is accepted from then on.
		if (_meshMakerAnimPercent > 1)
		{
			state = GesturePanelState.ACCEPTING_INPUT;
			meshMaker.ToTF = 1;
		}
		else
		{
			meshMaker.ToTF = _meshMakerAnimPercent;
		}
		meshMaker.Refresh();
	}

	/// <summary>
	/// Seconds allowed are MIN plus DIFFICULTY scaled by (1 - difficulty), or the fixed FTUE time
	/// while the FTUE is active.
	/// </summary>
	private float MIN_GESTURE_TIME = 2, DIFFICULTY_GESTURE_TIME = 5, FTUE_GESTURE_TIME = 30;
	private float _difficulty = 1;
	private float _maxSplineSize = 0.6f;
	void AnimateTimerUI()
	{
		// Zero means not started: the first call during ACCEPTING_INPUT records the start time,
		// and Reset sets it back to zero.
		if(_timerAnimStartTime == 0)
			_timerAnimStartTime = Time.time;

		float totalTime;
		if(Singleton<FTUEManager>.Instance.isActive)
			totalTime = FTUE_GESTURE_TIME;
		else
			totalTime = MIN_GESTURE_TIME + DIFFICULTY_GESTURE_TIME * (1-_difficulty);

		float timeDelta = Time.time - _timerAnimStartTime;
		float timePercent =  timeDelta/ totalTime;
		// Trims the drawn path from its start toward the hit fraction by 0.1 per frame; with 2 of
		// 5 points hit the target is 0.4, reached in about four frames.
		if(meshMaker.FromTF < (float)HitCount/(float)_gesturePoints.Count)
		{
			meshMaker.FromTF += DELAY_PER_ANIM;
			meshMaker.Refresh();
		}
		// TimeOut runs only while the shared index has not passed every control point; once it
		// has, Update's completeness check finishes the round instead.
		if(timePercent > 1 && GesturePoint.activeIndex != spline.ControlPoints.Count)
		{
			// TimeOut moves the state to ANIMATING_RESULT, so it fires only once per round.
			TimeOut();
		}

	}

	public override void Update()
	{
		if (state == GesturePanelState.WAITING_FOR_SPLINE)
		{
			// Checked every frame until the spline has control points to build from.
			if (spline.ControlPoints.Count > 0)
			{
				BuildSplineUI();
			}
		}
		else if (state == GesturePanelState.ANIMATING_SPLINE)
		{
			if (_meshMakerAnimPercent < 1)
			{
				AnimateSplineUI();
			}
		}
		else if (state == GesturePanelState.ACCEPTING_INPUT)
		{
			// Removes the finger trail when the touch lifts, so the next touch gets a new, cleared
			// copy.
			if (Input.touches.Length == 0 && fingerFollowFxClone != null)
			{
				Destroy(fingerFollowFxClone.gameObject);
				fingerFollowFxClone = null;
			}

			if (fingerFollowFxClone == null)
			{
				if(Input.touches.Length > 0)
				{
					fingerFollowFxClone = Instantiate(fingerFollowFx) as ParticleSystem;
					// Sharing the template's parent keeps the copy in the same UI space as the
					// touch position set below.
					fingerFollowFxClone.transform.parent = fingerFollowFx.transform.parent;
					fingerFollowFxClone.Clear();
					fingerFollowFxClone.gameObject.SetActive(true);
				}
			}
			else
			{
				Vector2 touchPos = UIDisplay.GetLastTouchPositionInUISpace();
				fingerFollowFxClone.transform.localPosition = new Vector3(touchPos.x, touchPos.y , -3);
			}

			AnimateTimerUI();
			// Finishes as soon as every point has been hit.
			if(GetGestureResult().percentComplete == 1)
			{
				FinishGesture();
			}
		}
	}

	public void TimeOut()
	{
		// After a timeout, a panel opened through Serve fires OnGestureComplete once, here, and
		// not again when the result tween ends.
		if (OnTimeout != null)
			OnTimeout();
		if(_broadcastEvent)
			if (OnGestureComplete != null)
				OnGestureComplete(GetGestureResult());
		_resultSent = true;
		FinishGesture();
	}

	public void FinishGesture()
	{
		// Setting FromTF to 1 trims the drawn path away at the end of the round.
		meshMaker.FromTF = 1;
		meshMaker.Refresh();
		// Stored so that OnTweenFinished reports the same result after the feedback animation.
		result = GetGestureResult();
		state = GesturePanelState.ANIMATING_RESULT;
		feedbackLabelClone = NGUITools.AddChild(gameObject,feedbackLabel.gameObject).GetComponent<UILabel>();
		string text;
		// Only a fully hit gesture counts as success; any shortfall shows the slow message.
		if (result.percentComplete == 1)
		{
			text = Localization.Get("[FFFF00]AWESOME!");
		}
		else
		{
			text = Localization.Get("[FF0000]TOO SLOW!");
		}
		feedbackLabelClone.text = text;
		feedbackLabelClone.gameObject.SetActive(true);
		UITweener tween = feedbackLabelClone.gameObject.GetComponent<UITweener>();
		feedbackLabelClone.GetComponent<UILabel>().MakePixelPerfect();
		// Registered as one-shot, so the callback runs once for this label's tween.
		EventDelegate.Add(tween.onFinished, OnTweenFinished, true);
	}

	private void OnTweenFinished()
	{
		// Raises OnGestureComplete here unless TimeOut already did, then hides the panel, which
		// runs OnHidden and Reset.
		if(_broadcastEvent && !_resultSent)
			if (OnGestureComplete != null)
				OnGestureComplete(result);
		NGUITools.Destroy(feedbackLabelClone);
		Hide(true);
	}

	private void Reset()
	{
		// Reset runs on both show and hide and clears the previous round's trail, points, flags
		// and timer.
		if (fingerFollowFxClone != null)
		{
			Destroy(fingerFollowFxClone.gameObject);
			fingerFollowFxClone = null;
		}
		if (_gesturePoints != null)
		{
			foreach (GesturePoint p in _gesturePoints)
			{
				p.gameObject.SetActive(false);
				NGUITools.DestroyImmediate(p.gameObject);
			}
		}
		_gesturePoints = new List<GesturePoint>();
		meshMaker.gameObject.SetActive(false);
		state = GesturePanelState.NONE;
		_resultSent = false;
		_timerAnimStartTime = 0;
		// Restores the shared material colour and the path cap sizes for each round.
		meshMakerMaterial.color = new Color (0.5f, 0.5f, 0.5f);
		meshMaker.CapWidth = _maxSplineSize;
		meshMaker.CapHeight = _maxSplineSize;
	}

	public ParticleSystem GetPopFx(int index)
	{
		int fxCount = popFxList.Length;
		int pointCount = spline.ControlPoints.Count;
		// Spreads the effects over the points in order; with 3 effects and 6 points, index 0 gives
		// ceil(-0.5)=0, index 2 gives ceil(0.5)=1 and index 5 gives ceil(2)=2.
		float percent = (index + 1) / (float)pointCount;
		int fxIndex = Mathf.CeilToInt( fxCount * percent  - 1);
		return popFxList[fxIndex];
	}

	private GestureResult GetGestureResult()
	{
		GestureResult result = new GestureResult();
		// Before the first Reset there are no points, so a default result with zeros and a null
		// list is returned.
		if (_gesturePoints == null)
		{
			return result;
		}
		
		int totalPoints=0, pointCount = _gesturePoints.Count, hits = 0;
		result.radius = GesturePoint.RADIUS;
		result.closestDistances = new List<float>();
		foreach(GesturePoint p in _gesturePoints)
		{
			if(p.wasHit)
				hits+= 1;
			totalPoints += p.GetScore();
			result.closestDistances.Add(p.closestDistance);
		}
		// Fraction of points hit, from 0 to 1; Update compares it with exactly 1 to finish the
		// round.
		result.percentComplete = hits/(float)pointCount;
		// Sum of the per-point scores from GesturePoint.GetScore.
		result.score = totalPoints;
		return result;
	}
}

/// <summary>
/// One target on the gesture path, which scores how close the touch came to its centre and can be
/// entered only when its index equals the shared activeIndex.
/// </summary>
public class GesturePoint : MonoBehaviour
{
	public bool wasHit;
	public const float RADIUS = 50;
	public UILabel feedbackLabel;

	private GesturePanel _parent;
	private int _index;
	public UISprite[] sprites;
	private bool _isEntered;
	private float _timeEntered;
	private float MAX_TIME = 0.5f;
	private ParticleSystem _popFx;
	private bool _wasActive;

	/// <summary>
	/// Starts at float.MaxValue, so a point that is never touched scores 0.
	/// </summary>
	public float closestDistance = float.MaxValue;
	/// <summary>
	/// Static and therefore shared by all points: it counts the points hit in order, and
	/// BuildSplineUI resets it to 0.
	/// </summary>
	public static int activeIndex = 0;

	public void Init(GesturePanel parent, int index)
	{
		_parent = parent;
		_index = index;
		_popFx = NGUITools.AddChild(gameObject,_parent.GetPopFx(_index).gameObject).GetComponent<ParticleSystem>();
	}

	public void OnEnter()
	{
		// An out-of-order point is ignored until its turn.
		if (activeIndex != _index)
			return;
		_isEntered = true;
		_popFx.gameObject.SetActive(true);
		wasHit = true;
		// For the last point AllHit is already true, because wasHit was set just above.
		if(_parent.AllHit)
			AudioController.PlaySFX("GestureComplete", false, "SFX", 1, 1, 0);
		else
			AudioController.PlaySFX("GestureMidpoint", false, "SFX", 1, Mathf.Sqrt(_parent.HitCount)/5, 0);
		foreach (UISprite sprite in sprites)
			TweenAlpha.Begin(sprite.gameObject, 0.3f, 0);
		float dist = GetTouchDistanceFromCenter();
		closestDistance = dist < closestDistance ? dist : closestDistance;
		_timeEntered = Time.time;
		// Hands the turn to the next point.
		activeIndex+= 1;
	}
		
	void FixedUpdate () 
	{

		// Points react only while the panel accepts input.
		if (_parent.state != GesturePanel.GesturePanelState.ACCEPTING_INPUT)
			return;
		float dist = GetTouchDistanceFromCenter();
		// Enters when the touch is within RADIUS, 50 units, and this point has not been hit.
		if (!_isEntered && dist < RADIUS && !wasHit)
			OnEnter();
		if (_isEntered)
		{
			closestDistance = dist < closestDistance ? dist : closestDistance;
			// Leaves once the touch drifts beyond 75 units or 0.5 s have passed, then shows this
			// point's score label; closestDistance keeps tracking until then.
			if (dist > RADIUS*1.5 || _timeEntered + MAX_TIME < Time.time)
			{
				feedbackLabel.text = GetFeedbackText();
				feedbackLabel.gameObject.SetActive(true);
				_isEntered = false;
			}
		}
		// Runs once, when this point becomes the next in order, and enables its tweens in group 3.
		if(activeIndex == _index && !_wasActive)
		{
			_wasActive = true;
			UITweener[] tweens = GetComponentsInChildren<UITweener>();
			foreach(UITweener tween in tweens)
			{
				if(tween.tweenGroup == 3)
					tween.enabled = true;
			}
		}
	}

	public int GetScore()
	{
		// Thresholds sit at 5, 10, 25 and 37.5 units, so a closest distance of 8 scores 25.
		if(closestDistance < RADIUS*0.1f)
			return 50;
		if(closestDistance < RADIUS*0.2f)
			return 25;
		if(closestDistance < RADIUS*0.5f)
			return 10;
		if(closestDistance < RADIUS*0.75f)
			return 5;
		return 0;
	}

	private string GetFeedbackText()
	{
		int score = GetScore();
		switch (score)
		{
			case 50:
				return "[FFFF88]" + score;
			case 25:
				return "[FF8888]" + score;
			case 10:
				return "[8888FF]" + score;
			case 5:
				return "[FFFFFF]" + score;
		}
		// A score of 0 shows no text.
		return string.Empty;
	}

	private float GetTouchDistanceFromCenter()
	{
		// Touch position in UI space measured from this point's local position.
		Vector2 touch = UIDisplay.GetLastTouchPositionInUISpace() - new Vector2(transform.localPosition.x, transform.localPosition.y);
		return touch.magnitude;
	}
}

/// <summary>
/// Outcome of one gesture round: the fraction of points hit, the total score, each point's closest
/// touch distance and the hit radius.
/// </summary>
public struct GestureResult
{
	public float percentComplete;
	public int score;
	public List<float> closestDistances;
	public float radius;
	
	/// <summary>
	/// Only the fraction is set; score and radius are zero and the list is empty.
	/// </summary>
	public GestureResult (float percentComplete)
	{
		this.percentComplete = percentComplete;
		score= 0;
		closestDistances = new List<float>();
		radius = 0;
	}

	/// <summary>
	/// Rebuilds a result from a string-keyed dictionary, such as parsed data, in which numbers may
	/// arrive as double or int.
	/// </summary>
	public GestureResult(object obj)
	{
		var dict = (Dictionary<string, object>)obj;

		var pC = dict["percentComplete"];
		// The type-name check picks the unboxing, since a boxed double must be unboxed as double
		// before the float cast.
		if(pC.GetType().ToString().ToLower().Contains("double"))
			percentComplete = (float)((double)pC);
		else
			percentComplete = ((int)pC);

		score = ((int)dict["score"]);

		pC = dict["radius"];
		if(pC.GetType().ToString().ToLower().Contains("double"))
			radius = (float)((double)pC);
		else
			radius = ((int)pC);

		pC = dict["closestDistances"];
		// The closestDistances entry must be a double[].
		List<double> doubles = new List<double>((double[])dict["closestDistances"]);
		closestDistances = new List<float>();
		foreach(double d in doubles)
			closestDistances.Add((float)d);

		doubles.Clear();
		// The caller's dictionary is emptied after reading.
		dict.Clear();
	}
}
