// Stand-in for the OneSignal SDK: init, ids, tags, posted notifications and the permission prompt, kept in this process.
using System;
using System.Collections.Generic;

public class OneSignal
{
	public enum LOG_LEVEL
	{
		NONE,
		FATAL,
		ERROR,
		WARN,
		INFO,
		DEBUG,
		VERBOSE
	}

	public enum OSInFocusDisplayOption
	{
		None,
		InAppAlert,
		Notification
	}

	public delegate void NotificationReceived(OSNotification notification);

	public delegate void NotificationOpened(OSNotificationOpenedResult result);

	public delegate void IdsAvailableCallback(string playerID, string pushToken);

	public delegate void OnPostNotificationSuccess(Dictionary<string, object> response);

	public delegate void OnPostNotificationFailure(Dictionary<string, object> response);

	public delegate void PromptForPushNotificationsUserResponse(bool accepted);

	public class UnityBuilder
	{
		public string appID;
		public Dictionary<string, bool> iOSSettings;
		internal NotificationReceived notificationReceivedDelegate;
		internal NotificationOpened notificationOpenedDelegate;
		internal OSInFocusDisplayOption displayOption = OSInFocusDisplayOption.InAppAlert;

		public UnityBuilder HandleNotificationReceived(NotificationReceived inNotificationReceivedDelegate)
		{
			notificationReceivedDelegate = inNotificationReceivedDelegate;
			return this;
		}

		public UnityBuilder HandleNotificationOpened(NotificationOpened inNotificationOpenedDelegate)
		{
			notificationOpenedDelegate = inNotificationOpenedDelegate;
			return this;
		}

		public UnityBuilder InFocusDisplaying(OSInFocusDisplayOption display)
		{
			displayOption = display;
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
	private static readonly Dictionary<string, string> mTags = new Dictionary<string, string>();
	private static readonly List<Dictionary<string, object>> mPostedNotifications = new List<Dictionary<string, object>>();

	public static LOG_LEVEL LogLevel { get; private set; }

	public static LOG_LEVEL VisualLogLevel { get; private set; }

	public static bool Initialized
	{
		get { return mBuilder != null; }
	}

	public static string AppId
	{
		get { return mBuilder != null ? mBuilder.appID : null; }
	}

	public static OSNotificationPermission PermissionStatus { get; private set; }

	public static IDictionary<string, string> Tags
	{
		get { return mTags; }
	}

	public static IList<Dictionary<string, object>> PostedNotifications
	{
		get { return mPostedNotifications.AsReadOnly(); }
	}

	public static UnityBuilder StartInit(string appID)
	{
		UnityBuilder builder = new UnityBuilder();
		builder.appID = appID;
		return builder;
	}

	private static void Init(UnityBuilder builder)
	{
		mBuilder = builder;
		if (mPlayerId == null)
		{
			mPlayerId = Guid.NewGuid().ToString();
		}
		List<IdsAvailableCallback> waiting = new List<IdsAvailableCallback>(mWaitingForIds);
		mWaitingForIds.Clear();
		foreach (IdsAvailableCallback callback in waiting)
		{
			callback(mPlayerId, null);
		}
	}

	public static void SetLogLevel(LOG_LEVEL inLogLevel, LOG_LEVEL inVisualLevel)
	{
		LogLevel = inLogLevel;
		VisualLogLevel = inVisualLevel;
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
		mTags[tagName] = tagValue;
	}

	public static void DeleteTag(string key)
	{
		mTags.Remove(key);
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
		mPostedNotifications.Add(new Dictionary<string, object>(data));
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
		PermissionStatus = OSNotificationPermission.Authorized;
		if (inDelegate != null)
		{
			inDelegate(true);
		}
	}
}

public enum OSNotificationPermission
{
	NotDetermined,
	Denied,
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
		Notification,
		InAppAlert,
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
