/*
 * A singleton that publishes time values measured with Time.realtimeSinceStartup, so they ignore
 * Time.timeScale; Timer reads deltaTime from it. Awake seeds the statics from Unity's scaled
 * clock. After that, Update and FixedUpdate overwrite them with the real-time gap since their
 * previous call. The enabled override keeps the component enabled and warns if false is assigned.
 */
using UnityEngine;
using SelneRa;

public class TimeController : MonoBehaviour
{
    public static TimeController Instance { get; private set; }

	public static float time { get; private set; }
	public static float deltaTime { get; private set; }
    public static float fixedTime { get; private set; }
    public static float fixedDeltaTime { get; private set; }

    static float _prevTime = 0;
    static float _prevFixedTime;

    public new bool enabled
    {
        get { return (base.enabled = true); }
        set {
            if (value == false)
                SelneRa.CGDebug.LogWarning("You cannot set this to false.", SelneRa.CGDebug.Mask.None, SelneRa.CGDebug.Priority.Mid);

            base.enabled = true;
        }
    }

    void Awake()
    {
        // A second instance throws on Awake.
        if (Instance)
            throw new System.Exception("singleton error");

        Instance = this;

        _prevTime = Mathf.Clamp(Time.time - Time.deltaTime, 0.0f, float.MaxValue);
        _prevFixedTime = Mathf.Clamp(Time.fixedTime - Time.fixedDeltaTime, 0.0f, float.MaxValue);

        time = Time.time;
        deltaTime = Time.deltaTime;
        fixedTime = Time.fixedTime;
        fixedDeltaTime = Time.fixedDeltaTime;
    }

    void FixedUpdate()
    {
        fixedTime = Time.realtimeSinceStartup;
        fixedDeltaTime = fixedTime - _prevFixedTime;
        _prevFixedTime = fixedTime;
    }

    void Update()
    {
        time = Time.realtimeSinceStartup;
        deltaTime = time - _prevTime;
        _prevTime = time;
    }
}
