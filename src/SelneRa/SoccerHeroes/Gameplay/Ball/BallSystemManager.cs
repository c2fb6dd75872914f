/*
 * Tracks a limited number of rounds for each owned ball and keeps the equipped ball's kick, header
 * and curl settings in step with the player's selection. Awake finds the KickHandler and its
 * FlickInterpreter and subscribes to match, menu and customization events, and OnDestroy removes
 * those subscriptions. On the first scenario of a qualifying match it hooks the kick event once,
 * and the first kick then consumes one round of the current ball. When a match ends, restarts or
 * is given up, RefreshBallData re-reads the saved ball, and a limited ball with no rounds left is
 * swapped for the owned ball of best rarity. Round counts live in the player's owned-items store
 * under keys built by GetKey.
 */
using System.Collections.Generic;
using SelneRa.SoccerHeroes.Gameplay.Ball;
using SelneRa;
using SelneRa.Gameplay;
using SelneRa.SoccerHeroes.Gameplay.Cards;
using Pathfinding.Serialization.JsonFx;
using System.Linq;


namespace SelneRa.SoccerHeroes.Gameplay.Ball
{
    public class BallSystemManager : UnityEngine.MonoBehaviour
    {
        public const string _BallSelectionDuration = "BallSelectionHoldTime";
        public const string _FirstUnlockedBall = "FirstUnlockedBallKey";

        /// <summary>
        /// GetKey appends this text to a ball ID as a literal, so "B1" maps to the key
        /// "B1_Rounds_{x}" and the braces are never substituted.
        /// </summary>
        private const string mFormat = "_Rounds_{x}";

        private const string mDefaultBallKey = "";

        /// <summary>
        /// Needs a KickHandler in the scene. Without one, GetComponent throws here. The static
        /// events subscribed below are removed in OnDestroy.
        /// </summary>
        private void Awake()
        {
            mKickHandler = FindObjectOfType(typeof(KickHandler)) as KickHandler;

            mFlickInterpreter = mKickHandler.GetComponent<FlickInterpreter>();

            // Regular and tournament match endings both reset the ball through RefreshBallData.
            MatchLogic.OnMatchEnded += RefreshBallData;
            PauseMenu.OnRestarting += OnRestartingSaga;
            PauseMenu.OnGivingUp += OnGivingUpSaga;
            PostMatchFailPanel.OnTryAgainPressed += OnGivingUpSaga;
            KOTournamentManager.OnLocalMatchEnded += RefreshBallData;
            MatchLogic.OnFirstScenarioInit += OnFirstScenarioInit;


            // Customization changes and the first avatar initialization both lead to
            // OnPlayerCustomizingNewBall, which applies the ball's stats.
            UserData.OnPlayerCustomizationUpdate += OnPlayerCustomizingNewBall;
            Gameplay.Avatar.AvatarManager.OnPlayerInitialized += HandleOnLoadingPlayerOutfitFromDB;
        }

        private void OnDestroy()
        {
            // Removing a handler that is no longer attached is a no-op for C# events, so this
            // stays valid after HandleOnLoadingPlayerOutfitFromDB has already unsubscribed itself.
            MatchLogic.OnMatchEnded -= RefreshBallData;
            PauseMenu.OnRestarting -= OnRestartingSaga;
            PauseMenu.OnGivingUp -= OnGivingUpSaga;
            PostMatchFailPanel.OnTryAgainPressed -= OnGivingUpSaga;
            KOTournamentManager.OnLocalMatchEnded -= RefreshBallData;
            MatchLogic.OnFirstScenarioInit -= OnFirstScenarioInit;

            UserData.OnPlayerCustomizationUpdate -= OnPlayerCustomizingNewBall;
            Gameplay.Avatar.AvatarManager.OnPlayerInitialized -= HandleOnLoadingPlayerOutfitFromDB;
        }

        private void HandleOnLoadingPlayerOutfitFromDB()
        {
            // Unsubscribes itself so that only the first player initialization triggers this path,
            // and the empty ID makes the next call read the saved ball selection.
            Gameplay.Avatar.AvatarManager.OnPlayerInitialized -= HandleOnLoadingPlayerOutfitFromDB;
            OnPlayerCustomizingNewBall(ArticleType.ball, string.Empty);
        }

        /// <summary>
        /// Resolves the ball from the given ID or, when the ID is empty, from the saved
        /// customization, then either swaps out an exhausted limited ball or applies the resolved
        /// ball's stats.
        /// </summary>
        private void OnPlayerCustomizingNewBall(ArticleType inType, string ID = "")
        {
            if (inType.Equals(ArticleType.ball))
            {
                BallData newBall = null;
                if (!string.IsNullOrEmpty(ID))
                {
                    newBall = GetDataFor(ID);
                }
                else
                {
                    newBall = GetCurrentBall();
                }

                // An unknown ID or an unsaved selection falls back to the catalogue default, so
                // the steps below always get a ball.
                if (newBall == null)
                {
                    newBall = CatalogueManager.GetDefaultArticleByType(inType) as BallData;
                    CGDebug.LogException("Failed to get articel data for " + ID);
                }

                CacheCurrentDefaultBall(newBall);

                // A non-negative default round count marks a limited ball, and mPickedNewBall
                // stops repeated swaps until RefreshBallData clears it. In the swap branch this
                // method does not call UpdateBallStats.
                if (GetRemainingRounds(newBall.ID) == 0 && newBall._DefaultNumberOfRoundsOnUnlock >= 0 && !mPickedNewBall)
                {
                    PickNewBallFromOwnedList();
                }
                else
                {
                    UpdateBallStats(newBall);
                }
            }
        }

        private void UpdateBallStats(BallData article)
        {

            if (mKickHandler)
            {
                // Kick and header distances share the same values. For example, a _SpeedFactor of
                // 300 gives a minimum of 26 + 8 = 34 and a maximum of 34 * 1.15 = 39.1, while a
                // factor of 0 gives 8 and 9.2.
                mKickHandler.minNormalKickDistance = mKickHandler.minNormalHeaderDistance = 26f * article._SpeedFactor / 300.0f + 8f;
                mKickHandler.maxNormalKickDistance = mKickHandler.maxNormalHeaderDistance = mKickHandler.minNormalKickDistance * 1.15f;
            }

            if (mFlickInterpreter)
            {
                // A _CurlAmount of 100 gives 1.5 + 0.3 = 1.8. An amount of 0 still gives a base of
                // 0.3, but the next line turns curl off.
                mFlickInterpreter.baseCurlRate = mKickHandler.curlMaxForceX = mKickHandler.curlMaxForceY = 1.5f * article._CurlAmount / 100f + 0.3f;
                mFlickInterpreter.curlEnabled = (article._CurlAmount > 0);
            }
        }

        /// <summary>
        /// Set when a swap happens and cleared only in RefreshBallData, so at most one automatic
        /// swap happens between refreshes.
        /// </summary>
        private bool mPickedNewBall = false;
        private void PickNewBallFromOwnedList()
        {
            mPickedNewBall = true;

            List<BallData> list = GetListWithPositiveRounds();

            // Sorting by remaining rounds before splitting by rarity keeps this order inside each
            // group. With Rare A at 5 rounds, Premium B at 2 and Premium C at 7, the choice is C.
            list = list.ToList().OrderByDescending(p => GetRemainingRounds(p.ID)).ToList();

            if (list.Count > 0)
            {
                List<BallData> premium = new List<BallData>();
                List<BallData> rare = new List<BallData>();
                List<BallData> normal = new List<BallData>();

                for (int i = 0; i < list.Count; i++)
                {
                    // Rarity is compared as text; any value other than "Premium" or "Rare" falls
                    // into the normal group.
                    if (list[i]._RarityType == "Premium")
                    {
                        premium.Add(list[i]);
                    }
                    else if (list[i]._RarityType == "Rare")
                    {
                        rare.Add(list[i]);
                    }
                    else
                    {
                        normal.Add(list[i]);
                    }
                }

                BallData item = null;

                if (premium.Count > 0)
                {
                    item = premium[0];
                }
                else if (rare.Count > 0)
                {
                    item = rare[0];
                }
                else if (normal.Count > 0)
                {
                    item = normal[0];
                }
                else
                {
                    item = CatalogueManager.GetDefaultArticleByType(ArticleType.ball) as BallData;
                }

                Log("Picking new ball " + item.ID);
                Mannequin.Instance.ApplyCategory(ArticleType.ball, item);
                UserData.pInstance.SavePlayerCustomizationByType(ArticleType.ball, item.ID);
            }
            else
            {
                // No owned ball has rounds left, so the catalogue default is shown on the
                // mannequin, and the saved ID is the default cached by CacheCurrentDefaultBall if
                // one is stored.
                Log("Falling back to default ball!!");
                BallData item = CatalogueManager.GetDefaultArticleByType(ArticleType.ball) as BallData;

                //Use the one from the data base
                string newSKU = UserData.HasKey(mDefaultBallKey) ? (string)UserData.GetData(mDefaultBallKey) : item.ID;

                Mannequin.Instance.ApplyCategory(ArticleType.ball, item);
                UserData.pInstance.SavePlayerCustomizationByType(ArticleType.ball, newSKU);
            }
        }

        private KickHandler mKickHandler;

        /// <summary>
        /// True while HandleOnKick is subscribed; it keeps OnFirstScenarioInit from adding the
        /// handler twice.
        /// </summary>
        private bool mHookedOnKickEvent;

        private FlickInterpreter mFlickInterpreter;

        private void HandleOnKick(KickData inKickData)
        {
            // Unsubscribes on the first kick, so each hook consumes at most one round.
            mFlickInterpreter.OnKick -= HandleOnKick;
            mHookedOnKickEvent = false;

            BallData current = GetCurrentBall();
            if (current != null)
            {
                ConsumeRoundsFor(current.ID);
            }
        }
        private void OnFirstScenarioInit()
        {
            if (mHookedOnKickEvent)
            {
                Log("On kick was hooked already!. Ignoring the call");
                return;
            }

            // In real-time multiplayer the current match is treated as a tournament stage match,
            // and no hook is added while it is in extra time.
            if (StageManager.CurrentMatchType == MatchData.Type.RealTimeMultiplayer)
            {
                if (!(CGMatch.pCurrentMatch as KOTournamentStageMatch).IsPlayingUnderExtraTime())
                {
                    mFlickInterpreter.OnKick += HandleOnKick;
                    mHookedOnKickEvent = true;
                    Log("First scenario initialized for " + StageManager.CurrentMatchType + " mode");
                }
            }
            else if (StageManager.CurrentMatchType == MatchData.Type.Career && StageManager.pCurrentRound == 0)
            {
                mFlickInterpreter.OnKick += HandleOnKick;
                mHookedOnKickEvent = true;
                Log("First scenario initialized for " + StageManager.CurrentMatchType + " mode");
            }
        }

        private void OnRestartingSaga()
        {
            // Restarting resets the ball only in the first career round, while giving up below
            // does so in any career round.
            if (StageManager.CurrentMatchType == MatchData.Type.Career && StageManager.pCurrentRound == 0)
            {
                RefreshBallData();
            }
        }

        private void OnGivingUpSaga()
        {
            if (StageManager.CurrentMatchType == MatchData.Type.Career)
            {
                RefreshBallData();
            }
        }

        /// <summary>
        /// Drops any pending kick hook and clears both flags, then re-runs ball resolution from the
        /// saved selection and reapplies the current ball to the mannequin.
        /// </summary>
        private void RefreshBallData()
        {
            mFlickInterpreter.OnKick -= HandleOnKick;
            mHookedOnKickEvent = false;
            mPickedNewBall = false;
            OnPlayerCustomizingNewBall(ArticleType.ball, string.Empty);
            Mannequin.Instance.ApplyCategory(ArticleType.ball, GetCurrentBall());
        }

        private void CacheCurrentDefaultBall(BallData current_ball)
        {
            //We save a cached default ball only for unlimited items to avoid accidental losing the ball if the player starts making rounds
            if (current_ball.defaultItem || current_ball._DefaultNumberOfRoundsOnUnlock < 0)
            {
                // The value is written and saved only when it differs from the stored one. A null
                // stored value counts as equal to the current ID, so nothing is written in that
                // case.
                if (UserData.HasKey(mDefaultBallKey))
                {
                    object data = UserData.GetData(mDefaultBallKey);
                    string ball = current_ball.ID;
                    if (data != null)
                    {
                        ball = (string)data;
                    }

                    if (ball != current_ball.ID)
                    {
                        UserData.AddData(mDefaultBallKey, current_ball.ID);
                        UserData.Save();
                    }
                }
                else
                {
                    UserData.AddData(mDefaultBallKey, current_ball.ID);
                    UserData.Save();
                }
            }
        }

        private static void Log(string inMessage)
        {
            CGDebug.Log("[BALLSYSTEM-MANAGER] -> " + inMessage);
        }

        #region Public
        private static string GetKey(string ID)
        {
            return ID + mFormat;
        }

        /// <summary>
        /// Reads the "BallKey" customization and falls back to the catalogue default ID when it is
        /// null. The result is null if the ID is not in the locker-room ball list.
        /// </summary>
        private BallData GetCurrentBall()
        {
            object id = PlayerIOManager.UserData.GetCustomizationName("BallKey");
            string ball_id = CatalogueManager.GetDefaultArticleByType(ArticleType.ball).ID;

            if (id != null)
            {
                ball_id = (string)id;
            }

            return GetDataFor(ball_id);
        }

        /// <summary>
        /// Returns null when no ball in the locker-room catalogue has this ID.
        /// </summary>
        public static BallData GetDataFor(string ID)
        {
            return LockerRoomLogic.articleCat.balls.Find(p => p.ID == ID);
        }

        /// <summary>
        /// Rounds are stored as the owned-item count under the key from GetKey.
        /// </summary>
        public static int GetRemainingRounds(string ID)
        {
            return UserData.pInstance.GetOwnedItemCount(GetKey(ID));
        }

        /// <summary>
        /// Returns if the Ball ID is on the owned list
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        public static bool IsOwned(string ID)
        {
            return UserData.pInstance.IsItemOwned(ID);
        }

        /// <summary>
        /// Adds the item to the owned list properly
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        public static void AddToOwnedItems(string ID)
        {
            if (!IsOwned(ID))
            {
                Log("Adding to owned list " + ID);
                // Records the ball in the items history, marks it owned and grants its default
                // rounds. The rarity checks below then increment the matching unlock achievement.
                SelneRa.SoccerHeroes.ItemsHistory.CGItemsHistoryManager.AddItem("IH_BallCards", ID);
                UserData.pInstance.AddToOwnedItems(ID);

                //Rounds as default here
                AddRoundsToInventory(ID, GetDataFor(ID)._DefaultNumberOfRoundsOnUnlock);

                UiBottomBar.RefreshItemsHistoryCount();

                // The enum names produce the same "Rare" and "Premium" text that
                // PickNewBallFromOwnedList compares against.
                if (GetDataFor(ID)._RarityType == ItemDataDefinition.Rarity.Rare.ToString())
                {
                    CGGooglePlayAchievementManager.Instance.IncrementAchievement(CGGaimificationFactory.Type.UnlockRareBallCard, 1);
                }
                else if (GetDataFor(ID)._RarityType == ItemDataDefinition.Rarity.Premium.ToString())
                {

                    CGGooglePlayAchievementManager.Instance.IncrementAchievement(CGGaimificationFactory.Type.UnlockPremiumBallCard, 1);
                }
            }
            else
            {
                CGDebug.LogError("Item already added to owned list " + ID);
            }
        }

        public static BallData.CostDetails GetCostDetails(string ID)
        {
            BallData ball = GetDataFor(ID);
            if (ball != null)
            {
                return ball._CostDetails;
            }
            // Returns null for an unknown ID.
            return null;
        }

        /// <summary>
        /// Generates a list of all owned balls
        /// </summary>
        /// <returns></returns>
        public static List<BallData> GetOwnedList()
        {
            // Keeps the locker-room catalogue order.
            List<BallData> list = new List<BallData>();

            List<BallData> all_balls = LockerRoomLogic.articleCat.balls;

            for (int i = 0; i < all_balls.Count; i++)
            {
                if (IsOwned(all_balls[i].ID))
                {
                    list.Add(all_balls[i]);
                }
            }

            return list;
        }

        /// <summary>
        /// Gets the owned list with rounds
        /// </summary>
        /// <returns></returns>
        public static List<BallData> GetListWithPositiveRounds()
        {
            List<BallData> list = GetOwnedList();
            List<BallData> new_list = new List<BallData>();
            for (int i = 0; i < list.Count; i++)
            {
                // Only counts above zero pass, so zero and negative counts are left out.
                if (GetRemainingRounds(list[i].ID) > 0)
                {
                    new_list.Add(list[i]);
                }
            }
            return new_list;
        }

        /// <summary>
        /// Sets the rounds to the specified item
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="inRounds"></param>
        public static void AddRoundsToInventory(string ID, int inRounds)
        {
            string finalKey = GetKey(ID);
            // Positive amounts go through AddToOwnedItems. A zero or negative amount is written
            // directly as text, replacing any existing count, and then saved; for example, -1 is
            // stored as "-1".
            if (inRounds > 0)
            {
                UserData.pInstance.AddToOwnedItems(finalKey, inRounds);
            }
            else
            {
                if (!UserData.pInstance.PlayerOwnedItems.ContainsKey(finalKey))
                {
                    UserData.pInstance.PlayerOwnedItems.Add(finalKey, inRounds.ToString());
                }
                else
                {
                    UserData.pInstance.PlayerOwnedItems[finalKey] = inRounds.ToString();
                }
                UserData.Save();
            }

            if (CGDebug.CanLog(CGDebug.Mask.Gameplay))
            {
                // The total is read after the change, so this logs the resulting count.
                Log("Adding rounds to inventory for " + ID + " with rounds " + inRounds + " and total rounds " + GetRemainingRounds(ID));
            }
        }

        public static void ConsumeRoundsFor(string ID)
        {
            if (CGDebug.CanLog(CGDebug.Mask.Gameplay))
            {
                Log("Consuming rounds from inventory for " + ID + " before " + GetRemainingRounds(ID) + " after " + ((GetRemainingRounds(ID) - 1) > 0 ? (GetRemainingRounds(ID) - 1) : 0));
            }
            // With 3 rounds left the count drops to 2 through a -1 update, and with 1 left the key
            // is removed. With 0 or a negative count nothing changes, so balls with unlimited or
            // exhausted counts are not consumed.
            int left_rounds = GetRemainingRounds(ID) - 1;
            if (left_rounds > 0)
            {
                UserData.pInstance.AddToOwnedItems(GetKey(ID), -1, true);
            }
            else if (left_rounds == 0)
            {
                Log("Consumed all rounds, removing from inventory!! " + ID);
                UserData.pInstance.PlayerOwnedItems.Remove(GetKey(ID));
                UserData.Save();
            }
        }

        /// <summary>
        /// Adds every ball that should be unlocked but is missing from the owned list, moves the
        /// player off an equipped ball that is unowned or has zero rounds, then restores the
        /// negative count of unlimited balls.
        /// </summary>
        public static void RefreshRounds()
        {
            List<BallData> force_unlocked_balls = new List<BallData>();
            // A ball counts as unlocked if it is a default item, has the store lock override,
            // needs no cards, or the player holds at least the required number of cards.
            force_unlocked_balls.AddRange(LockerRoomLogic.articleCat.balls.FindAll(p => p.defaultItem ||
                p.storeLockOverride ||
                p._RequiredCards == 0 ||
                CardManager.GetOwnedForItem(p.ID) >= p._RequiredCards));
            int missed_balls = 0;
            for (int i = 0; i < force_unlocked_balls.Count; i++)
            {
                if (!IsOwned(force_unlocked_balls[i].ID))
                {
                    Log("Adding force unlocked balls to owned list " + force_unlocked_balls[i].ID);
                    missed_balls++;
                    // AddToOwnedItems also grants each ball's default rounds and unlock
                    // achievements.
                    AddToOwnedItems(force_unlocked_balls[i].ID);
                }
            }

            Log("Total missed balls found which were not part of owned list " + missed_balls);

            List<BallData> owned_list = GetOwnedList();

            if (Mannequin.Instance[ArticleType.ball] != null)
            {
                string current_equipped_ball = Mannequin.Instance[ArticleType.ball].ID;

                //IF the ball the player has picked is not unlocked or 0 rounds left!!
                if (owned_list.Find(p => p.ID == current_equipped_ball) == null ||
                    GetRemainingRounds(current_equipped_ball) == 0)
                {
                     
                    Log("Player has picked an unowned ball, switching to default!!");
                    // The replacement is the first owned ball flagged as a default item; it is
                    // saved as the selection and applied to the mannequin.
                    string default_ball_id = owned_list.Find(p => p.defaultItem).ID;
                    UserData.pInstance.SavePlayerCustomizationByType(ArticleType.ball, default_ball_id);
                    Mannequin.Instance.ApplyCategory(ArticleType.ball, CatalogueManager.GetArticleByID(default_ball_id));
                }
            }

            for (int i = 0; i < owned_list.Count; i++)
            {
                // A negative default marks an unlimited ball, and a count of zero or more means
                // its unlimited value was lost, so the negative default is written back.
                if (owned_list[i]._DefaultNumberOfRoundsOnUnlock < 0 &&  GetRemainingRounds(owned_list[i].ID) >= 0)
                {
                    Log("Adding unlimited rounds to " + owned_list[i].ID);
                    AddRoundsToInventory(owned_list[i].ID, owned_list[i]._DefaultNumberOfRoundsOnUnlock);
                }
            }
        }
        #endregion
    }
}
