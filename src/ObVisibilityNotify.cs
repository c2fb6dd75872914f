/*
 * Forwards renderer visibility changes to this object and its ancestors as marker messages
 * carrying the `_IsLeft` flag.
 */
using UnityEngine;

public class ObVisibilityNotify : MonoBehaviour 
{
	public bool _IsLeft;
	
	public void OnBecameInvisible () 
	{
		this.gameObject.SendMessageUpwards("OnMarkerInvisible", _IsLeft,  SendMessageOptions.DontRequireReceiver );
	}

	public void OnBecameVisible () 
	{
		this.gameObject.SendMessageUpwards("OnMarkerVisible", _IsLeft, SendMessageOptions.DontRequireReceiver );
	}
}
