/*
 * Floats an object back and forth around its anchor position along each axis on its own cosine
 * wave, in world or local space depending on `_Relative`. The anchor is captured at enable and
 * start. Each frame, `Update` computes the position from level time, not from accumulated steps.
 */
using UnityEngine;

public class ObFloat : BaseBehaviour 
{

	public Vector3 _Speed;
	public Vector3 _Distance;
	public bool _Relative = false;

	private Vector3 mStartPosition;
	private bool mAnchored = false;

	public void Start () 
	{
		if (_Relative)
		{
			mStartPosition = transform.localPosition;
		}
		else
		{
			mStartPosition = transform.position;
		}
	}

	void Update () 
	{
		Vector3 position = mStartPosition;
		float time = Time.timeSinceLevelLoad;

		// Full turns in radians per second of level time, so `_Speed` is in cycles per second; for
		// example, `_Speed.x = 0.5` completes one swing every 2 seconds.
		float halfCycle = time * Mathf.PI * 2;

		if (_Speed.x != 0 && _Distance.x != 0)
		{
			// At time 0, `-cos` gives -1, so the axis starts at anchor minus `_Distance` and
			// swings to anchor plus `_Distance`. Axes with zero speed or distance stay at the
			// anchor.
			position.x = mStartPosition.x + -Mathf.Cos(halfCycle * _Speed.x) * _Distance.x;
		}
		
		if (_Speed.y != 0 && _Distance.y != 0)
		{
			position.y = mStartPosition.y + -Mathf.Cos(halfCycle * _Speed.y) * _Distance.y;
		}
		
		if (_Speed.z != 0 && _Distance.z != 0)
		{
			position.z = mStartPosition.z + -Mathf.Cos(halfCycle * _Speed.z) * _Distance.z;
		}
		
		if (_Relative)
		{
			transform.localPosition = position;
		}
		else
		{
			transform.position = position;
		}
	}

	/// <summary>
	/// The anchor is read on the first enable only, and the phase comes from level time, so motion
	/// resumes mid-cycle rather than restarting.
	/// </summary>
	void OnEnable () 
	{
		if (mAnchored)
		{
			return;
		}
		mAnchored = true;

		if (_Relative)
		{
			mStartPosition = transform.localPosition;
		}
		else
		{
			mStartPosition = transform.position;
		}
	}
}
