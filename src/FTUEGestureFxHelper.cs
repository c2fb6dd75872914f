/*
 * Clears the walker's spline on enable, then copies the gesture panel's spline into it on the next
 * physics step where it is null.
 */
using UnityEngine;
public class FTUEGestureFxHelper : MonoBehaviour 
{

	public GesturePanel gesturePanel;
	public SplineWalker splineWalker;

	#region Message handlers

	private void OnEnable()
	{
		splineWalker.Spline = null;
	}
	

	private void FixedUpdate()
	{		
		if (splineWalker.Spline == null)
		{		
			splineWalker.Spline = gesturePanel.spline;			
		}
	}
	#endregion
}
