/// <summary>
/// Store region a build is made for; some features are off in China builds.
/// </summary>
public enum BuildRegion
{
	Global = 0,
	China
}
