// Stand-in for NGUI: UIEventListener turns the messages UICamera sends to its object into delegate calls.
using UnityEngine;

/// <summary>
/// Get adds the component when it is missing. Each message handler passes this object to its
/// delegate, and the drag-over and drag-out handlers drop the dragged object they receive.
/// </summary>
public class UIEventListener : MonoBehaviour
{
	public delegate void VoidDelegate(GameObject go);
	public delegate void BoolDelegate(GameObject go, bool state);
	public delegate void FloatDelegate(GameObject go, float delta);
	public delegate void VectorDelegate(GameObject go, Vector2 delta);
	public delegate void ObjectDelegate(GameObject go, GameObject obj);

	public VoidDelegate onClick;
	public VoidDelegate onClickBegin;
	public VoidDelegate onDoubleClick;
	public BoolDelegate onHover;
	public BoolDelegate onPress;
	public BoolDelegate onSelect;
	public FloatDelegate onScroll;
	public VoidDelegate onDragStart;
	public VectorDelegate onDrag;
	public VoidDelegate onDragOver;
	public VoidDelegate onDragOut;
	public VoidDelegate onDragEnd;
	public ObjectDelegate onDrop;

	void OnClickBegin() { if (onClickBegin != null) onClickBegin(gameObject); }
	void OnClick() { if (onClick != null) onClick(gameObject); }
	void OnDoubleClick() { if (onDoubleClick != null) onDoubleClick(gameObject); }
	void OnHover(bool isOver) { if (onHover != null) onHover(gameObject, isOver); }
	void OnPress(bool isPressed) { if (onPress != null) onPress(gameObject, isPressed); }
	void OnSelect(bool selected) { if (onSelect != null) onSelect(gameObject, selected); }
	void OnScroll(float delta) { if (onScroll != null) onScroll(gameObject, delta); }
	void OnDragStart() { if (onDragStart != null) onDragStart(gameObject); }
	void OnDrag(Vector2 delta) { if (onDrag != null) onDrag(gameObject, delta); }
	void OnDragOver(GameObject dragged) { if (onDragOver != null) onDragOver(gameObject); }
	void OnDragOut(GameObject dragged) { if (onDragOut != null) onDragOut(gameObject); }
	void OnDragEnd() { if (onDragEnd != null) onDragEnd(gameObject); }
	void OnDrop(GameObject go) { if (onDrop != null) onDrop(gameObject, go); }

	public static UIEventListener Get(GameObject go)
	{
		UIEventListener listener = go.GetComponent<UIEventListener>();
		if (listener == null)
			listener = go.AddComponent<UIEventListener>();
		return listener;
	}
}
