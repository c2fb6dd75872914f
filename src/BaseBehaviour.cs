using UnityEngine;

/// <summary>
/// Base of the game's plain MonoBehaviours. Keeps the old component shortcuts (collider, rigidbody)
/// that the scripts still use; they look the component up on this GameObject.
/// </summary>
public class BaseBehaviour : MonoBehaviour
{
	public Collider collider
	{
		get { return GetComponent<Collider>(); }
	}

	public Rigidbody rigidbody
	{
		get { return GetComponent<Rigidbody>(); }
	}
}
