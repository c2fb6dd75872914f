/*
 * Fades the object from alpha 0 to 1 each time it is enabled, then turns the particle object on
 * when the fade ends. Disabling the object turns the particles off again.
 */
using UnityEngine;

[RequireComponent(typeof(TweenAlpha))]
public class VaultOptionButton : MonoBehaviour 
{
	public GameObject _ParticleSystem;
	
	TweenAlpha _tweenAlpha;

	// Use this for initialization
	void Awake () 
	{
		_tweenAlpha = GetComponent<TweenAlpha>();
		_tweenAlpha.enabled = false;
		// The tween calls EnableParticles by name on this object when it finishes, so renaming
		// that method breaks the link.
		_tweenAlpha.eventReceiver = gameObject;
		_tweenAlpha.callWhenFinished = "EnableParticles";
		_tweenAlpha.from = 0;
		_tweenAlpha.to = 1;
		if(_ParticleSystem != null)
			_ParticleSystem.SetActive(false);
		else
			Debug.LogError ("Please assign _ParticleSystem under : " + name);
	}

	void OnEnable()
	{
		// Restarts the fade from alpha 0 on every enable.
		_tweenAlpha.ResetTween();
		_tweenAlpha.enabled = true;
	}

	void OnDisable()
	{
		if(_ParticleSystem != null)
			_ParticleSystem.SetActive(false);
	}
	
	void EnableParticles()
	{
		if(_ParticleSystem != null)
			_ParticleSystem.SetActive(true);
	}
}
