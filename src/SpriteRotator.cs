/*
 * Spins the object about its local Z axis at rotationSpeed degrees per second. It fades in through
 * a TweenAlpha from 0 to 1 every time it is enabled, and can start at a random angle.
 */
using UnityEngine;

[RequireComponent (typeof (TweenAlpha))]
public class SpriteRotator : MonoBehaviour
{
    private TweenAlpha _tweenAlpha;
    private Vector3 _rotationAxis = new Vector3(0, 0, 1);
    public float rotationSpeed = 1.0f;
    public bool randomStartRotation = true;

    void Awake()
    {
        _tweenAlpha = GetComponent<TweenAlpha>();

        if (_tweenAlpha == null)
        {
            _tweenAlpha = gameObject.AddComponent<TweenAlpha>();
        }

        // The tween is disabled here so it does not play on its own. OnEnable restarts it, so
        // every re-enable fades in again.
        _tweenAlpha.enabled = false;
        _tweenAlpha.from = 0;
        _tweenAlpha.to = 1;
    }

    void Start()
    {
        if (randomStartRotation)
        {
            RandomizeStartRotation();
        }
    }

    void OnEnable()
    {
        _tweenAlpha.ResetTween();
        _tweenAlpha.enabled = true;
    }

    void Update()
    {
        // Scaled by frame time, so the speed stays the same at any frame rate.
        transform.Rotate(_rotationAxis, Time.deltaTime*rotationSpeed);
    }

    void RandomizeStartRotation()
    {
        // The integer upper bound is exclusive, so the angle is a whole degree from 0 to 360.
        int randomZ = UnityEngine.Random.Range(0, 361);
        transform.localEulerAngles = new Vector3(0f, 0f, randomZ);
    }
}
