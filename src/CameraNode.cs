/*
 * Describes one serializable camera pose, with its own in and out times and easing curves, which
 * the dolly uses unless useGlobalCurves is set; euler reads and writes the rotation as Euler
 * angles.
 */
using UnityEngine;

[System.Serializable]
public class CameraNode {
	public bool useGlobalCurves = false;

	public bool lookAtTarget = false;
	public Vector3 lookAtTargetPosition = Vector3.zero;

	public Vector3 position;
	public Quaternion rotation;

	public AnimationCurve inCurve;
	public AnimationCurve outCurve;

	public float inTime;
	public float outTime;

	[SerializeField] private string _name = string.Empty;

	public CameraNode(string name)
	{
		position = Vector3.zero;
		rotation = Quaternion.identity;
		_name = name;
	}

	public string name
	{
		get { return _name; }
	}

	public Vector3 euler
	{
		get { return rotation.eulerAngles; }
		set { rotation = Quaternion.Euler(value); }
	}

}
