/*
 * Holds the tracked local notifications and rejects duplicates by content hash, and defines the
 * notification record with its fire date, texts, tag and IDs. pNotifications creates the list
 * lazily, so data deserialized with a null list still works. Add and Remove return 0 on success
 * and -1 on failure, and LocalNotifications checks these codes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace SelneRa.Notifications.Local
{
	/// <summary>
	/// Internal use
	/// </summary>
	[Serializable]
	public class NotificationData
	{
		public List <NotificationItem> mItems;
		public List<NotificationItem> pNotifications
		{
			get 
			{
				if( mItems  == null)
				{
					mItems = new List<NotificationItem>();
				}
				return mItems;
			}
		}

		public int Add( NotificationItem item)
		{
			// if we already have a scheduled notification for this fire date stop it from happening again
			NotificationItem existingItem = pNotifications.Find(x=> x.GetHash() == item.GetHash());

			if( existingItem != null)
			{
				return -1;
			}

			pNotifications.Add ( item);
			return 0;
		}

		public int Remove( int id)
		{
			// Removes every item with that ID and returns -1 when none matched, otherwise 0
			// however many were removed.
			int count = pNotifications.RemoveAll( x=> x.pID == id);
			return count == 0 ? -1 : 0;
		}

		public void RemoveAll()
		{
			pNotifications.Clear();
		}

		public void CleanUp()
		{
			pNotifications.RemoveAll( x=> x.pHasExpired);
		}

		public int GetExpiredCount()
		{
			return pNotifications.FindAll( x=> x.pHasExpired ).Count;
		}

	}

	[Serializable]
	public class NotificationItem
	{
		public DateTime _FireDate;
		public string _AlertAction;
		public string _AlertBody;
		public string _Tag;

		/// <summary>
		/// Both IDs stay -1 until the full constructor sets _ID; _SystemID is not assigned anywhere
		/// in this class.
		/// </summary>
		public int _ID = -1;
		public int _SystemID = -1;

		public NotificationItem ()
		{}

		public NotificationItem ( int id, DateTime firedate, string alertaction, string alertbody, string tag)
		{
			_ID = id;
			_FireDate = firedate;
			_AlertBody = alertbody;
			_AlertAction = alertaction;
			_Tag = tag;
		}

		public bool pHasExpired
		{
			// Compared with UtcNow, so _FireDate must be in UTC, as LocalNotifications.Schedule
			// supplies it.
			get { return _FireDate < DateTime.UtcNow;}
		}

		public DateTime pFireDate
		{
			get { return _FireDate;}
		}

		public string pAction
		{
			get { return _AlertAction;}
		}

		public string pBody
		{
			get { return _AlertBody;}
		}

		public int pID
		{
			get { return _ID;}
		}

		public string _Hash = string.Empty;
		public string GetHash()
		{
			if( string.IsNullOrEmpty ( _Hash))
			{
				// The hash covers action, body and fire date but not ID or tag, so items differing
				// only in tag count as duplicates. The result is cached in _Hash, which is
				// serialized with the item.
				string hashStr= pAction + pBody + pFireDate.ToString();
				_Hash = Utilities.MD5Hash( hashStr);
			}

			return _Hash;
		}

		public override string ToString ()
		{
			return "ID: " + _ID + " [OS ID: " + _SystemID + " ] Alert: " + _AlertAction + " Body: " + _AlertBody + " scheduled for: " + _FireDate.ToLocalTime() + " Tag: " +  (String.IsNullOrEmpty(_Tag) ? "-" : _Tag);
		
		}

		public string ToStringFull()
		{
			return this + ", HasExpired: " + pHasExpired;
		}
	}

}
