/*
 * Loads a push-notification permission popup from an asset bundle and instantiates it under the
 * GUI root, then decides whether to show it. CanShow checks the stored answer, whether a tutorial
 * is running, whether another exclusive panel is open, and a show history. That history holds
 * per-day and per-session counts and is saved as JSON in PlayerPrefs. If another exclusive panel
 * blocks the popup, it subscribes to that panel's OnHide and retries. Enabling stores 0 and
 * registers with OneSignal. Closing stores -1, which leaves the popup eligible for later runs.
 */
using UnityEngine;
using SelneRa;
using SelneRa.PushNotifications.OneSignal;

namespace SelneRa.SoccerHeroes.UI
{
	public class PushNotificationPermissionPopup : GuiPanel
	{
		/// <summary>
		/// Holds 0 after the player enables notifications and -1 after closing. CanShow only passes
		/// values below zero, so a missing key or a close keeps the popup eligible.
		/// </summary>
		public const string _PushNotificationPermissionKey = "PushNotifPermission";
		public const string _PushNotificitaionPopupPath = "pushnotifpopup.unity3d/Panel - Pushnotification";
		public const string _TotalPopupsShownKey = "PushNotifTotalPopups";

		public UIButton _EnableNotificationBtn;

		/// <summary>
		/// Set when the bundle loads; the static helpers read it and rely on it being non-null once
		/// CanShow passes.
		/// </summary>
		static PushNotificationPermissionPopup mInstance = null;

		PopupHistoryData mPopupData = new PopupHistoryData();
		bool mLoaded;

		/// <summary>
		/// Static, so it lasts for the whole app run across popup instances.
		/// </summary>
		static bool mPopupShownForSession = false;

		protected override void Awake()
		{
			base.Awake();
			if(_EnableNotificationBtn != null)
			{
				UIEventListener.Get(_EnableNotificationBtn.gameObject).onClick += HandleOnEnablePushNotification;
			}

			if(_BackButton != null)
			{
				UIEventListener.Get(_BackButton.gameObject).onClick += HandleOnClosePopup;
			}
		}

		public static void ShowPushNotificationPermission()
		{
			ResourceManager.Load(_PushNotificitaionPopupPath, OnPushNotificationPopupLoaded, ResourceManager.ResourceType.Object);
		}

		static void OnPushNotificationPopupLoaded(ResourceEvent inEvent, string inUrl, object inObj, object inData)
		{
			if (inEvent == ResourceEvent.COMPLETE)
			{
				mInstance = Utilities.Instantiate<PushNotificationPermissionPopup>(inObj, "Pf-PushNotificationPopup", Singleton<GuiManager>.Instance._Root.transform);

				mInstance.ShowPopup();
			}
			else if (inEvent == ResourceEvent.FAILED)
			{
				CGDebug.LogError("Failed to load push notification pop up for path " + inUrl,
					CGDebug.Mask.None, CGDebug.Priority.High);
			}
		}

		void HandleOnEnablePushNotification(GameObject go)
		{
			// 0 fails the below-zero test in CanShow, so the popup is not shown again.
			PlayerPrefs.SetInt(_PushNotificationPermissionKey, 0);
			PlayerPrefs.Save();
			Hide();

			OneSignalWrapper.RegisterForPushNotificationWithPermissionResponse();
		}

		void HandleOnClosePopup(GameObject go)
		{
			PlayerPrefs.SetInt(_PushNotificationPermissionKey, -1);
			PlayerPrefs.Save();
			Hide();
		}

		void ShowPopup()
		{
			if(CanShow())
			{
				mInstance.Show();
				// Set before the check below, so the per-session counter rises on every show.
				mPopupShownForSession = true;

				int pushNotificationToShowPerDay = GameDataConfig.GetInt("PushNotificationToShowPerDay", 2);

				if(mPopupShownForSession)
				{
					mInstance.mPopupData.mTotalPopupsShownPerSession++;
				}

				mInstance.mPopupData.mTotalPopupsShown++;

				// With the default of 2, the first show leaves the total at 1. The second gives 2
				// % 2 == 0, which stamps the time and zeroes both counters, so CanShow then blocks
				// for a day.
				if(mInstance.mPopupData.mTotalPopupsShown > 0 && mInstance.mPopupData.mTotalPopupsShown % pushNotificationToShowPerDay == 0)
				{
					mInstance.mPopupData.mLastPopupShown = ServerTime.pCurrentTime;
					mInstance.mPopupData.mTotalPopupsShown = 0;
					mInstance.mPopupData.mTotalPopupsShownPerSession = 0;
				}

				SaveData();
			}
			else
			{
				mInstance.Hide(false);
			}
		}

		static bool CanShow()
		{
			bool canShow = (PlayerPrefs.GetInt(_PushNotificationPermissionKey, -1) < 0
				&& mInstance != null && !TutorialManager.Instance.IsTutorialActive);

			if(canShow)
			{
				// Another exclusive UI is open, so this popup waits for it to hide and then
				// retries through ShowPopup.
				if(CGUI.pCurrentExclusiveUI != null)
				{
					canShow = false;
					GuiPanel panel = CGUI.pCurrentExclusiveUI as GuiPanel;
					// Removing before adding keeps a single handler on the panel even if CanShow
					// runs repeatedly for it.
					panel.OnHide -= HandleOnActivePanelHidden;
					panel.OnHide += HandleOnActivePanelHidden;
				}
				else
				{
					if(mInstance.mLoaded == false)
					{
						LoadData();
					}

					// Without saved history the day and session limits are skipped and canShow
					// stays true.
					if(mInstance.mPopupData != null && PlayerPrefs.HasKey(_TotalPopupsShownKey))
					{
						System.DateTime currentTime = ServerTime.pCurrentTime;
						System.DateTime prevShownTime = mInstance.mPopupData.mLastPopupShown;

						// Less than 24 hours since the last stamp blocks the popup.
						if((currentTime - prevShownTime).TotalDays < 1)
						{
							canShow = false;
						}
						else if(mPopupShownForSession == false)
						{
							// The first show in this run starts the session count over.
							mInstance.mPopupData.mTotalPopupsShownPerSession = 0;
							canShow = true;
						}
						else
						{
							int notifToShowSession = GameDataConfig.GetInt("PushNotificationToShowPerSession", -1);
			
							// With the default of -1, any positive count % -1 is 0, so after one
							// show this session the popup is blocked.
							if(mInstance.mPopupData.mTotalPopupsShownPerSession > 0 && mInstance.mPopupData.mTotalPopupsShownPerSession % notifToShowSession == 0)
							{
								canShow = false;
							}
							else
							{
								canShow = true;
							}
						}
					}
				}
			}

			return canShow;
		}

		static void HandleOnActivePanelHidden()
		{
			mInstance.ShowPopup();
		}

		static void LoadData()
		{
			try
			{
				// PlayerPrefs.GetString returns an empty string when the key is missing, which
				// leaves mLoaded false.
				string dataString = PlayerPrefs.GetString(_TotalPopupsShownKey);

				if(string.IsNullOrEmpty(dataString) == false)
				{
					mInstance.mPopupData = JSONDeserializer.Get<PopupHistoryData>(dataString);
					mInstance.mLoaded = true;
				}
				else
				{
					mInstance.mLoaded = false;
				}
			}
			catch(System.Exception e)
			{
				CGDebug.LogError("Failed to deserialize push notification popup data " + e,
					CGDebug.Mask.None, CGDebug.Priority.High);
				mInstance.mLoaded = false;
			}
		}

		static void SaveData()
		{
			try
			{
				// Writes the whole history object back so the counters and the last-shown time
				// persist together.
				string dataToSave = JSONDeserializer.Set<PopupHistoryData>(mInstance.mPopupData);

				if(string.IsNullOrEmpty(dataToSave) == false)
				{
					PlayerPrefs.SetString(_TotalPopupsShownKey, dataToSave);
					PlayerPrefs.Save();
				}
			}
			catch(System.Exception e)
			{
				CGDebug.LogError("Failed to serialize push notification popup data " + e,
					CGDebug.Mask.None, CGDebug.Priority.High);
			}
		}

	}
}
