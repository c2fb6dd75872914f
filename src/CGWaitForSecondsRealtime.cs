using UnityEngine;

/// <summary>
/// Waits the given seconds of real time, whatever the time scale.
/// </summary>
public class CGWaitForSecondsRealtime : CustomYieldInstruction
{
	private readonly float mWaitUntil;

	public CGWaitForSecondsRealtime(float seconds)
	{
		mWaitUntil = Time.realtimeSinceStartup + seconds;
	}

	public override bool keepWaiting
	{
		get
		{
			return Time.realtimeSinceStartup < mWaitUntil;
		}
	}
}
