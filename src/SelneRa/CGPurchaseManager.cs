/*
 * Loads the store catalogue from an XML resource, registers its real-money entries with Unity IAP,
 * and turns store callbacks into static events that the rest of the game listens to. Init starts
 * the asynchronous catalogue load, and Update polls each frame until the catalogue has items, then
 * calls InitializePurchasing once with the Awake-assigned instance as the store listener. A
 * purchase starts in BuyItem, and the store answers through ProcessPurchase or OnPurchaseFailed.
 * Unless verification is skipped, the receipt goes to the server in VerifyIAP, and its callback
 * raises OnItemPurchased and records purchase history. Nearly all state is static, so one instance
 * and one pending verification at a time are assumed.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using Facebook.Unity;
using System;
using SelneRa;
using Pathfinding.Serialization.JsonFx;
using System.Collections.Generic;

namespace SelneRa
{
#region IAP Entities
public class CGIAPFraudProtectionInfoIOS
{
    public string OriginalReceipt;
    public string TransactionIdentifier;
    public double USDPrice;
    public decimal LocalePrice;
    public UserData UserData;
}

/// <summary>
/// Request body for receipt verification: VerifyIAP fills it and JsonFx serializes it, so the
/// public field names are the JSON keys the server receives, and renaming one changes the request.
/// </summary>
public class CGIAPFraudProtectionInfoAndroid
{
    /// <summary>
    /// Google Play purchase data taken from the "json" entry of the receipt's Payload; it stays
    /// null when the Payload lacks that entry.
    /// </summary>
    public string OriginalJSON;
    public string Signature;
    /// <summary>
    /// Set from the product's transactionID and left null when that is empty.
    /// </summary>
    public string OrderId;
    /// <summary>
    /// The catalogue price (_Price) of the matching market item, not the store's figure;
    /// LocalePrice carries the store's localized price for the same product.
    /// </summary>
    public double USDPrice;
    public decimal LocalePrice;
    public UserData UserData;
}

public class CGIAPFraudProtectionInfoAmazon
{
    public string receipt;
    public string awsuuid;
    public string iap_id;
    public double USDPrice;
    public decimal LocalePrice;
    public UserData UserData;
}

#endregion

/// <summary>
/// Must sit on a scene object before purchasing starts: Awake stores it in mInstance, which
/// InitializePurchasing hands to UnityPurchasing as the receiver of every store callback.
/// </summary>
public class CGPurchaseManager : MonoBehaviour, IStoreListener
{
    private static CGPurchaseManager mInstance = null;
	/// <summary>
	/// Set together with m_StoreExtensionProvider in OnInitialized; IsInitialized needs both to be
	/// non-null, and every store lookup returns null or reports an error until then.
	/// </summary>
	private static IStoreController m_StoreController;  
	private static IExtensionProvider m_StoreExtensionProvider;
    /// <summary>
    /// When true, ProcessPurchase grants purchases without server verification, in addition to the
    /// editor check and the SkipIAPVerification config value.
    /// </summary>
    public static bool _SkipIAPVerification;
    private static bool mIsStoreInitialized = false;
    /// <summary>
    /// Set before InitializePurchasing runs, so Update makes only one store initialization attempt,
    /// even if OnInitializeFailed later reports failure.
    /// </summary>
    private bool mIsIAPInitialized = false;
    /// <summary>
    /// The verification callback stores the server response here under VERIFY_DATA, and only when
    /// the dictionary exists and the key is absent, so the first response is kept.
    /// </summary>
    private static Dictionary<string, string> mPurchaseInfo;

    public static event Action<Product> OnItemPurchaseStarted;
    /// <summary>
    /// Raised with the product and payload once a purchase is granted: directly from
    /// ProcessPurchase with an empty payload when verification is skipped, otherwise from the
    /// verification callback on success only.
    /// </summary>
    public static event Action<Product , string> OnItemPurchased;
    public static event Action<Product> OnItemPurchaseCancel;
    /// <summary>
    /// Every failure path inside this class passes 0; only SendPurchaseFailedEvent forwards a
    /// different code.
    /// </summary>
    public static event Action<int> OnUnexpectedError;

    public const string VERIFY_DATA = "verify";

    /// <summary>
    /// Null until the XML load completes and deserializes; catalogue lookups return null until
    /// then.
    /// </summary>
    private static CGStoreData mStoreData;
    public static CGStoreData pStoreData
    {
        get{ return mStoreData;}
    }

    private void Awake ()
    {
        mInstance = this;
    }

    private void Update ()
    {
        // Polls every frame because the catalogue arrives asynchronously and the store needs at
        // least one item to register; the flag makes this a one-shot attempt.
        if ( !mIsIAPInitialized && m_StoreController == null && mStoreData != null && mStoreData._MarketItems != null && mStoreData._MarketItems.Length > 0 )
        {
            mIsIAPInitialized = true;
            InitializePurchasing();
        }
    }

    public static void Init()
    {
        if (!mIsStoreInitialized )
        {
            SetupStoreAssets();
            mIsStoreInitialized = true;
        }
    }

    /// <summary>
    /// Sends the receipt to the verification service and returns at once; the outcome arrives in
    /// OnIAPVerifyCallback. The product and payload are parked in static fields for that callback,
    /// so a second call before the first answer overwrites them, and the earlier result is then
    /// attributed to the later product.
    /// </summary>
    private static void VerifyIAP( Product inVirtualItem , CGMarkeItem inMarketItem , string inPayload  )
    {
        CGDebug.Log ( "Performing IAP verification" , CGDebug.Mask.Purchases , CGDebug.Priority.Low);
        _VirtualItem = inVirtualItem;
        _PayLoad = inPayload;

        string verificationJSON = string.Empty;

        CGDebug.Log ( "@@@@@@@@@@@@@@@@@@@@@", CGDebug.Mask.Purchases , CGDebug.Priority.Low);
        CGDebug.Log ( inVirtualItem.receipt , CGDebug.Mask.Purchases , CGDebug.Priority.Low);
        CGDebug.Log ( "@@@@@@@@@@@@@@@@@@@@@" , CGDebug.Mask.Purchases , CGDebug.Priority.Low);

        // Unity IAP receipts are a JSON object with Store, TransactionID and Payload entries; the
        // string values are read as a flat dictionary and logged for diagnosis.
        var receiptFromJSON = ExtensionMethods.FromJson<Dictionary<string, string>>( inVirtualItem.receipt );

        if (receiptFromJSON != null && receiptFromJSON.Count > 0) {
            foreach (var pair in receiptFromJSON) {
                CGDebug.Log ("Data => " + pair.Key + " :" + pair.Value, CGDebug.Mask.Purchases, CGDebug.Priority.Low);
            }
        }


        // The Android-shaped request is built on every platform; only OrderId, Signature,
        // OriginalJSON, the two prices and UserData get filled.
        CGIAPFraudProtectionInfoAndroid infoJson = new CGIAPFraudProtectionInfoAndroid();
        if( inVirtualItem != null && !string.IsNullOrEmpty(inVirtualItem.transactionID))
        {
            infoJson.OrderId = inVirtualItem.transactionID;
        }

        if (receiptFromJSON != null && receiptFromJSON.ContainsKey ("Payload")) {

            // The Payload is itself a JSON string, which is why it is parsed a second time; on
            // Google Play it holds "json" and "signature". Payloads without these keys leave both
            // fields null.
            var jsonPayload = ExtensionMethods.FromJson<Dictionary<string, string>>( receiptFromJSON["Payload"] );

            if (jsonPayload != null && jsonPayload.Count > 0) 
            {
                foreach (var pair in jsonPayload) {
                    CGDebug.Log ("Payload => " +pair.Key + " : " + pair.Value, CGDebug.Mask.Purchases, CGDebug.Priority.Low);
                }
                if (jsonPayload.ContainsKey ("signature")) {
                    CGDebug.LogError ("signature :++++++ : " + jsonPayload ["signature"], CGDebug.Mask.Purchases, CGDebug.Priority.High);
                    infoJson.Signature = jsonPayload ["signature"];
                }

                if (jsonPayload.ContainsKey ("json")) {
                    CGDebug.Log ("JSON :++++++ : " + jsonPayload ["json"], CGDebug.Mask.Purchases, CGDebug.Priority.Low);
                    infoJson.OriginalJSON = jsonPayload ["json"];
                }
            }
        } 
        else 
        {
            CGDebug.Log ("Payload is missing", CGDebug.Mask.Purchases, CGDebug.Priority.Low);
        }



        // Two prices are sent: the catalogue USD price and the store's localized price for the
        // same product.
        infoJson.USDPrice = inMarketItem._Price;
        infoJson.LocalePrice = inVirtualItem.metadata.localizedPrice;
        infoJson.UserData = PlayerIOManager.UserData;
        verificationJSON = JsonWriter.Serialize(infoJson);

        // No user data is passed, so the callback relies on the static _VirtualItem and _PayLoad
        // set above.
        WebService.IAPVerify(OnIAPVerifyCallback, verificationJSON, null);
    }

    /// <summary>
    /// Handles the server reply to VerifyIAP, and only COMPLETE grants the item. On COMPLETE it
    /// raises OnItemPurchased, adds the market item to purchase history and, when the history then
    /// holds exactly one entry, sends the first-purchase analytics events. ERROR logs the
    /// transaction and raises OnUnexpectedError(0) without granting anything; other event values
    /// are ignored.
    /// </summary>
    private static void OnIAPVerifyCallback(WebServiceEvent inEvent, string inData, object inUserData)
    {
        if (inEvent == WebServiceEvent.COMPLETE)
        {
            CGDebug.Log("IAP verification completed successfully" , CGDebug.Mask.Purchases, CGDebug.Priority.Low);

            if ( mPurchaseInfo != null && !mPurchaseInfo.ContainsKey(VERIFY_DATA) )
                mPurchaseInfo.Add (VERIFY_DATA,inData);

            if (OnItemPurchased != null)
                OnItemPurchased(_VirtualItem, _PayLoad);

            if (_VirtualItem != null)
            {
                // Looked up by store product id (_ProductId), matching how the product was
                // registered with the store.
                CGMarkeItem marItem = GetMaketItem(_VirtualItem.definition.id);
                if (marItem != null)
                {
                    UserData.AddPurchaseToHistory(marItem);
                    CGPurchaseHistory l_PurchaseHistory = UserData.GetPurchaseHistory();
                    // A count of exactly 1 after adding means this is the player's first recorded
                    // purchase, so these events fire once per history.
                    if ( l_PurchaseHistory._PurchaseHistory.Count == 1 )
                    {
                        FB.LogAppEvent ( "FirstPurchase" );
                        CGAdjustAnalytics.SendCustomEvent ( "m4dqa0" );
                    }
                }
            }
        }
        else if (inEvent == WebServiceEvent.ERROR)
        {
            CGDebug.LogError("IAP verify callback failed ", CGDebug.Mask.Purchases, CGDebug.Priority.High);
            string l_TransactionID  = _VirtualItem.transactionID;
            CGDebug.LogException("Verifying IAP failed for : " + _VirtualItem.definition.id + "\t Transaction ID" + l_TransactionID ,CGDebug.Priority.High );

            if ( OnUnexpectedError != null )
                OnUnexpectedError( 0 );
        }
    }

    /// <summary>
    /// Shared only between VerifyIAP and OnIAPVerifyCallback; they always describe the most recent
    /// verification request.
    /// </summary>
    private static Product _VirtualItem;
    private static string _PayLoad;

    /// <summary>
    /// Matches on the in-game item id (_ItemId), unlike GetMaketItem, which matches the store
    /// product id. Returns null both when the catalogue is not loaded and when nothing matches.
    /// </summary>
    public static CGMarkeItem GetMarketItem (string inVirtualItemID)
    {
        CGMarkeItem[] marketItems = GetMarketItems();
        if (marketItems != null && marketItems.Length > 0)
        {
            foreach (CGMarkeItem marketItem in marketItems)
            {
                if( marketItem._ItemId == inVirtualItemID )
                    return marketItem;
            }
        }

        CGDebug.LogError("Market Items is null in CGPurchaseManager", CGDebug.Mask.None, CGDebug.Priority.High);
        return null;
    }


    /// <summary>
    /// Requests purchase_items.xml only while mStoreData is null; the load finishes later in
    /// StoreXMLLoadEvents, so callers see no data until then.
    /// </summary>
    private static void  SetupStoreAssets ()
    {
        if( mStoreData == null )
            ResourceManager.Load ( "purchase_items.xml" , StoreXMLLoadEvents , ResourceManager.ResourceType.Text , null , true, true );
    }

    /// <summary>
    /// Registers every RealMoney catalogue item as a consumable under its store product id; soft,
    /// hard and energy items are priced in game currency and never reach the store. mStoreData must
    /// already be loaded, which Update ensures before calling. UnityPurchasing answers
    /// asynchronously through OnInitialized or OnInitializeFailed.
    /// </summary>
    public static void InitializePurchasing()
	{
		if (IsInitialized())
		{
			return;
		}

		var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        if ( mStoreData._MarketItems != null && mStoreData._MarketItems.Length > 0 )
        {
            for ( int lIter = 0; lIter < mStoreData._MarketItems.Length; lIter++ )
            {
				if ( mStoreData._MarketItems [ lIter ]._SpendingCurrencyType == StorePurchaseCurrencyType.RealMoney )
				{
					builder.AddProduct ( mStoreData._MarketItems [ lIter ]._ProductId , ProductType.Consumable );
				}
            }
        }
    

		// mInstance must already be assigned by Awake, because it receives every store callback.
		UnityPurchasing.Initialize(mInstance, builder);
	}

	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
		// Purchasing has succeeded initializing. Collect our Purchasing references.
		m_StoreController = controller;
		m_StoreExtensionProvider = extensions;
	}

	void OnDeferred (Product item)
	{
		Debug.LogError("Purchase deferred: " + item.definition.id);
	}

	private static bool IsInitialized()
	{
		// Only say we are initialized if both the Purchasing references are set.
		return m_StoreController != null && m_StoreExtensionProvider != null;
	}

    /// <summary>
    /// On COMPLETE the XML text becomes mStoreData. The follow-up SetupStoreAssets does nothing
    /// once data is set, but requests the file again if deserialization threw and left it null. The
    /// resource is then unloaded, since the parsed object holds everything needed.
    /// </summary>
    private static void StoreXMLLoadEvents (ResourceEvent inEvent,string inURL,object inObject,object inUserdata )
    {
        if ( inEvent == ResourceEvent.COMPLETE )
        {
            try
            {
                mStoreData = Utilities.DeserializeFromXml<CGStoreData> ( inObject as string , inURL , true );
            }
            catch ( Exception inException )
            {
                CGDebug.LogError( "Failed to deserialize Store Data xml : " + inException.Message , CGDebug.Mask.None, CGDebug.Priority.High);
            }

            SetupStoreAssets ();
            ResourceManager.Unload ( inURL , false , true );
        }
        else if( inEvent == ResourceEvent.ERROR )
        {
            CGDebug.LogError( "Failed to load the store data xml : " + inURL , CGDebug.Mask.None, CGDebug.Priority.High);
        }
    }

    /// <summary>
    /// The item id is handed to the store as its product id; the result comes back later through
    /// ProcessPurchase or OnPurchaseFailed.
    /// </summary>
    public static void BuyItem ( string inItemId ,string inPayload )
	{
        BuyProductID( inItemId );
	}



    public static CGMarkeItem[] GetMarketItems()
    {
        if ( mStoreData == null )
        {
            CGDebug.Log( "Store items not found or not yet initialised" , CGDebug.Mask.None , CGDebug.Priority.Low);
            return null;
        }

        return mStoreData._MarketItems;
    }


	public static StorePurchaseCurrencyType[] GetAllCurrecyTypes()
	{
		return mStoreData._VirtualCurrencyTypes;
	}

	/// <summary>
	/// Matches the store product id (_ProductId). If the catalogue is missing, it starts a load but
	/// still returns null on this call, because the load finishes asynchronously.
	/// </summary>
	public static CGMarkeItem GetMaketItem ( string productID )
	{
        if ( mStoreData == null )
        {
            SetupStoreAssets();
            CGDebug.Log( "Store items not found or not yet initialised" , CGDebug.Mask.None , CGDebug.Priority.Low);
        }


		if ( mStoreData != null && mStoreData._MarketItems != null && mStoreData._MarketItems.Length > 0 )
		{
			for ( int lIter = 0; lIter < mStoreData._MarketItems.Length; lIter++ )
			{
				if ( mStoreData._MarketItems [ lIter ]._ProductId == productID )
					return mStoreData._MarketItems [ lIter ];
			}
		}

		return null;
	}

    /// <summary>
    /// Same lazy-load behaviour as GetMaketItem, but matched on _Name; the first item with that
    /// name wins.
    /// </summary>
    public static CGMarkeItem GetMarketItemByName ( string inName )
    {
        if ( mStoreData == null )
        {
            SetupStoreAssets();
            CGDebug.Log( "Store items not found or not yet initialised" , CGDebug.Mask.None , CGDebug.Priority.Low);
        }

        
        if ( mStoreData != null && mStoreData._MarketItems != null && mStoreData._MarketItems.Length > 0 )
        {
            for ( int lIter = 0; lIter < mStoreData._MarketItems.Length; lIter++ )
            {
                if ( mStoreData._MarketItems [ lIter ]._Name == inName )
                    return mStoreData._MarketItems [ lIter ];
            }
        }

        return null;
    }

	/// <summary>
	/// False until the store has initialized, and for ids the store does not know or cannot sell on
	/// this device.
	/// </summary>
	public static bool IsItemAvailable( string productID )
	{
		if (IsInitialized())
		{
			Product product = m_StoreController.products.WithID(productID);
			if (product != null && product.availableToPurchase)
			{
				return true;
			}
		}
		return false;
	}

	private static void BuyProductID(string productId)
	{
		// If Purchasing has been initialized ...
		if (IsInitialized())
		{
			// ... look up the Product reference with the general product identifier and the Purchasing 
			// system's products collection.
			Product product = m_StoreController.products.WithID(productId);
			
			// If the look up found a product for this device's store and that product is ready to be sold ... 
			if (product != null && product.availableToPurchase )
			{
                // Raised before InitiatePurchase; the outcome arrives through ProcessPurchase or
                // OnPurchaseFailed.
                if ( OnItemPurchaseStarted != null )
                    OnItemPurchaseStarted( product );

                Debug.Log (string.Format("Purchasing product asychronously: '{0}'", product.definition.id));

                m_StoreController.InitiatePurchase(product);

			}// Otherwise ...
			else
			{
				// ... report the product look-up failure situation  
				Debug.Log ("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");

                if ( OnUnexpectedError != null )
                    OnUnexpectedError( 0 );
			}
		}
		// Otherwise ...
		else
		{
			// ... report the fact Purchasing has not succeeded initializing yet.
			Debug.Log ("BuyProductID FAIL. Not initialized.");

            if ( OnUnexpectedError != null )
                OnUnexpectedError( 0 );
		}
	}

    /// <summary>
    /// Returns the store's Product, carrying its metadata and receipt, or null before
    /// initialization or for an unknown id.
    /// </summary>
    public static Product GetItemsMetadata (string productID)
    {
        if (IsInitialized())
        {
            Product product = m_StoreController.products.WithID(productID);
            return product;
        }
        else
            return null;
    }

	
	public void OnInitializeFailed(InitializationFailureReason error)
	{
		// Purchasing set-up has not succeeded.
		Debug.Log ("OnInitializeFailed InitializationFailureReason:" + error);
	}

    /// <summary>
    /// Called by the store for each completed purchase. The product is fetched again through the
    /// controller and matched to a catalogue item by product id. When verification is skipped,
    /// OnItemPurchased fires here and history is updated only in the editor; otherwise the grant
    /// waits for the server callback. Every path returns Complete, so the store considers the
    /// transaction finished even while verification is pending.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
	{
        CGDebug.Log( args.purchasedProduct.definition.id , CGDebug.Mask.None , CGDebug.Priority.Low);

        Product l_Product = GetItemsMetadata( args.purchasedProduct.definition.id );
        if( l_Product != null )
        {
            CGMarkeItem marketItem = GetMaketItem( l_Product.definition.id );
            if (PlatformUtilities.IsEditor() || GameDataConfig.GetBool ("SkipIAPVerification", false) || _SkipIAPVerification)
            {
                CGDebug.Log ("Skipping IAP verification", CGDebug.Mask.Purchases, CGDebug.Priority.Low);

                if ( OnItemPurchased != null )
                    OnItemPurchased( l_Product , string.Empty );

                if ( PlatformUtilities.IsEditor () )
                {
                    if ( marketItem != null )
                    {
                        UserData.AddPurchaseToHistory(marketItem);
                        CGPurchaseHistory l_PurchaseHistory = UserData.GetPurchaseHistory();
                        if( l_PurchaseHistory._PurchaseHistory.Count == 1 )
                        {
                            FB.LogAppEvent ( "FirstPurchase" );
                            CGAdjustAnalytics.SendCustomEvent ( "m4dqa0" );
                        }
                    }
                }
            }
            else
            {
                // The payload is empty here too; VerifyIAP reads the receipt from the product
                // itself.
                VerifyIAP( l_Product ,marketItem ,string.Empty );
            }
        }
        else
        {
            CGDebug.LogException ( "Product was null for item bieng purchased : " + args.purchasedProduct.definition.id , CGDebug.Priority.High );
        }
        return PurchaseProcessingResult.Complete;
	}

	/// <summary>
	/// User cancellation and store errors are both reported through OnItemPurchaseCancel.
	/// </summary>
	public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
	{
        if ( OnItemPurchaseCancel != null )
        {
            OnItemPurchaseCancel( product );
        }

        Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
    }

    public static void SendPurchaseStartedEvent(Product product)
    {
        if ( OnItemPurchaseStarted != null )
            OnItemPurchaseStarted( product );
    }

    /// <summary>
    /// Listeners receive a null product when the store has not initialized or does not know
    /// itemCode; the lookup runs only when someone is subscribed.
    /// </summary>
    public static void SendPurchasedEvent(string itemCode)
    {
        if ( OnItemPurchased != null )
        {
            Product product = GetItemsMetadata(itemCode);
            OnItemPurchased(product, string.Empty);
        }
    }

    public static void SendPurchaseCancelEvent (Product product )
    {
        if ( OnItemPurchaseCancel != null )
            OnItemPurchaseCancel( product );

    }

    public static void SendPurchaseFailedEvent (int errorCode )
    {
        if ( OnUnexpectedError != null )
            OnUnexpectedError( errorCode );
    }
}
}
