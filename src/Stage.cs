/// <summary>
/// Stages (cities) of the career map, then the special match kinds and tier names. The first
/// five values are the career stages in enum order (ScenarioManager and FieldCameraController
/// index by value; CareerMap shows SnowCliff and OverSea in swapped order).
/// </summary>
public enum Stage
{
	INVALID = -2,
	NONE = -1,
	Street = 0,
	Indoor,
	Underground,
	OverSea,
	SnowCliff,
	National,
	International,
	Outdoor,
	Career = 100,
	FTUE = 9,
	Beginner,
	Bronze,
	A
}
