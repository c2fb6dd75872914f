/*
 * Counts nested pause requests so several callers can pause the game on their own: Pause sets
 * Time.timeScale to 0 and keeps the scale that was in effect before the first pause. That scale
 * comes back only when the count returns to zero, through Unpause or Resume.
 */
using UnityEngine;
using SelneRa;

public class PauseManager : Singleton<PauseManager>
{
	private int pauseCallCount;
	private float previousTimeScale = 1f;

	private void Awake()
	{
		RegisterSingleton(this);
	}

	public static int PauseCallCount
	{
		get
		{
			return Instance.pauseCallCount;
		}
		private set
		{
			int x = value;
			// Calling Unpause more times than Pause is clamped to zero with a warning, so the
			// count never goes negative.
			if (x < 0)
			{
				CGDebug.LogWarning("Something tried to Unpause before it paused.");
			}
			Instance.pauseCallCount = Mathf.Max(0, x);

			if (PauseCallCount == 0)
			{
				Time.timeScale = Instance.previousTimeScale;
			}
		}
	}

	public static void Pause()
	{
		// Only the first of nested pauses saves the scale, so a second Pause does not overwrite it
		// with the 0 set by the first.
		if (PauseCallCount == 0)
		{
			Instance.previousTimeScale = Time.timeScale;
		}
		PauseCallCount++;
		Time.timeScale = 0;
		CGDebug.Log(string.Format("Pause - Count: {0}", PauseCallCount), CGDebug.Mask.None, CGDebug.Priority.Low);
	}

	public static void Unpause()
	{
		PauseCallCount--;
		CGDebug.Log(string.Format("Unpause - Count: {0}", PauseCallCount), CGDebug.Mask.None, CGDebug.Priority.Low);
	}

	public static void Resume()
	{
		PauseCallCount  = 0;
	}
}
