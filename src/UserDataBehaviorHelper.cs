using UnityEngine;

/// <summary>
/// Component with empty Start and Update, so it adds no behaviour to the object it sits on.
/// </summary>
public class UserDataBehaviorHelper : MonoBehaviour {
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {	
	}
}
