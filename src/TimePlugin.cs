/// <summary>
/// Wrapper over the native time plugin; only its debug level is set by the game.
/// </summary>
public class TimePlugin
{
	private static TimePlugin mInstance;

	private int mDebug;

	public static TimePlugin GetInstance()
	{
		if (mInstance == null)
		{
			mInstance = new TimePlugin();
		}
		return mInstance;
	}

	public void SetDebug(int level)
	{
		mDebug = level;
	}
}
