/*
 * Relays NGUI input notifications to static events so other code can listen without a reference to
 * this object. Awake registers the first instance as the static singleton and sets it as
 * UICamera.fallThrough, so it receives events that no other object handled. Alongside the relays,
 * it tracks whether a press is held and the latest drag delta, and clears both on release.
 */
using System;
using UnityEngine;

public class UserInput : MonoBehaviour
{
		public static event Action<bool> OnHoverEvent;
		public static event Action OnPressEvent;
		public static event Action OnReleaseEvent;

		public static event Action<bool> OnSelectEvent;

		public static event Action OnClickEvent;
		public static event Action OnDoubleClickEvent;

		public static event Action<Vector2> OnDragEvent;
		public static event Action<GameObject> OnDropEvent;

		public static event Action<string> OnInputEvent;
		public static event Action<bool> OnToolTipEvent;

		public static event Action<float> OnScrollEvent;

		public static event Action<KeyCode> OnKeyEvent;

	

		private static UserInput _instance = null;
		private bool _isDown = false;
		private bool _isDrag = false;
		private Vector2 _deltaPosition = Vector2.zero;



		/// <summary>
		/// These static getters read the singleton and throw a NullReferenceException if no
		/// instance has run Awake yet.
		/// </summary>
		public static bool IsDown
		{
				get { return _instance._isDown; }
		}

		public static bool IsDrag
		{
				get { return _instance._isDrag; }
		}

		public static Vector2 DeltaPosition
		{
				get { return _instance._deltaPosition; }
		}

		public static UserInput Instance
		{
				get { return _instance; }
		}



		void Awake()
		{
				// A later UserInput keeps running but never replaces the first as the static
				// instance, though it still takes over fallThrough.
				if (_instance == null) {
						_instance = this;
				}
				UICamera.fallThrough = gameObject;
		}


		void OnHover (bool isOver)
		{
			if (OnHoverEvent != null) {
				OnHoverEvent (isOver);
			}
		}

		void OnPress (bool isDown)
		{
			_isDown = isDown;
			if (isDown) {
				if (OnPressEvent != null) {
					OnPressEvent ();
				}
			} else {
				_deltaPosition = Vector2.zero;	
				_isDrag = false;
				if (OnReleaseEvent != null) {
					OnReleaseEvent ();
				}
			}
		}

		void OnSelect (bool selected)
		{
			if (OnSelectEvent != null) {
				OnSelectEvent (selected);
			}
		}

		void OnClick ()
		{
			if (OnClickEvent != null) {
				OnClickEvent ();
			}
		}

		void OnDoubleClick ()
		{
			if (OnDoubleClickEvent != null) {
				OnDoubleClickEvent ();
			}
		}

		void OnDrag (Vector2 delta)
		{
			_deltaPosition = delta;
			_isDrag = true;
			if (OnDragEvent != null) {
				OnDragEvent (delta);
			}
		}

		void OnDrop (GameObject obj)
		{
			// A drop ends a drag the same way a release does, resetting the delta and drag flag.
			_deltaPosition = Vector2.zero;
			_isDrag = false;
			if (OnDropEvent != null) {
				OnDropEvent (obj);
			}
		}

		void OnInput (string text)
		{
			if (OnInputEvent != null) {
				OnInputEvent (text);
			}
		}

		void OnTooltip (bool show)
		{
			if (OnToolTipEvent != null) {
				OnToolTipEvent (show);
			}
		}

		void OnScroll (float delta)
		{
			if (OnScrollEvent != null) {
				OnScrollEvent (delta);
			}
		}

		void OnKey (KeyCode key)
		{
			if (OnKeyEvent != null) {
				OnKeyEvent (key);
			}
		}



		public static Vector2 GetPosition (int fingerID = 0)
		{
				// Returns the given touch's screen position, or Vector2.zero when nothing touches
				// the screen; a fingerID at or above touchCount makes GetTouch throw.
				if (Input.touchCount > 0) {
						return Input.GetTouch (fingerID).position;
				}
				return Vector2.zero;
		}
}
