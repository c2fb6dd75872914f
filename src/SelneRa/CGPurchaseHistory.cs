/*
 * Records each purchase as product id, price and server time, and sums prices over all time or
 * over the last N days. The total properties rescan the list on every read. pIsPayingUser ignores
 * the list and reads a stored purchase count instead.
 */
using System;
using System.Collections.Generic;

namespace SelneRa
{
    public class CGPurchaseHistoryData
    {
        public DateTime _TimeOfPurchase;
        public string _ProductId;
        public double _Price;

        public CGPurchaseHistoryData()
        {

        }

        /// <summary>
        /// Stamps the purchase with ServerTime.pCurrentTime, the same clock used for the day
        /// windows.
        /// </summary>
        public CGPurchaseHistoryData(CGMarkeItem item)
        {
            _ProductId = item._ProductId;
            _TimeOfPurchase = ServerTime.pCurrentTime;

            _Price = item._Price;
        }

    }



    [Serializable]
    public class CGPurchaseHistory
    {
        public List<CGPurchaseHistoryData> _PurchaseHistory = new List<CGPurchaseHistoryData>();

        public float _TotalDollarsSpent
        {
            get
            { 
                var purchases = GetPurchases();
                return GetExpenditureFor(purchases);
            }
        }
        public float _TotalDollarsSpentInLast30Days 
        {
            get
            {
                var purchases = GetPurchasesWithinTheLast(30);
                return GetExpenditureFor(purchases);
            }
        }
        public float _TotalDollarsSpentInLast7Days
        {
            get
            {
                var purchases = GetPurchasesWithinTheLast(7);
                return GetExpenditureFor(purchases);
            }
        }

        public bool pIsPayingUser
        {
            get { return UserData.GetInt(UiPurchase.InAppPurchasedKey, 0) > 0; }
        }

        public List<CGPurchaseHistoryData> GetPurchases()
        {
            return GetPurchasesWithinTheLast();
        }
        public List<CGPurchaseHistoryData> GetPurchasesWithinTheLast(int days = -1)
        {
            if (days == -1)
            {
                // Returns the live list, not a copy, so changes made by the caller alter the
                // history.
                return _PurchaseHistory;
            }

            // Keeps purchases younger than days + 1; for days = 7, one made 7.5 days ago stays and
            // one made 8.2 days ago is dropped.
            return
                _PurchaseHistory.FindAll(
                        item =>
                        ServerTime.pCurrentTime.Subtract(item._TimeOfPurchase).TotalDays < (days + 1)
                    );
        }

        public void AddPurchaseToHistory(CGMarkeItem item)
        {
            CGPurchaseHistoryData data = new CGPurchaseHistoryData(item);
            _PurchaseHistory.Add(data);
            // Goes through CGDebug at Mid priority with Mask.None, so with mLogPriority at its
            // initial High this line is not printed.
            CGDebug.LogWarning("Number Of Items Purchased : " + _PurchaseHistory.Count);
        }
        
        public float GetExpenditureFor(List<CGPurchaseHistoryData> items)
        {
            // Sums in double, then narrows to float for the public totals.
            var totalExpenditure = GetExpenditureInDouble(items);
            return (float)totalExpenditure;
        }
        public double GetExpenditureInDouble(List<CGPurchaseHistoryData> items)
        {
            double totalExpenditure = 0;
            foreach (var item in items)
            {
                totalExpenditure += item._Price;
            }

            return totalExpenditure;
        }
    }
}
