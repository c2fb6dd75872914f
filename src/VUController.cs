using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class VUController : MonoBehaviour 
{
	public float decibelLevelMeter;
	/// <summary>
	/// Static so every VUMeter feeds one buffer; a new buffer is made in Start, so
	/// AddAudioSourceData before Start has no list to add to.
	/// </summary>
	private static List<float[]> systemSamples;
	private static float highestLevel;
	
	private void Start () 
	{
		systemSamples = new List<float[]>();
		highestLevel = 0;
		decibelLevelMeter = 0;
		StartCoroutine("LevelUpdater");
	}
	
	private void Update () 
	{
	}
	
	/// <summary>
	/// Runs on the audio thread; mixes the queued source buffers into this output, clipped at 1,
	/// and tracks the peak.
	/// </summary>
	void OnAudioFilterRead(float[] audioData , int channels)
	{
		int audioDataLength = 0;
		
		//takes array length we want to sample
		audioDataLength = audioData.Length;
		
		//sample all the different audioclips playing
		//and grab the highest value within the range we want
		//to sample all clips through
		
		foreach(float[] sample in systemSamples)
		{
			for(int i = 0; i < sample.Length; i++)
			{
				if(i < audioDataLength)
				{
					audioData[i] += sample[i];
                       
                    if(audioData[i] > 1f)
                    {
                        audioData[i] = 1f;
                    }
                    
                   if(audioData[i] > highestLevel)
                   {
                       highestLevel = audioData[i];
                   }
				}
			}
        }
        //clears samples we've just parsed through
		systemSamples = new List<float[]>();
    }
	
	public static void AddAudioSourceData(float[] dataFromSource)
	{
		float[] samples = new float[dataFromSource.Length];
		System.Array.Copy(dataFromSource, samples, dataFromSource.Length);
		systemSamples.Add(samples);
	}
	
	private IEnumerator LevelUpdater()
	{
		float levelInDecibels = 0;

		while(true)
		{
			// Peak to dBFS: a peak of 0.1 gives -20, 1 gives 0; a peak of 0 gives negative
			// infinity. The peak resets every 0.2s.
			levelInDecibels = 20 * Mathf.Log(highestLevel, 10);
			decibelLevelMeter = levelInDecibels;
			highestLevel = 0;
			yield return new WaitForSeconds(.2f);
		}
	}
}
