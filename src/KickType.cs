/// <summary>
/// How the player strikes the ball in a scenario; PrototypePlayer picks its clips by it and
/// ScenarioCamSettings its camera.
/// </summary>
public enum KickType
{
	Volley = 0,
	Header,
	LowVolley,
	HighVolley,
	ScissorKick,
	BicycleKick,
	FreeKick
}
