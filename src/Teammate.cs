using UnityEngine;
using SelneRa;

/// <summary>
/// Keeps a wall teammate beside its assigned Defender, driving the animator "Direction" integer
/// (-1, 0 or 1) so it strafes to follow and shadow that defender.
/// </summary>
public class Teammate : MonoBehaviour {

	public Vector3 chaseOffset;
	private float strafeDist = 1;
	public float goalDist = 1.5f;
	private float MaxRange { get { return goalDist + strafeDist; } }

	public SkinnedMeshRenderer shirt, shorts, socks, shoes, skin;
	public Animator animator;
	public Transform animatorTransform;

	public Transform shadowTarget;

	int curDir = 0;
	private int TargetDir { get { return target.animator.GetInteger("Direction"); } }

	Defender target;
	Transform targetTransform;
	Transform mTransform;
	Transform targetAnimatorTransform;
	Vector3 TargetHeading {
		get {
			if (animatorTransform == null) {
				CGDebug.LogError("animatorTransform null");
				return Vector3.zero;
			}
			if (targetAnimatorTransform == null) {
				CGDebug.LogError("animatorTransform null");
				return Vector3.zero;
			}
			return (targetAnimatorTransform.position - animatorTransform.position);
		}
	}
	/// <summary>
	/// True once the teammate is more than half a strafe distance from the target; with strafeDist
	/// 1 that is 0.5 units, compared squared as 0.25.
	/// </summary>
	private bool OutOfRange { get { return TargetHeading.sqrMagnitude > strafeDist / 2 * (strafeDist / 2); } }
	/// <summary>
	/// MaxRange is goalDist + strafeDist, 2.5 units by default, so this trips past 6.25 squared
	/// units.
	/// </summary>
	private bool OutOfMaxRange { get { return TargetHeading.sqrMagnitude > MaxRange * MaxRange; } }

	/// <summary>
	/// Compares local x against a point already converted into the animator's parent space, so the
	/// sign picks strafing left (-1) or right (1), with 0 on an exact tie.
	/// </summary>
	private int DirToTarget {
		get {
			Vector3 toLocal = animatorTransform.parent.InverseTransformPoint(targetAnimatorTransform.position);
			if (animatorTransform.localPosition.x > toLocal.x) {
				return -1;
			} else if (animatorTransform.localPosition.x < toLocal.x) {
				return 1;
			} else {
				return 0;
			}
		}
	}

	/// <summary>
	/// Needs the prefab's "Player_Model" hierarchy with the named geometry and spine bones; Find
	/// returns null and GetComponent then throws if any is absent.
	/// </summary>
	public void Initialize(Defender target) {
		
		shirt = transform.Find("Player_Model/Shirt_Geo").GetComponent<SkinnedMeshRenderer>();
		shorts = transform.Find("Player_Model/Pants_Geo").GetComponent<SkinnedMeshRenderer>();
		socks = transform.Find("Player_Model/Socks_Geo").GetComponent<SkinnedMeshRenderer>();
		shoes = transform.Find("Player_Model/Shoe_Geo").GetComponent<SkinnedMeshRenderer>();
		skin = transform.Find("Player_Model/Player_Geo").GetComponent<SkinnedMeshRenderer>();

		animator = transform.Find("Player_Model").GetComponent<Animator>();
		animatorTransform = animator.transform;

		shadowTarget = transform.Find("Player_Model/ROOT/Bip001/Bip001 Pelvis/Bip001 Spine");

		//set the materials
		shirt.materials = Singleton<Mannequin>.Instance.shirtRenderer.materials;
		shorts.materials = Singleton<Mannequin>.Instance.shortsRenderer.materials;
		socks.materials = Singleton<Mannequin>.Instance.socksRenderer.materials;
		skin.materials = ContentLoader.skinLoader.GetPlayerSkin();

		this.target = target;
		targetTransform = target.transform;
		mTransform = transform;

		// Adds the offset to the local position and writes it back as local position.
		mTransform.localPosition = mTransform.localPosition + chaseOffset;
		mTransform.rotation = targetTransform.rotation;

		targetAnimatorTransform = target.animator.transform;

		// Takes the defender's current direction so the first frame starts moving the same way.
		ChangeDir(TargetDir);

		// Depth is captured once here and forced back every frame in Update.
		initZ = animatorTransform.localPosition.z;

		initialized = true;

	}

	bool initialized;

	float initZ;
	void Update() {

		if (!initialized)
			return;

		// A frozen defender stops the teammate without touching curDir, so ChangeDir can skip a
		// later call that reuses the old value.
		if (target.IsFrozen) {
			animator.SetInteger("Direction", 0);
		} else {
			// Far beyond MaxRange the teammate heads straight for the target; between the two
			// ranges it stands still and waits.
			if (OutOfRange) {
				if (OutOfMaxRange) {
					ChangeDir(DirToTarget);
				} else {
					ChangeDir(0);
				}
			} else {
				// Inside range it only reverses when the defender moves away from centre on the
				// side it already occupies, so it stays on the inner side.
				if (TargetDir != 0) {
					if (animatorTransform.localPosition.x > 0 && TargetDir > 0) //on the right side and heading right; switch dirs
						ChangeDir(-1);
					else if (animatorTransform.localPosition.x < 0 && TargetDir < 0)//on left side and heading left, switch dirs
						ChangeDir(1);
					else
						{}
				} else {
					ChangeDir(0);
				}
			}

		}

		// Keeps the animator root from drifting forward or back under root motion; y is taken from
		// the local position and written back as local.
		animatorTransform.localPosition = new Vector3(animatorTransform.localPosition.x, animatorTransform.localPosition.y, initZ);

		
	}
	/// <summary>
	/// Writes the animator parameter only when the direction really changes.
	/// </summary>
	void ChangeDir(int d) {
		if (curDir == d)
			return;
		
		curDir = d;
		animator.SetInteger("Direction", curDir);
	}



	public void Deinitialize() {
		Resources.UnloadUnusedAssets();
		initialized = false;
	}

	void OnDrawGizmos() {
		if (!Application.isPlaying)
			return;
		Gizmos.color = Color.magenta;
		Gizmos.DrawLine(animatorTransform.position, animatorTransform.position + TargetHeading.normalized * strafeDist);

		Gizmos.color = OutOfRange ? Color.green : Color.red;
		Gizmos.DrawLine(animatorTransform.position, animatorTransform.position + animatorTransform.up * 3);
		Gizmos.DrawSphere(animatorTransform.position + animatorTransform.up * 3, .25f);
	}
}
