// Stand-in for FingerGestures: swipe directions, the swipe gesture and a recognizer that sends "OnSwipe" to its object.
using UnityEngine;

public class FingerGestures
{
	public enum SwipeDirection
	{
		None = 0,
		Right = 1 << 0,
		Left = 1 << 1,
		Up = 1 << 2,
		Down = 1 << 3,
		UpperLeftDiagonal = 1 << 4,
		UpperRightDiagonal = 1 << 5,
		LowerRightDiagonal = 1 << 6,
		LowerLeftDiagonal = 1 << 7
	}

	// The nearest of the eight directions to a move, with y pointing up.
	public static SwipeDirection GetSwipeDirection(Vector2 move)
	{
		if (move.x == 0 && move.y == 0)
		{
			return SwipeDirection.None;
		}
		float angle = Mathf.Atan2(move.y, move.x) * Mathf.Rad2Deg;
		int sector = Mathf.RoundToInt(angle / 45f);
		switch (sector)
		{
			case 0: return SwipeDirection.Right;
			case 1: return SwipeDirection.UpperRightDiagonal;
			case 2: return SwipeDirection.Up;
			case 3: return SwipeDirection.UpperLeftDiagonal;
			case 4:
			case -4: return SwipeDirection.Left;
			case -3: return SwipeDirection.LowerLeftDiagonal;
			case -2: return SwipeDirection.Down;
			default: return SwipeDirection.LowerRightDiagonal;
		}
	}
}

public class SwipeGesture
{
	public FingerGestures.SwipeDirection Direction { get; set; }
}

// Follows the pointer (Input mouse button 0): a press released at least MinDistance pixels away within MaxDuration seconds
// is a swipe, sent as the "OnSwipe" message to this object.
public class SwipeRecognizer : MonoBehaviour
{
	public float MinDistance = 50f;
	public float MaxDuration = 1f;
	public string EventMessageName = "OnSwipe";

	private bool mTracking;
	private Vector2 mStart;
	private float mStartTime;

	protected virtual void Update()
	{
		if (Input.GetMouseButtonDown(0))
		{
			mTracking = true;
			mStart = Input.mousePosition;
			mStartTime = Time.time;
		}
		else if (mTracking && Input.GetMouseButtonUp(0))
		{
			mTracking = false;
			Vector2 end = Input.mousePosition;
			float duration = Time.time - mStartTime;
			if ((end - mStart).magnitude >= MinDistance && (MaxDuration <= 0 || duration <= MaxDuration))
			{
				SwipeGesture gesture = new SwipeGesture();
				gesture.Direction = FingerGestures.GetSwipeDirection(end - mStart);
				gameObject.SendMessage(EventMessageName, gesture, SendMessageOptions.DontRequireReceiver);
			}
		}
	}
}
