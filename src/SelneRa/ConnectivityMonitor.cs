using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelneRa
{
	/// <summary>
	/// Knows whether the game can reach its servers and tells listeners when that changes. Here
	/// the servers run on this machine, so the status is Online unless SetStatus says otherwise.
	/// A listener added while the status is known hears it at once.
	/// </summary>
	public static class ConnectivityMonitor
	{
		public enum Status
		{
			Unknown = 0,
			Online,
			Offline
		}

		private static Status mStatus = Status.Online;
		private static readonly List<Action<Status>> mListeners = new List<Action<Status>>();

		public static Status pStatus
		{
			get { return mStatus; }
		}

		public static bool pIsInternetAvailable
		{
			get { return mStatus == Status.Online; }
		}

		public static void AddListener(Action<Status> inListener)
		{
			if (inListener == null || mListeners.Contains(inListener))
			{
				return;
			}
			mListeners.Add(inListener);
			if (mStatus != Status.Unknown)
			{
				inListener(mStatus);
			}
		}

		public static void RemoveListener(Action<Status> inListener)
		{
			mListeners.Remove(inListener);
		}

		/// <summary>
		/// Sets the connection state (the network check's result) and tells every listener of a change.
		/// </summary>
		public static void SetStatus(Status inStatus)
		{
			if (mStatus == inStatus)
			{
				return;
			}
			mStatus = inStatus;
			Debug.Log("Connectivity : " + inStatus);
			foreach (Action<Status> listener in mListeners.ToArray())
			{
				listener(inStatus);
			}
		}
	}
}
