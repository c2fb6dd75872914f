/*
 * Wraps the OneSignal push SDK. On `Start` it configures and initialises the SDK, registers open
 * and receive handlers that only log, and tags the player with their Facebook id once logged in.
 * Permission prompting is routed through one static handler. That handler persists the answer in
 * `PlayerPrefs` and turns on game notification settings in `UserData`. Static helpers post
 * notifications to player ids, set or delete tags, and store the OneSignal user id.
 */
using System.Collections.Generic;
using UnityEngine;
using SelneRa.Facebook;

namespace SelneRa.PushNotifications.OneSignal
{
    /// <summary>
    /// Tag keys passed to `AddTag` and `DeleteTag`; the Facebook one is set on login below.
    /// </summary>
    public class OneSignalTag
    {
        public const string FacebookPlayers = "FacebookPlayers";
        public const string PayingUsers = "PayingUsers";
        public const string PayingSalePacks = "PayingSalePacks";
        public const string PayingStorePacks = "PayingStorePacks";
    }

    public class OneSignalWrapper : MonoBehaviour
    {
        #region INSPECTOR_VARIABLES

        public global::OneSignal.OSInFocusDisplayOption _OSInFocusDisplayOption;
        public string _AppID = "App ID here";
        /// <summary>
        /// `PlayerPrefs` key holding the last known permission answer: 1 for accepted, 0 otherwise.
        /// Its absence means the prompt has never been answered.
        /// </summary>
        public const string _PushNotifPermissionChangedKey = "PNPCK";

        #endregion

        #region PRIVATE_VARIABLES

        /// <summary>
        /// Caller's callback for the current prompt; it is invoked once by
        /// `OnPushNotificationPermissionResponse` and then cleared.
        /// </summary>
        private static global::OneSignal.PromptForPushNotificationsUserResponse mPushNotificationPermissionResponse;

        #endregion

        #region CONSTRUCTORS

        /// <summary>
        /// Builds a request addressed to the given player ids with the given contents. It returns
        /// true unconditionally; success or failure shows only in the logs from the two callbacks.
        /// </summary>
        public static bool PostNotification(List<string> userIDs, Dictionary<string, string> content)
        {
            Dictionary<string, object> notification = new Dictionary<string, object>();
            notification["contents"] = content;
            notification["include_player_ids"] = userIDs;

            global::OneSignal.PostNotification(notification, (Dictionary<string, object> responseSuccess) =>
            {
                Log("responseSuccess : " + responseSuccess.ToJson());
            }, (Dictionary<string, object> responseFailure) =>
            {
                CGDebug.LogError("responseFailure : " + responseFailure.ToJson(), CGDebug.Mask.None, CGDebug.Priority.High);
            });
            return true;
        }

        #endregion

        #region MONOBEHAVIOUR_METHODS

        // Use this for initialization
        private void Start()
        {
            // All builder settings must be applied before `EndInit`, which starts the SDK with
            // them.
            global::OneSignal.UnityBuilder builder = global::OneSignal.StartInit(_AppID);

            builder.iOSSettings = new Dictionary<string, bool>();
            // Disables the permission popup on iOS. Popup is along the lines of "ok" & "cancel", toggled by the user.
            builder.iOSSettings.Add("kOSSettingsAutoPrompt", false);

            // Set false if clicking on every notif should launch a particular website(given in OneSignal display message), true otherwise.
            // Note: LaunchURL option not available in OneSignal configure notification web interface.
            builder.iOSSettings.Add("kOSSettingsInAppLaunchURL", false);

            // Encapsulating everything with global::, otherwise it gets confused between the OneSignal namespace & global::OneSignal class

            builder.HandleNotificationOpened(HandleNotificationOpened);    // Triggers once the notification has been opened
            builder.HandleNotificationReceived(HandleNotificationReceived);

            // Controls how a notification is shown while the app is in the foreground, as chosen
            // in the inspector.
            builder.InFocusDisplaying(_OSInFocusDisplayOption);

            builder.EndInit();

            global::OneSignal.SetLogLevel(global::OneSignal.LOG_LEVEL.INFO, global::OneSignal.LOG_LEVEL.INFO);

            // Subscribing first and then checking the current state covers a login that happened
            // before this `Start` as well as one that comes later.
            FacebookManager.Instance.OnLogin += OnFBLogin;

            if (FacebookManager.pIsLoggedIn)
            {
                OnFBLogin(true);
            }
        }

        #endregion

        #region STORE_METHODS

        /// <summary>
        /// Asks the SDK for ids and saves the OneSignal user id into `UserData` under "OneSignalID"
        /// when it arrives.
        /// </summary>
        public static void SetUserID()
        {
            Debug.Log("OneSignalWrapper : Waiting for Ids callback");

            global::OneSignal.IdsAvailable((string userID, string pushToken) =>
            {
                // A null or empty id is ignored, so nothing is stored.
                if (!string.IsNullOrEmpty(userID))
                {
                    Debug.Log("OneSignal : User ID : " + userID + ", Token : " + pushToken);
                    UserData.AddData("OneSignalID", userID);
                }
            });
        }

        #endregion

        #region PRIVATE_METHODS

        private void OnFBLogin(bool success)
        {
            // Unsubscribes on the first call, whether it succeeded or not, so only one login
            // event, or the direct call from `Start`, is ever handled.
            FacebookManager.Instance.OnLogin -= OnFBLogin;
            if (success)
            {
                // The tag's value is the current Facebook access token's user id, which lets
                // notifications target Facebook players.
                AddTag(OneSignalTag.FacebookPlayers, global::Facebook.Unity.AccessToken.CurrentAccessToken.UserId);
            }
        }
        #endregion

        #region CALLBACK_METHODS

        // Gets called when a push notification is received.
        private void HandleNotificationReceived(OSNotification notification)
        {
            // The body and additional data are only logged; the notification changes no game state
            // here.
            OSNotificationPayload payLoad = notification.payload;
            string message = payLoad.body;

            Log("GameControllerExample:HandleNotificationReceived: " + message);
            Log("displayType: " + notification.displayType);

            Log("Notification received with text: " + message);
            Dictionary<string, object> data = payLoad.additionalData;

            if (data == null)
            {
                Debug.Log("[HandleNotificationReceived] Additional Data == null");
            }
            else
            {
                Debug.Log("[HandleNotificationReceived] message " + message + ", additionalData: " + data.ToJson());
            }
        }

        // Gets called when a push notification is opened, tapped on.
        private static void HandleNotificationOpened(OSNotificationOpenedResult result)
        {
            OSNotificationPayload payLoad = result.notification.payload;
            string message = payLoad.body;
            // `actionID` is null when the notification itself was tapped rather than one of its
            // buttons.
            string actionID = result.action.actionID;

            Log("GameControllerExample:HandleNotificationOpened: " + message);
            Log("Notification opened with text: " + message);
            Dictionary<string, object> data = payLoad.additionalData;

            if (data == null)
            {
                Debug.Log("[HandleNotificationOpened] Additional Data == null");
            }
            else
            {
                Debug.Log("[HandleNotificationOpened] message " + message + ", additionalData: " + data.ToJson());
            }

            if (actionID != null)
            {
                Log("Pressed ButtonId: " + actionID);
            }
        }
        #endregion

        #region MISC_METHODS

        public static void RegisterForPushNotificationWithPermissionResponse(global::OneSignal.PromptForPushNotificationsUserResponse userResponseCallBack = null)
        {
            // A second call before the first prompt is answered replaces the stored callback.
            mPushNotificationPermissionResponse = userResponseCallBack;
            // The SDK shows the permission prompt and reports the answer to the static handler
            // below, not directly to the caller.
            global::OneSignal.PromptForPushNotificationsWithUserResponse(OnPushNotificationPermissionResponse);
        }

        public static void AddTag(string tagName, string tagValue)
        {
            global::OneSignal.SendTag(tagName, tagValue);
        }

        public static void DeleteTag(string tagName)
        {
            global::OneSignal.DeleteTag(tagName);
        }

        #endregion



        #region HELPER_METHODS

        static void Log(string msg)
        {
            CGDebug.Log(msg, CGDebug.Mask.Notifications, CGDebug.Priority.Low);
        }
        #endregion


        // Gets called when the push notification permission state changes.
        private void OnPermissionStatusChange(OSPermissionStateChanges inStateChange)
        {
            // Only updates once the key exists, meaning after the first prompt answer; an
            // authorized status stores 1 and any other status stores 0.
            if (PlayerPrefs.HasKey(_PushNotifPermissionChangedKey))
            {
                Log("Changed permission state " + inStateChange.to.status + " from " + inStateChange.from.status);
                if (inStateChange.to.status == OSNotificationPermission.Authorized)
                {
                    PlayerPrefs.SetInt(_PushNotifPermissionChangedKey, 1);
                }
                else
                {
                    PlayerPrefs.SetInt(_PushNotifPermissionChangedKey, 0);
                }

                PlayerPrefs.Save();
            }
        }

        private static void OnPushNotificationPermissionResponse(bool accepted)
        {
            int acceptedStatus = accepted ? 1 : 0;
            bool enableNotifs = false;
            // First answer ever: game notifications follow the user's choice directly.
            if(!PlayerPrefs.HasKey(_PushNotifPermissionChangedKey))
            {
                Log("Prompted push notification pop up with users response, accepted: " + accepted + ", setting status to " + acceptedStatus);
                
                // Let the user decide the Notif settings if he has accepted
                enableNotifs = accepted;
            }
            else
            {
                // On later answers, notifications are enabled only when the stored status was 0
                // and the user now accepts. For example, stored 0 with accepted true enables them,
                // while stored 1 with accepted true leaves them unchanged.
                Log("Current users permission response is, accepted: " + accepted);
                
                // If status is false & the user has accepted
                enableNotifs = (PlayerPrefs.GetInt(_PushNotifPermissionChangedKey) == 0 && accepted);
            }

            // Only turns settings on; declining never turns existing settings off.
            if(enableNotifs)
            {
                UserData.pInstance.NotifyFriendOnline = true;
                UserData.pInstance.NotifyChallengeReceived = true;
                UserData.pInstance.NotifyGiftSent = true;

                // Handle this separately
                UserData.pInstance.LocalNotificationsEnabled = true;
            }

            // The new answer is written only after the comparison above, which must read the
            // previous value.
            PlayerPrefs.SetInt(_PushNotifPermissionChangedKey, acceptedStatus);
            PlayerPrefs.Save();

            // The callback fires once, with the raw answer, and is cleared so a later prompt
            // starts without it.
            if (mPushNotificationPermissionResponse != null)
            {
                mPushNotificationPermissionResponse(accepted);
                mPushNotificationPermissionResponse = null;
            }
        }
    }
}
