/*
 * Decides whether to offer a discounted bag after a bag closes, and opens that offer. Init starts
 * an asynchronous load of sale_bag_data.xml into the static mSaleData, reloads it through ReInit
 * on updates, and listens for offer purchases. Until the load completes, pIsReady is false,
 * CanShow returns false and the value getters meet a null mSaleData. HandleOnBagClosed picks a bag
 * by chance from the closed bag's rules and passes its ID as user data to the UI load, whose
 * callback shows the offer panel with that bag's sale data.
 */
using System;
using UnityEngine;
using SelneRa.SoccerHeroes.XML.Bag.Sale;
using SelneRa.SoccerHeroes.UI.Bag.Sale;
using SelneRa.SoccerHeroes.UI.Bag;

namespace SelneRa.SoccerHeroes.Bag.Sale
{

	public class SaleBagManager
	{
		public const string COLLECTED_FIRST_FREEBAG_KEY = "CollectedFirstFreeBag";

		/// <summary>
		/// Set only by a completed load; a later reload through ReInit replaces it.
		/// </summary>
		private static SaleBagData mSaleData = null;

		/// <summary>
		/// Only ever set to true here, so at most one retry is made per run, even across later
		/// reloads.
		/// </summary>
		private static bool mHasRetriedLoad;

		public static bool pIsReady{get{return mSaleData!=null;}}

		/// <summary>
		/// Logs when the data is not loaded but still returns the field, so callers get null.
		/// </summary>
		private static SaleBagData pSaleData
		{
			get
			{
				if(!pIsReady)
				{
					CGDebug.LogError("Sale data isn't initialized yet, initialize before accessing!!");
				}
				return mSaleData;
			}
		}
		private static void ReInit (string inAssetName)
		{
			ResourceManager.Load (inAssetName, OnSaleDataLoaded , ResourceManager.ResourceType.Text , null,true,true);
		}


		private static void OnSaleDataLoaded (ResourceEvent inEvent , string inUrl , object inObject , object inUserData )
		{
			if (inEvent == ResourceEvent.COMPLETE) {
				mSaleData = Utilities.DeserializeFromXml<SaleBagData> (inObject.ToString(),inUrl,true);
				CGDebug.Log ("Initialized sale_bag_data.xml successfully!" , CGDebug.Mask.Sale);
			} else if (inEvent == ResourceEvent.ERROR) {
				CGDebug.LogError ("Failed to load sale data , for path" + inUrl + ". Retrying again..");
				// Retries once, under the asset name Init uses.
				if (!mHasRetriedLoad) {
					mHasRetriedLoad = true;
					ResourceManager.Load ("sale_bag_data.xml", OnSaleDataLoaded, ResourceManager.ResourceType.Text, null, true);
				}

			}

		}
			
		private static void OnOfferPurchased()
		{
			mDidPurchaseBag = true;
		}
		/// <summary>
		/// inUserData carries the bag ID that GetBagByChance chose in HandleOnBagClosed.
		/// </summary>
		private static void OnSaleOfferUiLoaded (ResourceEvent inEvent , string inUrl , object inObject , object inUserData)
		{
			if (inEvent == ResourceEvent.COMPLETE) {
				UiSaleBagOffer saleOffer = Utilities.Instantiate<UiSaleBagOffer> (inObject, "Panel - BagSale", Singleton < GuiManager>.Instance._Root.transform);
				saleOffer.ShowUI (pSaleData.GetSaleDataFor (inUserData.ToString ()));
				mDidPurchaseBag = false;
				UiLoadingCursor.Show (false);
			} else if (inEvent == ResourceEvent.ERROR) {
				CGDebug.LogError ("Failed to load sale offer UI for path"+ inUrl);
				UiLoadingCursor.Show (false);
			
			}
		}


		/// <summary>
		/// Set by a successful offer purchase; CanShow uses it up once to suppress the next popup,
		/// and a newly shown offer clears it.
		/// </summary>
		private static bool mDidPurchaseBag;


		public static bool CanShow(string inBag)
		{
			if (!pIsReady)
			{
				return false;
			}
			//probablity
			bool show = UnityEngine.Random.Range (1, 101) <= pSaleData._RuleSet._UIAppearanceProbability;

			// The checks are exclusive: a pending purchase takes precedence over the
			// first-free-bag and frequency checks, and only its flag is reset here.
			if (mDidPurchaseBag) 
			{
				show = false;
				mDidPurchaseBag = false;
			}
			else if (inBag == "Free" && !UserData.HasKey(COLLECTED_FIRST_FREEBAG_KEY)) 
			{
				show = false;
				UserData.AddData (COLLECTED_FIRST_FREEBAG_KEY, 1);
				UserData.Save ();
			} 
			else if (FreeKickManager.Instance.pFreeKickState == FreeKickManager.FreeKickState.SHOWING_FREE_KICK && UIBagController.GetNumberOfBagsOpened () % pSaleData._RuleSet._UIAppearanceFrequency != 0) 
			{
				show = false;
			}

			//must have played atleast two matches
			//bag queue must have at most one bag, cant make it zero because HandleOnBagClose gets fired before closing last bag in queue.
			show &= UserData.pInstance.GetPlayersTotalMatches () > 1 && UIBagController.pQueueOfBagsLength <= 1;

			CGDebug.Log ("Can show bag sale pop up? : " + show + " after closing bag " + inBag, CGDebug.Mask.Sale);

			return show;
		}


		public static void HandleOnBagClosed(string inClosedBag)
		{
			{
				UiLoadingCursor.Show ();
				ResourceManager.Load ("uibagsaleoffer.unity3d/Panel - SaleBag", OnSaleOfferUiLoaded , ResourceManager.ResourceType.Object , GetBagByChance (inClosedBag) , true);
			}
		}
		/// <summary>
		/// Must run before any getter is used; the data is ready only after the load callback
		/// completes.
		/// </summary>
		public static void Init ()
		{
			ResourceManager.Load ("sale_bag_data.xml", OnSaleDataLoaded , ResourceManager.ResourceType.Text , null,true , true);
			UpdateManager.AddUpdateListener ("sale_bag_data.xml", ReInit);
			UiSaleBagOffer.OnSuccesfullyPurchased += OnOfferPurchased;
		}


		/// <summary>
		/// These getters read pSaleData directly, so they need the data loaded and a matching bag
		/// ID.
		/// </summary>
		public static int GetOriginalValueFor(string inBagID)
		{
			return pSaleData.GetOriginalValueFor (inBagID);
		}
		public static int GetDiscountValueFor(string inBagID)
		{
			return pSaleData.GetDiscountFor (inBagID);
		}
		public static int GetValueAfterDiscountFor(string inBagID)
		{
			return pSaleData.GetSaleDataFor (inBagID).GetValueAfterDiscount ();
		}
		public static string GetBagByChance(string inPrecededBag)
		{
			return pSaleData.GetBagByChanceForPrecededBag (inPrecededBag);
		}



	}
}
