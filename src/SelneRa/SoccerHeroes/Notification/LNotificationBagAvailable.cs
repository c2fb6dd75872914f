/*
 * Schedules one notification for each unlocked bag slot, timed for when that slot's remaining time
 * runs out. All four IDs are cancelled when the app gains focus, including at Start. Slot i uses
 * Notification_IDs[i]. The body is one of three localised texts chosen at random, with "{bag}"
 * replaced by the localised name of the slot's bag.
 */
using SelneRa.Notifications;
using SelneRa.SoccerHeroes.Gameplay.Bag;
using SelneRa.SoccerHeroes.Gameplay.BagSlot;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelneRa.SoccerHeroes.Notification
{
    public class LNotificationBagAvailable : MonoBehaviour
    {
        private const string LOCALISATION_KEY_PREFIX = "lnotify_bag_available_";
        private readonly int[] Notification_IDs = new int[] { 4000, 4001, 4002, 4003 };
        private readonly int[] Loc_Key_Suffix_Indices = new int[] { 0, 1, 2 };

        private void Start()
        {
            OnApplicationFocus(true);
        }

        private void OnApplicationFocus(bool inFocus)
        {
            if (inFocus == false)
            {
                Schedule();
            }
            else
            {
                //Cancel Notifications
                Array.ForEach(Notification_IDs, item =>
                {
                    LocalNotifications.CancelLocalNotification(item);
                });
            }
        }

        private void Schedule()
        {
            List<BagSlots.BagSlot> slots = BagSlotsManager.GetBagSlots()._Slots;
            // A mismatch is only logged; scheduling still goes ahead, and each slot position is
            // used directly as an index into Notification_IDs.
            if (slots.Count != Notification_IDs.Length)
            {
                Debug.LogError(string.Format("LNotificationFreeBagAvailable: id,slot count miss match, slots: {0} id count: {1}", slots.Count, Notification_IDs.Length));
            }

            int slot_index = 0;
            slots.ForEach(item =>
            {
                if (item.pIsLocked == false)
                {
                    //Schedule Notification
                    DateTime scheduled_time = DateTime.UtcNow.Add(item.pRemainingTime);

                    // Integer Random.Range excludes the maximum, so this picks 0, 1 or 2, giving
                    // keys lnotify_bag_available_0 to lnotify_bag_available_2.
                    int suffix_index = UnityEngine.Random.Range(0, Loc_Key_Suffix_Indices.Length);
                    string localisation_key = LOCALISATION_KEY_PREFIX + Loc_Key_Suffix_Indices[suffix_index];

                    string body = Localization.Get(localisation_key).Replace("{bag}", Localization.Get(BagManager.GetBag("Normal", item._BagID).GetName()));
                    LocalNotifications.ScheduleLocalNotification(Notification_IDs[slot_index], scheduled_time, Localization.Get("notification_title"), body, true);
                }
                // The counter also advances for locked slots, so each ID stays tied to its slot
                // position.
                slot_index++;
            });
        }
    }
}
