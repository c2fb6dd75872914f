/*
 * Multi-ball powerup that adds two extra balls beside the main one. Before the kick, Update pins
 * them to ballATarget and ballBTarget at a reduced scale. HandleOnKick moves them onto the main
 * ball and restores their size, and ApplyKick and ApplyCurl give them velocities fanned out from a
 * given one. Collision and trigger events from all three balls feed one handler while subscribed.
 * Cleanup unsubscribes those handlers and destroys the extras along with the effect's visuals.
 */
using UnityEngine;
using SelneRa;

public class MultiBall : PowerupEffect
{
    public float spreadRate;

    public Transform ballATarget;
    public Transform ballBTarget;

    public CollisionAnnouncer extraBallA;
    public CollisionAnnouncer extraBallB;

    public LayerMask ballCastMask;

    public SmoothSpin spinner;

    public float preKickExtraBallScale = 0.35f;
    /// <summary>
    /// Scale of extra ball A before it is shrunk; HandleOnKick restores both extra balls to this
    /// value.
    /// </summary>
    private Vector3 initScale;

    private Rigidbody ballRigidbodyA;
    private Rigidbody ballRigidbodyB;
    private CollisionAnnouncer ballCollisionAnnouncer;

    protected enum BallTrack
    {
        A, B, Both, None
    }

    public override void Initialize(Transform ball, Transform foot, Vector3 goalPoint)
    {
        base.Initialize(ball, foot, goalPoint);
        if (extraBallA != null && extraBallA.rigidbody != null)
        {
            ballRigidbodyA = extraBallA.rigidbody;
        }
        if (extraBallB != null && extraBallB.rigidbody != null)
        {
            ballRigidbodyB = extraBallB.rigidbody;
        }
        if (ballTarget.GetComponent<CollisionAnnouncer>() != null)
        {
            ballCollisionAnnouncer = ballTarget.GetComponent<CollisionAnnouncer>();
        }
        // Both extra balls take the main ball's texture from its first material. Their renderers
        // are read without null checks, so both extra balls must be assigned.
        Material matA = extraBallA.GetComponent<MeshRenderer>().materials[0];
        Material matB = extraBallB.GetComponent<MeshRenderer>().materials[0];
        if (matA != null && matB != null)
        {
            matB.mainTexture = matA.mainTexture = ball.GetComponent<MeshRenderer>().materials[0].mainTexture;
        }

        // When a ContentLoader exists, the extra balls are parented under its content parent;
        // Cleanup destroys them explicitly.
        if (ContentLoader.Instance != null)
        {
            ballRigidbodyA.transform.parent = ContentLoader.Instance.contentParent;
            ballRigidbodyB.transform.parent = ContentLoader.Instance.contentParent;
        }

        // ADD EVENT LISTENERS
        if(extraBallA != null)
        {
            initScale = extraBallA.transform.localScale;
            extraBallA.transform.localScale = new Vector3(preKickExtraBallScale, preKickExtraBallScale, preKickExtraBallScale);

            // Each subscription here has a matching removal in RemoveListeners, which Cleanup
            // calls.
            extraBallA.OnCollision += HandleBallOnCollision;
            extraBallA.OnTrigger += HandleBallOnTrigger;
        }

        if(extraBallB != null)
        {
            extraBallB.transform.localScale = new Vector3(preKickExtraBallScale, preKickExtraBallScale, preKickExtraBallScale);
            extraBallB.OnCollision += HandleBallOnCollision;
            extraBallB.OnTrigger += HandleBallOnTrigger;
        }

        if(ballCollisionAnnouncer != null)
        {
            ballCollisionAnnouncer.OnCollision += HandleBallOnCollision;
            ballCollisionAnnouncer.OnTrigger += HandleBallOnTrigger;
        }

        if (powerupAudio != null)
        {
            powerupAudio.AddPower("Multiball");
        }
    }

    private void HandleBallOnTrigger(Collider other, Collider ballCollider)
    {
        // Only colliders on the layer named "Defender" are passed on, and the ball's collider must
        // have a Rigidbody to be handled.
        if(LayerMask.LayerToName(other.gameObject.layer) == "Defender")
        {
            if (ballCollider != null
                && ballCollider.GetComponent<Rigidbody>() != null)
            {
                HandleCollision(ballCollider.GetComponent<Rigidbody>());
            }            
        }
    }

    private void HandleBallOnCollision(Collision collision, GameObject ballGO)
    {
        if (ballGO != null)
        {
            HandleCollision(ballGO.GetComponent<Rigidbody>());
        }
    }

    public void ApplyKick(Vector3 velocity)
    {
        // We need game object as target as we want a direction to rotate around
        // using local coordinates

        float anglePerBall = 10f;
        // Both extra balls keep the full speed of the incoming velocity; only its direction is
        // split.
        float mag = velocity.magnitude;
        Vector3 dir = velocity.normalized;

        // Instantiate a direction holder
        GameObject directionHolder = new GameObject();
        // Rotating a temporary transform about world up gives the two directions; the holder
        // object is destroyed at the end.
        Transform tester = directionHolder.transform;
        tester.forward = dir;

        // Set directions 10 and -10 degrees apart
        tester.RotateAround(tester.position, Vector3.up, anglePerBall);
        // Worked case: a velocity of (0, 0, 20) gives dirA ≈ (0.17, 0, 0.98). Rotating back 20
        // degrees gives dirB ≈ (-0.17, 0, 0.98), so the balls leave at about (3.5, 0, 19.7) and
        // (-3.5, 0, 19.7).
        Vector3 dirA = tester.forward;

        tester.RotateAround(tester.position, Vector3.up, anglePerBall * -2);
        Vector3 dirB = tester.forward;

        if (ballRigidbodyA != null)
        {
            // Turning off kinematic mode hands the ball to the physics simulation, so the assigned
            // velocity takes effect.
            ballRigidbodyA.isKinematic = false;
            ballRigidbodyA.velocity = dirA * mag;
        }

        if (ballRigidbodyB != null)
        {
            ballRigidbodyB.isKinematic = false;
            ballRigidbodyB.velocity = dirB * mag;
        }

        Destroy(directionHolder);
    }

    /// <summary>
    /// Adds the same velocity offset to each extra ball that exists.
    /// </summary>
    public void ApplyCurl(Vector3 vel)
    {
        if (ballRigidbodyA != null)
        {
            ballRigidbodyA.velocity += vel;
        }

        if (ballRigidbodyB != null)
        {
            ballRigidbodyB.velocity += vel;
        }
    }

    private void HandleCollision(Rigidbody ball)
    {
    }

    protected override void Update()
    {
        base.Update();

        // Until the kick, the extra balls are moved onto their target transforms every frame.
        if (!kicked)
        {
            if (ballRigidbodyA != null && ballATarget != null)
            {
                ballRigidbodyA.position = ballATarget.position;
            }
            if (ballRigidbodyB != null && ballBTarget != null)
            {
                ballRigidbodyB.position = ballBTarget.position;
            }
        }
    }

    public override void HandleOnKick()
    {
        base.HandleOnKick();

        if (spinner != null)
        {
            spinner.Stop();
        }

        // The extra balls start from the main ball's position, so their fanned paths begin at the
        // kick point.
        if (ballRigidbodyA != null && ballRigidbody != null)
        {
            ballRigidbodyA.position = ballRigidbody.position;
        }

        if (ballRigidbodyB != null && ballRigidbody != null)
        {
            ballRigidbodyB.position = ballRigidbody.position;
        }

        if(extraBallA != null)
        {
            extraBallA.transform.localScale = initScale;
        }

        if(extraBallB != null)
        {
            extraBallB.transform.localScale = initScale;
        }
    }

    public override void HandleEndScenario()
    {
        // Runs only once, because clearing initialized below makes later calls return here.
        if (!initialized)
        {
            return;
        }

        // The visuals are detached, so destroying this object does not take them down with it;
        // they are destroyed on their own delay.
        vfxObject.transform.parent = null;
        initialized = false;

        Cleanup(vfxDestroyDelay, selfDestroyDelay);
    }

    public override void Cleanup(float vfx, float self)
    {
        // flaggedForCleanup turns repeated calls into no-ops, so nothing is unsubscribed or
        // destroyed twice.
        if (flaggedForCleanup)
        {
            return;
        }

        flaggedForCleanup = true;

        RemoveListeners();

        if (vfxObject != null)
        {
            Destroy(vfxObject, vfx);
        }
        // The extra balls are destroyed after the visuals' delay, and the effect itself after the
        // self delay.
        if (ballRigidbodyA != null)
        {
            Destroy(ballRigidbodyA.gameObject, vfx);
        }
        if (ballRigidbodyB != null)
        {
            Destroy(ballRigidbodyB.gameObject, vfx);
        }
        Destroy(gameObject, self);
    }

    protected override void RemoveListeners()
    {
        // Base listeners are removed first, then the handlers that Initialize added to the three
        // balls' announcers.
        base.RemoveListeners();

        if (extraBallA != null)
        {
            extraBallA.OnCollision -= HandleBallOnCollision;
            extraBallA.OnTrigger -= HandleBallOnTrigger;
        }

        if (extraBallB != null)
        {
            extraBallB.OnCollision -= HandleBallOnCollision;
            extraBallB.OnTrigger -= HandleBallOnTrigger;
        }

        if(ballCollisionAnnouncer != null)
        {
            ballCollisionAnnouncer.OnCollision -= HandleBallOnCollision;
            ballCollisionAnnouncer.OnTrigger -= HandleBallOnTrigger;
        }
    }
}
