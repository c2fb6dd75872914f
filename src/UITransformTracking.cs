using UnityEngine;

//Currently written for NGUI but the same could be accomplished with standard Unity UI
public class UITransformTracking : MonoBehaviour
{
    public Camera sceneCamera;
	//If using world camera set this first
    public Camera uiCamera;
	//If using overlay set to null

    public Transform target;
	//Basic target
    public Vector3 worldOffset;
	//3D world offset in addition to any world offset from pixel offset
    public Vector3 pixelOffset;
	//2D Pixel offset for position in screen

	public float smoothSpeed = 7.5f;

    private Vector3 _screenPosition;
    private Transform _transform;

    void Awake()
    {
        _transform = transform;
    }

    void Update()
    {
        // Needs target and both cameras; with any missing the element stays where it is.
        if (!target || !sceneCamera || !uiCamera)
            return;

        Vector3 targetScreenPos = sceneCamera.WorldToScreenPoint(target.position);
        // Keeps this element's own z so only x and y follow the target.
        _screenPosition = new Vector3(targetScreenPos.x, targetScreenPos.y, _transform.position.z);
        // Lerps toward the target each frame; with smoothSpeed 7.5 at 60 fps it closes about 12.5%
        // of the gap per frame.
        _transform.position = Vector3.Lerp(_transform.position,(uiCamera.ScreenToWorldPoint(_screenPosition + pixelOffset) + worldOffset) ,Time.deltaTime * smoothSpeed);
    }
}
