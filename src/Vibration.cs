/// <summary>
/// Native vibration plugin wrapper; this platform has no vibrator, so a request has no effect.
/// </summary>
public static class Vibration
{
	public static void Vibrate(long milliseconds)
	{
	}
}
