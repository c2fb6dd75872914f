// Stand-in for the OneSignal SDK: init and the player id kept in this process; tags, posts and the permission prompt are answered, not kept.
using System;
using System.Collections.Generic;

public class OneSignal
{
	public enum LOG_LEVEL
	{
		NONE,
		INFO
	}

	public enum OSInFocusDisplayOption
	{
		None
	}

	public delegate void NotificationReceived(OSNotification notification);

	public delegate void NotificationOpened(OSNotificationOpenedResult result);

	public delegate void IdsAvailableCallback(string playerID, string pushToken);

	public delegate void OnPostNotificationSuccess(Dictionary<string, object> response);

	public delegate void OnPostNotificationFailure(Dictionary<string, object> response);

	public delegate void PromptForPushNotificationsUserResponse(bool accepted);

	public class UnityBuilder
	{
		public Dictionary<string, bool> iOSSettings;

		/// <summary>
		/// This builder method and the next two ignore their argument in this stub, so received or
		/// opened notifications never reach the game, while the SDK keeps the handlers and the
		/// display option and uses them when a notification arrives.
		/// </summary>
		public UnityBuilder HandleNotificationReceived(NotificationReceived inNotificationReceivedDelegate)
		{
			return this;
		}

		public UnityBuilder HandleNotificationOpened(NotificationOpened inNotificationOpenedDelegate)
		{
			return this;
		}

		public UnityBuilder InFocusDisplaying(OSInFocusDisplayOption display)
		{
			return this;
		}

		public void EndInit()
		{
			OneSignal.Init(this);
		}
	}

	private static UnityBuilder mBuilder;
	private static string mPlayerId;
	private static readonly List<IdsAvailableCallback> mWaitingForIds = new List<IdsAvailableCallback>();

	public static bool Initialized
	{
		get { return mBuilder != null; }
	}

	/// <summary>
	/// The app id is ignored here, while the SDK registers the device with that app.
	/// </summary>
	public static UnityBuilder StartInit(string appID)
	{
		return new UnityBuilder();
	}

	private static void Init(UnityBuilder builder)
	{
		mBuilder = builder;
		if (mPlayerId == null)
		{
			// The id here is a new GUID for each run of the process, while the SDK reports the id
			// that its service assigned to the device.
			mPlayerId = Guid.NewGuid().ToString();
		}
		List<IdsAvailableCallback> waiting = new List<IdsAvailableCallback>(mWaitingForIds);
		mWaitingForIds.Clear();
		foreach (IdsAvailableCallback callback in waiting)
		{
			callback(mPlayerId, null);
		}
	}

	/// <summary>
	/// Both levels are ignored in this stub, while the SDK uses them to filter its log and its
	/// on-screen messages.
	/// </summary>
	public static void SetLogLevel(LOG_LEVEL inLogLevel, LOG_LEVEL inVisualLevel)
	{
	}

	// Answers with this install's player id once init has ended; there is no push service, so no push token.
	public static void IdsAvailable(IdsAvailableCallback inIdsAvailableDelegate)
	{
		if (inIdsAvailableDelegate == null)
		{
			return;
		}
		if (Initialized)
		{
			inIdsAvailableDelegate(mPlayerId, null);
		}
		else
		{
			mWaitingForIds.Add(inIdsAvailableDelegate);
		}
	}

	public static void SendTag(string tagName, string tagValue)
	{
	}

	public static void DeleteTag(string key)
	{
	}

	public static void PostNotification(Dictionary<string, object> data, OnPostNotificationSuccess inOnPostNotificationSuccess, OnPostNotificationFailure inOnPostNotificationFailure)
	{
		if (!Initialized)
		{
			if (inOnPostNotificationFailure != null)
			{
				inOnPostNotificationFailure(new Dictionary<string, object> { { "errors", new List<object> { "OneSignal is not initialized" } } });
			}
			return;
		}
		// Nothing is sent here: the success answer is built locally, with a new id and a recipient
		// count taken from include_player_ids, while the SDK posts the notification to its service
		// and passes on the service's reply.
		int recipients = 0;
		object ids;
		if (data.TryGetValue("include_player_ids", out ids) && ids is System.Collections.ICollection)
		{
			recipients = ((System.Collections.ICollection)ids).Count;
		}
		if (inOnPostNotificationSuccess != null)
		{
			inOnPostNotificationSuccess(new Dictionary<string, object> { { "id", Guid.NewGuid().ToString() }, { "recipients", recipients } });
		}
	}

	// The game's own call asks for the permission, and nothing here refuses it.
	public static void PromptForPushNotificationsWithUserResponse(PromptForPushNotificationsUserResponse inDelegate)
	{
		if (inDelegate != null)
		{
			inDelegate(true);
		}
	}
}

public enum OSNotificationPermission
{
	Authorized
}

public class OSNotificationPayload
{
	public string body;
	public Dictionary<string, object> additionalData;
}

public class OSNotification
{
	public enum DisplayType
	{
		None
	}

	public DisplayType displayType;
	public OSNotificationPayload payload;
}

public class OSNotificationAction
{
	public string actionID;
}

public class OSNotificationOpenedResult
{
	public OSNotificationAction action;
	public OSNotification notification;
}

public class OSPermissionState
{
	public OSNotificationPermission status;
}

public class OSPermissionStateChanges
{
	public OSPermissionState to;
	public OSPermissionState from;
}
