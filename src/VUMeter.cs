/*
 * Passes each buffer its audio filter sees to VUController for peak metering.
 */
using UnityEngine;

public class VUMeter : MonoBehaviour 
{
	public float currentLevel;

	void Start () 
	{
	
	}
	
	void Update () 
	{
	
	}
	
	void OnAudioFilterRead(float[] audioData , int channels)
	{
		VUController.AddAudioSourceData(audioData);
	}
}
