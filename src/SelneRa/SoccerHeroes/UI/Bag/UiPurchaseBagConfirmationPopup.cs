/*
 * Confirmation popup for buying a bag with hard currency. UpdateBagItem fills in the description,
 * the matching bag model and the cost, then shows the popup. The buy button charges the cost and
 * opens the bag through UIBagController, or opens the mini store when the charge fails.
 */
using SelneRa.SoccerHeroes.Gameplay.Bag;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelneRa.SoccerHeroes.UI.Bag
{
	public class UiPurchaseBagConfirmationPopup : GuiPanel
	{
		[Serializable]
		public class BagInfo
		{
			public string _ID;
			public GameObject _Bag;
		}

		public UILabel _BagDescription;
		public UISprite _BagCurrencyType;
		public UILabel _BagCost;
		public UIButton _BuyBagButton;
		public List<BagInfo> _Bags;

		/// <summary>
		/// Set by UpdateBagItem; the buy handler reads it, so UpdateBagItem must run before a
		/// click.
		/// </summary>
		private XML.Bag.ProbabilityRule.Rule.Declaration.Bag mCurrentBag;

		private void Start()
		{
			if (_BuyBagButton != null)
			{
				UIEventListener.Get(_BuyBagButton.gameObject).onClick += HandleOnBuyBagClick;
			}
			if (_BackButton != null)
			{
				UIEventListener.Get(_BackButton.gameObject).onClick += delegate(GameObject go) { Hide(true); };
			}
		}

		public void UpdateBagItem(XML.Bag.ProbabilityRule.Rule.Declaration.Bag inBag)
		{
			mCurrentBag = inBag;
			_BagDescription.text = Localization.Get(inBag.ID.ToLower());
			for (int i = 0; i < _Bags.Count; ++i)
			{
				// Only the entry whose _ID equals the bag ID stays active, and all the others are
				// hidden.
				_Bags[i]._Bag.SetActive(_Bags[i]._ID == inBag.ID);
			}
			_BagCost.text = inBag.Cost.ToString();
			_BagCurrencyType.spriteName = "CoinIcon 1";
			Show(true);
		}

		private void HandleOnBuyBagClick(GameObject go)
		{
			if (UserData.pInstance.SubtractCurrency(CurrencyType.HardCurrency, mCurrentBag.Cost))
			{
				AudioController.PlaySFX("Purchase_With_Gold", false);
				// Passing the cost makes the analytics call record it as hard currency spent.
				UIBagController.ShowBagFor("Normal", mCurrentBag.ID, "store", mCurrentBag.Cost);
				Hide(true);
			}
			else
			{
				UiMiniStore.ShowUi();
			}
		}
	}
}
