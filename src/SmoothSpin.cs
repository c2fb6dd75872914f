/*
 * Rotates the transform each frame around rotationAxis at angularVelocity degrees per second in
 * the chosen space, optionally using unscaled real time.
 */
using UnityEngine;


public class SmoothSpin : BaseBehaviour
{
	public Vector3 rotationAxis;
	public float angularVelocity = 1.0f;
	public Space space;
	public bool ignoreTimeScale;

	float _lastTime;

	void Update ()
	{
		float _time;
		if (ignoreTimeScale)
		{
			_time = Time.realtimeSinceStartup - _lastTime;
			_lastTime = Time.realtimeSinceStartup;
		}
		else
		{
			_time = Time.deltaTime;
		}

		transform.Rotate (rotationAxis, angularVelocity * _time, space);
	}

	public void SetAxis (Vector3 axis)
	{
	}

	public void Stop()
	{
	}

}
