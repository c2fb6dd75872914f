/*
 * Plays one sound effect when an object named Ball collides with or enters this object, or when an
 * assigned announcer raises its collision or trigger event. With an announcer set, Start
 * subscribes a single handler and the local Unity callbacks do nothing. Without one, those
 * callbacks play the sound directly. The volume can fall off linearly with distance from the main
 * camera.
 */
using System;
using UnityEngine;
using SelneRa;
using UnityEngine.Assertions;

public class CollisionAudioController : MonoBehaviour
{
	public string audioID;
	public CollisionAnnouncer announcer;
	public bool useOnTrigger;

	public bool useVolumeScale;
	public float maxAudibleDistance = 80f;


	private void Start()
	{
		// Subscription happens once, here, so audioID and announcer must already be set when Start
		// runs. useOnTrigger decides which one of the two events is used.
		if (audioID != null && announcer != null) {
			if (useOnTrigger) {
				announcer.OnTrigger += PlayTriggerSound;
			} else {
				announcer.OnCollision += PlayCollisionSound;
			}
		}
	}

	private void OnCollisionEnter(Collision collision)
	{
		// The name check ignores case, so "ball" or "BALL" also match.
		if (collision.gameObject.name.Equals ("Ball", StringComparison.OrdinalIgnoreCase) && announcer == null) {
			PlayCollisionSound(collision, this.gameObject);
		}
	}

	private void OnTriggerEnter(Collider col)
	{
		if (col.gameObject.name.Equals ("Ball", StringComparison.OrdinalIgnoreCase) && announcer == null) {
			PlayTriggerSound(this.GetComponent<Collider>(), col);
		}
	}

	private void PlayCollisionSound(Collision collision, GameObject thisObject)
	{
		float vol = 0;

		if (useVolumeScale) {
			vol = getVolumeScale ();
			// A scale of zero skips playback. That happens at or beyond maxAudibleDistance, or
			// when there is no main camera.
			if (vol > 0) {
				SelneRa.AudioController.PlaySFX (audioID, false, "SFX", vol);
			}
		} else {
			SelneRa.AudioController.PlaySFX (audioID, false, "SFX");
		}

		CGDebug.Log ("Played Collision sound " + audioID + ".", CGDebug.Mask.None, CGDebug.Priority.Low);
	}

	private void PlayTriggerSound(Collider col1, Collider col2)
	{
		float vol = 0;

		if (useVolumeScale) {
			vol = getVolumeScale ();
			if(vol > 0) {
				SelneRa.AudioController.PlaySFX (audioID, false, "SFX", vol);
			}
		} else {
			SelneRa.AudioController.PlaySFX (audioID, false, "SFX");
		}

		CGDebug.Log ("Played Trigger sound " + audioID + ".", CGDebug.Mask.None, CGDebug.Priority.Low);
	}

	private float getVolumeScale() {
		float dist = 0;
		float vol = 0;

		if (Camera.main != null) {
			dist = Vector3.Distance (gameObject.transform.position, Camera.main.transform.position);
			if (dist < maxAudibleDistance) {
				// The falloff is linear. With the default of 80, a distance of 20 gives 1 - 20/80
				// = 0.75, and a distance of 0 gives full volume 1.
				vol = (1 - (dist / maxAudibleDistance));
			}

			CGDebug.Log ("Object " + gameObject.name + " is " + dist + " away from the Main Camera. Setting volume to " + vol + ".", CGDebug.Mask.None, CGDebug.Priority.Low);
		}

		return vol;
	}
}
