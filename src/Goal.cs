/*
 * Detects whether a kicked ball scores or misses, and reports the outcome through static events.
 * Start wires the miss triggers to TriggerMiss and the goal triggers to TriggerGoal, then groups
 * the triggering colliders by index. Initialize must run before any trigger counts. The static
 * goal and miss flags then let only the first outcome through until Reset clears them. After a
 * goal, ShowHitPointSprite maps the goal collider that fired to a star count.
 */
using UnityEngine;
using System.Collections.Generic;
using SelneRa;

public class Goal : BaseBehaviour {
	
	[HideInInspector]
	public static bool goal = false;
	
	[HideInInspector]
	public static bool miss = false;
	
	private bool initialized;
	
	public CollisionAnnouncer[] NoGoalTriggerColliders;
	private CollisionAnnouncer[] mGoalTriggerCollider;
	public GameObject _GoalTriggerParent;
	public GameObject[] _TriggeringCollidersParent;
	public CollisionAnnouncer[] OuterColliders;
	public CollisionAnnouncer[] InnerCollider;
	public Collider OuterColliderJunior;
	
	public Transform bottomCenter;
	public GameObject[] hitVisualizationSprites;
	
	private int missCount = 0;
	
	// Contains list of colliders that may be triggered by the ball bouncing off of it.
	// Index determines which number of stars the collider list belongs to.
	// Ex: For 1 star, the index (key) is 0, for 2 stars, the index (key) is 1, and so on.
	private Dictionary<int, List<Collider>> mTriggeringColliders = new Dictionary<int, List<Collider>>();
	
	// Reference to the goal trigger collider that was activated.
	private Collider mTriggeredCollider;
	
	public bool testScene = false;
	private bool trackingMisses = true;
	
	public static event System.Action<Rigidbody> OnGoal;
	public static event System.Action OnMiss;
	public event System.Action OnGoodGoalViz;
	
	public static event System.Action<int> OnStarsCollected;
	
	// Use this for initialization
	void Start () {
		for (int i = 0; i < NoGoalTriggerColliders.Length; i++)
		{
			NoGoalTriggerColliders[i].OnTrigger += TriggerMiss;
		}

		// Passing true also collects announcers on inactive children, so goal triggers that start
		// hidden are still subscribed.
		mGoalTriggerCollider = _GoalTriggerParent.GetComponentsInChildren<CollisionAnnouncer>(true);
		foreach (CollisionAnnouncer c in mGoalTriggerCollider)
		{
			c.OnTrigger += TriggerGoal;
		}
		
		// Key i holds every collider under _TriggeringCollidersParent[i]; ShowHitPointSprite turns
		// that key into i + 1 stars.
		for (int i = 0; i < _TriggeringCollidersParent.Length; i++)
		{
			mTriggeringColliders.Add(i, new List<Collider>(_TriggeringCollidersParent[i].
					GetComponentsInChildren<Collider>(true)));
		}

		Reset();
	}
	
	public void Initialize() {
		Reset();
		
		HideHitPointSprite();
		
		initialized = true;
	}
	
	public void Deinitialize() {
		initialized = false;
	}

	void TriggerGoal(Collider other, Collider thisCollider) {
		// Ignores the trigger once an outcome is set, before Initialize, and for anything without
		// a non-kinematic rigidbody.
		if(goal || miss || !initialized || other.attachedRigidbody == null || other.attachedRigidbody.isKinematic) {
			return;
		}
		
		mTriggeredCollider = thisCollider;
		goal = true;
		
		// Deactivating the whole trigger parent blocks further goal triggers until Reset
		// reactivates it.
		_GoalTriggerParent.SetActive(false);
		
		Rigidbody brb = other.attachedRigidbody;
		
		if (OnGoal != null)
		{
			OnGoal(brb);
		}
		
		// Any exception while enabling colliders is only logged, and OnGoal has already fired by
		// then.
		try {
			switch(StageManager.currentStage) {
				case Stage.FTUE:
				case Stage.Indoor:
				case Stage.National:
				case Stage.OverSea:
				case Stage.SnowCliff:
				case Stage.International:
					for(int i=0; i<OuterColliders.Length; ++i) {
						OuterColliders[i].collider.enabled = true;
					}
					break;
			}
			if(StageManager.currentStage == Stage.Indoor)
				OuterColliderJunior.enabled = true;
		} catch {
			SelneRa.CGDebug.LogWarning("Not-a-big-deal warning", SelneRa.CGDebug.Mask.None, SelneRa.CGDebug.Priority.Mid);
		}
	}

	void TriggerMiss(Collider other, Collider thisCollider) {
		TriggerMissHelper();
	}
	
	// Allows for adding multiple misses.
	public void TriggerMissHelper(int misses = 1)
	{
		if (!initialized || !trackingMisses)
		{
			return;
		}

		//Extra logic for multiball to only mark one miss for hitting three triggers.
		if (PowerupManager.PowerupIsActive(PowerupType.MultiBall))
		{
			missCount += misses;
			if (missCount < 3)
			{
				return;
			}
		}
		
		if(!goal && !miss) {
			SelneRa.CGDebug.Log ("Miss", SelneRa.CGDebug.Mask.None, SelneRa.CGDebug.Priority.Low);
			
			QuestManager.Instance.QuestEventMiss();

			if (OnMiss != null)
				OnMiss();
			
			if (OnStarsCollected != null)
			{
				OnStarsCollected(0);
			}

			miss = true;
			
			try {
				// Indoor is not listed here, unlike in TriggerGoal, so its inner colliders stay
				// disabled after a miss.
				switch(StageManager.currentStage) {
					case Stage.FTUE:
					case Stage.National:
					case Stage.OverSea:
					case Stage.SnowCliff:
					case Stage.International:
						for(int i=0; i<InnerCollider.Length; ++i) {
							InnerCollider[i].collider.enabled = true;
						}
						break;
				}
			} catch {
				SelneRa.CGDebug.LogWarning("Not-a-big-deal warning", SelneRa.CGDebug.Mask.None, SelneRa.CGDebug.Priority.Mid);
			}
		}
	}
	
	/// <summary>
	/// Clears both static flags and the multiball count, turns the goal and miss colliders back
	/// into triggers, and disables the outer and inner colliders that a goal or miss enabled.
	/// </summary>
	public void Reset() {
		goal = false;
		miss = false;
		missCount = 0;
		trackingMisses = true;
		
		_GoalTriggerParent.SetActive(true);

		for (int i = 0; i < NoGoalTriggerColliders.Length; i++)
		{
			NoGoalTriggerColliders[i].collider.isTrigger = true;
			NoGoalTriggerColliders[i].Reset();
		}

		// Added just in case.
		for (int i = 0; i < mGoalTriggerCollider.Length; i++)
		{
			mGoalTriggerCollider[i].collider.isTrigger = true;
			mGoalTriggerCollider[i].Reset();
		}

		for(int i=0; i<OuterColliders.Length; ++i) {
			OuterColliders[i].collider.enabled = false;
			OuterColliders[i].Reset();
		}

		for(int i=0; i<InnerCollider.Length; ++i) {
			InnerCollider[i].collider.enabled = false;
			InnerCollider[i].Reset();
		}
		OuterColliderJunior.enabled = false;
	}

	/// <summary>
	/// Returns the star count for the collider recorded by TriggerGoal, or 0 when there are no
	/// sprites or no group holds it.
	/// </summary>
	public int ShowHitPointSprite(Vector3 posLocal, Vector3 posWorld) {
		
		if(hitVisualizationSprites.Length == 0)
		{
			return 0;
		}
		
		// Determine which trigger collider had been triggered based on lists.
		int whichId = -1;
		// The first group whose list contains the collider wins.
		for (int k = 0; k < mTriggeringColliders.Keys.Count; k++)
		{
			if (mTriggeringColliders.ContainsKey(k) && mTriggeringColliders[k].Contains(mTriggeredCollider))
			{
				whichId = k;
				break;
			}
		}

		// Only visualize goal if this is not a free kick stadium.
		if (StageManager.CurrentMatchType != MatchData.Type.FREEKICK &&
			whichId >= 0 &&
			hitVisualizationSprites[whichId] != null)
		{
			hitVisualizationSprites[whichId].SetActive(true);
		}
		
		if (whichId >= 0)
		{
			// Index 2 means three stars; a match in group 1 would return 2.
			if (whichId == 2 && OnGoodGoalViz != null)
			{
				OnGoodGoalViz();
			}
			
			if (OnStarsCollected != null)
			{
				OnStarsCollected(whichId + 1);
			}
			
			return whichId + 1;
		}
		
		return 0;
	}
	
	public void HideHitPointSprite() {
		for(int i = 0; i < hitVisualizationSprites.Length; ++i)
		{
			if(hitVisualizationSprites[i] != null)
			{
				hitVisualizationSprites[i].SetActive(false);
			}
		}
	}
}
