/*
 * Fades a renderer's _TintColor alpha through a timed pulse measured in unscaled real time from
 * the moment the object is enabled: transparent for delayTime, rising linearly over fadeInTime,
 * opaque for holdTime, then falling to zero over fadeOutTime.
 */
using UnityEngine;

public class GoalVisualizerAnimation : MonoBehaviour
{
	private float timeEnabled;
	
	public float delayTime;
	public float fadeInTime = 0.3f;
	public float holdTime = 0.4f;
	public float fadeOutTime = 0.3f;

	void OnEnable ()
	{
		// Re-enabling the object restarts the pulse from the delay phase.
		timeEnabled = Time.realtimeSinceStartup;
	}
	
	// Update is called once per frame
	void Update ()
	{
		Color color = GetComponent<Renderer>().material.GetColor("_TintColor");
		float timePassed = Time.realtimeSinceStartup - timeEnabled;
		float alpha;
		if (timePassed < delayTime)
		{
			alpha = 0;
		}
		else if (timePassed < delayTime+fadeInTime)
		{
			alpha = (timePassed-delayTime)/fadeInTime;
		}
		else if (timePassed < delayTime+fadeInTime+holdTime)
		{
			alpha = 1;
		}
		else
		{
			alpha = (timePassed-(delayTime+fadeInTime+holdTime))/fadeOutTime;
			alpha = Mathf.Max (0, 1-alpha);
		}
		
		color.a = Mathf.Lerp (0, 1, alpha);
		
		GetComponent<Renderer>().material.SetColor("_TintColor", color);
	}
}
