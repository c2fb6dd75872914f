/*
 * Tracks the cards collected toward unlocking balls. Card counts are stored as strings in the
 * player's owned items under a Card_ prefix, and once a ball's required count is reached the ball
 * itself is added to BallSystemManager's owned list and an unlock analytics event is sent.
 * Required counts come from the ball catalog in LockerRoomLogic. An owned ball reports its owned
 * count as its required count, so its remaining count is zero. AddQuanitityForItem is the entry
 * point and saves user data on every call.
 */
using System;
using System.Collections.Generic;
using SelneRa.SoccerHeroes.Gameplay.Ball;
using SelneRa.SoccerHeroes.ItemsHistory;

namespace SelneRa.SoccerHeroes.Gameplay.Cards
{
    public class CardManager
    {
         #region MEMBER_VARIABLES

        private const string mCardPrefix = "Card_";

        #endregion

        #region METHODS

        //
        // Method to add cards for specified item
        //
        public static void AddQuanitityForItem(string ID, int cardsAmount)
        {
            var currentInInventory = GetOwnedForItem(ID);
            var required = GetRequiredQuantityForItem(ID);

            // dif is how many cards would still be missing after this grant. With 10 required and
            // 4 owned, adding 3 gives 3, so the stored count becomes 7. Adding 6 gives 0, and the
            // ball is unlocked.
            var dif = required - (currentInInventory + cardsAmount);

            if (dif > 0)
            {
                // Card history is recorded only when the grant leaves the ball still locked.
                CGItemsHistoryManager.AddItem("IH_BallCards", ID, cardsAmount);

                if (cardsAmount > dif)
                {
                    cardsAmount = dif;
                    Log(string.Format("Tried to add cards {0} more than the difference {1}, clamping the amount to the difference", cardsAmount, dif));
                }

                SetQuantityForItem(ID, currentInInventory + cardsAmount);
            }
            else
            {
                // When the requirement is met or passed, the ball is unlocked instead and its
                // Card_ entry is left as it was. After that, GetOwnedForItem reports the required
                // count because the ball is owned.
                AddToOwnedItems(ID);
            }

            // Saving happens in both branches, since SetQuantityForItem doesn't save by itself.
            UserData.Save();
        }

        //
        // Private method to add item to owned items list
        //
        private static void AddToOwnedItems(string ID)
        {
            Log("Player has all the required cards for item, adding item to owned list " + ID);

            BallSystemManager.AddToOwnedItems(ID);

            RecordBallUnlockEvent(BallSystemManager.GetDataFor(ID));
        }   

        private static void RecordBallUnlockEvent(BallData inBall)
        {
            var parameters = new Dictionary<string, object>();
            parameters.Add(CGAnalyticEventsData.pInstance._BallTypeKey, inBall._RarityType);
            parameters.Add(CGAnalyticEventsData.pInstance._BallName, inBall.ID);
            CGAnalyticsManager.SendCustomEvent(CGAnalyticEventsData.pInstance._BallunlockEvent, parameters);
        }

        //
        // Method to fetch the required cards for specified item
        //
        public static int GetRequiredQuantityForItem(string ID)
        {
            // The catalog entry takes priority. An unknown ID gives 0 if the ball is already owned
            // and 3 otherwise.
            var ball = GetItem(ID);

            if (ball != null)
            {
                return ball._RequiredCards;
            }
            else if (BallSystemManager.IsOwned(ID))
            {
                return 0;
            }
            
            return 3;
        }

        //
        // Method to fetch the owned number of cards for item
        //
        public static int GetOwnedForItem(string ID)
        {
            int ownedForItem = 0;

            var key = GetKey(ID);

            if (UserData.pInstance != null)
            {
                // Ownership is checked before the card entry, so an owned ball always reports its
                // full requirement.
                if (BallSystemManager.IsOwned(ID))
                {
                    return GetRequiredQuantityForItem(ID);
                }
                else if (UserData.pInstance.PlayerOwnedItems.ContainsKey(key))
                {
                    // If the stored text fails to parse, ownedForItem is left at 0.
                    int.TryParse(UserData.pInstance.PlayerOwnedItems[key], out ownedForItem);
                }
            }

            return ownedForItem;
        }
        /// <summary>
        /// Gives zero for owned balls, because GetOwnedForItem then returns the required count.
        /// </summary>
        public static int GetRemainingQuantityForItem(string ID)
        {
            return GetRequiredQuantityForItem(ID) - GetOwnedForItem(ID);
        }

        //
        // Method to set cards quantity for item
        //
        private static void SetQuantityForItem(string ID, int cardsAmount)
        {
            var key = GetKey(ID);

            Log("Adding " + cardsAmount + " card/cards for " + key + " to owned list.");

            // Any stored count is replaced by cardsAmount, so callers must pass the new total, not
            // a delta.
            if (UserData.pInstance.IsItemOwned(key))
            {
                int ccQuant = 0;
                int.TryParse(UserData.pInstance.PlayerOwnedItems[key], out ccQuant);
                ccQuant = cardsAmount;
                UserData.pInstance.PlayerOwnedItems[key] = ccQuant.ToString();
            }
            else
            {
                UserData.pInstance.PlayerOwnedItems.Add(key, cardsAmount.ToString());
            }
        }

        //
        // Method to get BallData by ID
        //
        private static BallData GetItem(string ID)
        {
            BallData itemData = null;

            // Searches the locker room catalog by exact ID, and logs an error when no ball
            // matches.
            itemData = LockerRoomLogic.articleCat.balls.Find(ball => ball.ID.Equals(ID));

            if (itemData == null)
                LogError("Cant fetch item for ID -> " + ID);

            return itemData;
        }

        //
        // Method to get the player prefs key for inventory
        //
        private static string GetKey(string ID)
        {
            return mCardPrefix + ID;
        }

        #endregion METHODS

        #region DEBUG

        private static void Log(string inMessage)
        {
            CGDebug.Log("[CardManager] ~~> " + inMessage, CGDebug.Mask.Gameplay, CGDebug.Priority.Low);
        }

        private static void LogError(string inMessage)
        {
            CGDebug.LogError("[CardManager] ~~> " + inMessage, CGDebug.Mask.Gameplay, CGDebug.Priority.High);
        }

        #endregion DEBUG
    }
}
