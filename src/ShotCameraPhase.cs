/// <summary>
/// Phases of a shot as the shot camera follows it.
/// </summary>
public enum ShotCameraPhase
{
	Approach = 0,
	BulletTime,
	Shot
}
