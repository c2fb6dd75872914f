/*
 * Static facade over a lazily created singleton. It tracks local notifications in a
 * NotificationData list loaded from PlayerPrefs JSON, and drives device plugins for scheduling and
 * cancelling. Init must run first: it hooks pause and quit events, loads saved data and sets up
 * the plugins. Until then, or while UserData.pInstance is null, the public schedule and cancel
 * calls log an error and return -1. ScheduleLocalNotification and CancelLocalNotification call the
 * plugin directly and never touch the tracked list.
 */
using UnityEngine;
using System;
using SelneRa.Notifications.Local;
using System.Collections.Generic;

namespace SelneRa.Notifications
{
	public class LocalNotifications
	{

		/// <summary>
		/// Set by Initialise; the static plugin methods below dereference it, so Init must have run
		/// before they are called.
		/// </summary>
		private static LocalNotificationPlugin localNotificationPlugin;
		private static TimePlugin timePlugin;

	#region Public

		public static bool pIsReady
		{
			// mData is assigned only in Initialise, so this stays false until Init runs, and also
			// if loading yields null.
			get { return pInstance.mData != null && UserData.pInstance != null ;}
		}

		public static void Init()
		{
            pInstance.Initialise ();
		}

		public static int Schedule ( string alertAction, string alertBody, int seconds, string tag = "")
		{
			return Schedule (alertAction, alertBody, (long) seconds, tag);
		}

		public static int Schedule ( string alertAction, string alertBody, double seconds, string tag = "")
		{
			// Casting truncates toward zero, so 2.9 seconds schedules at 2.
			return Schedule (alertAction, alertBody, (long) seconds, tag);
		}

		public static int Schedule ( string alertAction, string alertBody, long seconds, string tag = "")
		{
            
            // The fire date is kept in UTC to match NotificationItem.pHasExpired.
            DateTime fireDate = DateTime.UtcNow.AddSeconds( (double) seconds );

			return Schedule ( alertAction, alertBody, fireDate, tag);
		}

		public static int Schedule ( string alertAction, string alertBody, DateTime fireDate, string tag = "")
		{
			if( !LocalNotifications.pIsReady )
			{
				LogError("Is not ready, ignoring call");
				return -1;
			}

			// Returns the generated ID, or -1 when notifications are disabled in UserData. A
			// duplicate still returns its newly generated ID even though no item was added.
			return pInstance.ImplSchedule( fireDate, alertAction, alertBody, tag);
		}

		public static int CancelWithTag( string tag)
		{
			if( !LocalNotifications.pIsReady )
			{
				LogError("Is not ready, ignoring call");
				return -1;
			}

			// Returns 0 when every match was removed and the negated failure count otherwise; an
			// unmatched tag returns 0.
			int errors = 0;
			// Uses ==, so a null tag matches only items whose _Tag is null, not those with an
			// empty tag.
			List<NotificationItem> items = LocalNotifications.pInstance.mData.pNotifications.FindAll( x => x._Tag == tag);
			Log( items.Count + " items found with tag: " + tag + ", going to remove");

			if( items.Count > 0 )
			{
				// The plugin-wide cancel runs once, and only when something matched, before the
				// tracked items are removed.
				pInstance.PluginCancelAll();
			}

			foreach( NotificationItem item in items)
			{
				if( LocalNotifications.pInstance.ImplCancel( item.pID) != 0)
				{
					errors++;
				}
			}

			return errors * -1;
		}

		public static int Cancel( int id)
		{
			if( !LocalNotifications.pIsReady )
			{
				LogError("Is not ready, ignoring call");
				return -1;
			}

			// Unlike the filtered cancels, this calls the plugin even when the ID is not tracked.
			pInstance.PluginCancelAll();
			return LocalNotifications.pInstance.ImplCancel( id);
		}

		public static int CancelWithBody(string body)
		{
			if( !LocalNotifications.pIsReady )
			{
				LogError("Is not ready, ignoring call");
				return -1;
			}

			int errors = 0;
			List<NotificationItem> items = pInstance.mData.pNotifications.FindAll( x => x._AlertBody == body);

			if( items.Count > 0 )
			{
				pInstance.PluginCancelAll();
			}

			foreach( NotificationItem item in items)
			{
				if( pInstance.ImplCancel( item.pID) != 0)
				{
					errors++;
				}
			}

			return errors * -1;
		}

		public static int CancelWithTitle(string title)
		{
			if( !LocalNotifications.pIsReady )
			{
				LogError("Is not ready, ignoring call");
				return -1;
			}

			int errors = 0;
			// "Title" here is the alert action text.
			List<NotificationItem> items = pInstance.mData.pNotifications.FindAll( x => x._AlertAction == title);

			if( items.Count > 0 )
			{
				pInstance.PluginCancelAll();
			}

			foreach( NotificationItem item in items)
			{
				if( pInstance.ImplCancel( item.pID) != 0)
				{
					errors++;
				}
			}

			return errors * -1;
		}

		public static void CancellAll()
		{
			if( !LocalNotifications.pIsReady )
			{
				LogError("Is not ready, ignoring call");
				return;
			}

			LocalNotifications.pInstance.ImplCancelAll();
		}

	#endregion

	#region Internal

		private static LocalNotifications mInstance;
		private static LocalNotifications pInstance
		{
			get
			{
				if( mInstance == null)
				{
					mInstance = new LocalNotifications();
				}

				return mInstance;
			}
		}

		private NotificationData mData;
		private const string PPREF_DATA_KEY = "LOCAL_NOTIFICATIONS_DATA";

		private int ImplSchedule( DateTime fireDate, string alertAction, string alertBody, string tag)
		{
			int id = -1;
			if( UserData.pInstance.LocalNotificationsEnabled )
			{
				// The ID is the hash code of a new Guid: a random 32-bit value that may be
				// negative.
				id = Guid.NewGuid().GetHashCode ();

				NotificationItem item = new NotificationItem( id, fireDate, alertAction, alertBody, tag);
			
				// Add returns -1 when an item with the same action, body and fire date is already
				// tracked.
				int error = mData.Add( item);
				if( error == -1)
				{
					Log( "Duplicate schedule ignoring call [Alert: " + alertAction + " Body: " + alertBody + "] firedate: " + fireDate.ToLocalTime());
				}
				else
				{
					Log( "Successfully scheduled: " + item);
					SaveData (mData);
				}
			}
			else
			{
				LogError("Disabled in UserData, ignoring call");
			}
			
			return id;
		}

		private int ImplCancel( int id)
		{
			int error = mData.Remove ( id);
			if( error == -1)
			{
				Log( "Cannot cancel ID " + id + ", notification not found" );
			}
			else
			{
				Log( "ID " + id + " cancelled");
				SaveData( mData );
			}
			// 0 when the ID was found and removed, -1 when not.
			return error;
		}

		private void ImplCancelAll()
		{
			mData.RemoveAll ();

			SaveData (mData);
			Log ("Cancelled All");
		}

		private void Initialise()
		{
			SelneRa.UtBehaviour.OnAppPauseEvent += OnAppPaused;
			// Quit is routed through OnAppPaused with true, handled the same as a pause.
			SelneRa.UtBehaviour.OnAppQuit += () => { OnAppPaused ( true);};

            mData = GetSavedData ();

			localNotificationPlugin = LocalNotificationPlugin.GetInstance ();
			localNotificationPlugin.SetDebug (0);
			localNotificationPlugin.Init ();

			timePlugin = TimePlugin.GetInstance ();
			timePlugin.SetDebug (0);

			PluginCancelAll();
            
            Log("Initialised");
		}

		private void OnAppPaused( bool isPaused)
		{
		}

		private void ScheduleAliveNotifications()
		{
		}

		private NotificationData GetSavedData()
		{
			// A missing key yields the empty default and takes the no-data branch.
			string json = PlayerPrefs.GetString( PPREF_DATA_KEY,string.Empty);
			
			NotificationData retVal = new NotificationData();

			if( String.IsNullOrEmpty( json))
			{
				Log( "No previous saved data, returning default");
			}
			else
			{
				// A stored "[]" is treated like no data and keeps the fresh empty
				// NotificationData.
				if( json != "[]")
				{
					// Whatever FromJson returns replaces the default; a null result leaves
					// pIsReady false.
					retVal = json.FromJson<NotificationData>();
				}
			}
			
			return retVal;
		}

		private void SaveData( NotificationData items)
		{
		}

	#endregion

	#region Plugin Schedule / Cancel

		public static void CancelLocalNotification(int inID)
		{
            // Needs Init to have run, or the plugin field is null.
            localNotificationPlugin.CancelScheduledNotification(inID);
        }

		
		private void PluginCancelAll()
		{
		}
		
		private int PluginSchedule(NotificationItem item)
		{
			int err = -1;
			return err;
		}

		public static void ScheduleLocalNotification(int ID, DateTime inFireDate, string inTitle, string inMessage, bool isUtcTime = true)
		{
			if( !UserData.pInstance.LocalNotificationsEnabled )
			{
				Log("Disabled in UserData, ignoring schedule for ID: " + ID);
				return;
			}

			// The delay is measured against local DateTime.Now, so UTC input is converted to local
			// first; pass isUtcTime false for a local DateTime.
			DateTime fireDate = isUtcTime ? inFireDate.ToLocalTime () : inFireDate;
			TimeSpan diff = fireDate - DateTime.Now;
			// Dates at or before now are only logged, never scheduled.
			if( diff.TotalSeconds > 0)
			{
				// The delay is split into day, hour, minute and second parts, so 90061 seconds
				// gives 1, 1, 1, 1; fractions of a second are dropped.
				localNotificationPlugin.ScheduleShortTime( inTitle, ID, diff.Days, diff.Hours, diff.Minutes, diff.Seconds, inMessage, inMessage, true, true );
                Log(string.Format("Scheduled ID: {0} Title: {1} Message: {2} FireDate: {3}", ID, inTitle, inMessage, fireDate.ToString() + " Local Time"), CGDebug.Mask.Notifications);
			}
			else
			{
				if( CGDebug.CanLog( CGDebug.Mask.Notifications))
				{
					CGDebug.Log(string.Format("Time has elapsed ignoring schedule for ID: {0} Title: {1} Message: {2} FireDate: {3}", ID, inTitle, inMessage, fireDate.ToString() + " Local Time"), CGDebug.Mask.Notifications, CGDebug.Priority.Low);
				}
			}
		}
	#endregion

	#region Debug Stuff

	/// <summary>
	/// Prefixes the class name and logs at low priority, under the Notifications mask unless
	/// another mask is given.
	/// </summary>
	private static void Log( string message, CGDebug.Mask mask = CGDebug.Mask.Notifications)
		{
			CGDebug.Log( "LocalNotifications: " + message, mask, CGDebug.Priority.Low);
		}

		private static void LogError( string message)
		{
			// Errors go to Unity's log directly and are not filtered by a CGDebug mask.
			Debug.LogError( "LocalNotifications: " + message);
		}

	#endregion

	}
}
