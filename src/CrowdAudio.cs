/*
 * Holds three crowd audio clips set in the inspector and has no behaviour of its own.
 */
using UnityEngine;

public class CrowdAudio : MonoBehaviour 
{
	public AudioClip _DroneHigh;
	public AudioClip _Song;
	public AudioClip _SongLoop;

}
