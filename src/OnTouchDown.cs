/*
 * On each touch that begins this frame, casts a ray from `_Camera` against one named layer. It
 * sends `OnMouseDown` to whatever it hits.
 */
using UnityEngine;

public class OnTouchDown : MonoBehaviour 
{
	public Camera _Camera;
	public string _LayerName = "Map";
	public int _Distance = 1000;

	// Update is called once per frame
	void Update () 
	{
		for (int i = 0; i < Input.touchCount; ++i)
		{
			if (Input.GetTouch(i).phase.Equals(TouchPhase.Began)) 
			{
				DoRayCast(Input.GetTouch(i).position);
			}
		}
	}
	
	void DoRayCast(Vector3 position)
	{
		RaycastHit rayCastHit = new RaycastHit();
		Ray ray = _Camera.ScreenPointToRay(position);
		// Converts the layer index into a single-bit mask, so only that layer is hit.
		int layersToRayCast = 1 << LayerMask.NameToLayer (_LayerName);
		
		if (Physics.Raycast(ray, out rayCastHit, _Distance, layersToRayCast))
		{
			// Objects without an `OnMouseDown` handler are skipped without error.
			rayCastHit.transform.gameObject.SendMessage("OnMouseDown", SendMessageOptions.DontRequireReceiver);
		}
	}
}
