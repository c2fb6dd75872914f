/// <summary>
/// The side a defender moves to when reacting to the ball; NONE when he stays put.
/// </summary>
public enum ReactDirection
{
	NONE = 0,
	LEFT,
	RIGHT,
	UP
}
