/*
 * Drives the locker-room camera. Init enables it and subscribes to drag input, so the player can
 * orbit the current avatar within a yaw range, and DeInit undoes this and resets the dolly. Zoom
 * requests map an article type to a named dolly node and pass it to CameraDolly, whose completion
 * raises the matching event.
 */
using SelneRa.SoccerHeroes.Gameplay.Avatar;
using System;
using UnityEngine;

[RequireComponent(typeof(Camera))]
[RequireComponent(typeof(CameraDolly))]
public class LockerRoomCamera : MonoBehaviour
{
    public event Action OnCameraZoomInComplete;
    public event Action OnCameraZoomOutComplete;

    private CameraDolly _cameraDolly;
    private Transform mPlayerTransform; 

    public string defaultNode = "Default";
    public string headNode = "Head";
    public string torsoNode = "Shirt";
    public string legsNode = "Shorts";
    public string feetNode = "Shoes";
    public string skinNode = "Skin";
    public string customJerseyNode = "Custom Jersey";
    public string BallNode = "Ball";

    public float _SmoothSpeed = 10f;

    [Tooltip("Y Component of eular angle")]
    public float _MaxYRightRotation = 165f;

    [Tooltip("Y Component of eular angle")]
    public float _MinYLeftRotation = 145f;

    void Awake()
    {
        GetComponent<Camera>().enabled = false;
        _cameraDolly = gameObject.GetComponent<CameraDolly>();

        if(MobileUtilities.IsIPhoneX() == true)
        {
            transform.localPosition = new Vector3(-4.37f, 1.64f, -6.84f);
        }
    }

    public void Init()
    {
        GetComponent<Camera>().enabled = true;
        // The drag handler is added once per Init and removed in DeInit.
        UserInput.OnDragEvent -= HandleOnDragEvent;
        // Because the handler is removed first, a second Init without a DeInit still leaves only
        // one subscription.
        UserInput.OnDragEvent += HandleOnDragEvent;

		mPlayerTransform = AvatarManager.pCurrentPlayer.transform;
    }

    void HandleOnDragEvent(Vector2 delta)
    {
        // && binds tighter than ||, so this is two checks: a rightward drag is ignored once yaw is
        // above _MaxYRightRotation, and a leftward drag is ignored once yaw is below
        // _MinYLeftRotation.
        if ((delta.x > 0) && transform.rotation.eulerAngles.y > _MaxYRightRotation ||
            (delta.x < 0) && transform.rotation.eulerAngles.y  < _MinYLeftRotation)
        {
            return;
        }

        if (mPlayerTransform != null && gameObject.activeInHierarchy)
        {			
            // The step is _SmoothSpeed × clamp(|delta.x|, _SmoothSpeed/2, _SmoothSpeed) ×
            // deltaTime. With the default 10, a drag of 3 gives 10×5×dt and a drag of 25 gives
            // 10×10×dt, about 0.83° and 1.67° per frame at 60 fps.
            transform.RotateAround(mPlayerTransform.transform.position, ((delta.x > 0) ? Vector3.up : Vector3.down), _SmoothSpeed * Mathf.Clamp(Mathf.Abs(delta.x), _SmoothSpeed / 2, _SmoothSpeed) * Time.deltaTime);
        }
    }

    public void DeInit()
    {
        GetComponent<Camera>().enabled = false;
        UserInput.OnDragEvent -= HandleOnDragEvent;
        _cameraDolly.DeInit(true);
    }

    public string GetNodeName(ArticleType type)
    {
        switch (type)
        {
            case ArticleType.hair:
                return headNode;
            case ArticleType.shirt:
                return torsoNode;
            case ArticleType.shorts:
                return legsNode;
            case ArticleType.socks:
            // Socks and shoes share the feet node. Any type not listed falls back to defaultNode.
            case ArticleType.shoes:
                return feetNode;				
			case ArticleType.skin:
				return skinNode;
			case ArticleType.ball:
				return BallNode;
		}

        return defaultNode;
    }

    public void ZoomCameraIn(ArticleType type, Action onComplete = null)
    {
        ZoomCameraIn(GetNodeName(type), onComplete);
    }

    public void ZoomCameraIn(string nodeName, Action onComplete = null)
    {
        // Delegates cannot be changed in place, so adding onComplete to this copy builds a new
        // delegate and leaves the event untouched. With no subscribers, callback is just
        // onComplete.
        Action callback = OnCameraZoomInComplete;
        if (onComplete != null)
        {
            // The callback is combined for this zoom-in only and is not kept on the event.
            callback += onComplete;
        }
        _cameraDolly.TruckIn(nodeName, callback);
    }

    public void ZoomCameraOut()
    {
        _cameraDolly.TruckOut(OnCameraZoomOutComplete);
    }
}
