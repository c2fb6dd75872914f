/*
 * Rotates the object about the world Y axis while the user drags horizontally. After release it
 * keeps spinning and slows down. Init (or InitOnAwake) subscribes to the static UserInput drag and
 * release events, and those events switch between a tracking coroutine and a throwing coroutine.
 * _currentState keeps each coroutine from being restarted while it is already running.
 */
using System.Collections;
using UnityEngine;

public class SwipeRotator : MonoBehaviour
{
	public bool InitOnAwake;

	private SwipeState _currentState = SwipeState.None;

	public float multiplier = 1.0f;
	
	/// <summary>
	/// Per-frame decay factor while coasting. At 0.85, a velocity of 10 becomes 8.5, then 7.225.
	/// </summary>
	public float friction = 0.85f;
	
	public Vector2 dragMultiplier = new Vector2(0.45f, 0.45f);

	private Vector2 previousTouchPosition = Vector2.zero;
	private Vector2 velocity = Vector2.zero;
	
	/// <summary>
	/// Scales finger movement per frame into the coasting velocity.
	/// </summary>
	private float velocityMultiplier = 0.5f;

	private enum SwipeState
	{
		None,
		Tracking,
		Throwing
	}

	public void Awake()
	{
		if(InitOnAwake)
		{
			Init();
		}
	}

	public void OnDestory()
	{
		DeInit();
	}

	public void Init()
	{
		enabled = true;
		RegisterEvents();
	}
	
	public void DeInit()
    {
		UnregisterEvents();
		StopAllCoroutines();
		_currentState = SwipeState.None;
		enabled = false;
	}

	/// <summary>
	/// The coroutines are started by name so that StopCoroutine can stop them by the same string.
	/// </summary>
	private string tracking = "Tracking";
	private string throwing = "Throwing";

	IEnumerator Tracking()
	{		
		while (enabled)
		{
			if(UserInput.IsDrag)
			{
				if (previousTouchPosition != UserInput.GetPosition(0))
				{
					// Negated so the spin follows the finger's direction.
					Vector2 delta = -UserInput.DeltaPosition;
					transform.Rotate(new Vector3(0f, delta.x*dragMultiplier.x, 0f), Space.World);
					// Velocity is stored crosswise: horizontal finger motion goes in y, which
					// Throwing uses, and vertical motion goes in x, which is not applied.
					velocity.y = (previousTouchPosition.x - UserInput.GetPosition(0).x) * velocityMultiplier;
					velocity.x = (previousTouchPosition.y - UserInput.GetPosition(0).y) * velocityMultiplier;

					previousTouchPosition = UserInput.GetPosition(0);
				}
				yield return 0;
			}
			yield return 0;
		}
	}
	
	IEnumerator Throwing()
	{
		while (enabled)
		{
			// Friction is applied before rotating, so the first coasting frame is already slower.
			velocity *= friction;
			transform.Rotate(new Vector3(0f, velocity.y*dragMultiplier.x, 0f), Space.World);
			
			// Unity's Vector2 equality is approximate, so coasting ends once the velocity is very
			// small.
			if(velocity == Vector2.zero)
			{
				_currentState = SwipeState.None;
				yield break;
			}
			yield return 0;
		}
	}

    void HandleOnDragEvent(Vector2 delta)
    {
        if (!gameObject.activeInHierarchy)
            return;

        // Only a change of state restarts the coroutines, so a steady stream of drag events
        // doesn't restart tracking.
        if (_currentState != SwipeState.Tracking)
        {
            _currentState = SwipeState.Tracking;
            StopCoroutine(throwing);
            StartCoroutine(tracking);
        }
    }

    void HandleOnReleaseEvent()
    {
        if (!gameObject.activeInHierarchy)
            return;

		if (_currentState != SwipeState.Throwing)
		{
			_currentState = SwipeState.Throwing;
			StopCoroutine(tracking);
			StartCoroutine(throwing);
		}
	}

	/// <summary>
	/// The events are static, so without this the destroyed component would stay subscribed.
	/// </summary>
	void OnDestroy()
	{
		UnregisterEvents();
	}

	void RegisterEvents()
	{
        UserInput.OnDragEvent += HandleOnDragEvent;
        UserInput.OnReleaseEvent += HandleOnReleaseEvent;
	}

	void UnregisterEvents()
	{
        UserInput.OnDragEvent -= HandleOnDragEvent;
        UserInput.OnReleaseEvent -= HandleOnReleaseEvent;
	}
}
