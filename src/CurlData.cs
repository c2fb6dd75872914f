using UnityEngine;

/// <summary>
/// The curl a flick puts on the ball: x bends it sideways, y up or down. FlickInterpreter builds it
/// up while the finger moves after impact; KickHandler and BallTracker apply it in flight.
/// </summary>
public class CurlData
{
	public Vector2 curlForce = Vector2.zero;
}
