/*
 * Ice cube obstacle. It records in the static hit flag that the ball touched a cube, by either
 * trigger or collision, and it turns its own collider into a trigger when a FireBall powerup is
 * activated.
 */
using UnityEngine;
using SelneRa;

public class IceCube : MonoBehaviour
{
    /// <summary>
    /// Shared by all cubes and cleared in every cube's Start, so a touch on any cube sets it for
    /// all of them.
    /// </summary>
    public static bool hit = false;

    private Collider mCollider;

    private void Start()
    {
        hit = false;
        mCollider = GetComponent<Collider>();


        PowerupManager.OnPowerupActivated += HandleOnPowerupActivated;
    }

    private void HandleOnPowerupActivated(PowerupType obj)
    {
        if(obj == PowerupType.FireBall)
        {
            mCollider.isTrigger = true;
        }
    }

    void OnDestroy()
    {
        // Unsubscribing keeps the static PowerupManager event from calling this handler after the
        // cube is gone.
        PowerupManager.OnPowerupActivated -= HandleOnPowerupActivated;
    }



    void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Ball") {
            hit = true;
        }
    }

    void OnCollisionEnter(Collision col)
    {
        if (col.gameObject.tag == "Ball")
        {
            hit = true;
        }
    }
}
