/*
 * Cancels and reschedules a set of weekly local notifications read from game config. GetNotifies
 * splits the string array stored under KEY_GDATA into groups of five values (id, day of week, hour
 * of day, offset, localisation key), and each group that parses becomes a Notify. When the app
 * gains focus, including the forced call from Start, every configured ID is cancelled. When it
 * loses focus, Schedule builds the list again from the current local server time and hands each
 * entry to LocalNotifications with a localised title and body. The config array is read again on
 * every focus change.
 */
using SelneRa.SoccerHeroes.Notification;
using System;
using System.Collections.Generic;
using SelneRa;
using SelneRa.Notifications;
using System.Linq;
using UnityEngine;
public class LNotificationDayOfWeek : MonoBehaviour
{
    /// <summary>
    /// Holds one parsed config group; the setters are private, so the values are fixed once the
    /// constructor has run.
    /// </summary>
    private class Notify
    {
        public int ID { get; private set; }
        public int Offset { get; private set; }
        public float HourOfDay { get; private set; }
        public DayOfWeek DayOfWeek { get; private set; }
        public string LocalisationKey { get; private set; }

        /// <summary>
        /// Takes the day as an int and casts it to System.DayOfWeek, where 0 is Sunday and 6 is
        /// Saturday; there is no range check, so 9 becomes an unnamed enum value.
        /// </summary>
        public Notify(int id, int dayofweek,float hourofday,int offset,string localisationkey) : this(id,(DayOfWeek)dayofweek,hourofday,offset,localisationkey)
        {            
        }

        public Notify(int id,DayOfWeek dayofweek,float hourofday,int offset,string localisationkey)
        {
            this.ID = id;
            this.Offset = offset;
            this.DayOfWeek = dayofweek;
            this.HourOfDay = hourofday;  
            this.LocalisationKey = localisationkey;
        }


        public DateTime GetLocalFireDate(DateTime current_local_time)
        {      
            return DateTime.MinValue;
        }

        /// <summary>
        /// Builds the line that Schedule logs; "hh" with "tt" gives a 12-hour clock, such as 02:30
        /// PM.
        /// </summary>
        public string ToString(DateTime current_local_time)
        {
            return "ID: " + this.ID + "\t\tLocal Time: " + this.GetLocalFireDate(current_local_time).ToString("dd/MM/yyyy hh:mm tt") + "\t\tMessage Key: " + this.LocalisationKey;
        }



    }

    /// <summary>
    /// Number of config strings per notification; GetNotifies reads field k of group i at index i *
    /// 5 + k.
    /// </summary>
    private const int SIZE_PER_SET = 5;
    private const string KEY_GDATA = "LNotifDayOfWeek";
    /// <summary>
    /// Four values do not divide into groups of five, so this default makes GetNotifies return
    /// an empty list.
    /// </summary>
    private string[] Default_Data = new string[] { "201714",  "Monday","10", "lnotif_test" };
    /// <summary>
    /// Fetched from GameDataConfig on every access, with Default_Data passed as the fallback array.
    /// </summary>
    private string[] pData
    {
        get
        {
            return GameDataConfig.GetStringArray(KEY_GDATA, Default_Data);
        }
    }

    /// <summary>
    /// Runs the focus handler once as if focused, so notifications left over from the last session
    /// are cancelled at launch.
    /// </summary>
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
            // Uses the server clock, converted to the device's local time, as the reference that
            // each fire date and the debug log are built from.
            Schedule(ServerTime.pCurrentTime.ToLocalTime());
        }
    }


    void Schedule(DateTime current_time)
    {       
        List<Notify> notifies = GetNotifies(pData);
        // The last flag is false here, as in LNotificationLBReset, which also passes local dates;
        // the schedulers that pass UTC dates use true.
        notifies.ForEach(x => LocalNotifications.ScheduleLocalNotification(x.ID, x.GetLocalFireDate(current_time), Localization.Get("notification_title"), Localization.Get(x.LocalisationKey),false));

        Debug.Log("LNotif Day Of Week:\t" + (current_time.ToString("dd/MM/yyyy hh:mm tt") + " Local Time\n\n\t\t" + string.Join("\n\t\t", notifies.Select(x => "Notify " + x.ToString(current_time)).ToArray())));
    }

    private List<Notify> GetNotifies(string[] data)
    {
        List<Notify> list = new List<Notify>();
        // Returns an empty list on a bad count.
        if (data.Length % SIZE_PER_SET != 0)
        {
            CGDebug.LogError("LNotificationDayOfWeek: data set count wrong check xml");
            return list;
        }

        // Integer division: 10 strings give 2 groups, read from indices 0–4 and 5–9.
        int count = data.Length / SIZE_PER_SET;
        for (int i = 0; i < count; i++)
        {
            int id, dayofweek;
            if (!int.TryParse(data[i * SIZE_PER_SET], out id))
            {
                CGDebug.LogError("LNotificationDayOfWeek: Unable to parse lnotification id from data: " + data[i * SIZE_PER_SET]);
                // A field that fails to parse drops only its own group; later groups are still
                // read, so the list can be shorter than count.
                continue;
            }

            if (!int.TryParse(data[i * SIZE_PER_SET + 1], out dayofweek))
            {
                CGDebug.LogError("LNotificationDayOfWeek: Unable to parse lnotification day of week from data: " + data[i * SIZE_PER_SET + 1]);
                continue;
            }

            float hourOfDay;
            if (!float.TryParse(data[i * SIZE_PER_SET + 2], out hourOfDay))
            {
                CGDebug.LogError("LNotificationDayOfWeek: Unable to parse lnotification hour of day from data: " + data[i * SIZE_PER_SET + 2]);
                continue;
            }

            int offset;
            if(!int.TryParse(data[i * SIZE_PER_SET + 3],out offset))
            {
                CGDebug.LogError("LNotificationDayOfWeek: Unable to parse lnotification week offset from data: " + data[i * SIZE_PER_SET + 3]);
                continue;                
            }

            // The key is taken as it stands, without any check, and is only resolved through
            // Localization when scheduling.
            string locale_key = data[i * SIZE_PER_SET + 4];

            Notify notify = new Notify(id, dayofweek, hourOfDay, offset, locale_key);
            list.Add(notify);

        }

        return list;
    }


}
