/*
 * Turns this object each frame to face a scene object found by name, with an optional axis lock
 * and an extra rotation.
 */
using UnityEngine;

public class ObLookAt : BaseBehaviour 
{
	public string _LookAtGameObjectName;
	public bool _LockXY = false;
	private GameObject mLookAtObject;
	public Vector3 _OffsetAngle = Vector3.zero;
	Vector3 mLookAtPosition = Vector3.zero;
	void OnEnable()
	{
		BeginLookAt();
	}

	public void BeginLookAt()
	{
		if (!string.IsNullOrEmpty(_LookAtGameObjectName))
		{
			// The lookup runs only on enable or an explicit call; if no object matches, `Update`
			// does nothing.
			mLookAtObject = GameObject.Find(_LookAtGameObjectName);
		}
	}
	// Update is called once per frame
	void Update () 
	{
		if (mLookAtObject != null)
		{
			mLookAtPosition = mLookAtObject.transform.position;
			mLookAtPosition = new Vector3(mLookAtPosition.x, mLookAtPosition.y, mLookAtPosition.z);
			// With the target's x and y set to this object's own, the facing follows only the z
			// difference.
			if (_LockXY)
			{
				mLookAtPosition.x = this.gameObject.transform.position.x;
				mLookAtPosition.y = this.gameObject.transform.position.y;
			}
			this.gameObject.transform.LookAt(mLookAtPosition);
			// The offset is applied after `LookAt` each frame, so it is relative to the facing
			// direction.
			this.gameObject.transform.Rotate(_OffsetAngle);
		}
	}
}
