/*
 * Draws a sphere gizmo of _Radius at the object's position, yellow normally and red when selected.
 */
using UnityEngine;

public class DebugMarker : BaseBehaviour 
{
	#region Public Properties
	public Color _Color = Color.yellow;
	public Color _SelectedColor = Color.red;

	public float _Radius = 25.0f;
	#endregion

	void Start()
	{
		// Turns the component off at startup.
		this.enabled = false;
	}
	
	public void OnDrawGizmos()
	{
		Gizmos.color = _Color;
		Gizmos.DrawSphere(transform.position, _Radius);
	}

	public void OnDrawGizmosSelected()
	{
		Gizmos.color = _SelectedColor;
		Gizmos.DrawSphere(transform.position, _Radius);
	}
}
