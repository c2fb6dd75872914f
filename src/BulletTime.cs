/*
 * Eases Time.timeScale toward a target through one component instance, running one ramp coroutine
 * at a time: each public entry stops any running ramp before starting its own. Ramps advance by
 * TimeController.deltaTime, which Start requires to exist, and report their finish through
 * OnScaleComplete with the ramp's ScaleType. The enabled property keeps the component switched on.
 */
using UnityEngine;
using System.Collections;
using System;
using SelneRa;

public class BulletTime : MonoBehaviour
{
	public enum ScaleType { Up, Down, Linear};
	
	public static Action<ScaleType> OnScaleComplete = null;
	
	public static BulletTime Instance { get; private set; }
	
	static float timeSpentScaling;
	
	/// <summary>
	/// Reading or writing always leaves the component enabled; writing false only logs a warning.
	/// </summary>
	public new bool enabled
	{
		get
		{
			return base.enabled = true;
		}
		set
		{
			if(value==false)
			{
				SelneRa.CGDebug.LogWarning("You cannot set this to false.");
			}
			base.enabled = true;
		}
	}
	
	void Awake()
	{
		if(Instance)
		{
			throw new System.Exception("singleton error");
		}
		
		Instance = this;
	}
	
	void Start()
	{
		if(!TimeController.Instance)
		{
			throw new System.Exception("No TimeController!");
		}
	}
	
	public static void LinearScaleTime(float scale, float duration)
	{
		Instance.StopAllCoroutines();
		float initScale = Time.timeScale;
		
		timeSpentScaling = 0;
		
		Instance.StartCoroutine(Instance.LinearScale(initScale, scale, duration));
	}
	
	IEnumerator LinearScale(float initScale, float scale, float duration)
	{
		// Example: going from 1 to 0.2 over 2 seconds, at 1 second the fraction is 0.5 and
		// timeScale is 0.6; a zero duration jumps straight to the target.
		while(timeSpentScaling <= duration)
		{
			Time.timeScale = Mathf.Lerp(initScale, scale, duration > 0 ? timeSpentScaling/duration : 1f);
			timeSpentScaling+=TimeController.deltaTime;
			yield return 0;
		}
		Time.timeScale = scale;
		if(OnScaleComplete != null)
		{
			OnScaleComplete(ScaleType.Linear);
		}
		
	}
	
	
	
	public static void ScaleTime(float scale, float speed)
	{
		Instance.StopAllCoroutines();
		float initScale = Time.timeScale;
		
		// Equal scales start no ramp, so OnScaleComplete does not fire.
		if(initScale > scale)
		{
			Instance.StartCoroutine(Instance.ScaleDown(scale, speed));
		}
		else if(initScale < scale)
		{
			Instance.StartCoroutine(Instance.ScaleUp(scale, speed));
		}
	}
	
	IEnumerator ScaleUp(float scale, float speed)
	{
		while(Time.timeScale < scale - .01f)
		{
			Time.timeScale = Mathf.Lerp(Time.timeScale, scale, TimeController.deltaTime * speed);
			yield return 0;
		}
		Time.timeScale = scale;
		if(OnScaleComplete != null)
		{
			OnScaleComplete(ScaleType.Up);
		}
	}
	
	IEnumerator ScaleDown(float scale, float speed)
	{
		while(Time.timeScale > scale + .01f)
		{
			Time.timeScale = Mathf.Lerp(Time.timeScale, scale, TimeController.deltaTime * speed);
			yield return 0;
		}
		Time.timeScale = scale;
		if(OnScaleComplete != null)
		{
			OnScaleComplete(ScaleType.Down);
		}
	}
}
