using System;

/// <summary>
/// Formats countdowns (in seconds) for the UI and gives the Unix time.
/// </summary>
public static class TimeUtilities
{
	private static readonly DateTime EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	/// <summary>
	/// "HH:MM:SS", or "Dd HH:MM:SS" from a day on. Negative times show as zero.
	/// </summary>
	public static string GetTimerString(long inSeconds)
	{
		TimeSpan span = TimeSpan.FromSeconds(Math.Max(0, inSeconds));
		if (span.Days > 0)
		{
			return string.Format("{0}d {1:00}:{2:00}:{3:00}", span.Days, span.Hours, span.Minutes, span.Seconds);
		}
		return string.Format("{0:00}:{1:00}:{2:00}", span.Hours, span.Minutes, span.Seconds);
	}

	/// <summary>
	/// The two largest units: "2d 5h", "5h 3m", "3m 20s" or "20s".
	/// </summary>
	public static string GetTimerStringShort(long inSeconds)
	{
		TimeSpan span = TimeSpan.FromSeconds(Math.Max(0, inSeconds));
		if (span.Days > 0)
		{
			return string.Format("{0}d {1}h", span.Days, span.Hours);
		}
		if (span.Hours > 0)
		{
			return string.Format("{0}h {1}m", span.Hours, span.Minutes);
		}
		if (span.Minutes > 0)
		{
			return string.Format("{0}m {1}s", span.Minutes, span.Seconds);
		}
		return string.Format("{0}s", span.Seconds);
	}

	/// <summary>
	/// Seconds since 1970-01-01 UTC by the server clock.
	/// </summary>
	public static long GetEpochTime()
	{
		return (long)(SelneRa.ServerTime.pCurrentTime.ToUniversalTime() - EPOCH).TotalSeconds;
	}
}
