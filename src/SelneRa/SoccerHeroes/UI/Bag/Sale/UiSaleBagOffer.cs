using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace SelneRa.SoccerHeroes.UI.Bag.Sale
{
	public class UiSaleBagOffer : GuiPanel
	{
		
		public static Action OnSuccesfullyPurchased;
		public static Action OnSkipOffer;
		public static Action OnOfferShown;

		[Serializable]
		public class TitleInfo
		{
			[Serializable]
			public class TitleColorInfo
			{
				public string _Bag;
				public Color _Color;
			}
			public UILabel _Title;
			public List<TitleColorInfo> _ColorInfo;

			public void ApplyColor (string inBag)
			{
				// Throws if no colour entry exists for the bag.
				_Title.color = _ColorInfo.Find (p => p._Bag == inBag)._Color;
			}
		}
		public const string _BundlePath = "uibagsaleoffer.unity3d/Panel - SaleBag";
			

		public TitleInfo _TitleInfo;
		public GameObject _GuaranteedPrimiumItems;
		public GameObject _NonGuaranteedItems;
		public GameObject _GuaranteedRareItems;
		public UITexture _BagTexture;
		public UIButton _PurchaseButton;
		public UILabel _DiscountPercentLabel;
		public UILabel _DiscountPercentOffLabel;
		public UILabel _DiscountedLabel;
		public UILabel _OrignalValue;
		public UIButton _SkipButton;
		public GameObject _BackGround;
		public Anim3D _OutAnim;
		private XML.Bag.Sale.SaleData mSaleData;
		private bool mPurchasing;


		public void ShowUI (XML.Bag.Sale.SaleData inSaleData)
		{
			
			_BackGround.SetActive (false);
			mSaleData = inSaleData;
			_TitleInfo._Title.text = Localization.Get (inSaleData._BagID.ToLower ());
			_TitleInfo.ApplyColor (inSaleData._BagID);
			// Only these six bag IDs switch on a contents group; any other ID shows none of them.
			_GuaranteedPrimiumItems.SetActive (inSaleData._BagID == "Legend" || inSaleData._BagID == "Premium");
			_GuaranteedRareItems.SetActive (inSaleData._BagID == "Champion" || inSaleData._BagID == "Rare");
			_NonGuaranteedItems.SetActive (inSaleData._BagID == "Pro" || inSaleData._BagID == "Common");
			_BagTexture.mainTexture = UIBagController.GetBagTextureFor (inSaleData._BagID);
			string lDiscountText = Localization.Get ("discount_off").Replace ("{x}",inSaleData._Discount.ToString ());
			// Assumes the localized text has a space between the percent and the word "off"; with
			// no space, index 1 throws.
			string[] lDiscountSplitText = lDiscountText.Split (' ');
			_DiscountPercentLabel.text = lDiscountSplitText [0];
			_DiscountPercentOffLabel.text = lDiscountSplitText [1];
			_DiscountedLabel.text = inSaleData.GetValueAfterDiscount ().ToString ();
			_OrignalValue.text = inSaleData._OriginalValue.ToString ();
			// Handlers are added on each ShowUI, so showing the same instance twice fires each
			// click twice.
			UIEventListener.Get(_PurchaseButton.gameObject).onClickBegin += HandleOnPurchaseBagClick;
			UIEventListener.Get(_SkipButton.gameObject).onClickBegin += HandleOnSkip;
			Show ();
			if (OnOfferShown != null) {
				OnOfferShown ();
			}
		}

		private void HandleOnPurchaseBagClick (GameObject go)
		{
			//prevent multiple clicks
			if (mPurchasing) {
				return;
			}
			// The currency is subtracted only when the balance covers the price; otherwise the
			// store is opened.
			if (UserData.pInstance.SubtractCurrency (CurrencyType.HardCurrency, mSaleData.GetValueAfterDiscount ())) {
			CGAnalyticEventsData.pInstance.RecordCurrencySpentEvent (CurrencyType.HardCurrency, mSaleData.GetValueAfterDiscount (),"SaleBagOffer");
				// Set only after payment succeeds, so failed attempts can retry while a paid one
				// cannot be repeated.
				mPurchasing = true;
				//Notify for succesful purchase
				if (OnSuccesfullyPurchased != null) {
					OnSuccesfullyPurchased ();
				}
				//if rewards bag panel is  already shown, just hide the reward panel after being visible in background and then show the bag.
				if (GuiSingleton<UiRewardsBagScreen>.HasInstance ()) {
					_BackGround.SetActive (true);
					// Order matters: subscribe before Hide so the reward screen's hide callback
					// opens the bought bag and the sale panel can then fade out.
					UiRewardsBagScreen.OnOpenBagPanelShown += HandleOnBagPanelShown;
					GuiSingleton<UiRewardsBagScreen>.Instance.OnDidHide += HandleOnUIHidden;
					GuiSingleton<UiRewardsBagScreen>.Instance.Hide ();
				}
			} else {

				//Hide the current offer panel and then do not destroy on complete
				_DestroyOnHide = false;
				Hide ();
				//Disable the reward panel if it was enabled, after getting gems the shop will reactivate the reward panel.
				if (GuiSingleton<UiRewardsBagScreen>.HasInstance ()) {
					// Deactivated rather than hidden, so it comes back as it was when the shop
					// closes.
					GuiSingleton<UiRewardsBagScreen>.Instance.gameObject.SetActive (false);
				}
				UiShop.OnClose += HandleOnShopClose;
				// Limits the shop to its currency tab.
				UiShop._DisableOtherTabs = true;
				UiShop.ShowUi ("Store");
			}
		}
		//if on shop close , show the sale offer panel again.
		void HandleOnShopClose ()
		{
			// One-shot handler; unsubscribing first stops a later shop close from showing this
			// panel again.
			UiShop.OnClose -= HandleOnShopClose;
			_DestroyOnHide = true;
			if (GuiSingleton<UiRewardsBagScreen>.HasInstance ()) {
				GuiSingleton<UiRewardsBagScreen>.Instance.gameObject.SetActive (true);
			}
			Show ();
		}
		private void HandleOnSkip (GameObject go)
		{
			//Disable button
			_SkipButton.isEnabled = false;


			//if reward bag panel is enabled hide that , even when the skip button click is on the offer panel, can be seen in reward bag is clicked after the sale offer on top of six rewards.
			if (GuiSingleton<UiRewardsBagScreen>.HasInstance ()) {
				GuiSingleton<UiRewardsBagScreen>.Instance.Hide ();
			}
			_BackGround.SetActive (true);
			//start out animation
			_OutAnim.Play ("Out");
			_OutAnim._OnAnimationDone.AddListener (TriggerSkipEvent);
		}

		private void TriggerSkipEvent (Anim3D inAnim , string inName)
		{
			// Removed first so later "Out" animations, such as the one after a purchase, do not
			// fire the skip event.
			_OutAnim._OnAnimationDone.RemoveListener (TriggerSkipEvent);
			if (OnSkipOffer != null) {
				OnSkipOffer ();
			}
			Hide ();
		}

		private void OnOutAnimationDone (Anim3D inAnim , string inName)
		{
			// Other clips on the same Anim3D are ignored.
			if (inName == "Out") {
				_OutAnim._OnAnimationDone.RemoveListener (OnOutAnimationDone);
				Hide ();
			}
		}

		private void HandleOnUIHidden (GuiPanel inPanel)
		{
			inPanel.OnDidHide -= HandleOnUIHidden;
			// Opens the bought bag once the reward screen finishes hiding; the "bag_sale" tag
			// names where the bag came from.
			UIBagController.ShowBagFor ("Normal", mSaleData._BagID , "bag_sale");
		}

		private void HandleOnBagPanelShown (string inBag)
		{
			UiRewardsBagScreen.OnOpenBagPanelShown -= HandleOnBagPanelShown;
			StartCoroutine (HideSalePanel ());
		}

		IEnumerator HideSalePanel ()
		{
			// A short delay so the bag panel appears before the sale panel fades out.
			yield return new WaitForSeconds (0.15f);
			_BackGround.SetActive (false);
			_OutAnim.Play ("Out");
			_OutAnim._OnAnimationDone.AddListener (OnOutAnimationDone);
		}

	}
}
