/// <summary>
/// How the ball moves when a shot scenario starts.
/// </summary>
public enum BallMotion
{
	Airborne = 0
}
