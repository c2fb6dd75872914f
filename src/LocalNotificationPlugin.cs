using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Wrapper over the native local-notification plugin. No OS scheduler is here, so scheduled
/// notifications are kept in memory by id until cancelled.
/// </summary>
public class LocalNotificationPlugin
{
	public class ScheduledNotification
	{
		public int ID;
		public string Title;
		public string Message;
		public DateTime FireTimeUtc;
	}

	private static LocalNotificationPlugin mInstance;

	private readonly Dictionary<int, ScheduledNotification> mScheduled = new Dictionary<int, ScheduledNotification>();
	private int mDebug;
	private bool mInitialised;

	public static LocalNotificationPlugin GetInstance()
	{
		if (mInstance == null)
		{
			mInstance = new LocalNotificationPlugin();
		}
		return mInstance;
	}

	/// <summary>
	/// The notifications the OS would show later, as its notification settings list them.
	/// </summary>
	public ICollection<ScheduledNotification> pScheduled
	{
		get { return mScheduled.Values; }
	}

	public void SetDebug(int level)
	{
		mDebug = level;
	}

	public void Init()
	{
		mInitialised = true;
	}

	public void ScheduleShortTime(string title, int id, int days, int hours, int minutes, int seconds, string message, string ticker, bool sound, bool vibrate)
	{
		if (!mInitialised)
		{
			Debug.LogWarning("LocalNotificationPlugin: Init not called, ignoring schedule of " + id);
			return;
		}

		ScheduledNotification item = new ScheduledNotification();
		item.ID = id;
		item.Title = title;
		item.Message = message;
		item.FireTimeUtc = DateTime.UtcNow.Add(new TimeSpan(days, hours, minutes, seconds));
		// A new schedule with the same id replaces the old one, as the OS alarm does.
		mScheduled[id] = item;
		if (mDebug > 0)
		{
			Debug.Log("LocalNotificationPlugin: scheduled " + id + " at " + item.FireTimeUtc.ToString("o"));
		}
	}

	public void CancelScheduledNotification(int id)
	{
		if (mScheduled.Remove(id) && mDebug > 0)
		{
			Debug.Log("LocalNotificationPlugin: cancelled " + id);
		}
	}
}
