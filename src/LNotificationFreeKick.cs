using UnityEngine;
using System;
using System.Globalization;
using SelneRa.Notifications;
using SelneRa.SoccerHeroes.Notification;

/// <summary>
/// Schedules a reminder for when the mini-game timer ends; it is cancelled while the app is in
/// focus.
/// </summary>
public class LNotificationFreeKick : MonoBehaviour
{
	private const int Notif_ID = 6000;
	private const string Localise_Key = "lnotify_free_kick_ready";

	void Start()
	{
		OnApplicationFocus(true);
	}

	private void OnApplicationFocus(bool inFocus)
	{
		if (inFocus)
		{
			LocalNotifications.CancelLocalNotification(Notif_ID);
		}
		else if (SelneRa.FreeKickManager.Instance != null && SelneRa.FreeKickManager.Instance.IsReady())
		{
			DateTime endtime = DateTime.MinValue;
			if (UserData.HasKey("MiniGameTimer"))
			{
				// The saved timer is parsed as UTC. Without a saved key, the end time stays
				// MinValue, so the remaining time is negative and nothing is scheduled.
				endtime = DateTime.Parse(UserData.GetData("MiniGameTimer").ToString(), null, DateTimeStyles.AdjustToUniversal);
			}
			TimeSpan remaining = endtime.Subtract(SelneRa.ServerTime.pCurrentTime);

			//schedule only if current time is > 0, sometimes server time isnt retrieved and this becomes negative value,
			//which schedules immediately also these schedules which date has elapsed (i.g. 20/20/20 20:20 (past/elapsed date))
			if(remaining.TotalSeconds > 0)
				Schedule(DateTime.UtcNow.Add(remaining));
		}
		else
		{
			Debug.Log("FreeKickManager is not ready, local notification won't be scheduled");
		}
	}

	private void Schedule(DateTime utc)
	{
        LocalNotifications.ScheduleLocalNotification(Notif_ID, utc, Localization.Get("notification_title"), Localization.Get(Localise_Key), true);
	}
}
