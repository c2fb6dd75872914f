/*
 * Magnet powerup that runs on every physics step until a goal or miss. It bends the ball's
 * horizontal velocity toward the goal point shifted +3 on z, and pulls nearby loose rigidbodies
 * toward the effect. Each body is caught once, with its start position stored in caughtJunk, and
 * is made solid and weightless. The kick turns caught bodies back into triggers. Cleanup restores
 * their trigger state, their gravity and their start positions.
 */
using System.Collections.Generic;
using SelneRa;
using UnityEngine;

public class MagnetBall : PowerupEffect
{
    public SmoothSpin spinner;
    public float attractionRange = 10f;
    public float attractionForce = 10f;
    public ForceMode attractionMode;

    private bool doneApplyingForce = false;

    /// <summary>
    /// Maps each caught body's collider to its world position at catch time. The key check keeps a
    /// body from being caught twice.
    /// </summary>
    private Dictionary<Collider, Vector3> caughtJunk = new Dictionary<Collider, Vector3>();

    public override void Initialize(Transform ball, Transform foot, Vector3 goalPoint)
    {
        base.Initialize(ball, foot, goalPoint);

        if (powerupAudio != null)
        {
            powerupAudio.AddPower("Magnetball");
        }

        // Reset here; HandleOnGoal and HandleOnMiss set it, which stops all steering, catching and
        // pulling.
        doneApplyingForce = false;
    }

    private void FixedUpdate()
    {
        if (!initialized)
            return;

        if (doneApplyingForce)
        {
            return;
        }

        Vector3 moveTarget = goalTarget;
        moveTarget.z += 3;

        Vector3 toTarget = moveTarget - ballTarget.position;
        toTarget.y = 0;
        Vector3 targetDirection = toTarget.normalized;

        Vector3 vel = ballRigidbody.velocity;
        vel.y = 0;

        float speed = Vector3.Dot(vel, targetDirection);
        // Keeps the ball's current speed along the target direction but never lets it drop below
        // 20, so a slow or sideways ball is still driven toward the target.
        Vector3 targetVelocity = targetDirection * Mathf.Max(20, speed);


        // Steering strength falls with z distance: 100 at a z offset of 0, 50 at 10, and 0 from 20
        // on, because Lerp clamps its fraction. Scaled by fixedDeltaTime, it caps how much the
        // velocity may change in one step.
        float matchSpeed = Mathf.Lerp(100, 0, Mathf.Abs(toTarget.z) / 20);
        Vector3 newVelocity = Vector3.MoveTowards(vel, targetVelocity, matchSpeed * Time.fixedDeltaTime);
        newVelocity.y = ballRigidbody.velocity.y;

        // Velocity is only written after the kick, while the spinner axis below still follows the
        // computed change.
        if (kicked)
        {
            ballRigidbody.velocity = newVelocity;
        }

        Vector3 deltaVel = (newVelocity - vel).normalized;
        spinner.SetAxis(deltaVel);

        Collider[] arounds = Physics.OverlapSphere(ballRigidbody.position, attractionRange);
        for (int i = 0; i < arounds.Length; i++)
        {
            // Make sure it's not already caught, get the rigidbody,
            // make sure it's not this ball, then add it to the
            // dictionary if we made it this far
            if (!caughtJunk.ContainsKey(arounds[i]))
            {
                Rigidbody r = arounds[i].GetComponent<Rigidbody>();

                if (r != null && r != ballRigidbody)
                {
                    CGDebug.Log("MagnetBall attracting " + 
                        arounds[i].name, CGDebug.Mask.None, CGDebug.Priority.Low);

                    // Collectibles are logged but never caught, so they are checked and logged
                    // again on every step.
                    if (arounds[i].gameObject.tag != "Collectible")
                    {
                        caughtJunk.Add(arounds[i], arounds[i].transform.position);
                        arounds[i].isTrigger = false;
                        r.useGravity = false;
                    }
                    
                }
            }
        }

        // The inner loop already visits every entry, so the outer loop runs once and each caught
        // body gets the force once per step.
        for (int i = 0; i < 1; i++)
        {

            foreach (KeyValuePair<Collider, Vector3> trapped in caughtJunk)
            {
                Rigidbody r = trapped.Key.GetComponent<Rigidbody>();
                if (r != null && r != ballRigidbody)
                {
                    // The force magnitude ends up as the smaller of the distance and
                    // attractionForce. With attractionForce 10, a body 4 units away gets a pull of
                    // 4, and one 25 units away gets 10.
                    Vector3 force = mTransform.position - r.position;

                    float magnitude = attractionForce * attractionForce;
                    float ourMagnitude = force.sqrMagnitude;
                    // Stop oscillations as it gets close to ball
                    if (magnitude > ourMagnitude)
                    {
                        r.AddForce(force, attractionMode);
                    }
                    else
                    {
                        r.AddForce(force.normalized * attractionForce, attractionMode);
                    }
                }
            }
        }
    }

    public override void HandleOnKick()
    {
        base.HandleOnKick();

        // When the ball is kicked, let go of attracted junk
        Collider[] arounds = new Collider[caughtJunk.Count];
        // Keys are copied into an array first. The bodies stay in caughtJunk, so FixedUpdate keeps
        // pulling them until a goal or miss.
        caughtJunk.Keys.CopyTo(arounds, 0);

        for (int i = 0; i < arounds.Length; i++)
        {
            Rigidbody r = arounds[i].GetComponent<Rigidbody>();
            if (r != null && r != ballRigidbody)
            {
                arounds[i].isTrigger = true;
                r.useGravity = false;
            }
        }
    }

    public override void Cleanup(float vfx, float self)
    {
        foreach(KeyValuePair<Collider, Vector3> kvp in caughtJunk)
        {
            // Unity's null comparison also skips colliders destroyed since they were caught.
            if (kvp.Key != null)
            {
                kvp.Key.isTrigger = true;
                kvp.Key.GetComponent<Rigidbody>().useGravity = true;
                kvp.Key.transform.position = kvp.Value;
            }
        }

        base.Cleanup(vfx, self);
    }

    public override void HandleOnGoal()
    {
        base.HandleOnGoal();

        doneApplyingForce = true;
    }


    public override void HandleOnMiss()
    {
        CGDebug.LogWarning("MagnetBall Handle Miss", 
            CGDebug.Mask.None, CGDebug.Priority.Mid);

        base.HandleOnMiss();

        doneApplyingForce = true;
    }
}
