using System;
using System.Globalization;
using UnityEngine;

namespace SelneRa
{
	/// <summary>
	/// The game's clock. Init takes the server time (here the machine's UTC clock, at first) and from then
	/// on the time advances with the engine's real time, so a stepped engine moves it too.
	/// pGuestData holds the seconds left until the daily and weekly leaderboard resets.
	/// </summary>
	public static class ServerTime
	{
		public class GuestData
		{
			public long dailyLBReset;
			public long weeklyLBReset;
		}

		public static DateTime mStartTime = DateTime.UtcNow;

		private static bool mIsReady = false;
		private static DateTime mServerTimeAtSync = DateTime.UtcNow;
		private static float mRealtimeAtSync = 0f;
		private static GuestData mGuestData;

		public static bool pIsReady
		{
			get { return mIsReady; }
		}

		public static DateTime pCurrentTime
		{
			get { return mServerTimeAtSync.AddSeconds(Time.realtimeSinceStartup - mRealtimeAtSync); }
		}

		public static string pCurrentTimeString
		{
			get { return pCurrentTime.ToString(CultureInfo.InvariantCulture); }
		}

		public static GuestData pGuestData
		{
			get { return mGuestData; }
		}

		// The first call takes the machine's clock; a later one (the app back in front) the clock as the engine's
		// real time carried it, which runs on while the app is in the background, as the server's clock does.
		public static void Init()
		{
			SetServerTime(mIsReady ? pCurrentTime : DateTime.UtcNow);
		}

		/// <summary>
		/// Takes a time the server reported as now, and works out the leaderboard reset countdowns
		/// (daily at 00:00 UTC, weekly on Monday 00:00 UTC).
		/// </summary>
		public static void SetServerTime(DateTime inServerTime)
		{
			mServerTimeAtSync = inServerTime.Kind == DateTimeKind.Local ? inServerTime.ToUniversalTime() : inServerTime;
			mRealtimeAtSync = Time.realtimeSinceStartup;

			DateTime now = mServerTimeAtSync;
			DateTime nextDay = now.Date.AddDays(1);
			int daysToMonday = ((int)DayOfWeek.Monday - (int)now.DayOfWeek + 7) % 7;
			DateTime nextMonday = now.Date.AddDays(daysToMonday == 0 ? 7 : daysToMonday);

			if (mGuestData == null)
			{
				mGuestData = new GuestData();
			}
			mGuestData.dailyLBReset = (long)Math.Ceiling((nextDay - now).TotalSeconds);
			mGuestData.weeklyLBReset = (long)Math.Ceiling((nextMonday - now).TotalSeconds);
			mIsReady = true;
		}
	}
}
