/*
 * Gives static access to the player's bag slots, which are stored in UserData.pInstance._BagSlots
 * and created with four slots when absent. Awake registers the scene instance as the singleton and
 * makes sure the slots exist. Every static method goes through pInstance, which logs an error and
 * returns null before Awake has run. On success, each change is made to the stored slot objects
 * and saved through UserData.Save, except SetBagSlot with save set to false. Filling a slot and
 * activating its cooldown also send analytics events.
 */
using SelneRa.SoccerHeroes.Gameplay.BagSlot;
using System.Collections.Generic;
using UnityEngine;
using System;

namespace SelneRa.SoccerHeroes.Gameplay.BagSlot
{
	public class BagSlotsManager : MonoBehaviour
    {
		static BagSlotsManager mInstance = null;
		public const int _TotalBagSlots = 4;
		public static BagSlotsManager pInstance
		{
			get
			{
                if (mInstance == null)
                {
                    LogError("ERROR !! BagSlotsManager instance isn't ready yet.");
                }
				return mInstance;
			}
		}

        public static bool pIsReady
        {
            get
            {
                // When the instance is null, the && stops before the second read, so the error is
                // logged once and false is returned.
                return (pInstance != null) && pInstance.pBagSlots.pIsReady;
            }
        }

		/// <summary>
		/// Creates the slots again lazily if the UserData field has been cleared since Awake.
		/// </summary>
		private BagSlots pBagSlots
		{
			get
			{
				if(UserData.pInstance._BagSlots == null)
				{
					Init();
				}

				return UserData.pInstance._BagSlots;
			}
		}

		void Awake ()
		{
			mInstance = this;
			Init();
		}

		void Init()
		{
			if(UserData.pInstance._BagSlots == null)
			{
				// Created with _TotalBagSlots (4); LNotificationBagAvailable logs an error when
				// the slot count differs from its four notification IDs.
				UserData.pInstance._BagSlots = new BagSlots(_TotalBagSlots);
				Save ();
			}
		}

		public static void RemoveBagSlotAt(int index)
		{
			List<BagSlots.BagSlot> bagSlots = pInstance.pBagSlots._Slots;

			if(pInstance.pBagSlots._Slots.Count > index && index >= 0)
			{
				// The slot is replaced by a new BagSlot rather than removed, so the list length
				// and the positions of the other slots stay the same.
				bagSlots.RemoveAt(index);
				bagSlots.Insert(index, new BagSlots.BagSlot());
				Save();
				Log("Removed slot at index " + index);
			}
			else
			{
				LogError("Cant remove slot at " + index + ", argument out of range for index ");
			}
		}

		/// <summary>
		/// Depends on the slot's stored _Index, which SetBagSlot assigns when it fills a slot.
		/// </summary>
		public static void RemoveBagSlot(BagSlots.BagSlot inSlot)
		{
			RemoveBagSlotAt(inSlot._Index);
		}

		public static void SetBagSlot(BagSlots.BagSlot inSlot, bool save = true)
		{
			if(!AreSlotsFull())
			{
				List<BagSlots.BagSlot> bagSlots = pInstance.pBagSlots._Slots;
				// Fills the first empty slot; the fullness check has already run before this
				// point.
				BagSlots.BagSlot emptySlot = bagSlots.Find(p => p.pIsEmpty);
				// The index is recomputed from the slot's list position, so later lookups by
				// _Index find this slot.
				emptySlot._Index = pInstance.pBagSlots._Slots.IndexOf(emptySlot);
				emptySlot._BagID = inSlot._BagID;
				emptySlot._CoolDownSeconds = inSlot._CoolDownSeconds;
				// Both the current cost and the speed-up cost start from the incoming slot's
				// _CurrentCost.
				emptySlot._CurrentCost = emptySlot._SpeedUpCost = inSlot._CurrentCost;
				emptySlot._CostDropPerHour = inSlot._CostDropPerHour;

				RecordSlotBagtEvents(inSlot._BagID, "collected");

				if(save)
				{
					Save();
				}
			}
			else
			{
				LogError("Slots overflow!!, cant add no more slots");
			}
		}

		public static void SetCostDropFor(BagSlots.BagSlot inSlot, int inCostDrop)
		{
			// Matches on _Index and skips negative indices, so a slot with a negative index is
			// never found.
			BagSlots.BagSlot slot = pInstance.pBagSlots._Slots.Find(p => p._Index >= 0 && p._Index == inSlot._Index);
			if(slot != null)
			{
				slot._CurrentCost = inCostDrop;
				Log("Setting cost drop to "+inCostDrop + " for bag at index "+inSlot._Index);
				Save();
			}
			else
			{
				LogError("Failed to set cost drop for slot at index "+inSlot._Index);
			}
		}

		public static BagSlots GetBagSlots()
		{
			return pInstance.pBagSlots;
		}

		public static BagSlots.BagSlot GetBagSlotAt(int index)
		{
			List<BagSlots.BagSlot> bagSlots = pInstance.pBagSlots._Slots;
			if(bagSlots.Count > index && index >= 0)
			{
				// Returns a clone, not the stored slot; the update methods look up the stored one
				// again by _Index.
				return bagSlots[index].Clone() as BagSlots.BagSlot;
			}
			LogError("Cant fetch slot at index " + index );
			// An out-of-range index yields a new empty BagSlot instead of null.
			return new BagSlots.BagSlot();
		}

		public static bool AreSlotsFull()
		{
			return pInstance.pBagSlots.IsFull();
		}

		public static void Save()
		{
			UserData.Save();
		}

		public static void ActivateCoolDownFor(BagSlots.BagSlot inSlot)
		{
			BagSlots.BagSlot slot = pInstance.pBagSlots._Slots.Find(p => p._Index >= 0 && p._Index == inSlot._Index);
			if(slot != null)
			{
				slot.ActivateCountDown();
				RecordSlotBagtEvents(inSlot._BagID, "activated");
				Save();
			}
			else
			{
				LogError("Failed to activate cool down for slot at index "+inSlot._Index);
			}
		}

		public static void RecordSlotBagtEvents(string inBagID, string inEventType, int inCost = -1)
		{
			Dictionary<string, object> parameters = new Dictionary<string, object>();
			parameters.Add(CGAnalyticEventsData.pInstance._Bag_Type_Params, inBagID);
			parameters.Add(CGAnalyticEventsData.pInstance._SlotBagEventType, inEventType);

			// The amount parameter is added only when inCost is zero or more; the default -1
			// leaves it out.
			if(inCost >= 0)
			{
				parameters.Add(CGAnalyticEventsData.pInstance._Bag_Amount, inCost);
			}

			Log("Sending custom event for bag "+inBagID+" and event type "+inEventType+" at cost "+inCost);

			CGAnalyticsManager.SendCustomEvent(CGAnalyticEventsData.pInstance._SlotBagsEvent, parameters);
		}

		static void Log(string inMessage)
		{
			CGDebug.Log("[BagSlotManager-Log] - > " + inMessage, CGDebug.Mask.Gameplay, CGDebug.Priority.Low);
		}

		static void LogError(string inMessage)
		{
			CGDebug.LogError("[BagSlotManager-Log] - > " + inMessage, CGDebug.Mask.None, CGDebug.Priority.High);
		}
	}
}
