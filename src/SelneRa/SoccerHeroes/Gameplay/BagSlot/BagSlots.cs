/*
 * A serializable model of bag slots. Each slot holds a bag ID, a cooldown, costs and an activation
 * time, kept as an invariant-culture string. A slot counts as locked until ActivateCountDown
 * stamps it with ServerTime. Its remaining time is that stamp plus the cooldown, minus the current
 * server time. BagSlots holds the list of slots and reports whether every slot holds a bag.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using UnityEngine;

namespace SelneRa.SoccerHeroes.Gameplay.BagSlot
{
    [Serializable]
    public class BagSlots
    {
        [Serializable]
        public class BagSlot : System.ICloneable
        {
            public int _Index = -1;
            public int _CurrentCost = 0;
            public int _SpeedUpCost = 0;
            public int _CostDropPerHour;
            public float _CoolDownSeconds;
            public string _BagID;
            /// <summary>
            /// DateTime.MinValue marks a slot whose countdown has not started, which pIsLocked
            /// checks for.
            /// </summary>
            private string mActivatedAt = System.DateTime.MinValue.ToString(CultureInfo.InvariantCulture);

            /// <summary>
            /// _BagID stays null, so a slot built this way reads as empty.
            /// </summary>
            public BagSlot()
            {
                _Index = -1;
            }

            /// <summary>
            /// _Index keeps its -1 initializer, and the speed-up cost starts equal to the current
            /// cost.
            /// </summary>
            public BagSlot(string inBagID, float inCoolDownSeconds, int inCost, int inCostDropPerHour)
            {
                _BagID = inBagID;
                _CoolDownSeconds = inCoolDownSeconds;
                _CurrentCost = inCost;
                _SpeedUpCost = inCost;
                _CostDropPerHour = inCostDropPerHour;
            }

            /// <summary>
            /// A stored time that fails to parse also comes back as MinValue, so such a slot also
            /// reads as locked.
            /// </summary>
            public bool pIsLocked { get { return this.pActivated == DateTime.MinValue; } }
            public bool pIsReadyToOpen { get { return this.pRemainingTime.TotalSeconds <= 0; } }
            public bool pIsEmpty { get { return string.IsNullOrEmpty(_BagID); } }
            /// <summary>
            /// Example: activated at 10:00:00 with a 3600-second cooldown, and server time
            /// 10:15:00, leaves 45 minutes. After expiry the result is negative, which
            /// pIsReadyToOpen counts as ready. A locked slot reports its full cooldown.
            /// </summary>
            public TimeSpan pRemainingTime
            {
                get
                {
                    if (!this.pIsLocked)
                    {
                        return this.pActivated.AddSeconds(_CoolDownSeconds).Subtract(ServerTime.pCurrentTime);
                    }
                    return TimeSpan.FromSeconds(_CoolDownSeconds);
                }
            }

            public DateTime pActivated
            {
                get { return ParseDateTime(mActivatedAt); }
                // Stored with the invariant culture's ToString format, and parsed back with the same
                // culture, so a locale change keeps it.
                private set { mActivatedAt = value.ToString(CultureInfo.InvariantCulture); }
            }

            public object Clone()
            {
                // A shallow copy. The fields are value types or strings, so the clone does not
                // share any changeable state with the original.
                return this.MemberwiseClone();
            }

            public void ActivateCountDown()
            {
                pActivated = ServerTime.pCurrentTime;
            }

            private DateTime ParseDateTime(string inDateTime)
            {
                DateTime result = DateTime.MinValue;
                // On failure, TryParse sets result to DateTime.MinValue, so callers get the locked
                // value as well as the logged error.
                if (!DateTime.TryParse(inDateTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
                {
                    CGDebug.LogError("Failed to parse date time for " + inDateTime);
                }
                return result;
            }

            public override string ToString()
            {
                return pIsEmpty
                    ? "Empty"
                    : string.Format("ID: {0} pIsLocked: {1} IsReadyToOpen: {2} pRemainingTime: {3} ActivatedTime: {4} UTC (CoolDownSec: {5} sec)",
                        _BagID, pIsLocked, pIsReadyToOpen, pRemainingTime, pActivated, _CoolDownSeconds);
            }
        }

        public List<BagSlot> _Slots;

        public BagSlots() { }
        /// <summary>
        /// Fills the list with count empty slots; the parameterless constructor leaves _Slots null.
        /// </summary>
        public BagSlots(int count)
        {
            _Slots = new List<BagSlots.BagSlot>();
            for (int i = 0; i < count; ++i)
            {
                _Slots.Add(new BagSlot());
            }
        }

        public bool pIsReady { get { return _Slots.Count > 0; } }

        public bool IsFull()
        {
            // TrueForAll returns true on an empty list, so zero slots count as full.
            return _Slots.TrueForAll(p => { return !p.pIsEmpty; });
        }
    }
}
