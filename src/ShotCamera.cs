/*
 * LateUpdate branches on a private ShotCameraPhase value, and each branch takes no action.
 */
using UnityEngine;

public class ShotCamera : MonoBehaviour
{
    ShotCameraPhase phase;

    void Awake ()
	{
	}

	void LateUpdate ()
	{
        switch (phase)
        {
            case ShotCameraPhase.Approach: break;
            case ShotCameraPhase.BulletTime: break;
            case ShotCameraPhase.Shot: break;
        }
	}
}
