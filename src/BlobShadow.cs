/*
 * Keeps a shadow object directly under a target transform each frame, pinned to a fixed height.
 * Awake caches the transform, renderer and starting height, and Initialize can later set the
 * target, height mode and scale. LateUpdate follows the target's final position for the frame and
 * hides the renderer while the target is missing.
 */
using UnityEngine;


[ExecuteInEditMode]
public class BlobShadow : MonoBehaviour
{
    public Transform target;

    public float manualGroundHeight;

    private Transform _transform;

    private Renderer _renderer;

    /// <summary>
    /// Captured in Awake, so this is the height the shadow had when the component woke, not when
    /// Initialize ran.
    /// </summary>
    private float _initialY;

    public bool useInitialPosition = true;
    public bool initialized = true;

    public bool initializeOnAwake = true;

    void Awake()
    {
        _transform = transform;
        _renderer = GetComponent<Renderer>();
        _initialY = transform.position.y;
        if(initializeOnAwake)initialized = true;
    }

    /// <summary>
    /// Writes through _transform, which Awake caches, so this must be called after Awake.
    /// </summary>
    public void Initialize(Vector3 scale, Transform target,  bool useInitialPosition, float manualGroundHeight)
    {
        this.target = target;
        this.useInitialPosition = useInitialPosition;
        this.manualGroundHeight = manualGroundHeight;
        this._transform.localScale = scale;
        initialized = true;
    }

    public void Deinitialize()
    {
        initialized = false;
    }

    
    void LateUpdate ()
    {
        // While deinitialized, the renderer's enabled state is left as it was.
        if(!initialized)return;
        
        // Hide if the target is destroyed
        if (target == null)
        {
            if (_renderer.enabled)
                _renderer.enabled = false;
            return;
        }
        else
        {
            if (!_renderer.enabled)
                _renderer.enabled = true;
        }

        // Example: target at (3, 5, 2) with useInitialPosition and _initialY 0.1 puts the shadow
        // at (3, 0.1, 2).
        var position = target.position;
        
        // Use the initial height or the ground height if useInitialPosition is false
        if (useInitialPosition)
            position.y = _initialY;
        else
            position.y = manualGroundHeight;

        _transform.position = position;
    }
}
