/*
 * Test bench for ball power-ups, driven by an IMGUI panel. One cycle runs three coroutines: reset
 * the ball now, spawn the chosen power-up after activationDelay, and kick after kickDelay plus
 * activationDelay. In Repeat state, Update restarts the cycle each time ballLifeTime has passed.
 * Spawned effects are kept in a list so that goals, kicks and cleanup reach each of them.
 */
using UnityEngine;
using System.Collections;
using SelneRa;
using System.Collections.Generic;

public class PowerUpDevController : MonoBehaviour
{
	public enum State
	{
		Repeat,
		OneShot,
		Idle
	}

	public State state = State.Idle;

	public Rect guiBox;
	public GameObject[] powerupPrefabs;

	public CollisionAnnouncer ball;
	public Goal goal;

	public float kickPower;
	public PowerupType powerup;
	public Camera kickCam;
	public Camera goalCam;
	public Transform ballKickPosition;

	private float activationDelay = 1;
	private float kickDelay = 1;
	private float timeSinceLastKick = 0;
	private Rigidbody ballRigidbody;
	private List<PowerupEffect> currentPowerupEffects = new List<PowerupEffect>();
	private float ballLifeTime = 2;

	private string RepeatBoxText
	{
		get{
			if(IsRepeating)
			{
				return "Stop Repeat";
			}
			return "Start Repeat";
		}

	}

	public bool IsRepeating
	{
		get{return state == State.Repeat;}
	}

	// Use this for initialization
	void Start ()
	{
	
		timeSinceLastKick = ballLifeTime;
		ballRigidbody = ball.rigidbody;
		Goal.OnGoal += HandleGoal;

		goalCam.enabled = false;
		kickCam.enabled = true;

		// ballLifeTime grows to cover both delays: the defaults give 2 + 1 + 1 = 4, while the
		// timer set above starts at 2, so the first Repeat cycle can start about 2 seconds in.
		ballLifeTime += kickDelay + activationDelay;

		StartCoroutine(ResetBallInTime(0));
	}
	
	void HandleGoal (Rigidbody scoredBall)
	{
		foreach(PowerupEffect pe in currentPowerupEffects)
		{
			pe.HandleOnGoal();
		}
	}

	void ToggleCams ()
	{
		goalCam.enabled = !goalCam.enabled;
		// kickCam takes the opposite of goalCam's new state, so exactly one camera is on after
		// each toggle.
		kickCam.enabled = !goalCam.enabled;
	}

	// Update is called once per frame
	void Update ()
	{
		if(IsRepeating && timeSinceLastKick >= ballLifeTime)
		{
			timeSinceLastKick = 0;
			// Stopping all coroutines first drops any pending reset, kick or activation from the
			// previous cycle so that none of them fires into the new one.
			StopAllCoroutines();
			StartCoroutine(ResetBallInTime(0));
			StartCoroutine(DoOneShot(kickDelay + activationDelay));
			StartCoroutine(ActivatePowerup(activationDelay));
		}
		timeSinceLastKick += Time.deltaTime;
	}

	/// <summary>
	/// With resetAfter set, a reset is scheduled ballLifeTime after the kick. In Repeat state the
	/// next cycle starts sooner than that, and its StopAllCoroutines cancels this reset.
	/// </summary>
	IEnumerator DoOneShot(float delay, bool resetAfter = true)
	{
		yield return new WaitForSeconds(delay);
		CGDebug.Log("Applying Kick", CGDebug.Mask.None, CGDebug.Priority.Low);
		ballRigidbody.isKinematic = false;
		ball.rigidbody.velocity = ballKickPosition.forward * kickPower;
		foreach(PowerupEffect pe in currentPowerupEffects)
		{
			CGDebug.Log("PE HandleOnKick: " + pe.GetType(),CGDebug.Mask.None,CGDebug.Priority.Low);
			pe.HandleOnKick();
		}
		if(resetAfter)
			StartCoroutine(ResetBallInTime(ballLifeTime));
	}

	IEnumerator ResetBallInTime(float delay)
	{
		yield return new WaitForSeconds(delay);
		CleanupEffects ();
		ballRigidbody.position = ballKickPosition.position;
		ballRigidbody.velocity  = Vector3.zero;
		ballRigidbody.angularVelocity  = Vector3.zero;
		goal.Reset();
	}

	IEnumerator ActivatePowerup(float delay)
	{
		yield return new WaitForSeconds (delay);
		ballRigidbody.isKinematic = true;
		CGDebug.Log("Activating Powerup",CGDebug.Mask.None,CGDebug.Priority.Low);
		// powerupPrefabs is indexed by the PowerupType value, so the array order must match the
		// enum; a value past the array length throws.
		GameObject powerupGO = (GameObject)Instantiate(powerupPrefabs[(int)powerup], ballRigidbody.position , Quaternion.identity);
		PowerupEffect pe = powerupGO.GetComponent<PowerupEffect>();
		currentPowerupEffects.Add(pe);

	}

	public void CleanupEffects()
	{
		// Each effect receives HandleEndScenario before it is removed, and the list is emptied
		// from the front.
		while (currentPowerupEffects.Count > 0)
		{
			currentPowerupEffects[0].HandleEndScenario();
			currentPowerupEffects.RemoveAt(0);
		}

		ball.GetComponent<TrailRenderer>().time = 0;
	}
	
	void OnGUI()
	{
		GUILayout.BeginArea(guiBox);
		GUILayout.BeginVertical();

		GUILayout.Label("Ball Life Time: " + ballLifeTime);
		// Each GUI pass clamps ballLifeTime to a range from the combined delays plus 1 up to 8;
		// delays of 3 and 2 give a range of 6 to 8.
		ballLifeTime = GUILayout.HorizontalSlider( ballLifeTime, kickDelay + activationDelay + 1, 8);

		GUILayout.Label("Kick Power: " + kickPower);
		kickPower = GUILayout.HorizontalSlider(kickPower, 1, 35);

		GUILayout.Label("Kick Delay: " + kickDelay);
		kickDelay = GUILayout.HorizontalSlider(kickDelay, 0.1f, 15);

		GUILayout.Label("PE Activation Delay: " + activationDelay );
		activationDelay = GUILayout.HorizontalSlider(activationDelay, .1f, 15);

		GUILayout.Label("Powerup: " + powerup);
		GUILayout.BeginHorizontal();
		if(GUILayout.Button("Fire"))
		{
			powerup = PowerupType.FireBall;
		}
		if(GUILayout.Button("Freeze"))
		{
			powerup = PowerupType.FreezeBall;
		}
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		if(GUILayout.Button("Golden"))
		{
			powerup = PowerupType.GoldenBall;
		}
		if(GUILayout.Button("Magnet"))
		{
			powerup = PowerupType.MagnetBall;
		}
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		if(GUILayout.Button("Multi"))
		{
			powerup = PowerupType.MultiBall;
		}
		GUILayout.EndHorizontal();

		GUILayout.Space(25);
		if(GUILayout.Button(RepeatBoxText))
		{
			if(IsRepeating)
			{
				state = State.Idle;
			}
			else
			{
				state = State.Repeat;
			}

		}

		
		if(GUILayout.Button("OneShot"))
		{
			// Runs the same three coroutines as a Repeat cycle but sets Idle, so Update starts no
			// further cycle.
			state = State.Idle;
			StopAllCoroutines();
			StartCoroutine(ResetBallInTime(0));
			StartCoroutine(DoOneShot(kickDelay + activationDelay));
			StartCoroutine(ActivatePowerup(activationDelay));
		}
		
		

		GUILayout.Space(25);
		if(GUILayout.Button("Switch Cameras"))
		{
			ToggleCams();

		}
		
		GUILayout.Space(25);
		if(GUILayout.Button("Activate"))
		{
			state = State.Idle;
			StartCoroutine(ActivatePowerup(0));

		}

		if(GUILayout.Button("Kick"))
		{
			state = State.Idle;
			// Without the reset, the ball stays where it ends up until Clean Up or another cycle
			// resets it.
			StartCoroutine(DoOneShot(0, false));
			
		}

		if(GUILayout.Button("Clean Up"))
		{
			state = State.Idle;
			StopAllCoroutines();
			StartCoroutine(ResetBallInTime(0));

		}
		
		
		GUILayout.EndVertical();
		GUILayout.EndArea();
	}
}
