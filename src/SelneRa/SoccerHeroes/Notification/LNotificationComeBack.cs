/*
 * Schedules "come back" notifications at the hour offsets listed under LNotifComeBackHrs, and
 * grants a resume reward when the player returns after one of them. Nothing runs until
 * UserData.pLoggedIn is set, and the first OnUserLoggedOn event runs the focus-gain path once.
 * Losing focus schedules notification i at now plus hours[i] and saves the server time under
 * RewardDay_<hours[i]/24>. Gaining focus cancels the notifications and checks each saved time. It
 * sets the static pRewardQuantity and pRewardItemType from the matching GameResumeReward entry,
 * then removes the keys.
 */
using UnityEngine;
using SelneRa;
using SelneRa.Notifications;
using System;
using System.Globalization;

namespace SelneRa.SoccerHeroes.Notification
{
    public class LNotificationComeBack : MonoBehaviour
    {
        /// <summary>
        /// Static results of the reward check for other code to read; this class only writes them
        /// when a reward is found and never resets them.
        /// </summary>
        public static int pRewardQuantity = 0;
        public static CurrencyType pRewardItemType = CurrencyType.None;

        private const string GDataConfig_Key = "LNotifComeBackHrs";
        private const string Localise_Key = "lnotify_comeback_";
        int Notif_ID = 20175;

        private bool mLoggedIn = false;

        void Start()
        {
            HomeLogic.OnUserLoggedOn += HandleOnUserLoggedOn;
        }

        private void HandleOnUserLoggedOn()
        {
            // The flag limits the focus-gain run to the first login event.
            if (mLoggedIn == false)
            {
                mLoggedIn = true;
                OnApplicationFocus(true);
            }
        }

        void OnApplicationFocus(bool focus)
        {
            if (UserData.pLoggedIn == false)
                return;

            int[] hours = GameDataConfig.GetIntArray(GDataConfig_Key, new int[] { });

            if (focus == false)
            {
                for (int i = 0; i < hours.Length; i++)
                {
                    string key = Localise_Key + i;
                    DateTime scheduled_time = DateTime.UtcNow.AddHours(hours[i]);
                    int id = Notif_ID + i;
                    LocalNotifications.ScheduleLocalNotification(id, scheduled_time, Localization.Get("notification_title"), Localization.Get(key), true);

                    // Integer division: 48 hours gives day 2, and every offset under 24 shares
                    // RewardDay_0, so entries with the same day overwrite each other's saved time.
                    int pDayToReward = hours[i] / 24;

                    DateTime pCurrentTime = ServerTime.pCurrentTime;
                    UserData.AddData("RewardDay_" + pDayToReward.ToString(), pCurrentTime.ToString(CultureInfo.InvariantCulture));
                }
            }
            else
            {
                bool pTransitionAnimation = false;

                for (int i = 0; i < hours.Length; i++)
                {
                    int id = Notif_ID + i;
                    LocalNotifications.CancelLocalNotification(id);
                    int hourValue = hours[i];
                    int pDayToReward = hourValue / 24;
                    string pRewardDay = "RewardDay_" + pDayToReward.ToString();

                    // A saved time that does not parse gives no
                    // reward, like a missing one.
                    DateTime pTimeSaved;
                    // Once one reward has been found, pTransitionAnimation blocks the rest, so a
                    // later offset cannot replace it in the same pass.
                    if (UserData.HasKey(pRewardDay) && !pTransitionAnimation && DateTime.TryParse(UserData.GetString(pRewardDay), CultureInfo.InvariantCulture, DateTimeStyles.None, out pTimeSaved))
                    {
                        DateTime pCurrentTime = ServerTime.pCurrentTime;

                        TimeSpan pTimeDifference = pCurrentTime.Subtract(pTimeSaved);
                        // Days counts whole days only; a time saved 47 hours ago gives Days 1,
                        // which does not yet meet pDayToReward 2.
                        if (pTimeDifference.Days >= pDayToReward)
                        {
                            string pGameResumeReward = GameDataConfig.GetString("GameResumeReward", string.Empty);
                            if (!string.IsNullOrEmpty(pGameResumeReward))
                            {
                                // GameResumeReward holds one comma-separated entry per offset
                                // index, each written as type|quantity, for example "<type>|100".
                                string[] pRewardSet = pGameResumeReward.Split(new char[] { ',' });
                                if (pRewardSet != null && pRewardSet.Length > i)
                                {
                                    string[] pRewards = pRewardSet[i].Split(new char[] {'|'});
                                    
                                    if (pRewards != null && pRewards.Length > 1)
                                    {
                                        // int.Parse and Enum.Parse throw on malformed config
                                        // instead of skipping it; a quantity of 0 leaves the
                                        // previous item type in place.
                                        pRewardQuantity = int.Parse(pRewards[1]);
                                        if(pRewardQuantity > 0)
                                        {
                                            pRewardItemType = (CurrencyType)Enum.Parse(typeof(CurrencyType), pRewards[0]);
                                        }
                                    }
                                }
                            }
                            pTransitionAnimation = true;
                        }
                    }

                    // The key is removed whether or not it paid out, so each scheduling pass gives
                    // a single chance to claim.
                    UserData.RemoveKey(pRewardDay);
                }
            }
            UserData.Save();
        }
    }
}
