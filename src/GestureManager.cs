/*
 * Picks one child of this object to show as the gesture spline, chosen at random, by index or by
 * name, and deactivates every other child.
 */
using System;
using UnityEngine;
using SelneRa;

public class GestureManager : MonoBehaviour
{	
	public CurvySpline ActivateGestureSpline()
	{
		// Random.Range with int bounds excludes the upper bound, so any child index can come out.
		int rand = UnityEngine.Random.Range(0,transform.childCount);
		return ActivateGestureSpline(rand);
	}

	public CurvySpline ActivateGestureSpline(int splineIndex)
	{
		CurvySpline spline = null;

		for (int i = 0; i < transform.childCount; i++ )
		{
			Transform child = transform.GetChild(i);
			if(i == splineIndex)
			{
				spline = child.GetComponent<CurvySpline>();
				spline.gameObject.SetActive(true);
			}
			else
				child.gameObject.SetActive(false);
		}

		return spline;
	}

	public CurvySpline ActivateGestureSpline(string splineName)
	{
		for (int i = 0; i < transform.childCount; i++ )
		{
			Transform child = transform.GetChild(i);
			if(child.name == splineName)
			{
				return ActivateGestureSpline(i);
			}
		}
		CGDebug.LogError("told to show gesture, doesn't exist", CGDebug.Mask.None, CGDebug.Priority.High);
		// An unknown name logs an error and falls back to the first child.
		return ActivateGestureSpline(0);
	}
}
