// Stand-in for NGUI: UIScrollView moves its content (its own transform, with the panel's clip offset) by drags and momentum.
using UnityEngine;

/// <summary>
/// Drags and momentum move its own transform and shift the panel's clip offset the opposite way, so
/// the clipped view scrolls. Press and Drag are called from outside: a press stops momentum and any
/// spring, and a release ends the drag and recenters. LateUpdate decays momentum while the view is
/// released. restrictWithinPanel is never read here, unlike NGUI, which springs the content back
/// inside the panel.
/// </summary>
public class UIScrollView : MonoBehaviour
{
	public delegate void OnDragNotification();

	public enum Movement
	{
		Horizontal,
		Vertical,
	}

	public Movement movement = Movement.Horizontal;
	public bool restrictWithinPanel = true;
	public float momentumAmount = 35f;
	[System.NonSerialized] public UICenterOnChild centerOnChild;
	[System.NonSerialized] public Vector3 currentMomentum = Vector3.zero;

	public OnDragNotification onDragStarted;
	public OnDragNotification onDragFinished;
	public OnDragNotification onMomentumMove;
	public OnDragNotification onStoppedMoving;

	protected UIPanel mPanel;
	protected bool mPressed = false;
	protected bool mDragStarted = false;
	protected bool mMoving = false;
	protected bool mStartSaved = false;
	protected Vector3 mStartPosition;

	public UIPanel panel
	{
		get
		{
			if (mPanel == null)
				mPanel = GetComponent<UIPanel>();
			return mPanel;
		}
	}

	public bool isDragging
	{
		get { return mPressed && mDragStarted; }
	}

	protected virtual void Awake()
	{
		SaveStart();
	}

	void SaveStart()
	{
		if (mStartSaved)
			return;
		mStartSaved = true;
		mStartPosition = transform.localPosition;
	}

	public virtual void MoveRelative(Vector3 relative)
	{
		SaveStart();
		transform.localPosition = transform.localPosition + relative;
		UIPanel p = panel;
		if (p != null)
			p.clipOffset = new Vector2(p.clipOffset.x - relative.x, p.clipOffset.y - relative.y);
	}

	// Moves the content back to where it started.
	public void ResetPosition()
	{
		SaveStart();
		currentMomentum = Vector3.zero;
		SpringPanel sp = GetComponent<SpringPanel>();
		if (sp != null)
			sp.enabled = false;
		MoveRelative(mStartPosition - transform.localPosition);
	}

	public void Press(bool pressed)
	{
		mPressed = pressed;
		if (pressed)
		{
			currentMomentum = Vector3.zero;
			mDragStarted = false;
			SpringPanel sp = GetComponent<SpringPanel>();
			if (sp != null)
				sp.enabled = false;
		}
		else
		{
			if (mDragStarted)
			{
				mDragStarted = false;
				if (onDragFinished != null)
					onDragFinished();
				if (centerOnChild != null && centerOnChild.enabled)
					centerOnChild.Recenter();
			}
			if (currentMomentum.sqrMagnitude > 0.0001f)
				mMoving = true;
		}
	}

	public void Drag()
	{
		if (!mPressed || UICamera.currentTouch == null)
			return;
		if (!mDragStarted)
		{
			mDragStarted = true;
			if (onDragStarted != null)
				onDragStarted();
		}
		Vector2 d = UICamera.currentTouch.delta;
		Vector3 offset = new Vector3(d.x, d.y, 0f);
		if (movement == Movement.Horizontal)
			offset.y = 0f;
		else if (movement == Movement.Vertical)
			offset.x = 0f;
		MoveRelative(offset);
		currentMomentum = Vector3.Lerp(currentMomentum, offset * (momentumAmount * 0.01f), 0.67f);
	}

	protected virtual void LateUpdate()
	{
		if (mPressed)
			return;
		SpringPanel sp = GetComponent<SpringPanel>();
		if (currentMomentum.sqrMagnitude > 0.0001f)
		{
			mMoving = true;
			MoveRelative(currentMomentum);
			currentMomentum = currentMomentum * Mathf.Exp(-9f * Time.unscaledDeltaTime);
			if (onMomentumMove != null)
				onMomentumMove();
		}
		else if (sp != null && sp.enabled)
			mMoving = true;
		else if (mMoving)
		{
			mMoving = false;
			currentMomentum = Vector3.zero;
			if (onStoppedMoving != null)
				onStoppedMoving();
		}
	}
}
