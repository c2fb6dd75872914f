/*
 * Installs the Helpshift SDK from HelpshiftConfig and a PlayerPrefs logging flag, and later packs
 * player data into Helpshift metadata before opening the FAQ screen. Init<T> must run first: it
 * creates the singleton, whose constructor starts a coroutine that logs once the SDK instance
 * exists. OnShowHelp sets the user identity from the Facebook login or a UUID, builds tags and
 * metadata, then calls updateMetaData and showFAQs. TryToShowHelp waits up to 30 seconds for
 * readiness behind a loading cursor, then shows a timeout popup or calls OnShowHelp on the
 * singleton. ShowHelp skips requests while that wait runs and otherwise calls Utilities.SendEmail.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Helpshift;
using System;
using Facebook.Unity;
using SelneRa.Facebook;

namespace SelneRa
{
    public class SupportManager
    {
        /// <summary>
        /// PlayerPrefs key read by Init; any nonzero int turns SDK logging on, and the default 0
        /// leaves it off.
        /// </summary>
        public const string PPREF_KEY_HS_ENABLE_LOG = "HS_CONFIG_ENABLE_LOG";
        /// <summary>
        /// One of these four values is chosen by mSpenderTagType and sent as the first entry of
        /// "hs-tags".
        /// </summary>
        public const string tag_spender_free = "free user";
        public const string tag_spender_low = "low spender";
        public const string tag_spender_medium = "medium spender";
        public const string tag_spender_high = "high spender";

        /// <summary>
        /// Set by Init; GetInstance returns it and logs an error while it is still null.
        /// </summary>
        static SupportManager mInstance = null;
        /// <summary>
        /// True only while TryToShowHelp is waiting, so ShowHelp ignores repeat requests until the
        /// wait ends.
        /// </summary>
        static bool mTryingToShowHelp = false;
        

        /// <summary>
        /// Init assigns mInstance only after this constructor returns, so the first Init passes
        /// this guard; a later Init returns here without the ready log but still replaces
        /// mInstance.
        /// </summary>
        public SupportManager()
        {
            if (null != mInstance)
            {
                return;
            }

            Debug.Log("Support Manager Initialising...");
            UtBehaviour.RunCoroutine(LogInitialisedWhenReady());
        }

        /// <summary>
        /// Polled every frame by both coroutines until HelpshiftSdk.getInstance returns non-null.
        /// </summary>
        public static bool IsReady
        {
            get
            {
                return pHelpShift != null;
            }
        }


        IEnumerator LogInitialisedWhenReady()
        {
            while (!IsReady)
            {
                yield return null;
            }

            Debug.Log("Support Manager Initialised SuccessFully");
        }

        /// <summary>
        /// Tiers by total spend: 0 or less is free, up to 20 is low, up to 50 is medium, above is
        /// high; for example 20.0 gives low and 20.01 gives medium.
        /// </summary>
        string mSpenderTagType
        {
            get
            {
                string tagType = tag_spender_free;

                float totalSpent = UserData.TotalDollarsSpent();
                if (totalSpent > 0f)
                {
                    if (totalSpent <= 20f)
                    {
                        tagType = tag_spender_low;
                    }
                    else if (totalSpent <= 50f)
                    {
                        tagType = tag_spender_medium;
                    }
                    else
                    {
                        tagType = tag_spender_high;
                    }
                }
                return tagType;
            }
        }

        string mContactUsButtonState
        {
            get
            {
                return UserData.IsPayingUser() ? "always" : "after_marking_answer_unhelpful"; 
            }
        }

        static HelpshiftSdk pHelpShift
        {
            get
            {
                return HelpshiftSdk.getInstance();
            }
        }

        static SupportManager GetInstance()
        {
            if (mInstance == null)
            {
                CGDebug.LogError("Support Manager not initialised, please initialise it first");
            }
            return mInstance;
        }

        /// <summary>
        /// T lets a subclass override OnShowHelp. The app ID is always the Android one;
        /// Application.platform only appears in the log text.
        /// </summary>
        public static void Init<T>() where T : SupportManager, new()
        {
            mInstance = new T();

            string domainName = HelpshiftConfig.Instance.DomainName;
            string hsAPIKey = HelpshiftConfig.Instance.ApiKey;
            string hsAppID = string.Empty;

            hsAppID = HelpshiftConfig.Instance.AndroidAppId;

            bool enablehslogs = (PlayerPrefs.GetInt(PPREF_KEY_HS_ENABLE_LOG, 0) == 0) ? false : true;
            Dictionary<string, object> configMap = new Dictionary<string, object>();
            configMap.Add("enableLogging", enablehslogs);
            // The logged config masks the key as "****" and appends each configMap entry through
            // KeyValuePair.ToString, such as "[enableLogging, True]".
            string payload = string.Format("SupporManager: \n\t\tDomain Name: {0}, \n\t\tAPIKEY: {1}, \n\t\tAPPID ({2}): {3}\n\n\t\tConfigMap: "
                , domainName
                , "****"
                , Application.platform
                , hsAppID);

            foreach (KeyValuePair<string, object> kvp in configMap)
            {
                payload += "\n\t\t" + kvp.ToString();
            }
            Debug.Log(payload);

            // The real, unmasked key goes to install.
            pHelpShift.install(hsAPIKey, domainName, hsAppID, configMap);
        }

        public static void ShowHelp()
        {
            if (mTryingToShowHelp)
            {
                return;
            }

            Utilities.SendEmail();
        }

        /// <summary>
        /// Hook called by TryToShowHelp, with no caller metadata and no extra tags.
        /// </summary>
        protected virtual void OnShowHelp()
        {
            OnShowHelp(null);
        }

        protected virtual void OnShowHelp(Dictionary<string, string> metadata, string[] additionaltags = null)
        {
            try
            {
                string uuid = Utilities.GetUUID();
                // Keeps the identifier and the fallback name from ever being empty.
                uuid = string.IsNullOrEmpty(uuid) ? "ID_NOT_FOUND" : uuid;
                if (FacebookManager.pIsLoggedIn && FacebookManager.pCurrentUser != null)
                {
                    string username = FacebookManager.pCurrentUser.FirstName + " " + FacebookManager.pCurrentUser.LastName;
                    string email = FacebookManager.pCurrentUser.EMail;
                    // The username always holds at least the joining space, so only an empty email
                    // leads to the UUID being sent as the name with "Null" as the email.
                    if (!string.IsNullOrEmpty(email) && !string.IsNullOrEmpty(username))
                    {
                        pHelpShift.setNameAndEmail(username, email);
                    }
                    else
                    {
                        pHelpShift.setNameAndEmail(uuid, "Null");
                    }
                }

                pHelpShift.setUserIdentifier(uuid);

                Dictionary<string, object> customMetadata = new Dictionary<string, object>();

                string[] customtags = mGetTags(additionaltags);
                customMetadata.Add("hs-tags", customtags);

                customMetadata.Add("PayingUser", UserData.IsPayingUser() ? "Yes" : "No");
                customMetadata.Add("HardCurrencyValue", UserData.pInstance.pHardCurrency.ToString());

                CGPurchaseHistory purchasedata = UserData.GetPurchaseHistory();
                customMetadata.Add("Total$Spent", purchasedata._TotalDollarsSpent.ToString());
                customMetadata.Add("Total$SpentIn30Days", purchasedata._TotalDollarsSpentInLast30Days.ToString());
                customMetadata.Add("Total$SpentIn7Days", purchasedata._TotalDollarsSpentInLast7Days.ToString());
                customMetadata.Add("SocialSignFB", FB.IsLoggedIn.ToString());
                customMetadata.Add("NumberOfAppSessions", PlayerPrefs.GetInt("DDNA_LaunchCount", 0).ToString());
                customMetadata.Add("Language", Localization.language);
                customMetadata.Add("Device Timestamp", ServerTime.pCurrentTime.ToString());
                customMetadata.Add("Device UUID", SystemInfo.deviceUniqueIdentifier);

                // Dictionary.Add throws if a caller key repeats a key added above, such as
                // "Language"; the catch below then logs the error and no FAQ screen opens.
                if (null != metadata)
                {
                    foreach (KeyValuePair<string, string> kvp in metadata)
                    {
                        customMetadata.Add(kvp.Key, kvp.Value);
                    }
                }

                // Keys are copied first because writing to the dictionary while enumerating its
                // Keys would break the enumerator; null values become the string "Null".
                List<string> keys = new List<string>(customMetadata.Keys);
                keys.ForEach(k =>
                {
                    object val = customMetadata[k];
                    customMetadata[k] = (val == null) ? "Null" : val;
                });

                DebugMetaData(customMetadata);

                pHelpShift.updateMetaData(customMetadata);

                Dictionary<string, object> contactUsPolicy = new Dictionary<string, object>();
                contactUsPolicy.Add("enableContactUs", "always");

                pHelpShift.showFAQs(contactUsPolicy);
            }
            catch (Exception ex)
            {
                Debug.LogError("Support Manager: unable to show hs, " + ex.Message);
            }
        }

        /// <summary>
        /// Returns a new array with the spend tier first: a one-element array when additionaltags
        /// is null, otherwise the tier followed by the extras, e.g. ["low spender", "vip"] for
        /// {"vip"}.
        /// </summary>
        protected string[] mGetTags(string[] additionaltags = null)
        {
            string[] tags = { mSpenderTagType };
            if (additionaltags == null)
            {
                return tags;
            }

            int size = tags.Length + additionaltags.Length;
            string[] retval = new string[size];
            Array.Copy(tags, retval, tags.Length);
            Array.Copy(additionaltags, 0, retval, tags.Length, additionaltags.Length);
            return retval;
        }

        protected void DebugMetaData(Dictionary<string, object> customMetadata)
        {
            string debugmsg = "SupportManager: Sending Meta Data *";
            foreach (KeyValuePair<string, object> kvp in customMetadata)
            {
                debugmsg += "\n\t\t" + kvp.Key + ",\t" + kvp.Value;
            }

            Debug.Log(debugmsg);
        }

        IEnumerator TryToShowHelp()
        {
            mTryingToShowHelp = true;
            UiLoadingCursor.Show(true);

            DateTime StartTime = DateTime.UtcNow;
            float timeout = 30f;

            while (!IsReady && !HasTimedOut(StartTime, timeout))
            {
                yield return null;
            }

            UiLoadingCursor.Show(false);
            mTryingToShowHelp = false;

            // This tests elapsed time rather than IsReady, so if the SDK becomes ready only after
            // 30 seconds the timeout popup still appears.
            if (HasTimedOut(StartTime, timeout))
            {
                // The popup is skipped when no GuiManager exists, but the error is still logged.
                if (GuiManager.Instance != null)
                {
                    PopupData data = new PopupData();
                    data.title = "hs_error_title";
                    data.message = "hs_support_timeout";

                    GuiManager.Instance.popupPanel.ShowPanel(data);
                }

                CGDebug.LogError("Support Manager Timed Out");
                yield break;
            }

            // Goes through the singleton so a subclass override of OnShowHelp runs.
            SupportManager.GetInstance().OnShowHelp();
        }

        /// <summary>
        /// The comparison is strict, so exactly 30.0 seconds elapsed does not yet count as timed
        /// out.
        /// </summary>
        bool HasTimedOut(DateTime starttime, float lifeInSec)
        {
            return DateTime.UtcNow.Subtract(starttime).TotalSeconds > lifeInSec;
        }
    }
}
