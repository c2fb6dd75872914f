/*
 * Holds this object height units above a tracked rigidbody, updating only while the body is awake.
 */
using UnityEngine;

public class TrackingShadow : MonoBehaviour
{
	public float height = 5.0f;
	public Rigidbody trackingTarget;

	private Transform m_transform;

	void Awake ()
	{
		m_transform = transform;
	}

	void Update ()
	{
		if (trackingTarget.IsSleeping () == false)
		{
			m_transform.position = new Vector3(trackingTarget.position.x, trackingTarget.position.y+height, trackingTarget.position.z);
		}
	}
}
