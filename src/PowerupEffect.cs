/*
 * Base for powerup visual effects that follow the player's foot until the kick and the ball
 * afterwards. Initialize must run first: it stores the ball, foot and goal point, plays
 * initialization particles and fires Init trails; until then, Update does nothing. HandleOnKick,
 * HandleOnGoal and HandleEndScenario drive the later stages, each playing or stopping particle
 * groups and firing the matching trail trigger. Trails whose end trigger fires go into
 * dyingTrails, and Update shrinks them to zero length, then disables them. Cleanup acts only once,
 * destroying the VFX object and this object after the given delays.
 */
using UnityEngine;
using System.Collections.Generic;
using SelneRa;

[System.Serializable]
public class PowerupTrail
{
	/// <summary>
	/// TrailTrigger is only called with Init, Kick or Goal, so a trail whose end is Never is never
	/// faded.
	/// </summary>
	public enum TriggerTime
	{
		Never,
		Init,
		Kick,
		Goal
	}
	
	public TrailRenderer renderer;
	public TriggerTime start;
	public TriggerTime end;

	/// <summary>
	/// Seconds a dying trail takes to fade; it also caps that trail's timer in dyingTrails.
	/// </summary>
	public float disapearTime = 0.5f;
	/// <summary>
	/// Renderer trail time applied when the trail starts.
	/// </summary>
	public float lengthTime = 0.5f;
}


public class PowerupEffect : BaseBehaviour
{
	public GameObject vfxObject;

	public enum FollowRotationType
	{
		AlwaysFaceVelocity,
		MatchRotation,
		AlwaysIdentity,
		Locked
	}
	public FollowRotationType rotType;

	public PowerupType type = PowerupType.Undefined;

	public ParticleSystem[] goalParticles;
	public ParticleSystem[] kickParticles;
	public ParticleSystem[] initializationParticles;

	public PowerupTrail[] powerupTrails;

	public float selfDestroyDelay = 1;
	public float vfxDestroyDelay = 1;

	public bool kickParticlesChildrenToo = false;
	public bool goalParticlesChildrenToo = false;
	public bool initializationParticlesChildrenToo = false;

	public bool stopInitParticlesOnKick = true;
	public bool stopKickParticlesOnGoal = false;

	protected bool flaggedForCleanup = false;

	/// <summary>
	/// Trails being faded out, mapped to the seconds elapsed since their end trigger fired.
	/// </summary>
	protected Dictionary<PowerupTrail, float> dyingTrails = new Dictionary<PowerupTrail, float>();

	protected Rigidbody ballRigidbody;
	protected Transform mTransform;

	protected Transform ballTarget;
	protected Transform footTarget;
	protected Vector3 goalTarget;
	
	/// <summary>
	/// What this object follows each frame: the foot after Initialize, the ball after HandleOnKick.
	/// </summary>
	protected Transform target;

	protected bool playedGoalParticles;

	protected bool initialized;
    protected bool kicked;
    protected PowerupAudioController powerupAudio;


	protected virtual void Update() 
	{
		if(!initialized)
		{
			return;
		}

		transform.position = target.position;

		// The zero-velocity check avoids a LookRotation of a zero vector. AlwaysIdentity and
		// Locked leave rotation untouched here; AlwaysIdentity was applied once in Initialize.
		if(rotType == FollowRotationType.AlwaysFaceVelocity && ballRigidbody.velocity != Vector3.zero)
		{
			mTransform.rotation = Quaternion.LookRotation(ballRigidbody.velocity);
		}
		else if (rotType == FollowRotationType.MatchRotation)
		{
			mTransform.rotation = target.rotation;
		}
        

        // Keys are copied first because the loop writes dictionary values, and changing the
        // dictionary during enumeration of its keys would throw.
        PowerupTrail[] trailArray = new PowerupTrail[dyingTrails.Keys.Count];
        dyingTrails.Keys.CopyTo(trailArray, 0);
		
		for(int i = 0; i < trailArray.Length; i++)
		{
			PowerupTrail trail = trailArray[i];
			dyingTrails[trail] = Mathf.Min(dyingTrails[trail]+ Time.deltaTime, trail.disapearTime);
			// The lerp factor is elapsed time over disapearTime and is applied to the current
			// length each frame. With disapearTime 0.5 and 0.25 s elapsed, the length moves
			// halfway to 0, so it falls faster than linearly and reaches exactly 0 when the timer
			// hits its cap.
			trail.renderer.time = Mathf.Lerp(trail.renderer.time, 0, dyingTrails[trail]/trail.disapearTime);
			
			if(trail.renderer.time == 0)
			{
				// Disabled trails stay in dyingTrails until Cleanup clears it.
				trail.renderer.enabled = false;
			}
		}
		
	}

	public virtual void Initialize(Transform ball, Transform foot, Vector3 goalPoint)
	{
		// When Utilities.IsIphone4 is true, goal and kick particles are dropped, and neither
		// stop-on-kick nor stop-on-goal applies.
		if(Utilities.IsIphone4)
		{
            goalParticles = new ParticleSystem[0];
            kickParticles = new ParticleSystem[0];
			stopInitParticlesOnKick = false;
            stopKickParticlesOnGoal = false;
		}

		mTransform = transform;
		
		goalTarget = goalPoint;
		ballTarget = ball;
		footTarget = foot;

		// Until the kick, the effect sits on the foot.
		target = footTarget;
		
		ballRigidbody = ball.GetComponent<Rigidbody>();
        powerupAudio = PowerupManager.PowerupAudio;
		if(rotType == FollowRotationType.AlwaysIdentity)
		{
			mTransform.rotation = Quaternion.identity;
		}
		
		initialized = true;
		
		
		if(initializationParticles.Length > 0)
		{
			foreach(ParticleSystem p in initializationParticles) {
				p.Play(initializationParticlesChildrenToo);
			}
		}

		TrailTrigger(PowerupTrail.TriggerTime.Init);
	}

	public virtual void HandleEndScenario()
	{
		if(!initialized)
		{
			return;
		}

		Cleanup(vfxDestroyDelay, selfDestroyDelay);
	}
	
	public virtual void HandleOnGoal()
	{
		// playedGoalParticles limits goal particles to one play per effect, while the Goal trail
		// trigger below still runs on every call.
		if(goalParticles.Length > 0 && !playedGoalParticles)
		{
			playedGoalParticles = true;
			foreach(ParticleSystem p in goalParticles) {
				p.Play(goalParticlesChildrenToo);
			}
		}
		
		if(stopKickParticlesOnGoal && kickParticles.Length > 0)
		{
			foreach(ParticleSystem p in kickParticles) {
				p.Stop(kickParticlesChildrenToo);
			}
		}

		TrailTrigger(PowerupTrail.TriggerTime.Goal);
	}
	
	public virtual void HandleOnMiss()
	{
	}
	
	public virtual void HandleOnKick()
	{
		target = ballTarget;
		
		if(kickParticles.Length > 0)
		{
			foreach(ParticleSystem p in kickParticles) {
				p.Play(kickParticlesChildrenToo);
			}
		}

        CGDebug.Log("stopInitParticlesOnKick: " + stopInitParticlesOnKick + "  initializationParticles count " + initializationParticles.Length);
		if(stopInitParticlesOnKick && initializationParticles.Length > 0)
		{
			foreach(ParticleSystem p in initializationParticles) {
				p.Stop(initializationParticlesChildrenToo);
			}
		}

		TrailTrigger(PowerupTrail.TriggerTime.Kick);

        kicked = true;
	}
	
	public void LockRotation()
	{
		rotType = FollowRotationType.Locked;
	}

	protected virtual void RemoveListeners()
	{
		
	}

	public void Cleanup()
	{
        Cleanup(0, 0);
	}
	
	/// <summary>
	/// flaggedForCleanup turns repeat calls into no-ops, so listeners are removed and Destroy is
	/// scheduled only once. Delays are in seconds. The parameterless overload passes 0, which Unity
	/// carries out at the end of the current frame.
	/// </summary>
	public virtual void Cleanup(float vfx, float self)
	{
		if(flaggedForCleanup)
		{
			return;
		}
		
		flaggedForCleanup = true;

        RemoveListeners();

        dyingTrails.Clear();

		Destroy(vfxObject, vfx);
        Destroy(gameObject, self);
	}
	
	/// <summary>
	/// Ends are handled before starts. A trail that starts and ends on the same trigger is queued
	/// to fade and re-enabled at full length in one call. A trail already fading is not added
	/// again, and restarting it does not remove it from dyingTrails.
	/// </summary>
	private void TrailTrigger(PowerupTrail.TriggerTime triggerTime)
	{
		CGDebug.LogWarning("Trail Trigger " + triggerTime);
		
		foreach(PowerupTrail trail in powerupTrails)
		{
			if(trail.end == triggerTime && !dyingTrails.ContainsKey(trail))
			{
				dyingTrails.Add(trail, 0);
			}
		}
		
		foreach(PowerupTrail trail in powerupTrails)
		{
			if(trail.start == triggerTime)
			{
                trail.renderer.enabled = true;
                trail.renderer.time = trail.lengthTime;				
			}
		}
	}
}
