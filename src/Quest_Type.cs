/// <summary>
/// How a quest round is limited: a number of kicks (SHOOT) or a clock (TIMER). The XML uses these
/// names.
/// </summary>
public enum Quest_Type
{
	SHOOT = 0,
	TIMER
}
