/*
 * Loads the sale promo XML, picks the sale pack that is currently offered and tells listeners
 * whether one is available. Start loads the file and registers the same loader with UpdateManager.
 * The load callback deserializes into shared static data, reruns IsSalePromoAvailable, computes
 * the countdown and notifies listeners. IsSalePromoAvailable is the only place that sets
 * mCurrentSalePromo to an item, and SalePromoPurchased clears it and reruns the selection. The
 * kept instance counts the remaining seconds down in Update and sends a false notification when
 * they reach zero.
 */
using System;
using UnityEngine;

using SelneRa;
using SelneRa.SoccerHeroes.Gameplay.Ball;
using SelneRa.Promotion.Sale;

/// <summary>
/// Loads the sale promo data and tracks the currently available sale pack.
/// </summary>
public class SalePromoManager : MonoBehaviour
{
    #region Variables

    /// <summary>
    /// The name of the sale promo data file.
    /// </summary>
    private const string FILE_NAME = "sale_promo_items.xml";

    /// <summary>
    /// The key prefix for purchased sale promos.
    /// </summary>
    private const string SALE_PROMO_PURCHASED = "SalePromoPurchased-";

    /// <summary>
    /// The date time format of the offer dates.
    /// </summary>
    private const string DATETIME_FORMAT = "MM/dd/yyyy hh:mm tt";

    /// <summary>
    /// Static event for sending notifications when the overall Sale Pack is purchased
    /// </summary>
    static System.Action<bool> OnSaleEvent = null;

    /// <summary>
    /// The m time remaining in seconds.
    /// </summary>
    private long mTimeRemaining = 0;

    /// <summary>
    /// The m elapsed time.
    /// </summary>
    private float mElapsedTime = 0;

    /// <summary>
    /// The sale promo items read from xml
    /// </summary>
    private static SalePromoData mSalePromoItems;

    /// <summary>
    /// The current sale promo item selected based on offer date.
    /// </summary>
    private static SalePromoItemData mCurrentSalePromo;

    /// <summary>
    /// The instance.
    /// </summary>
    private static SalePromoManager mInstance;

    #endregion

    #region Properties

    /// <summary>
    /// Gets the instance.
    /// </summary>
    /// <value>The instance.</value>
    public static SalePromoManager pInstance
    {
        get { return mInstance; }
    }

    /// <summary>
    /// Gets the sale promo items read from xml.
    /// </summary>
    public static SalePromoData pSalePromoItems
    {
        get { return mSalePromoItems; }
    }

    /// <summary>
    /// This is null until IsSalePromoAvailable finds a pack. It is cleared as soon as a purchase is
    /// recorded and then reselected, so callers must read it before calling SalePromoPurchased.
    /// </summary>
    public static SalePromoItemData pSalePromoItem
    {
        get { return mCurrentSalePromo; }
    }

    /// <summary>
    /// The new listener is called at once with the current availability, and that call also reruns
    /// the selection of mCurrentSalePromo. A null callback is ignored.
    /// </summary>
    public static void AddListener(System.Action<bool> inCallback)
    {
        if (inCallback != null)
        {
            OnSaleEvent += inCallback;
            inCallback(SalePromoManager.IsSalePromoAvailable());
        }
    }

    public static void RemoveListener(System.Action<bool> inCallback)
    {
        OnSaleEvent -= inCallback;
    }

    /// <summary>
    /// Gets the time remaining in seconds before the sale item expires
    /// </summary>
    /// <value>The time remaining.</value>
    public long pTimeRemaining
    {
        get
        {
            // Zero means the value was never set or has counted down to the end, so it is
            // recomputed from the current pack's end time. After the end time has passed this
            // gives zero or a negative number. With no current pack, SetupItem only hides the
            // loading cursor and logs an error.
            if (mTimeRemaining == 0)
            {
                SetupItem(mCurrentSalePromo);
            }

            return mTimeRemaining;
        }
    }

    #endregion

    #region Monobehaviour functions

    void Awake()
    {
        // Only the first instance is kept. Later copies destroy their whole GameObject, and only
        // the kept instance unregisters from UpdateManager in OnDestroy.
        if (mInstance == null)
        {
            mInstance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    void OnDestroy()
    {
        if (mInstance == this)
        {
            UpdateManager.RemoveUpdateListener(FILE_NAME, LoadXML);
        }
    }

    void Start()
    {
        // Loads the file once now and registers LoadXML under the same file-name key, so
        // UpdateManager can trigger another load of this asset later.
        LoadXML(FILE_NAME);
        UpdateManager.AddUpdateListener(FILE_NAME, LoadXML);
    }

    #endregion

    #region static functions

    /// <summary>
    /// Determines whether sale item manager is purchased the specified SalePromoItemData.
    /// </summary>
    /// <returns><c>true</c> if this instance is purchased the specified SalePromoItemData; otherwise, <c>false</c>.</returns>
    /// <param name="itemID">Item identifier</param>
    static bool IsSalePromoPurchased(string itemID)
    {
        // Each purchase is stored as one UserData key, made of the prefix followed by the sale ID.
        // Only the key's presence is checked, not its value.
        return UserData.HasKey(SALE_PROMO_PURCHASED + itemID);
    }

    /// <summary>
    /// Marks the sale promo as purchased and notifies the listeners.
    /// </summary>
    /// <param name="itemID">Item identifier</param>
    public static void SalePromoPurchased(string itemID)
    {
        // The purchase is recorded before reselecting. The loop in IsSalePromoAvailable therefore
        // skips this sale, and listeners learn whether another pack takes its place.
        SelneRa.PushNotifications.OneSignal.OneSignalWrapper.AddTag("PayingSalePacks", "1");
        UserData.AddData(SALE_PROMO_PURCHASED + itemID, 1);
        mCurrentSalePromo = null;
        if (OnSaleEvent != null)
        {
            OnSaleEvent(IsSalePromoAvailable());
        }
    }

    /// <summary>
    /// Determines whether sale promo item is ready to be shown
    /// </summary>
    /// <returns><c>true</c> if a sale promo is available; otherwise, <c>false</c>.</returns>
    public static bool IsSalePromoAvailable()
    {
        // Walks the items in file order and takes the first one that meets every condition: not
        // purchased, its store product is ready, it matches the user type, all its rewards are
        // still obtainable, and its date window contains the current time. With no data loaded,
        // the previous selection is returned unchanged.
        if (mSalePromoItems != null && mSalePromoItems.Items != null)
        {
            // Iterate through sale items
            for (int i = 0; i < mSalePromoItems.Items.Length; i++)
            {
                // Check if user has already purchased this Sale promotion item
                if (IsSalePromoPurchased(mSalePromoItems.Items[i]._SaleId))
                {
                    CGDebug.Log("User has already purchased : " + mSalePromoItems.Items[i]._SaleId, CGDebug.Mask.Sale);
                    continue;
                }

                // Check if all the windows store items are available. If not, skip showing the sale pack
                if (!CGPurchaseManager.IsItemAvailable(mSalePromoItems.Items[i]._ProductId))
                {
                    CGDebug.Log("Item not ready to be purchased : " + mSalePromoItems.Items[i]._ProductId, CGDebug.Mask.Sale);
                    continue;
                }

                // Check against usertype - Paid/Unpaid
                if (mSalePromoItems.Items[i]._UserType == SelneRa.Promotion.Sale.SalePromoItemData.TargetUserType.PaidUser)
                {
                    // PaidUser packs need the in-app purchase flag set to a non-zero value, and
                    // FreeUser packs need it absent or zero. All and End match neither branch, so
                    // they skip this check.
                    if (UserData.GetInt(UiPurchase.InAppPurchasedKey, 0) == 0)
                    {
                        continue;
                    }
                }
                else if (mSalePromoItems.Items[i]._UserType == SalePromoItemData.TargetUserType.FreeUser)
                {
                    if (UserData.GetInt(UiPurchase.InAppPurchasedKey, 0) > 0)
                    {
                        continue;
                    }
                }

                // Check if user is eligible to purchase a certain item
                bool isEligible = true;
                // One unobtainable reward, such as a ball the user already owns, rules out the
                // whole pack.
                for (int j = 0; j < mSalePromoItems.Items[i].PromoRewards.Length; j++)
                {
                    if (!IsEligibleToBuyReward(mSalePromoItems.Items[i].PromoRewards[j]))
                    {
                        isEligible = false;
                        break;
                    }
                }

                if (!isEligible)
                {
                    continue;
                }

                // Check if offer date fits currently
                DateTime startTime = DateTime.ParseExact(mSalePromoItems.Items[i]._StartTime.Trim(), DATETIME_FORMAT, System.Globalization.CultureInfo.InvariantCulture);
                // Both times are trimmed and then parsed with the invariant culture in
                // DATETIME_FORMAT, which uses a 12-hour clock with an AM/PM marker. Any other
                // layout throws a FormatException to the caller.
                DateTime endTime = DateTime.ParseExact(mSalePromoItems.Items[i]._EndTime.Trim(), DATETIME_FORMAT, System.Globalization.CultureInfo.InvariantCulture);
                // The start is inclusive and the end exclusive, and both are compared with
                // ServerTime.pCurrentTime.
                if (ServerTime.pCurrentTime >= startTime && ServerTime.pCurrentTime < endTime)
                {
                    CGDebug.Log("Item ready for sale : " + mSalePromoItems.Items[i]._SaleId, CGDebug.Mask.Sale);
                    mCurrentSalePromo = mSalePromoItems.Items[i];
                    break;
                }
                else
                {
                    CGDebug.Log("Item NOT ready for sale : " + mSalePromoItems.Items[i]._SaleId, CGDebug.Mask.Sale);
                    // An item that passes every other check but lies outside its window clears the
                    // selection, and the loop moves on to the next item.
                    mCurrentSalePromo = null;
                }
            }
        }

        return mCurrentSalePromo != null;
    }

    /// <summary>
    /// Determines whether this instance is eligible to buy reward the specified reward.
    /// </summary>
    /// <returns><c>true</c> if this instance is eligible to buy reward the specified reward; otherwise, <c>false</c>.</returns>
    /// <param name="reward">Reward.</param>
    static bool IsEligibleToBuyReward(SalePromoRewards reward)
    {
        string str = reward.AssetPath.ToLower();

        // If the reward is for selling a specific ball, check if user has the ball already
        if (reward.RewardType == SalePromoItemData.SaleRewardType.Ball)
        {
            for (int i = 0; i < LockerRoomLogic.articleCat.balls.Count; i++)
            {
                BallData eachBallData = LockerRoomLogic.articleCat.balls[i];
                // The first ball in the catalogue whose lowercased ID is a suffix of the
                // lowercased asset path decides the result: owned gives false, not owned gives
                // true. For example, a path "Balls/Striker" matches the ID "striker". A Ball
                // reward with no matching ball, and every other reward type, counts as obtainable.
                if (str.EndsWith(eachBallData.ID.ToLower()))
                {
                    if (BallSystemManager.IsOwned(eachBallData.ID))
                    {
                        CGDebug.Log("User already owns the ball : " + eachBallData.ID, CGDebug.Mask.Sale);
                        return false;
                    }
                    else
                    {
                        CGDebug.Log("User can buy ball : " + eachBallData.ID, CGDebug.Mask.Sale);
                        return true;
                    }
                }
            }
        }

        return true;
    }

    #endregion

    #region helper functions

    /// <summary>
    /// Sets up the time remaining for the item.
    /// </summary>
    /// <param name="salePromoItem">Sale promo item.</param>
    private void SetupItem(SalePromoItemData salePromoItem)
    {
        try
        {
            if (salePromoItem != null)
            {
                DateTime endTime = DateTime.ParseExact(salePromoItem._EndTime.Trim(), DATETIME_FORMAT, System.Globalization.CultureInfo.InvariantCulture);
                // The result is in whole seconds, truncated by the cast, so an end time 90.7 s
                // after the current time gives 90. A past end time gives a negative value, which
                // Update never counts down.
                mTimeRemaining = (long)(endTime - ServerTime.pCurrentTime).TotalSeconds;
            }
            else
            {
                UiLoadingCursor.Show(false);
                CGDebug.LogError("CGMarkeItem is null");
            }
        }
        catch (System.Exception e)
        {
            CGDebug.LogException("PromoSalePanel::SetupItem-> " + e.Message);
        }
    }

    void Update()
    {
        mElapsedTime += Time.deltaTime;

        // Counts down one second per tick once at least one second of frame time has built up.
        // Resetting the accumulator to zero drops the overshoot: with frames of 0.3 s a tick
        // happens at 1.2 s, and 0.2 s is lost each time.
        if (mTimeRemaining > 0 && mElapsedTime >= 1.0f)
        {
            mTimeRemaining--;
            // Listeners receive false only on the step from 1 to 0. The next read of
            // pTimeRemaining recomputes the value from the end time.
            if (0 == mTimeRemaining)
            {
                if (OnSaleEvent != null)
                {
                    OnSaleEvent(false);
                }
            }
            mElapsedTime = 0;
        }
    }

    void LoadXML(string assetName)
    {
        ResourceManager.Load(assetName, StoreXMLLoadEvents, ResourceManager.ResourceType.Text);
    }

    private void StoreXMLLoadEvents(ResourceEvent inEvent, string inURL, object inObject, object inUserdata)
    {
        // Only COMPLETE and ERROR are handled. After COMPLETE the resource is unloaded whether or
        // not the text parsed, and empty text changes nothing.
        if (inEvent == ResourceEvent.COMPLETE)
        {
            try
            {
                string strbuffer = inObject as string;
                if (!string.IsNullOrEmpty(strbuffer))
                {
                    mSalePromoItems = Utilities.DeserializeFromXml<SalePromoData>(strbuffer, inURL, true);
                    // Reselection runs before the timer setup because SetupItem reads the newly
                    // chosen pack. Listeners always receive the result, even when it has not
                    // changed.
                    bool newvalue = IsSalePromoAvailable();
                    {
                        if (mCurrentSalePromo != null)
                        {
                            SetupItem(mCurrentSalePromo);
                        }

                        if (OnSaleEvent != null)
                        {
                            OnSaleEvent(newvalue);
                        }
                    }
                }
            }
            catch (System.Exception inException)
            {
                // If deserializing fails, the previous data is kept. If a later step fails, such
                // as parsing a date, the new data stays loaded but listeners are not notified.
                CGDebug.LogError("SalePromoPanel: Failed to deserialize Store Data xml : " + inException.Message);
            }

            // Unload
            ResourceManager.Unload(inURL);
        }
        else if (inEvent == ResourceEvent.ERROR)
        {
            CGDebug.LogError("SalePromoPanel : Failed to load sale data xml : " + inURL);
        }
    }

    #endregion
}
