using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The "3, 2, 1, Go" before play resumes, and the "time's up" notice when a timed round runs out.
/// OnCountDownDone fires once Go shows (IsCountingDown is false by then); OnTimesUpDone once the
/// notice has been up for _TimesUpTime. Hiding the panel stops either without an event.
/// </summary>
public class CountDown : GuiPanel
{
	public event Action OnCountDownStart;
	public event Action OnCountDownDone;
	public event Action OnTimesUpDone;

	public UILabel _CountLabel;
	public int _CountFrom = 3;
	public float _StepTime = 1f;
	public float _TimesUpTime = 2f;
	public string _GoText = "Go";
	public string _TimesUpText = "TimesUp";

	private bool mCounting;
	private int mRun;

	public bool IsCountingDown()
	{
		return mCounting;
	}

	public void ShowCountDown()
	{
		int run = Restart();
		mCounting = true;
		if (OnCountDownStart != null)
		{
			OnCountDownStart();
		}
		if (run == mRun)
		{
			StartCoroutine(DoCountDown(run));
		}
	}

	public void ShowTimesUp()
	{
		int run = Restart();
		SetText(Localization.Get(_TimesUpText));
		StartCoroutine(DoTimesUp(run));
	}

	public override void Hide(bool animate = true)
	{
		mRun++;
		mCounting = false;
		base.Hide(animate);
	}

	private int Restart()
	{
		mRun++;
		mCounting = false;
		Show(true);
		return mRun;
	}

	private IEnumerator DoCountDown(int inRun)
	{
		for (int i = _CountFrom; i > 0; i--)
		{
			SetText(i.ToString());
			yield return new WaitForSeconds(_StepTime);
			if (inRun != mRun)
			{
				yield break;
			}
		}

		SetText(Localization.Get(_GoText));
		mCounting = false;
		if (OnCountDownDone != null)
		{
			OnCountDownDone();
		}

		yield return new WaitForSeconds(_StepTime);
		if (inRun == mRun)
		{
			Hide(true);
		}
	}

	private IEnumerator DoTimesUp(int inRun)
	{
		yield return new WaitForSeconds(_TimesUpTime);
		if (inRun != mRun)
		{
			yield break;
		}

		Hide(true);
		if (OnTimesUpDone != null)
		{
			OnTimesUpDone();
		}
	}

	private void SetText(string inText)
	{
		if (_CountLabel != null)
		{
			_CountLabel.text = inText;
		}
	}
}
