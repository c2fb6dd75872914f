using UnityEngine;

/// <summary>
/// This script, when added to an object, will activate the specified target object when the button gets clicked.
/// </summary>

[AddComponentMenu("NGUI/Interaction/Button Activate")]
public class UIButtonActivate : MonoBehaviour
{
	public GameObject target;
	public bool state = true;

	/// <summary>
	/// Sets the target to the configured state rather than toggling, so repeated clicks have no
	/// further effect; a missing target is ignored.
	/// </summary>
	void OnClick () { if (target != null) NGUITools.SetActive(target, state); }
}
