/*
 * Spins the object at a fixed rate per axis, pausing while no camera sees its renderer.
 */
using UnityEngine;

public class ObRotate : BaseBehaviour
{
	public Vector3 _Speed;

	private bool mIsVisible = true;

	// Turn off for optimization.
	private void OnBecameVisible()
	{
		mIsVisible = true;
	}

	private void OnBecameInvisible()
	{
		mIsVisible = false;
	}

	private void Update()
	{
		if (!mIsVisible)
		{
			return;
		}
		
		// Scaling by frame time makes `_Speed` degrees per second.
		float t = Time.deltaTime;
		transform.Rotate(_Speed.x * t, _Speed.y * t, _Speed.z * t);
	}
}
