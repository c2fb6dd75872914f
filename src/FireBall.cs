/*
 * Fireball powerup effect that knocks away the first defender or goalie the ball is about to
 * touch. Once initialized, each fixed update it checks for players one physics step ahead of the
 * ball. Initialize raises the static OnInitialize event, runs the base setup, caches the ball's
 * sphere collider and, when a FreezeBall powerup is active, calls that effect's SetCubesTrigger.
 * After a hit, mDestroyed stops further checks until the next Initialize, and
 * PowerupManager.Deinitialize is called. Cleanup raises OnCleanup before the base teardown.
 */
using UnityEngine;
using SelneRa;

public class FireBall : PowerupEffect
{
	public ParticleSystem fireballExplosionParticles;
	
	public LayerMask projectionMask;

    protected SphereCollider ballCollider;
	protected CollisionAnnouncer ballCollisionAnnouncer;

    /// <summary>
    /// Static, so subscribers are told about every fireball instance, not one in particular.
    /// </summary>
    public static event System.Action OnInitialize;
    public static event System.Action OnCleanup;

    private bool mDestroyed = false;
	
	private void FixedUpdate()
	{
		if(!initialized)
		{
			return;
		}
        
        if (mDestroyed)
            return;
		
		// The probe is a sphere of the ball's radius placed where the ball will be after one fixed
		// step. At 20 units/s and a 0.02 s step it sits 0.4 units ahead, so the hit is found
		// before physics contact. Only colliders on layers in projectionMask count.
		Collider[] projectedPlayerHits = Physics.OverlapSphere(ballTarget.position + ballRigidbody.velocity * Time.fixedDeltaTime, ballCollider.radius, projectionMask);
		
		if(projectedPlayerHits.Length > 0)
		{
			
			// Only the first overlapped collider is examined, even if several are hit.
			Transform t = projectedPlayerHits[0].transform;
			
			Defender d = null;
			GoalieController g = null;
			
			// Walks from the collider up through its parents to the first transform carrying a
			// Defender or GoalieController. Short-circuit evaluation fetches g only when d is
			// null, so at most one of them ends non-null. If neither is found, t ends null.
			while(t != null && ((d = t.GetComponent<Defender>()) == null && (g = t.GetComponent<GoalieController>()) == null))
			{
				t = t.parent;
			}
			
			if(d != null)
			{
				CGDebug.LogWarning("Fireball Defender Boom");

                // Set before deinitializing so later fixed updates skip the probe for the rest of
                // this kick.
                mDestroyed = true;

                PowerupManager.Deinitialize(); //force power off, other wise are there to be multiple touches with powerup on for one kick?

                // The defender is not destroyed; it is moved 100 units along world x, away from
                // the ball.
                d.transform.position += new Vector3(100, 0, 0);
			}
			
			if(g != null)
			{
				CGDebug.LogWarning("Fireball Defender Boom");

                mDestroyed = true;

				PowerupManager.Deinitialize(); //force power off, other wise are there to be multiple touches with powerup on for one kick?

                g.transform.position += new Vector3(100, 0, 0);
			}
		}
	}
	
	public override void Initialize (Transform ball, Transform foot, Vector3 goalPoint)
	{
        if (OnInitialize != null)
            OnInitialize();
        // Logs how many handlers are subscribed after the event has been raised.
        if (OnInitialize != null)
            CGDebug.Log(OnInitialize.GetInvocationList().Length.ToString());

        base.Initialize(ball, foot, goalPoint);

        // FixedUpdate and OnDrawGizmos both take the probe radius from this collider.
        ballCollider = ball.GetComponent<Collider>() as SphereCollider;

        if (powerupAudio != null)
            powerupAudio.AddPower("Fireball");
        else
            CGDebug.LogError("powerupAudio null");

        // Re-arms the hit check for the new kick.
        mDestroyed = false;

        if (PowerupManager.PowerupIsActive(PowerupType.FreezeBall))
        {
            //have to notify freeze ball artifact to clear it's ice cubes
			FreezeBall freezeBall = PowerupManager.FindFirstPowerupOfType<FreezeBall>() as FreezeBall;
			
			if(freezeBall != null)
			{
				freezeBall.SetCubesTrigger();
			}
			else
			{
				CGDebug.LogError("Error, couldn't find active freezeball instance");
			}
        }
	}
	
    public override void Cleanup(float vfx, float self)
    {
        // OnCleanup fires on every call, even though base Cleanup ignores repeat calls.
        if (OnCleanup != null)
            OnCleanup();

		base.Cleanup(vfx, self);
    }


	/// <summary>
	/// Editor drawing of the same probe FixedUpdate uses: a ray along one step's displacement and a
	/// wire sphere at its end.
	/// </summary>
	private void OnDrawGizmos()
	{
        if (ballTarget == null || ballRigidbody == null) return;

        Gizmos.DrawRay(ballTarget.position, ballRigidbody.velocity * Time.fixedDeltaTime);
        Gizmos.DrawWireSphere(ballTarget.position + ballRigidbody.velocity * Time.fixedDeltaTime, ballCollider.radius);
    }
}
