/// <summary>
/// Kinds of obstacle a scenario places between the ball and the goal: defenders and scenery.
/// </summary>
public enum ObstacleType
{
	Stone = 0,
	StationaryDefender,
	StrafingDefender,
	AlertDefender,
	WallDefender,
	Boat,
	CliffObstacles
}
