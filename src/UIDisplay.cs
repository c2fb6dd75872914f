using UnityEngine;

/// <summary>
/// Screen measures in UI space. The UI is pixel-perfect (one UI unit per screen pixel) with its
/// origin at the centre of the screen, as NGUI panels place their widgets.
/// </summary>
public static class UIDisplay
{
	public static float ScreenWidth
	{
		get { return Screen.width; }
	}

	public static float ScreenHeight
	{
		get { return Screen.height; }
	}

	/// <summary>
	/// The last touch (or click) NGUI saw, moved from screen pixels (origin bottom left) to UI space.
	/// </summary>
	public static Vector2 GetLastTouchPositionInUISpace()
	{
		Vector2 touch = UICamera.lastTouchPosition;
		return new Vector2(touch.x - ScreenWidth * 0.5f, touch.y - ScreenHeight * 0.5f);
	}
}
