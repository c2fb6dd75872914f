using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A collectible item in a scenario. ScenarioLogic places it with its CollectibleData: it sweeps
/// from its starting position along its movement direction to the mirrored point and back, bobbing
/// by _FloatingValues (height, speed). When the ball touches it, the collect handler gets its
/// rewards, type and position, and the item disappears.
/// </summary>
public class Collectibles : MonoBehaviour
{
	private CollectibleData mData;
	private Action<List<CollectibleRewards>, CollectibleType, Vector3, GameObject> mOnCollected;
	private ScenarioLogic mScenarioLogic;
	private float mTime;
	private bool mCollected;

	public void Init(CollectibleData inData, Action<List<CollectibleRewards>, CollectibleType, Vector3, GameObject> inOnCollected, ScenarioLogic inScenarioLogic)
	{
		mData = inData;
		mOnCollected = inOnCollected;
		mScenarioLogic = inScenarioLogic;
		mTime = 0f;
		mCollected = false;
		transform.position = inData._StartingPosition;
		gameObject.SetActive(true);
	}

	private void Update()
	{
		if (mData == null || mCollected)
		{
			return;
		}

		mTime += Time.deltaTime;
		Vector3 direction = mData._MovementDirection.normalized;
		// Half the sweep: the distance from the start to the centre line along the direction.
		float halfRange = Mathf.Abs(Vector3.Dot(mData._StartingPosition, direction));
		float travelled = halfRange * (1f - Mathf.Cos(mTime * mData._Speed));
		Vector3 position = mData._StartingPosition - direction * travelled * Mathf.Sign(Vector3.Dot(mData._StartingPosition, direction));
		position.y += mData._FloatingValues.x * Mathf.Sin(mTime * mData._FloatingValues.y);
		transform.position = position;
	}

	private void OnTriggerEnter(Collider other)
	{
		if (mCollected || mData == null || !IsBall(other))
		{
			return;
		}

		mCollected = true;
		if (mOnCollected != null)
		{
			mOnCollected(mData._Rewards, mData._Type, transform.position, gameObject);
		}
		gameObject.SetActive(false);
	}

	private bool IsBall(Collider other)
	{
		if (mScenarioLogic != null && mScenarioLogic.ball != null && other.attachedRigidbody == mScenarioLogic.ball)
		{
			return true;
		}
		return other.gameObject.tag == "Ball";
	}
}
