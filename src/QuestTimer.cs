using System;
using UnityEngine;

/// <summary>
/// A round limited by a clock (Quest_Type.TIMER). The clock starts at RoundData._Timer and runs
/// only while pStartTimer is set (from the first kick; a reward of extra time clears it until the
/// next kick) and the player may swipe. Listeners get the time left on every tick.
/// </summary>
public class QuestTimer : IQuest
{
	/// <summary>
	/// Time left, seconds added (negative when taken), whether they were collected, whether the
	/// low-time warning applies.
	/// </summary>
	public static event Action<float, int, bool, bool> OnTimerUpdate;
	public static event Action OnTimerStarted;
	public static event Action OnTimerFinished;

	private static bool mStartTimer;

	private float mTimeLeft;
	private bool mStarted;
	private bool mFinished;

	public static bool pStartTimer
	{
		get { return mStartTimer; }
		set { mStartTimer = value; }
	}

	public override void OnAccepted(RoundData inData)
	{
		base.OnAccepted(inData);
		mStartTimer = false;
		mStarted = false;
		mFinished = false;
		mTimeLeft = inData != null ? inData._Timer : 0f;
		StoreTimeLeft();
		RaiseUpdate(0, false, false);
	}

	public override void OnUpdate()
	{
		if (!mStartTimer || mFinished)
		{
			return;
		}

		if (!mStarted)
		{
			mStarted = true;
			if (OnTimerStarted != null)
			{
				OnTimerStarted();
			}
		}

		mTimeLeft = Mathf.Max(0f, mTimeLeft - Time.deltaTime);
		StoreTimeLeft();
		RaiseUpdate(0, false, true);

		if (mTimeLeft <= 0f)
		{
			mFinished = true;
			if (OnTimerFinished != null)
			{
				OnTimerFinished();
			}
		}
	}

	/// <summary>
	/// Adds (or with a negative value takes) seconds. Time added after the clock ran out lets it
	/// run, and finish, again.
	/// </summary>
	public override void OnTimerCollected(int inValue, bool inCollected, bool inWarning)
	{
		mTimeLeft = Mathf.Max(0f, mTimeLeft + inValue);
		if (mTimeLeft > 0f)
		{
			mFinished = false;
		}
		StoreTimeLeft();
		RaiseUpdate(inValue, inCollected, inWarning);
	}

	public override void Clear()
	{
		base.Clear();
		mStartTimer = false;
		mStarted = false;
		mFinished = false;
	}

	private void StoreTimeLeft()
	{
		if (mRoundData != null)
		{
			mRoundData._TimeLeft = mTimeLeft;
		}
	}

	private void RaiseUpdate(int inValue, bool inCollected, bool inWarning)
	{
		if (OnTimerUpdate != null)
		{
			OnTimerUpdate(mTimeLeft, inValue, inCollected, inWarning);
		}
	}
}
