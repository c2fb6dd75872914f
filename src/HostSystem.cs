/*
 * Loads host settings from XML and exposes them, along with two host icons, through static
 * accessors on the singleton. Start requests the XML and requests it again when the update manager
 * reports a new version. The load callback deserializes the settings and then loads both icons.
 * The challenge and gifting subsystems are created only on request, and only once settings exist.
 * Focus changes drive local notifications: losing focus schedules challenge and cash-gift
 * reminders, and regaining focus cancels them.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using SelneRa;
using SelneRa.Notifications;
using System;
using System.Globalization;

[XmlRootAttribute("HostSettings")]
public class HostSettings {
	
	/// <summary>
	/// Random sender names for challenges and gifts are drawn from this list, and the challenge
	/// reminder falls back to its first entry.
	/// </summary>
	[XmlElement("HostNames")]
	public List<string> HostNames;
	[XmlElement("HostUserID")]
	public string HostUserID;
	[XmlElement("HostCountry")]
	public string HostCountry;
	[XmlElement("HostIcon")]
	public string HostIcon;
	[XmlElement("HostChallengeSetup")]
	public HostChallengeSetup Challenge;
	[XmlElement("HostGiftingSetUp")]
	public List<HostGiftingSetUp> GiftingSetups;
	
}

public class HostGiftingSetUp {
	
	[XmlElement("FirstTimeDelay")]
	public int FirstTimeDelay;
	[XmlElement("GiftingFrequency")]
	public int GiftingFrequency;
	[XmlElement("GiftingQuantity")]
	public int GiftingQuantity;
	/// <summary>
	/// Read into NotificationTimer, which is a minute count for the cash reminder. FirstTimeDelay
	/// and GiftingFrequency are also used as minutes.
	/// </summary>
	[XmlElement("NotificationFrequency")]
	public int NotificationTimer;
	[XmlElement("NotificationID")]
	public int NotificationID;
	[XmlElement("GiftingType")]
	public CurrencyType GiftingType;
	
}

public class HostChallengeSetup {
	/// <summary>
	/// Also serves as the fallback minute count for challenge expiry when the
	/// HostChallengeExpiryTime config value is absent.
	/// </summary>
	[XmlElement("ChallengesFrequency")]
	public int ChallengesFrequency;
	[XmlElement("NotificationFrequency")]
	public int ChallengeNotificationTime;//minutes
	[XmlElement("NotificationID")]
	public int ChallengeNotificationID;
	/// <summary>
	/// Values are used as indexes into the arena list and are passed on as the stage ID for match
	/// generation.
	/// </summary>
	[XmlElement("AllowedStages")]
	public int[] AllowedStages;//only host challenge stage
}


/// <summary>
/// Host system, will load host settings from host_system.xml
/// 
/// Host challenge will run on background and handle host related challenges opponent
/// 
/// Host gifts will be process every countdown will send energy and cash gift
/// </summary>
public class HostSystem : Singleton<HostSystem>  {
	
	HostSettings mSettings;
	
	HostChallengeSystem mChallengeSystem ;
	HostGiftingSystem mGiftingSystem;
	
	Texture mHostEmilyIcon;
	Texture mHostMarkIcon;
	
	private const string PPREFKEY_CHALLENGE_NOTIF_ID = "lnotif_challenged_you";
	private const string PPREFKEY_GIFT_NOTIF_ID = "lnotif_gifted_you";
	
	public HostSystem() {
	}
	void Start () {
		LoadXML("host_system.xml");
		UpdateManager.AddUpdateListener("host_system.xml", OnUpdateAvailable);
		
		// Takes effect only if settings are already loaded; otherwise it does nothing.
		OnApplicationFocus(true);//If user live his device for like half a day and comes back, he is actually new for app, so lets cancel notifications
	}
	
	void LoadXML(string fileName) {
		ResourceManager.Load(fileName,OnSettingsLoaded,ResourceManager.ResourceType.Text);
	}
	
	void OnUpdateAvailable(string fileName) {
		LoadXML(fileName);
	}
	
	/// <summary>
	/// Each call builds a fresh subsystem, so state that must survive lives in the subsystems'
	/// static caches and PlayerPrefs.
	/// </summary>
	public void InitiateHostChallenge() {
		if(mSettings != null) {
			mChallengeSystem = new HostChallengeSystem();
			mChallengeSystem.Init(mSettings);
		}
		
	}
	
	public void InitiateHostGifting() {
		if(mSettings != null) {
			mGiftingSystem = new HostGiftingSystem();
			mGiftingSystem.Init(mSettings);
		}
	}
	
	void OnSettingsLoaded(ResourceEvent inEvent, string inURL, object inObject, object inUserdata) {
		if(inEvent == ResourceEvent.COMPLETE) {
			// Settings are replaced as a whole on each load, including reloads triggered by
			// OnUpdateAvailable.
			mSettings = Utilities.DeserializeFromXml<HostSettings>(inObject as string, inURL);
			// Icons load from the HostIcon path with fixed "/Emily" and "/Mark" suffixes.
			ResourceManager.Load(mSettings.HostIcon+"/Emily",OnHostEmiltyIconLoadEvent,ResourceManager.ResourceType.Object);
			ResourceManager.Load(mSettings.HostIcon+"/Mark",OnHostMarkIconLoadEvent,ResourceManager.ResourceType.Object);
		} else if(inEvent == ResourceEvent.ERROR) {
			CGDebug.LogError("Failed to load Host Settings: " + inEvent + " : " + inObject,CGDebug.Mask.None,CGDebug.Priority.High);
		}
	}
	
	void OnHostEmiltyIconLoadEvent(ResourceEvent inEvent, string inURL, object inObject, object inUserdata) {
		if(inEvent == ResourceEvent.COMPLETE) {
			CGDebug.Log("OnHost Icon loaded : ",CGDebug.Mask.None,CGDebug.Priority.Low);
			mHostEmilyIcon = inObject as Texture;
		} else if(inEvent == ResourceEvent.ERROR) {
			CGDebug.LogError("Failed to load Host Icon: ",CGDebug.Mask.None,CGDebug.Priority.High);
		}
	}
	
	void OnHostMarkIconLoadEvent(ResourceEvent inEvent, string inURL, object inObject, object inUserdata) {
		if(inEvent == ResourceEvent.COMPLETE) {
			CGDebug.Log("OnHost Icon loaded : ",CGDebug.Mask.None,CGDebug.Priority.Low);
			mHostMarkIcon = inObject as Texture;
		} else if(inEvent == ResourceEvent.ERROR) {
			CGDebug.LogError("Failed to load Host Icon: ",CGDebug.Mask.None,CGDebug.Priority.High);
		}
	}
	
	public static string GetHostUserID() {
		if(Instance == null || Instance.mSettings == null) {
			return string.Empty;
		}
		return Instance.mSettings.HostUserID;
	}
	
	/// <summary>
	/// Any name other than "Emily" returns the Mark icon, which is still null until its load
	/// completes.
	/// </summary>
	public static Texture GetHostIcon(string inName = "Mark") {
		if(Instance == null) {
			return null;
		}
		Texture icon = Instance.mHostMarkIcon;
		if(inName == "Emily") {
			icon = Instance.mHostEmilyIcon;
		}
		return icon;
	}
	
	public static string GetHostCountry() {
		if(Instance == null || Instance.mSettings == null) {
			return string.Empty;
		}
		return Instance.mSettings.HostCountry;
	}
	
	/// <summary>
	/// Returns the quantity of the first SoftCurrency setup, or 0 when the singleton, the settings
	/// or the setup is missing.
	/// </summary>
	public static int GetHostCashGift() {
		if(Instance == null || Instance.mSettings == null || Instance.mSettings.GiftingSetups == null) {
			return 0;
		}
		if(Instance.mSettings.GiftingSetups != null) {
			var gift = Instance.mSettings.GiftingSetups.Find(p => p.GiftingType == CurrencyType.SoftCurrency);
			if(gift != null) {
				return gift.GiftingQuantity;
			}
		}
		return 0;
	}
	
	public static int GetHostEnergyGift() {
		if(Instance == null || Instance.mSettings == null || Instance.mSettings.GiftingSetups == null) {
			return 0;
		}
		if(Instance.mSettings.GiftingSetups != null) {
			var gift = Instance.mSettings.GiftingSetups.Find(p => p.GiftingType == CurrencyType.Energy);
			if(gift != null) {
				return gift.GiftingQuantity;
			}
		}
		return 0;
	}
	
	#region local notification

	/// <summary>
    ///   <para>Read/Restore player prefs local notification ID for challenge.</para>
    /// </summary>
    int pLNotificationChallengeID {
        get {
            // A value of -1 means no ID has been stored. The setter saves PlayerPrefs at once.
            return PlayerPrefs.GetInt(PPREFKEY_CHALLENGE_NOTIF_ID,-1);
        }
        set {
            PlayerPrefs.SetInt(PPREFKEY_CHALLENGE_NOTIF_ID, value);
            PlayerPrefs.Save();
        }
    }
	
	/// <summary>
    ///   <para>Read/Restore player prefs notification Id to local notification.</para>
    /// </summary>
    int pLNotificationGiftID {
        get {
            return PlayerPrefs.GetInt(PPREFKEY_GIFT_NOTIF_ID,-1);
        }
        set {
            PlayerPrefs.SetInt(PPREFKEY_GIFT_NOTIF_ID, value);
            PlayerPrefs.Save();
        }
    }
	#endregion
	
	/// <summary>
	/// Does nothing until settings have loaded.
	/// </summary>
	void OnApplicationFocus(bool inFocus) {
		if(mSettings != null) {
			UpdateChallengeLocalNotification(inFocus);
			UpdateCashLocalNotification(inFocus);
		}
	}
	
	void UpdateChallengeLocalNotification(bool inFocus) {
		//challenge notiifcation
		if(mSettings.Challenge != null && mSettings.Challenge.ChallengeNotificationTime > 0) {
			if(!inFocus) {
				// The current challenge's name takes priority, so the reminder matches the
				// challenger the player will see.
				string hostName = mSettings.HostNames[0];
				CGChallengeData data = HostChallengeSystem.GetHostChallenge();
				if(data != null) {
					hostName = data.ChallengerName;
				}
				string challengeMessage = Localization.Get("challenge_text").Replace("{0}",hostName);
				// Scheduled on device UTC time, not server time, ChallengeNotificationTime minutes
				// ahead.
				DateTime scheMinutes = DateTime.UtcNow.AddMinutes(mSettings.Challenge.ChallengeNotificationTime);
				LocalNotifications.ScheduleLocalNotification(mSettings.Challenge.ChallengeNotificationID,scheMinutes,Localization.Get("notification_title"),challengeMessage, true);
			} else {
				LocalNotifications.CancelLocalNotification(mSettings.Challenge.ChallengeNotificationID);
			}
		}
	}
	
	void UpdateCashLocalNotification(bool inFocus) {
		//gift notificaiton, only cash will be notified
		HostGiftingSetUp setUp =  mSettings.GiftingSetups.Find(p => p.GiftingType == CurrencyType.SoftCurrency);
		if(setUp != null) {
			 if(!inFocus) {
				 if(setUp.NotificationTimer > 0) {
					string sentFormatted = Localization.Get("gifts_recieved");
						GiftsData cashData = HostGiftingSystem.GetHostCashGiftData();
					// A gift already marked Sent names its sender. Otherwise a random host is
					// picked and stored under "HostName", so the next cash gift created by
					// SetupCashGift uses that same name.
					if(cashData != null && cashData.RequestType != GiftsData.GiftRequestType.None) {
						sentFormatted = string.Format(sentFormatted,cashData.SenderName);
					} else {
						int index = UnityEngine.Random.Range(0,mSettings.HostNames.Count);
						string hostName = mSettings.HostNames[index];
						sentFormatted = string.Format(sentFormatted,hostName);
						PlayerPrefs.SetString("HostName",hostName);
					}
						PlayerPrefs.Save();
						DateTime scheMinutes = DateTime.UtcNow.AddMinutes(setUp.NotificationTimer);
						DateTime tty;
						 // On first use, the reminder fires when the first gift becomes available,
						 // parsed with the same invariant culture it was written with. A missing
						 // or unparsable value keeps the NotificationTimer offset.
						 if(PlayerPrefs.HasKey("CashGiftFristTime") && DateTime.TryParse(PlayerPrefs.GetString("CashGiftFristTime"),CultureInfo.InvariantCulture,DateTimeStyles.None,out tty)) {
                            scheMinutes = tty;
                        }
						LocalNotifications.ScheduleLocalNotification(setUp.NotificationID,scheMinutes,Localization.Get("notification_title"),sentFormatted, true);
				}
			} else {
				// Cancelling on focus does not depend on NotificationTimer.
				LocalNotifications.CancelLocalNotification(setUp.NotificationID);
			}
		}
	}
}
