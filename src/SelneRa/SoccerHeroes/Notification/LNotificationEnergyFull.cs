/*
 * Schedules a notification for the time energy is fully refilled when the app loses focus, and
 * cancels it on regaining focus and each time the component is enabled. The schedule only happens
 * when EnergyCount is below the configured LNotifEnergyThreshold, which defaults to 1. A coroutine
 * polls every half second of real time until EnergyManager is ready, then subscribes to its energy
 * update event; OnDisable stops the polling and removes the handler.
 */
using System.Collections;
using SelneRa.Notifications;
using UnityEngine;

namespace SelneRa.SoccerHeroes.Notification
{
    public class LNotificationEnergyFull : MonoBehaviour
    {
        private const string Localise_Key = "energy_full";
        private const string GDataConfig_Key = "LNotifEnergyThreshold";
        private const int Notif_ID = 20174;

        /// <summary>
        /// Read from config on each access.
        /// </summary>
        private float pEnergyThreshold { get { return GameDataConfig.GetFloat(GDataConfig_Key, 1); } }

        private EnergyManager pEnergyManager { get { return EnergyManager.GetInstance(); } }

        void OnEnable()
        {
            StartCoroutine(WaitAndDoInit(0.5f));
            OnApplicationFocus(true);
        }

        void OnDisable()
        {
            StopAllCoroutines();
            pEnergyManager.OnEnergyUpdate -= OnEnergyUpdate;
        }


        void OnEnergyUpdate(int energy, int maxenergy)
        {
        }

        bool IsUnderThreshold(int energy, int maxenergy, float threshold)
        {
            return (((float)energy / (float)maxenergy) < threshold);
        }

        IEnumerator WaitAndDoInit(float refreshEvery)
        {
            WaitForSecondsRealtime wait = new WaitForSecondsRealtime(refreshEvery);
            while (EnergyManager.pIsReady == false)
            {
                yield return wait;
            }
            pEnergyManager.OnEnergyUpdate += OnEnergyUpdate;
        }

        void OnApplicationFocus(bool inFocus)
        {
            if (inFocus == false)
            {
                // Compares the raw EnergyCount with the threshold, not a fraction of the maximum;
                // with the default of 1, only a count below 1 schedules.
                if (pEnergyManager.EnergyCount < pEnergyThreshold)
                {
                    LocalNotifications.ScheduleLocalNotification(Notif_ID, pEnergyManager.pFullRefillTime, Localization.Get("notification_title"), Localization.Get(Localise_Key), true);
                }
            }
            else
            {
                LocalNotifications.CancelLocalNotification(Notif_ID);
            }
        }
    }
}
