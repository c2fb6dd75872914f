/*
 * Animates a "_Saturation" float on a set of materials over duration seconds of real time. Setting
 * saturationAmount clamps and inverts the value, then restarts the coroutine, which lerps each
 * frame from the current value toward that target.
 */
using UnityEngine;
using System.Collections;

public class Saturation : MonoBehaviour {


    private float _saturationAmount;
    public static float duration = 0.25f;

    public float saturationAmount
    {
        get { return _saturationAmount; }
        set
        {
            // Example: setting 0.3 targets 0.7, and the getter later returns 0.7, the inverted
            // value.
            value = Mathf.Clamp(value, 0, 1);
            value = 1 - value;

            // Stopping by name works only because the coroutine is started by its string name.
            StopCoroutine("AnimateSaturation");
            StartCoroutine("AnimateSaturation", value);
        }
    }

    private Renderer _renderer;
    public Renderer objRenderer
    {
        get{return _renderer;}
        set{_renderer = value;}
    }

    private Material[] _materials;
    public Material[] saturationMaterial
    {
        get{return _materials;}
        set{_materials = value;}
    }

	// Use this for initialization
	void Awake () 
	{
	}

    IEnumerator AnimateSaturation(float targetSaturation)
    {
        // Real time keeps the animation running even when the time scale is zero.
        float startTime = Time.realtimeSinceStartup;
        while (true)
        {
            float percentage = (Time.realtimeSinceStartup - startTime) / Saturation.duration;

            // The start point is the value written on the previous frame, so the change eases
            // toward the target; Lerp clamps percentage at 1.
            float animatedSaturation = Mathf.Lerp(saturationAmount, targetSaturation, percentage);

            // saturationMaterial must be assigned before a value is set.
            foreach (var material in _materials)
            {
                material.SetFloat("_Saturation", animatedSaturation);
            }

            _saturationAmount = animatedSaturation;

            if (percentage >= 1)
                yield break;

            yield return null;
        }
    }
}
