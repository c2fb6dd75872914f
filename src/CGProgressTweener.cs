using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Moves an NGUI progress bar (or slider) from one fill value to another over _Duration seconds
/// and then runs its onFinished delegates. Disabling the component pauses the tween.
/// </summary>
public class CGProgressTweener : MonoBehaviour
{
	public UIProgressBar _ProgressBar;
	public float _Duration = 0.5f;
	public bool _IgnoreTimeScale = true;

	private float mFrom = 0f;
	private float mTo = 0f;
	private float mElapsed = 0f;
	private bool mPlaying = false;
	private List<EventDelegate> mOnFinished = new List<EventDelegate>();

	public UIProgressBar pProgressBar
	{
		get
		{
			if (_ProgressBar == null)
			{
				_ProgressBar = GetComponent<UIProgressBar>();
			}
			return _ProgressBar;
		}
	}

	public float Value
	{
		get { return pProgressBar != null ? pProgressBar.value : mTo; }
		set
		{
			if (pProgressBar != null)
			{
				pProgressBar.value = value;
			}
		}
	}

	/// <summary>
	/// The value the latest PlayTween goes (or went) to.
	/// </summary>
	public float _To
	{
		get { return mTo; }
	}

	/// <summary>
	/// A copy of the finished delegates, so callers may remove entries while walking it.
	/// </summary>
	public List<EventDelegate> onFinished
	{
		get { return new List<EventDelegate>(mOnFinished); }
	}

	public CGProgressTweener PlayTween(float inFrom, float inTo)
	{
		mFrom = inFrom;
		mTo = inTo;
		mElapsed = 0f;
		mPlaying = true;
		Value = inFrom;
		enabled = true;
		return this;
	}

	public void AddOnFinished(EventDelegate.Callback inCallback)
	{
		EventDelegate.Add(mOnFinished, inCallback);
	}

	public void RemoveOnFinished(EventDelegate inDelegate)
	{
		mOnFinished.Remove(inDelegate);
	}

	/// <summary>
	/// Stops the tween and empties the bar.
	/// </summary>
	public void Reset()
	{
		mPlaying = false;
		mElapsed = 0f;
		mFrom = 0f;
		mTo = 0f;
		Value = 0f;
	}

	private void Update()
	{
		if (!mPlaying)
		{
			return;
		}
		mElapsed += _IgnoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
		if (_Duration <= 0f || mElapsed >= _Duration)
		{
			mPlaying = false;
			Value = mTo;
			// Walks a copy: callbacks often remove delegates or start the next tween.
			foreach (EventDelegate del in mOnFinished.ToArray())
			{
				if (del == null)
				{
					continue;
				}
				del.Execute();
				if (del.oneShot)
				{
					mOnFinished.Remove(del);
				}
			}
			return;
		}
		Value = Mathf.Lerp(mFrom, mTo, mElapsed / _Duration);
	}
}
