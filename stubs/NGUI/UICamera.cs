// Stand-in for NGUI: UICamera delivers touch events (OnPress, OnClickBegin, OnClick, the drags) to objects by SendMessage.
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public class MouseOrTouch
	{
		public Vector2 pos;
		public Vector2 delta;
		public Vector2 totalDelta;
	}

	public delegate void VoidDelegate(GameObject go);
	public delegate void BoolDelegate(GameObject go, bool state);

	public static VoidDelegate onClick;
	public static BoolDelegate onPress;

	public static GameObject fallThrough;
	public static GameObject genericEventHandler;
	public static GameObject hoveredObject;
	static Camera mCurrentCamera;
	public static MouseOrTouch currentTouch;
	public static Vector2 lastTouchPosition;

	public static Camera currentCamera
	{
		get { return mCurrentCamera != null ? mCurrentCamera : Camera.main; }
		set { mCurrentCamera = value; }
	}

	public static bool isOverUI
	{
		get { return hoveredObject != null && hoveredObject != fallThrough; }
	}

	public static void Notify(GameObject go, string funcName, object obj)
	{
		if (go != null && go.activeInHierarchy)
		{
			if (obj == null)
				go.SendMessage(funcName, SendMessageOptions.DontRequireReceiver);
			else
				go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
		}
		if (genericEventHandler != null && genericEventHandler != go)
		{
			if (obj == null)
				genericEventHandler.SendMessage(funcName, SendMessageOptions.DontRequireReceiver);
			else
				genericEventHandler.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
		}
	}

	// A touch is cast against colliders: an inactive or disabled one, or one scaled down to nothing, is never hit.
	public static bool CanTouch(GameObject go)
	{
		if (go == null || !go.activeInHierarchy)
			return false;
		Vector3 scale = go.transform.lossyScale;
		if (scale.x == 0f || scale.y == 0f)
			return false;
		Collider col = go.GetComponent<Collider>();
		return col == null || col.enabled;
	}

	// A tap on go as a touch gives it: OnPress(true), OnPress(false), OnClickBegin, OnClick (null taps the fall-through object).
	public static bool Click(GameObject go)
	{
		if (go != null && !CanTouch(go))
			return false;
		GameObject target = go != null ? go : fallThrough;
		if (target == null)
			return false;
		BeginTouch(go);
		Notify(target, "OnPress", true);
		if (onPress != null)
			onPress(target, true);
		Notify(target, "OnPress", false);
		if (onPress != null)
			onPress(target, false);
		Notify(target, "OnClickBegin", null);
		if (onClick != null)
			onClick(target);
		Notify(target, "OnClick", null);
		EndTouch();
		return true;
	}

	static GameObject mSelected;

	// The object that has the keyboard (an input field being typed in): a change tells the old one
	// OnSelect(false) and the new one OnSelect(true).
	public static GameObject selectedObject
	{
		get { return mSelected; }
		set
		{
			if (mSelected == value)
				return;
			GameObject old = mSelected;
			mSelected = value;
			if (old != null)
				Notify(old, "OnSelect", false);
			if (value != null)
				Notify(value, "OnSelect", true);
		}
	}

	static GameObject mPressed;
	static bool mDragging;

	// A finger down, moved or up at pos on go (null: on no widget, the fall-through object), as the camera
	// delivers a touch: OnPress on down; OnDragStart, then OnDrag with each move's delta; OnDragEnd and
	// OnPress(false) on release. currentTouch holds the touch's position and its total drag meanwhile.
	public static void Touch(GameObject go, TouchPhase phase, Vector2 pos)
	{
		if (phase == TouchPhase.Began)
		{
			mPressed = go != null ? go : fallThrough;
			mDragging = false;
			BeginTouch(go);
			currentTouch.pos = pos;
			Notify(mPressed, "OnPress", true);
			return;
		}
		if (currentTouch == null)
			return;
		currentTouch.delta = pos - currentTouch.pos;
		currentTouch.pos = pos;
		if (phase == TouchPhase.Moved)
		{
			currentTouch.totalDelta += currentTouch.delta;
			if (!mDragging)
				Notify(mPressed, "OnDragStart", null);
			mDragging = true;
			Notify(mPressed, "OnDrag", currentTouch.delta);
			return;
		}
		if (mDragging)
			Notify(mPressed, "OnDragEnd", null);
		Notify(mPressed, "OnPress", false);
		EndTouch();
	}

	static void BeginTouch(GameObject hovered)
	{
		hoveredObject = hovered;
		currentTouch = new MouseOrTouch();
		currentTouch.pos = lastTouchPosition;
	}

	static void EndTouch()
	{
		lastTouchPosition = currentTouch.pos;
		currentTouch = null;
		hoveredObject = null;
	}
}
