/*
 * Schedules local notifications ahead of the weekly leaderboard reset, configured as groups of
 * four strings (id, hours prior, hour of day, localisation key) under GData_Key. Gaining focus,
 * including the call from Start, cancels every configured ID. Losing focus reads the seconds left
 * until the reset from ServerTime.pGuestData.weeklyLBReset and turns them into a local reset time.
 * It then schedules each entry at the fire date Notify derives from that time.
 */
using SelneRa.SoccerHeroes.Notification;
using System;
using System.Collections.Generic;
using SelneRa;
using SelneRa.Notifications;
using UnityEngine;
public class LNotificationLBReset : MonoBehaviour
{
    private class Notify
    {
        public int ID { get; private set; }
        /// <summary>
        /// Date of which to setup time of day to fire notification past hours prior
        /// </summary>
        public float HourOfDay { get; private set; }
        public float HoursPrior { get; private set; }
        public string LocalisationKey { get; private set; }

        public Notify(int id, float hoursprior, float hourofday, string localisation_key)
        {
            this.ID = id;
            this.HoursPrior = hoursprior;
            this.HourOfDay = hourofday;
            this.LocalisationKey = localisation_key;
        }

        /// <summary>
        /// Returns notification local fire date on the event date
        /// </summary>
        /// <returns></returns>
        public DateTime GetLocalFireDate(DateTime reset_local_time)
        {
            // Steps back HoursPrior hours from the reset; unless HourOfDay is -1, it then keeps
            // only that day and sets the clock to HourOfDay. For example, a reset on Monday at
            // 03:00 with HoursPrior 24 and HourOfDay 10 gives Sunday 10:00, and with HourOfDay -1
            // it gives Sunday 03:00. With the defaults 0 and 10 the date is 10:00 on the reset day
            // itself.
            DateTime raw = reset_local_time.AddHours(-HoursPrior);
            // A config value of "-1" parses to exactly -1, so the float equality test holds for
            // that marker.
            return HourOfDay == -1 ? raw : raw.Date.AddHours(HourOfDay);
        }

        public string ToString(DateTime reset_local_time)
        {
            return "ID: " + this.ID + "\t\tLocal Time: " + this.GetLocalFireDate(reset_local_time).ToString("dd/MM/yyyy hh:mm tt") + "\t\tMessage Key: " + this.LocalisationKey;
        }
    }

    private const int SIZE_PER_SET = 4;
    private const string GData_Key = "LNotifLBReset";
    private string[] Default_Data = new string[] { "20179" , "0","10", "lnotify_lb_reset" };
    private string[] pData
    {
        get
        {
            return GameDataConfig.GetStringArray(GData_Key, Default_Data);
        }
    }

    void Start()
    {
        OnApplicationFocus(true);
    }

    void OnApplicationFocus(bool inFocus)
    {
        if(inFocus)
        {
            List<Notify> notifies = GetNotifies(pData);
            notifies.ForEach(x => LocalNotifications.CancelLocalNotification(x.ID));
        }
        else
        {
            this.Schedule(ServerTime.pGuestData.weeklyLBReset);
        }
    }

    void Schedule(long sec)
    {
        // The value is taken as seconds from now until the reset and added to the device's local
        // clock, not to server time.
        TimeSpan time = TimeSpan.FromSeconds(sec);
        DateTime reset_local_time = DateTime.Now.Add(time);
        List<Notify> notifies = GetNotifies(pData);
        // The cancel on focus gain builds its list from the same config, so only groups that parse
        // are ever scheduled or cancelled.
        notifies.ForEach(x => LocalNotifications.ScheduleLocalNotification(x.ID, x.GetLocalFireDate(reset_local_time), Localization.Get("notification_title"), Localization.Get(x.LocalisationKey), false));
    }

    private List<Notify> GetNotifies(string[] data)
    {
        List<Notify> list = new List<Notify>();
        // Returns an empty list on a count that is not a multiple of 4.
        if(data.Length % SIZE_PER_SET != 0)
        {
            CGDebug.LogError("LNotificationLBReset: data set count wrong check xml");
            return list;
        }

        // For example, the four default strings make one group; eight would make two, at indices
        // 0–3 and 4–7.
        int count = data.Length / SIZE_PER_SET;
        for(int i=0; i<count; i++ )
        {           
            int notifyID;
            if(!int.TryParse(data[i*SIZE_PER_SET],out notifyID))
            {
                CGDebug.LogError("LNotificationLBReset: Unable to parse lnotification id from data: " + data[i * SIZE_PER_SET]);
                // A bad field skips only its own group and logs the raw value.
                continue;
            }

            float hoursPrior;
            if (!float.TryParse(data[i * SIZE_PER_SET+1], out hoursPrior))
            {
                CGDebug.LogError("LNotificationLBReset: Unable to parse lnotification hours prior from data: " + data[i * SIZE_PER_SET+1]);
                continue;
            }

            float hourOfDay;
            if (!float.TryParse(data[i * SIZE_PER_SET+2], out hourOfDay))
            {
                CGDebug.LogError("LNotificationLBReset: Unable to parse lnotification hour of day from data: " + data[i * SIZE_PER_SET+2]);
                continue;
            }

            // The key is used as it stands and is resolved through Localization when scheduling.
            string locale_key = data[i * SIZE_PER_SET+3];

            Notify notify = new Notify(notifyID, hoursPrior, hourOfDay, locale_key);
            list.Add(notify);

        }

        return list;
    }

}
