/// <summary>
/// Difficulty of an obstacle; Defender reads its ranges from the DefenderAttributes entry of the
/// same difficulty.
/// </summary>
public enum ObstaclesDifficulty
{
	Easy = 0,
	Medium,
	Hard
}
