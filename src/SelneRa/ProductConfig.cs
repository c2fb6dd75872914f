namespace SelneRa
{
	using UnityEngine;
	using System;
	using System.Xml;
	using System.Xml.Schema;
	using System.Xml.Serialization;

	/// <summary>
	/// Used to store debug information.
	/// </summary>
	[Serializable]
    public class DebugDeviceInfo
    {
        /// <summary>
        /// XmlSerializer builds the object before reading elements, so a device entry without an
        /// element keeps these initial values. A missing Priority becomes High.
        /// </summary>
        public string		DeviceID = null;
        public string		DebugMask = null;
        public CGDebug.Priority Priority = CGDebug.Priority.High;
    }

	/// <summary>
	/// Used to store product configuration, this is effctively a replacement to flashvars.
	/// </summary>
	[Serializable, XmlRoot(ElementName="ProductConfig", Namespace="")]
    public class ProductConfig
    {
		/// <summary>
		/// Used to clear the cached data on next load.
		/// </summary>
        public bool							ClearCache = false;

		/// <summary>
		/// Specifies if app should run in the background or not.
		/// </summary>
        public bool							RunInBackground = false;

		/// <summary>
		/// Specifies list of debug devices.
		/// </summary>
        [XmlArray(ElementName="DebugDevices")]
        public DebugDeviceInfo[]			DebugDevices = null;

		/// <summary>
		/// Specifies console password.
		/// </summary>
        public string						ConsolePassword = null;
		
		/// <summary>
		/// Specifies console enabling pattern.
		/// </summary>
        public string						ConsoleEnablePattern = null;

		/// <summary>
		/// Specifies default debug mask.
		/// </summary>
		public string						DebugMask = null;

		/// <summary>
		/// Specifies if loggly should show logs.
		/// </summary>
        public bool							LogglyShowLog = false;

		/// <summary>
		/// Specifies if loggly should show warnings.
		/// </summary>
        public bool							LogglyShowWarning = false;

		/// <summary>
		/// Specifies if loggly should show errors.
		/// </summary>
        public bool							LogglyShowError = false;

		/// <summary>
		/// Specifies if loggly should show exceptions.
		/// </summary>
        public bool							LogglyShowException = true;

		/// <summary>
		/// Store notification frequency.
		/// </summary>
        [XmlElement("NotificationFrequency")]
        public int							NotificationFrequency = 1;

		/// <summary>
		/// Data path.
		/// </summary>
        [XmlElement(ElementName="DataPath")]
        public string						DataPath = "http://cdn.example";
		
		
		/// <summary>
		/// Specifies ap log priority
		/// </summary>
        public CGDebug.Priority				LogPriority = CGDebug.Priority.High;

		/// <summary>
		/// Used to create device log file.
		/// </summary>
        public bool							CreateDeviceLog = false;

		/// <summary>
		/// Specifies if stack trace should be logged.
		/// </summary>
        public bool							LogglyShowStackTrace = true;

		/// <summary>
		/// Specifies target frame rate.
		/// </summary>
        public int							TargetFrameRate = 30;

		/// <summary>
		/// Specifies list of supported locales.
		/// </summary>
        [XmlElement(ElementName="Locale")]
        public Locale[]						Locale = null;

		/// <summary>
		/// Specifies platform versions.
		/// </summary>
        [XmlElement("PlatformVersions")]
        public VersionUpdateInfo[]			PlatformVersions = null;

		/// <summary>
		/// Specifies server URL to login as another user.
		/// </summary>
        public string                       InitGuest = "https://game-api.example/initGuest";

		/// <summary>
		/// Specifies server URL to sync aginst server.
		/// </summary>
        public string                       SyncGuest = "https://game-api.example/syncGuest";

		/// <summary>
		/// Specifies startup URL.
		/// </summary>
        public string                       Startup = "https://game-api.example/startup";

		/// <summary>
		/// Specifies server URL to connect to FB.
		/// </summary>
        public string                       FBConnect = "https://game-api.example/connect";

		/// <summary>
		/// Specifies server URL to sync against FB.
		/// </summary>
        public string                       FBSync = "https://game-api.example/sync";

		/// <summary>
		/// Specifies server URL to save player data.
		/// </summary>
        public string                       Save = "https://game-api.example/save";

		/// <summary>
		/// Specifies server URL to verify in-app product purchase.
		/// </summary>
        public string                       IAPVerify = "https://game-api.example/verify";

		/// <summary>
		/// Specifies server URL to get FB gifts.
		/// </summary>
        public string                       GetFBGifts = "https://game-api.example/getFbGifts";

		/// <summary>
		/// Specifies server URL to delete FB gifts.
		/// </summary>
        public string                       DeleteFBGifts = "https://game-api.example/deleteGifts";

		/// <summary>
		/// Specifies server URL to request award status.
		/// </summary>
        public string                       RequestAwardStatus = "https://game-api.example/requestAwardStatus";

		/// <summary>
		/// Specifies server URL for payment metadata.
		/// </summary>
        public string                       FBPayment = "https://game-api.example/ogmetadata/payments/";

		/// <summary>
		/// Specifies server URL to request level leaderboard info.
		/// </summary>
        public string                       LevelLeaderboard = "https://game-api.example/levelLeaderboard";

		/// <summary>
		/// Specifies server URL to get global leaderboard.
		/// </summary>
        public string                       GlobalLeaderboard = "https://game-api.example/globalLeaderboard";

		/// <summary>
		/// Specifies server URL to get zoned leaderboard.
		/// </summary>
        public string                       ZonedLeaderboard = "https://game-api.example/zonedLeaderboard";

		/// <summary>
		/// Specifies server URL to send challenge.
		/// </summary>
        public string                       SendChallenge = "https://game-api.example/sendChallenge";

		/// <summary>
		/// Specifies server URL to get challenge.
		/// </summary>
        public string                       GetChallenge = "https://game-api.example/getChallenge";

		/// <summary>
		/// Specifies server URL to delete challenge.
		/// </summary>
        public string                       DeleteChallenge = "https://game-api.example/deleteChallenge";

		/// <summary>
		/// Specifies server URL to send buddy request.
		/// </summary>
        public string                       SendBuddyRequest = "https://game-api.example/sendBuddyRequest";

		/// <summary>
		/// Specifies server URL to get buddy request.
		/// </summary>
        public string                       GetBuddyRequests = "https://game-api.example/getBuddyRequests";

		/// <summary>
		/// Specifies server URL to acceot buddy request.
		/// </summary>
        public string                       AcceptBuddyRequests = "https://game-api.example/acceptBuddyRequests";

		/// <summary>
		/// Specifies server URL to delete buddy request.
		/// </summary>
        public string                       DeleteBuddyRequests = "https://game-api.example/deleteBuddyRequests";

		/// <summary>
		/// Specifies server URL to get buddies.
		/// </summary>
        public string                       GetAllBuddies = "https://game-api.example/getAllBuddies";

		/// <summary>
		/// Specifies server URL to get user data.
		/// </summary>
        public string                       GetUserData = "https://game-api.example/getUserByUUID";

		/// <summary>
		/// Specifies server URL to store user image(captured usig screen cam feature).
		/// </summary>
        public string                       StoreUserImage = "https://game-api.example/uploadUserImage";

		/// <summary>
		/// Specifies server URL to get facebook friends.
		/// </summary>
        public string                       GetFBFriends = "https://game-api.example/getAllFacebookFriends";

		/// <summary>
		/// Specifies server URL to get random players.
		/// </summary>
        public string                       GetRandomPlayers = "https://game-api.example/getRandomUsersByLocation";

		/// <summary>
		/// Specifies serevr URL to request global random players.
		/// </summary>
        public string                       GetGlobalRandomPlayers = "https://game-api.example/getRandomUsersGlobal";

		/// <summary>
		/// Specifies server URL to send gift requests.
		/// </summary>
        public string                       SendGiftRequests = "https://game-api.example/sendGiftRequest";

		/// <summary>
		/// Specifies server URL to get gift requests.
		/// </summary>
        public string                       GetGiftRequests = "https://game-api.example/getGiftRequests";

		/// <summary>
		/// Specifies server URL to delete gift requests.
		/// </summary>
        public string                       DeleteGiftRequests = "https://game-api.example/deleteGiftRequests";

		/// <summary>
		/// Specifies server URL to buzz friend.
		/// </summary>
        public string                       BuzzFriend = "https://game-api.example/buzzFriend";

		/// <summary>
		/// Specifies server URL to report online status.
		/// </summary>
        public string                       ReportOnline = "https://game-api.example/reportOnline";

		/// <summary>
		/// Specifies server URL to create bot.
		/// </summary>
        public string                       CreateBot = "https://game-api.example/createBot";

		/// <summary>
		/// Specifies server URL to get bot.
		/// </summary>
        public string                       GetBot = "https://game-api.example/getBot";

		/// <summary>
		/// Specifies server URL to get bot data.
		/// </summary>
        public string                       GetBotData = "https://game-api.example/getBotData";
		
		/// <summary>
		/// Specifies server URL to set achievements.
		/// </summary>
        public string                       SetAchievement = "https://game-api.example/setAchievement";

		/// <summary>
		/// Specifies server URL to get achievements.
		/// </summary>
        public string                       GetAchievement = "https://game-api.example/getAchievement";

		/// <summary>
		/// Specifies server URL to register achievement claim detal.
		/// </summary>
        public string                       SetAchievementClaimed = "https://game-api.example/setAchievementClaimed";

		/// <summary>
		/// Specifies server URL to get achievement config.
		/// </summary>
        public string                       GetAchievementConfig = "https://game-api.example/getAchievementConfig";

		/// <summary>
		/// Specifies server URL to get running achievement data (this includes all active achievements data).
		/// </summary>
        public string                       GetRunningAchievements = "https://game-api.example/getRunningAchievements";

		/// <summary>
		/// Specifies server URL to clear achievement data.
		/// </summary>
        public string                       ClearAchievement = "https://game-api.example/clearAchievement";

		/// <summary>
		/// Specifies server URL to get messages.
		/// </summary>
        public string                       GetMessages = "https://game-api.example/getMessages";

		/// <summary>
		/// Specifies server URL to delete messages.
		/// </summary>
        public string                       DeleteMessages = "https://game-api.example/deleteMessages";

		/// <summary>
		/// Specifies server URL to get geo info.
		/// </summary>
        public string                       GetGeoInfo = "https://game-api.example/getGeoInfo";

		/// <summary>
		/// Specifies server URL to get friends.
		/// </summary>
        public string                       GetMyFriends = "https://game-api.example/getMyFriends";

		/// <summary>
		/// Specifies server URL to set KVP data against a key.
		/// </summary>
        public string                       KVPSet = "https://game-api.example/kvpset";

		/// <summary>
		/// Specifies server URL to get KVP data against a key.
		/// </summary>
        public string                       KVPGet = "https://game-api.example/kvpget";

		/// Specifies server URL to get KVP keys.
        public string                       KVPGetKeys = "https://game-api.example/kvpGetKeys";

		/// <summary>
		/// Specifies server URL to delete KVP data against a key.
		/// </summary>
        public string                       KVPDelete = "https://game-api.example/kvpdelete";

		/// <summary>
		/// Specifies server URL to get admin awards.
		/// </summary>
        public string                       GetAdminAwards = "https://game-api.example/getAdminAwards";

		/// <summary>
		/// Specifies server URL to delete admin awards.
		/// </summary>
        public string                       DeleteAdminAward = "https://game-api.example/deleteAdminAward";

		/// <summary>
		/// Specifies server URL to report any players that is in violation.
		/// </summary>
        public string                       ReportViolation = "https://game-api.example/reportViolation";

		/// <summary>
		/// Specifies if we should run the background or not.
		/// </summary>
		public static bool					pRunInBackground
		{
			get
			{
				// This is false until Init or CreateDefault has set an instance, and again after
				// Destroy.
				if (mInstance == null)
				{
					return false;
				}

				// The editor always reports true, whatever the config says.
				return mInstance.RunInBackground || PlatformUtilities.IsEditor();
			}
		}

		/// <summary>
		/// The singlton instance.
		/// </summary>
		private static ProductConfig		mInstance = null;

		/// <summary>
		/// Returns the singleton instance.
		/// </summary>
		public static ProductConfig			pInstance
		{
			get
			{
				return mInstance;
			}
		}

		/// <summary>
		/// Returns true if ready to use.
		/// </summary>
		public static bool					pIsReady
		{
			get
			{
				// This becomes true on a successful load or on CreateDefault, and false again
				// after Destroy.
				return (mInstance != null);
			}
		}

		/// <summary>
		/// Keep the stored kep.
		/// </summary>
		private static string						Key
		{
			get
			{
				// The PlayerPrefs key is the app name plus ".xml". It is also passed to
				// DeserializeFromXml. Reading it requires ProductSettings to exist.
				return ProductSettings.pInstance._AppName + ".xml";
			}
		}

		/// <summary>
		/// Release ProductConfig. This is called for cleanup unither tests.
		/// </summary>
		public static void					Destroy()
		{
			// Leaves OnReady as it is. Callbacks registered before this still fire on the next
			// successful load.
			mInstance = null;
		}

		/// <summary>
		/// Resolve the xml URL.
		/// </summary>
		/// <returns>The URL.</returns>
		private static string				GetConfigXMLPath()
		{	
			string xmlPath = null;
			if (PlatformUtilities.IsLocalBuild() || !ConnectivityMonitor.pIsInternetAvailable)
			{
				// A null path makes Init skip the download and use a saved or bundled copy.
				return null;
			}
			xmlPath = PlatformUtilities.GetCDNBasePath();
			// With app name "MyGame" this gives the CDN base path followed by "/MyGame.xml".
			return (xmlPath + "/" + ProductSettings.pInstance._AppName + ".xml");
		}

		/// <summary>
		/// Creates default config. This is used in case we face error while reading XML data.
		/// </summary>
		public static void					CreateDefault()
		{
			// A fresh object carries only the field initializers: RunInBackground false,
			// TargetFrameRate 30 and the built-in service URLs.
			mInstance = new ProductConfig();
			CGDebug.Log("Creating default ProductConfig to prevent app from freezing");
			if (OnReady != null)
			{
				// This fires the waiting callbacks even without real config, so callers waiting on
				// OnReady still proceed.
				OnReady();
			}

			// Clear as will will be created at the next requets of Init.
			OnReady = null;
		}
		
		/// <summary>
		/// Init the config from either CDN or the one on disk.
		/// </summary>
		/// <param name="inCallback">Will be called when init is done.</param>
		public static void					Init(Action inCallback, bool loadLocal = false)
		{
			// This runs on every call, including the local retries, before any load is started.
			AsyncLoader.Init();
			if (inCallback != null)
			{
				// Callbacks accumulate across calls. Retries pass null, so the original callback
				// fires only once, when loading finally succeeds.
				OnReady += inCallback;
			}

			string xmlURL = null;
			if (!loadLocal)
			{
				// loadLocal skips the download. The fallback paths use it so a failed fetch is not
				// requested again.
				xmlURL = GetConfigXMLPath();
			}
			if (!string.IsNullOrEmpty(xmlURL))
			{
				Debug.Log("Loading Product xml from : " + xmlURL);
				ResourceManager.LoadURL(xmlURL, OnConfigXMLLoaded, ResourceManager.ResourceType.Text);
			}
			else if (!PlatformUtilities.IsEditor() && PlayerPrefs.HasKey(Key))
			{
				// The editor never reads the saved copy. Offline or local editor runs go straight
				// to the bundled resource.
				Debug.Log("Loading Product xml from Player Prefs.");
				string xmlData = PlayerPrefs.GetString(Key);
				// The app name stands in for the URL. It is only used in messages.
				OnConfigXMLLoaded(ResourceEvent.COMPLETE, ProductSettings.pInstance._AppName, xmlData, null);
			}
			else
			{
				Debug.Log("Loading Product xml from within resources folder.");
				// Looked up by the bare app name, while the download path and the saved key both
				// add ".xml".
				TextAsset config = ResourceManager.LoadFromResources(ProductSettings.pInstance._AppName) as TextAsset;
				if (config != null)
				{
					OnConfigXMLLoaded(ResourceEvent.COMPLETE, ProductSettings.pInstance._AppName, config.text, null);
				}
				else
				{
					// Reached only when no download is attempted, no saved copy applies and no
					// bundled copy exists.
					CreateDefault();
				}
			}
		}

		/// <summary>
		/// Process xml to get the product config as we have downloaded teh file.
		/// </summary>
		/// <param name="inEvent">Event for which this callback was called.</param>
		/// <param name="inURL">URL we are downloading.</param>
		/// <param name="inObject">Object of interest.</param>
		/// <param name="inUserData">User data we had passed while requesting.</param>
		private static void					OnConfigXMLLoaded(ResourceEvent inEvent, string inURL, object inObject, object inUserData)
		{
			if (inEvent == ResourceEvent.COMPLETE)
			{
				try
				{
					if (!string.IsNullOrEmpty(inObject as string))
					{
						// Replaces any earlier instance with the newly read one.
						mInstance = Utilities.DeserializeFromXml<ProductConfig>(inObject as string, Key, true);
					}
					else
					{
						// An empty download is retried from local sources; an empty local copy falls
						// back to defaults.
						if (inURL == ProductSettings.pInstance._AppName)
						{
							CreateDefault();
						}
						else
						{
							Init(null, true);
						}
						return;
					}
				}
				catch (Exception e)
				{
					CGDebug.LogError("Failed to deserialize product config xml : " + e.Message);
					CGDebug.LogWarning("Failed to load product config xml.");
					if (inURL == ProductSettings.pInstance._AppName)
					{
						CreateDefault();
					}
					else
					{
						Init(null, true);
					}
					return;
				}

				// Update debug settings.
				if (!string.IsNullOrEmpty(mInstance.DebugMask))
				{
					// The mask is changed only when the XML carries one. Otherwise current mask
					// settings are left untouched.
					CGDebug.AddMaskFromArray(mInstance.DebugMask);
				}
				else
				{
					Debug.Log ("Debug Mask not specified.");
				}
				// Unlike the mask, the priority is applied on every successful load.
				CGDebug.mLogPriority = mInstance.LogPriority;
				
				// Update the log console.
				if (LogConsole.pInstance != null)
				{
					// Copied only when a log console already exists. A console created later does
					// not get these values from here.
					LogConsole.pInstance._LogglyShowLog = mInstance.LogglyShowLog;
					LogConsole.pInstance._LogglyShowWarning = mInstance.LogglyShowWarning;
					LogConsole.pInstance._LogglyShowError = mInstance.LogglyShowError;
					LogConsole.pInstance._LogglyShowException = mInstance.LogglyShowException;
					LogConsole.pInstance._LogglyShowStackTrace = mInstance.LogglyShowStackTrace;
				}
				
				if (OnReady != null)
				{
					// Every callback gathered by earlier Init calls fires once here.
					OnReady();
				}
				
				// Cleared so a later Init does not fire the same callbacks again.
				OnReady = null;
			}
			else if (inEvent == ResourceEvent.ERROR)
			{
				UnityEngine.Debug.LogError("Failed to load : " + inURL + ", Loading xml from reources now.");
				// A failed download falls back to the saved copy, or to the bundled one.
				Init(null, true);
			}
		}

		/// <summary>
		/// Callack on done with initialization.
		/// </summary>
		private static Action				OnReady = null;
	}

	/// <summary>
	/// Used to store locale information.
	/// </summary>
	[Serializable, XmlRoot(ElementName="Locale", Namespace="")]
	public class Locale
	{
		/// <summary>
		/// Specifies the ID
		/// </summary>
		[XmlElement(ElementName="ID")]
		public string			ID = "en-US";
		
		/// <summary>
		/// List of language.
		/// </summary>
		[XmlElement(ElementName="Language")]
		public string			Language = null;
		
		/// <summary>
		/// List of variants.
		/// </summary>
		[XmlElement(ElementName = "Variant")]
		public string[]			Variant = null;
	}
}
