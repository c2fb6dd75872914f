/*
 * Loads spin rules from an XML resource into one static instance, works out which spins are out of
 * cooldown, keeps a timestamp per spin in user custom data, and grants rewards. Initialise must
 * run first: it creates the single instance and starts the load. The spin lookups read mData,
 * which stays null until the load callback has deserialised the file. When several spins are
 * ready, free spins win over premium ones. Award turns a reward type into a currency, bag or ball
 * grant and sends one "spin_to_win" analytics event.
 */
using UnityEngine;
using System;
using System.Globalization;
using System.Collections.Generic;
using SelneRa.Spinner.XML;
using SelneRa.SoccerHeroes.Gameplay.Ball;
using SelneRa.SoccerHeroes.UI.Bag;

namespace SelneRa
{
    public class SpinManager
    {
        /// <summary>
        /// Award and the preview panels switch on Type against the REWARDTYPE constants, and Award
        /// grants nothing for any other value.
        /// </summary>
        public class Reward
        {
            public string ID;
            public string Type;
            public string Info;
            public string IconBundlePath;
            public SelneRa.Spinner.XML.XMLSpinRuleSet.Spin.RewardInfo.IconSize IconSize;
            public float Quantity;

            /// <summary>
            /// Quantity is the second argument, and displayInfo is stored in Info.
            /// </summary>
            public Reward(string id, float quantity, string type, string displayInfo, string iconBundlePath,
                                                                                       SelneRa.Spinner.XML.XMLSpinRuleSet.Spin.RewardInfo.IconSize iconSize)
            {
                ID = id;
                Type = type;
                Quantity = quantity;
                Info = displayInfo;
                IconBundlePath = iconBundlePath;
                IconSize = iconSize;
            }
        };

        /// <summary>
        /// Null until the first load deserialises; each later successful load replaces it.
        /// </summary>
        private XMLSpinRuleSet mData;

#region CONSTANTS
        public const string XMLName_SpinRuleSet = "spin_rule_set.xml";

        /// <summary>
        /// The spin ID is appended to this prefix, so spin "Free" is stored under "SPIN_DATAFree".
        /// </summary>
        public const string USRDATA_Key = "SPIN_DATA";

        public const string RULEID_Free = "Free";
        public const string RULEID_Premium = "Premium";

        /// <summary>
        /// Compared exactly and case-sensitively by Award and by the preview and popup code.
        /// </summary>
        public const string REWARDTYPE_CASH = "CASH";
        public const string REWARDTYPE_GOLD = "GOLD";
        public const string REWARDTYPE_BAG = "BAG";
        public const string REWARDTYPE_BALL = "BALL";
        
#endregion

#region STATIC

        /// <summary>
        /// Created once by Initialise. The Get and Set wrappers dereference it, so calling them
        /// earlier throws NullReferenceException.
        /// </summary>
        private static SpinManager mInstance;

        /// <summary>
        /// A failed later load keeps the earlier data, so once this is true it stays true.
        /// </summary>
        public static bool pIsReady { get { return (mInstance != null) && (mInstance.mData != null); } }

        /// <summary>
        /// Repeat calls are ignored, so only the first file given is loaded and watched.
        /// </summary>
        public static void Initialise(string file)
        {
            LogVital("Initialising");
            if (mInstance != null)
            {
                LogError("Already initialised, ignoring call");
                return;
            }

            mInstance = new SpinManager();
            mInstance.LoadXML(file);

            // Registers LoadXML with UpdateManager for the same file name, so any call back from
            // there runs the same load-and-sort path.
            UpdateManager.AddUpdateListener(file, mInstance.LoadXML);
        }

        public static XMLSpinRuleSet.Spin GetAvailableSpin()
        {
            return mInstance.ImplGetAvailableSpin();
        }

        public static XMLSpinRuleSet.Spin GetAvailableFreeSpin()
        {
            return mInstance.ImplGetAvailableFreeSpin();
        }

        /// <summary>
        /// Null when no rule has that ID.
        /// </summary>
        public static XMLSpinRuleSet.Spin GetSpinWithID(string id)
        {
            return mInstance.mData.GetWithID(id);
        }

        public static TimeSpan GetCoolDownLeft(XMLSpinRuleSet.Spin spin)
        {
            return mInstance.ImplGetCoolDownLeft(spin);
        }

        public static void SetLastSpinnedTime(string id, DateTime utc)
        {
            mInstance.ImplSetLastSpinnedTime(id, utc);
        }

        /// <summary>
        /// Also false when the XML's Enabled element is false or absent.
        /// </summary>
        public static bool pIsSpinAvailable
        {
            get
            {
                // False until the XML has loaded.
                return (mInstance != null) && (mInstance.mData != null) && mInstance.mData._IsEnabled;
            }
        }

        /// <summary>
        /// Sent only for cash won on a free spin, with the amount under "amount".
        /// </summary>
        private static void RecordEvent(int inCash)
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            data = new Dictionary<string, object>();
            data.Add("location","free_spin");
            data.Add("amount", inCash);
            CGAnalyticsManager.SendCustomEvent(CGAnalyticEventsData.pInstance._FreeCashEarnedEvent, data);
        }


        /// <summary>
        /// Grants the reward at once, then sends "spin_to_win" with spin_type "premium" when the
        /// cost is above zero, else "free". Quantities are truncated to int, so 2.9 gold grants 2.
        /// A type that matches no case grants nothing, but the event is still sent, carrying only
        /// spin_type.
        /// </summary>
        public static void Award(Reward reward, XMLSpinRuleSet.Spin.Cost inCost)
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            if (inCost._Value > 0)
            {
                data.Add("spin_type", "premium");
            }
            else
            {
                data.Add("spin_type", "free");
            }

            switch (reward.Type)
            {
                case REWARDTYPE_GOLD: {                    
                    int hard = (int)reward.Quantity;
                    UserData.pInstance.AddHardCurrency(hard);
                    data.Add("rewardType", reward.Type);
                    data.Add("rewardAmount", hard);
                }
                break;

                case REWARDTYPE_CASH:{                  
                    int soft = (int)reward.Quantity;
                    UserData.pInstance.AddSoftCurrency(soft);
                    data.Add("rewardType", reward.Type);
                    data.Add("rewardAmount", soft);
                    
                    
                        // Fires only when the cost is exactly zero, so cash won on a premium spin
                        // is counted only in "spin_to_win".
                        if(inCost._Value == 0)
                            RecordEvent(soft);
                }
                 break;

                // Queues one "Normal" bag per unit of quantity, each using the reward ID as its
                // bundle path. A quantity of 3 queues three identical bags; 0 or less queues none,
                // and ShowBags is still called.
                case REWARDTYPE_BAG: {
                     int bagamt = (int)reward.Quantity;
                     List<QueueOfBags> bags = new List<QueueOfBags>();
                     for (int i = 1; i <= bagamt; i++)
                     {
                         string bBundlePath = reward.ID;
                         QueueOfBags qb = new QueueOfBags("Normal", bBundlePath);
                         bags.Add(qb);
                     }
                    
                     data.Add("rewardType", reward.Info + " Bag");

                     UIBagController.ShowBags(bags, inCost._Value > 0 ? "premiumSpinner" : "freeSpinner");
                }
                break;

                // The ball is added to owned items by ID. Quantity is ignored and no rewardAmount
                // is logged.
                case REWARDTYPE_BALL:
                    BallSystemManager.AddToOwnedItems(reward.ID);
                    data.Add("rewardType", reward.Info + " Ball");
                break;
            }
            CGAnalyticsManager.SendCustomEvent("spin_to_win", data);
            
            
        }
#endregion

#region IMPLEMENTATION

        /// <summary>
        /// Drops spins that are in cooldown, then scans the rest in XML order, first for a cost of
        /// 0 and then for a cost above 0. A spin with a negative cost value is never returned. If
        /// both Free and Premium are ready, Free is returned.
        /// </summary>
        private XMLSpinRuleSet.Spin ImplGetAvailableSpin()
        {
            List<XMLSpinRuleSet.Spin> notincoolDown = ImplGetSpinsNotInCoolDown();
            if (notincoolDown.Count > 0)
            {
                XMLSpinRuleSet.Spin firstFree = notincoolDown.Find(x => x._Cost._Value == 0);
                if (firstFree != null)
                {
                    return firstFree;
                }

                XMLSpinRuleSet.Spin firstPremium = notincoolDown.Find(x => x._Cost._Value > 0);
                if (firstPremium != null)
                {
                    return firstPremium;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null rather than falling back to a premium spin.
        /// </summary>
        private XMLSpinRuleSet.Spin ImplGetAvailableFreeSpin()
        {
            List<XMLSpinRuleSet.Spin> notincoolDown = ImplGetSpinsNotInCoolDown();
            return notincoolDown.Find(x => x._Cost._Value == 0);
        }

        /// <summary>
        /// A spin counts as ready when less than one second remains, so 0.4 s of cooldown is
        /// treated as finished.
        /// </summary>
        private List<XMLSpinRuleSet.Spin> ImplGetSpinsNotInCoolDown()
        {
            return mData.Items.FindAll(x => ImplGetCoolDownLeft(x).TotalSeconds < 1);
        }

        /// <summary>
        /// Remaining time is the stored time minus server time, clamped at zero. A stored 10:30
        /// with a server time of 10:00 gives 30 minutes, and any stored time at or before now gives
        /// zero. A spin that was never recorded reads as DateTime.MinValue, so it is always ready.
        /// </summary>
        private TimeSpan ImplGetCoolDownLeft(XMLSpinRuleSet.Spin spin)
        {
            DateTime lastspinned = ImplGetLastSpinnedTime(spin.ID);           
                TimeSpan timeLeft = lastspinned - ServerTime.pCurrentTime;
                if (timeLeft.Ticks < 0)
                {
                    return TimeSpan.Zero;
                }
                return timeLeft;
        }
        /// <summary>
        /// A missing or empty value returns default(DateTime), which is DateTime.MinValue.
        /// </summary>
        private DateTime ImplGetLastSpinnedTime(string id)
        {
            string s = UserData.pInstance.GetCustomData<string>(USRDATA_Key + id);
            if (!string.IsNullOrEmpty(s))
            {
                // Written and read in the invariant culture, so a locale change keeps the date; a
                // value that does not parse stays DateTime.MinValue, like a missing one.
                DateTime lastspinned;
                DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out lastspinned);
                return lastspinned;
            }

            return default(DateTime);
        }

        /// <summary>
        /// Saves straight after writing, rather than leaving the value for a later save.
        /// </summary>
        private void ImplSetLastSpinnedTime(string ruleid, DateTime utc)
        {
            UserData.pInstance.SetCustomData(USRDATA_Key + ruleid, utc.ToString(CultureInfo.InvariantCulture));
            UserData.Save();
        }

        /// <summary>
        /// OnLoadingXML is the callback. This method is also the UpdateManager listener, so each
        /// call replaces mData whenever the new text deserialises.
        /// </summary>
        private void LoadXML(string filename)
        {
            Log("Loading XML, " + filename);
            ResourceManager.Load(filename, mInstance.OnLoadingXML, ResourceManager.ResourceType.Text, null, true, true);
        }

        /// <summary>
        /// On COMPLETE, a deserialise exception leaves mData at its earlier value, and the finally
        /// block still re-sorts whatever data is held. On ERROR, only a log line is written and
        /// mData is left alone.
        /// </summary>
        private void OnLoadingXML(ResourceEvent inEvent, string inURL, object inObject, object inUserdata)
        {
            switch (inEvent)
            {
                case ResourceEvent.COMPLETE:
                    try
                    {
                        Log(inURL + " loaded");
                        mData = Utilities.DeserializeFromXml<XMLSpinRuleSet>(inObject as string, inURL, true);
                    }
                    catch (Exception e)
                    {
                        LogError("Failed to deserialise : " + inURL + " \n " + e.Message);
                    }
                    finally
                    {
                        if (mData != null)
                        {
                            Log(inURL + " deserialised successfully");

                            //sort the sectors by index.
                            for (int j = 0; j < mData.Items.Count; j++)
                            {
                                // Sorts each spin's sectors by ascending Index, so Indexes 2, 0, 1
                                // in the XML end up in the order 0, 1, 2.
                                mData.Items[j]._SectorData.Sort((x, y) => x.Index.CompareTo(y.Index));
                            }
                        }
                    }
                    break;
                case ResourceEvent.ERROR:
                    LogError("ERROR!!! Failed to load the xml, " + inURL);
                    break;
            }
        }
#endregion

#region LOGGING
        /// <summary>
        /// Uses low priority on the Gameplay mask by default. Errors and vital messages skip
        /// CGDebug and go straight to Unity's Debug.
        /// </summary>
        private static void Log(string message, CGDebug.Mask mask = CGDebug.Mask.Gameplay)
        {
            CGDebug.Log("Spin Manager Log: " + message, mask, CGDebug.Priority.Low);
        }

        private static void LogError(string message)
        {
            Debug.LogError("Spin Manager Log: " + message);
        }

        private static void LogVital(string message)
        {
            Debug.Log("Spin Manager Log: " + message);
        }
#endregion
    }
}
