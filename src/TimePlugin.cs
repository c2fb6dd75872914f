/// <summary>
/// Wrapper over the native time plugin; the game only sets its debug level, which nothing here reads.
/// </summary>
public class TimePlugin
{
	private static TimePlugin mInstance;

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
	}
}
