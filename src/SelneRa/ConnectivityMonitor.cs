using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelneRa
{
	/// <summary>
	/// Tells whether the game's server answers. While anyone listens it asks the server's Startup
	/// endpoint every few seconds and reports each change of status to the listeners; a listener
	/// added after the first answer hears the current status at once.
	/// </summary>
	public static class ConnectivityMonitor
	{
		public enum Status
		{
			Unknown = 0,
			Online,
			Offline
		}

		private const float CheckInterval = 5.0f;

		private static Status mStatus = Status.Unknown;
		private static readonly List<Action<Status>> mListeners = new List<Action<Status>>();
		private static UtBehaviour mChecker;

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
			// The checker runs on the hidden coroutine object; it starts again if that object went away.
			if (mChecker == null)
			{
				mChecker = UtBehaviour.pInstance;
				mChecker.StartCoroutine(CheckServer());
			}
		}

		public static void RemoveListener(Action<Status> inListener)
		{
			mListeners.Remove(inListener);
		}

		private static IEnumerator CheckServer()
		{
			while (mListeners.Count > 0)
			{
				WWW www = new WWW(ServerURL());
				while (!www.isDone)
				{
					yield return null;
				}
				SetStatus(string.IsNullOrEmpty(www.error) ? Status.Online : Status.Offline);
				yield return new WaitForSecondsRealtime(CheckInterval);
			}
			mChecker = null;
		}

		/// <summary>
		/// The server the product config names; before that config is loaded, the one the shipped
		/// config file names.
		/// </summary>
		private static string ServerURL()
		{
			ProductConfig config = ProductConfig.pInstance;
			if (config == null)
			{
				TextAsset shipped = Resources.Load<TextAsset>(ProductSettings.pInstance._AppName);
				config = shipped != null ? Utilities.DeserializeFromXml<ProductConfig>(shipped.text, shipped.name) : new ProductConfig();
			}
			return config.Startup;
		}

		private static void SetStatus(Status inStatus)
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
