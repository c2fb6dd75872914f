/*
 * A holding scene: on start it frees unused assets and forces a collection, then after _WaitTime
 * seconds it asks the resource manager to load the pending level.
 */
using UnityEngine;
using System;
using SelneRa;

public class Transition : BaseBehaviour
{
	public static string pLevelToLoad	= String.Empty;

	public float	_WaitTime		= 0.5f;
	private float   mElapsedTime    = 0.0f;

	void Awake()
    {
		Debug.Log("Transition scene loaded : " + Time.realtimeSinceStartup);
	}

	void Start () {
		Resources.UnloadUnusedAssets();
		System.GC.Collect();
	}
	
	void Update ()
    {
		mElapsedTime += Time.deltaTime;
		if (mElapsedTime >= _WaitTime)
		{
			Debug.Log("Loading Main scene : " + Time.realtimeSinceStartup);
			// Disabling first stops Update, so the load is requested only once.
			enabled = false;
			ResourceManager.ProcessLoadLevel();
		}
	}
}
