/*
 * Shop banner for the current sale promotion, with a live expiry countdown. ShowSalePromoBanner
 * loads the prefab, instantiates it under a UITable and calls SetUpSalePromoBanner. That method
 * parses the end time, starts a one-second timer, requests the icon texture and subscribes to the
 * shop's hide event. The banner destroys itself when the sale runs out, when the shop hides, or
 * when the promo panel closes with no sale left, and asks the table to lay out again each time.
 */
using SelneRa;
using System;
using System.Globalization;
using UnityEngine;

public class ShopSalePromoItem : MonoBehaviour 
{
	#region Data Members

	public UILabel _ExpiryTimeText;
	public UILabel _SaleInfo;

	private CGWidget mSalePromoBanner;
	private UITable mTable;
	private DateTime mEndTime;
	private long mTimeRemaining;

	public const string _SalePromoBannerName = "PfSalePromoBanner";

	#endregion

	#region Events

	public void OnBuyNowClicked ()
	{
		SalePromoPanel.ShowSalePromoPanel (true);
		// The close handler unsubscribes itself, so each click adds one subscription that lasts
		// until the panel closes.
		SalePromoPanel.OnSalePromoClosed += OnSalePromoPanelClosed;
	}

	public static void ShowSalePromoBanner (UITable parentTable)
	{
		UnityEngine.Object obj = ResourceManager.LoadFromResources (_SalePromoBannerName);

		if (obj == null) {
			Debug.LogError (_SalePromoBannerName + " null, ignoring ShowSalePromoBanner()");
			return;
		}

		ShopSalePromoItem item = Utilities.Instantiate<ShopSalePromoItem> (obj, "SalePromoBanner", parentTable.transform);
		item.SetUpSalePromoBanner (parentTable);
	}

	#endregion

	#region Local Events

	private void SetUpSalePromoBanner (UITable mainTable)
	{
		// The end time text must match "MM/dd/yyyy hh:mm tt", a 12-hour clock with AM/PM, read
		// with the invariant culture. Any other layout makes ParseExact throw.
		mEndTime = DateTime.ParseExact (SalePromoManager.pSalePromoItem._EndTime.Trim (), "MM/dd/yyyy hh:mm tt", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None);
		mTable = mainTable;

		mSalePromoBanner = GetComponent<CGWidget> ();
		// Being the first sibling puts the banner at the top of the table.
		mSalePromoBanner.transform.SetAsFirstSibling ();
		mSalePromoBanner.gameObject.SetActive (true);
		mSalePromoBanner._Label.text = SalePromoManager.pSalePromoItem.GetBannerText();

		InvokeRepeating ("UpdateDateTime", 0f, 1f);

		// OnSalePromoTextureReady hides the cursor again on completion or error; any other event
		// leaves it showing.
		UiLoadingCursor.Show (true);
		ResourceManager.LoadURL (SalePromoManager.pSalePromoItem._IconPath, OnSalePromoTextureReady, ResourceManager.ResourceType.Texture, null, false);
		GuiSingleton<UiShop>.Instance.OnHide += OnShopHidden;
	}

	private void UpdateDateTime ()
	{
		// Seconds to the end time by the server clock, truncated: 90.7 seconds gives 90.
		mTimeRemaining = (long)(mEndTime - ServerTime.pCurrentTime).TotalSeconds;

		// Once the end time passes, the timer stops and the label shows zero before the object is
		// removed.
		if(mTimeRemaining < 0)
		{
			CancelInvoke("UpdateDateTime");
			mTimeRemaining = 0;
			DestroyTemplate();
		}
		
		_ExpiryTimeText.text = TimeUtilities.GetTimerString ((long)mTimeRemaining);
	}

	private void OnSalePromoTextureReady (ResourceEvent inEvent, string inURL, System.Object inObject, System.Object inUserData)
	{
		if (inEvent == ResourceEvent.COMPLETE) 
		{
			mSalePromoBanner._Texture.mainTexture = inObject as Texture;
			_SaleInfo.text = SalePromoManager.pSalePromoItem.SaleInfo;
			mTable.Reposition ();
			UiLoadingCursor.Show (false);
		} 
		else if (inEvent == ResourceEvent.ERROR) 
		{
			CGDebug.LogError("Failed to load Sale Promo Icon Texture");
			UiLoadingCursor.Show (false);
		}
	}

	private void OnSalePromoPanelClosed ()
	{
		if(!SalePromoManager.IsSalePromoAvailable())
		{
			DestroyTemplate();
		}
		SalePromoPanel.OnSalePromoClosed -= OnSalePromoPanelClosed;
	}

	private void OnShopHidden ()
	{
		DestroyTemplate();
	}

	private void DestroyTemplate()
	{
		//Updating Grid
		if(mTable != null)
		{
			// The delayed reposition lets the table lay out again after this banner is gone.
			mTable.DelayedReposition();
		}

		//Destroying Template
		if(gameObject != null)
		{
			Destroy(gameObject);
		}
	}

	#endregion

	void OnDestroy()
	{
		// Removes the hide subscription added in SetUpSalePromoBanner, so the shop's event no
		// longer reaches this banner.
		GuiSingleton<UiShop>.Instance.OnHide -= OnShopHidden;
	}
}
