// Stand-in for NGUI: UITweener, the base of the tweens; it advances over the engine's frames after a delay and fires onFinished.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public float delay = 0f;
	public float duration = 1f;
	public int tweenGroup = 0;
	public List<EventDelegate> onFinished = new List<EventDelegate>();
	public GameObject eventReceiver;
	public string callWhenFinished;

	// Seconds played, kept between 0 and duration; playing backwards counts them down.
	float mElapsed = 0f;
	bool mForward = true;
	// Cleared whenever the tween (re)starts: its next frame begins the wait for delay.
	bool mBegun = false;
	float mWaitLeft = 0f;

	void Start()
	{
		Step(0f);
	}

	void Update()
	{
		Step(Time.unscaledDeltaTime);
	}

	void OnDisable()
	{
		mBegun = false;
	}

	public void Play()
	{
		Play(true);
	}

	public void PlayForward()
	{
		Play(true);
	}

	// Sets the direction and runs on from where the tween stands, showing that pose now.
	public void Play(bool forward)
	{
		mForward = forward;
		enabled = true;
		Step(0f);
	}

	// Back to the start of the current direction (its delay too), showing the start pose.
	public void ResetToBeginning()
	{
		mBegun = false;
		mElapsed = mForward ? 0f : duration;
		Sample(mForward ? 0f : 1f, false);
	}

	// Forward from the start again (delay included) on the next frame, without showing anything now.
	public void ResetTween()
	{
		mBegun = false;
		mForward = true;
		mElapsed = 0f;
	}

	public void AddOnFinished(EventDelegate.Callback del)
	{
		EventDelegate.Add(onFinished, del);
	}

	public void Sample(float factor, bool isFinished)
	{
		OnUpdate(Mathf.Clamp01(factor), isFinished);
	}

	protected abstract void OnUpdate(float factor, bool isFinished);

	// The first tween of type T outside any tween group on go (added if there is none), set to play
	// forward from its start over duration seconds with no delay and no finish listeners.
	public static T Begin<T>(GameObject go, float duration) where T : UITweener
	{
		T tween = System.Array.Find(go.GetComponents<T>(), t => t != null && t.tweenGroup == 0);
		if (tween == null)
			tween = go.AddComponent<T>();
		tween.duration = duration;
		tween.delay = 0f;
		tween.onFinished.Clear();
		tween.eventReceiver = null;
		tween.callWhenFinished = null;
		tween.ResetTween();
		tween.enabled = true;
		return tween;
	}

	void Step(float seconds)
	{
		if (!mBegun)
		{
			mBegun = true;
			mWaitLeft = delay;
			seconds = 0f;
		}
		if (mWaitLeft > 0f)
		{
			mWaitLeft -= seconds;
			if (mWaitLeft > 0f)
				return;
			// Only the part of this frame past the delay is played.
			seconds = -mWaitLeft;
			mWaitLeft = 0f;
		}
		mElapsed += mForward ? seconds : -seconds;
		// A tween sitting exactly on its end needs one more moving frame to finish.
		bool pastEnd = mForward ? mElapsed > duration : mElapsed < 0f;
		if (duration > 0f && !pastEnd)
		{
			Sample(mElapsed / duration, false);
			return;
		}
		mElapsed = mForward ? Mathf.Max(duration, 0f) : 0f;
		Sample(mForward ? 1f : 0f, true);
		enabled = false;
		EventDelegate.Execute(onFinished);
		if (eventReceiver != null && !string.IsNullOrEmpty(callWhenFinished))
			eventReceiver.SendMessage(callWhenFinished, this, SendMessageOptions.DontRequireReceiver);
	}
}
