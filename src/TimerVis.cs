/*
 * Shows a countdown bar by shrinking the transform's x scale from max to min as the attached
 * Timer's normalizedTime goes from 0 to 1. StartTimer shows the back and front widgets and starts
 * the timer. Reset stops and rewinds the timer and restores full width.
 */
using UnityEngine;

[RequireComponent(typeof(SelneRa.Timer))]
public class TimerVis : MonoBehaviour
{
	public UIWidget back;
	public UIWidget front;
	public SelneRa.Timer timer;

	public float min;
	public float max;

	public float scale
	{
		get
		{
			return transform.localScale.x;
		}

		set
		{
			Vector3 scale = transform.localScale;
			transform.localScale = new Vector3(value, scale.y, scale.z);
		}
	}
	
	void Awake ()
	{
		scale = max;
		Hide ();
	}
	
	void Start ()
	{
	}

	public void StartTimer (float time)
	{
		Show ();
		timer.StartTimer (time);
	}

	public void Reset ()
	{
		timer.StopTimer ();
		timer.ResetTimer ();

		scale = max;
	}

	public void Hide ()
	{
		back.enabled = front.enabled = false;
	}

	public void Show ()
	{
		back.enabled = front.enabled = true;
	}
	
	void Update ()
	{
		if (timer.count == false)
		{
			return;
		}
		
		Vector3 scale = transform.localScale;
		transform.localScale = new Vector3(Mathf.Lerp(max, min, timer.normalizedTime), scale.y, scale.z);
	}
}
