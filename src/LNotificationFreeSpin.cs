/*
 * Keeps one local notification, ID 5000, in step with the free spin cooldown. It is cancelled
 * whenever the app gains focus, including at Start. On losing focus it is scheduled for the moment
 * the "Free" spin's cooldown ends, but only if SpinManager is ready and time remains.
 */
using UnityEngine;
using System;
using SelneRa;
using SelneRa.Notifications;
using SelneRa.SoccerHeroes.Notification;

public class LNotificationFreeSpin : MonoBehaviour
{
    private const int Notif_ID = 5000;
    private const string Localise_Key = "lnotify_spin_free_ready";

    void Start()
    {
        OnApplicationFocus(true);
    }

    private void OnApplicationFocus(bool inFocus)
    {
		if (inFocus == false)
        {
			if (SpinManager.pIsReady)
            {
				SelneRa.Spinner.XML.XMLSpinRuleSet.Spin freeSpin = SpinManager.GetSpinWithID("Free");
                TimeSpan remaining = SpinManager.GetCoolDownLeft(freeSpin);
                // A remaining time of zero or less means the spin is already free, so nothing is
                // scheduled.
                if (remaining.TotalSeconds > 0)
                {
                    Schedule(DateTime.UtcNow.Add(remaining));
                }
            }
            else
            {
                Debug.LogError("SpinManager is not ready, local notification won't be scheduled");
            }
        }
        else
        {
            LocalNotifications.CancelLocalNotification(Notif_ID);
        }
    }

    private void Schedule(DateTime utc)
    {
        LocalNotifications.ScheduleLocalNotification(Notif_ID, utc, Localization.Get("notification_title"), Localization.Get(Localise_Key), true);
    }
}
