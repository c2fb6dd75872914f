/*
 * Builds the bag shop panel. Each time the panel is shown, it fetches the "Normal" bags, drops
 * those whose IDs are in ExcludeBags, and clones a hidden template into the grid once per bag.
 * Each clone gets a click handler that opens either the mini store or the confirmation popup,
 * depending on the player's hard currency. Destroying the panel unloads its asset path if that
 * asset is loaded.
 */
namespace SelneRa.SoccerHeroes.UI.Bag
{
	using Bag = SelneRa.SoccerHeroes.XML.Bag.ProbabilityRule.Rule.Declaration.Bag;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using SelneRa.SoccerHeroes.Gameplay.Bag;
	using SelneRa.SoccerHeroes.UI;
	using static SelneRa.SoccerHeroes.XML.Bag.ProbabilityRule.Rule.Declaration;
	using UnityEngine;

	public class UiPurchaseBags : GuiPanel
	{
		public UILabel _Title;
		public UIGrid _Grid;
		public UiPurchaseBagTemplate _BagTemplate;
		public UiPurchaseBagConfirmationPopup _ConfirmationPopup;
		public UITable _GrandParentTable;
		public UIScrollView _ScrollView;

		/// <summary>
		/// Asset path of this panel, checked and unloaded in OnDestroy.
		/// </summary>
		public const string mPurchaseUIBags = "purchaseui.unity3d/Panel - PurchaseBags";

		/// <summary>
		/// Bag IDs left out of the shop; OnShown passes this list as the filter.
		/// </summary>
		public string[] ExcludeBags = { "Free", "FTUE", "National" };

		// Promo
		private ShopSalePromoItem mShopSalePromoItem;

#region Unity

		/// <summary>
		/// Hides the template so that only its clones are visible, and starts with the confirmation
		/// popup hidden.
		/// </summary>
		private void Start()
		{
			if (_BagTemplate != null)
			{
				_BagTemplate.gameObject.SetActive(false);
			}
			if (_ConfirmationPopup != null)
				_ConfirmationPopup.Hide(false);
		}
#endregion

#region IUiPanel implementation

		protected override void OnShown()
		{
			base.OnShown();
			// Refills the grid on every show.
			this.PopulateBagItems(this.ExcludeBags);
		}

		#endregion

		#region Public Methods

		private void PopulateBagItems(string[] excludeBags)
		{
			// Keeps only the bags whose ID is not in the exclusion list; with the defaults, a bag
			// with ID "Free" is removed.
			List<Bag> lBags = BagManager.GetAllBags("Normal").FindAll(p => !excludeBags.Contains(p.ID));
			if (lBags != null && lBags.Count > 0)
			{
				// Walks from last to first, so clones are added in reverse list order; null
				// entries are skipped.
				for (int i = lBags.Count - 1; i >= 0; i--)
				{
					if (lBags[i] != null)
					{
						AddPurchasableBag(lBags[i]);
					}
				}
			}
			else
			{
				CGDebug.LogError("Failed to populate bag items, required bags types are null or no bags present");
			}

			if (this._Grid != null)
			{
				this._Grid.DelayedReposition();
			}

            // Switches the UIScrollView component off once the grid is filled.
            _ScrollView.enabled = false;
        }
        #endregion

        #region Private Methods

        private void AddPurchasableBag(Bag inBag)
		{
			GameObject lGameObject = NGUITools.AddChild(_Grid.gameObject, _BagTemplate.gameObject);
			lGameObject.transform.localScale = _BagTemplate.transform.localScale;
			lGameObject.transform.localPosition = Vector3.zero;

			UiPurchaseBagTemplate lBagTemplate = lGameObject.GetComponent<UiPurchaseBagTemplate>();

			// Clears any existing click handler first so the delegate below is the only one.
			UIEventListener.Get(lGameObject).onClick = null;
			UIEventListener.Get(lGameObject).onClick += delegate(GameObject go)
			{
				// The purchase goes ahead only when the cost is at most the balance: with cost
				// 100, a balance of 80 opens the store, while a balance of 100 plays the sound and
				// fills the popup.
				if (inBag.Cost > UserData.pInstance.HardCurrency)
				{
					UiMiniStore.ShowUi();
				}
				else
				{
					AudioController.PlaySFX("Purchase_With_Gold");

					if (_ConfirmationPopup != null)
					{
						_ConfirmationPopup.UpdateBagItem(inBag);
					}
				}
			};

			// Fills the clone's labels and visuals before it is activated.
			lBagTemplate.UpdateBagInfo(inBag);

			lGameObject.SetActive(true);
		}

        #endregion

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (ResourceManager.IsAssetLoaded(mPurchaseUIBags))
            {
                ResourceManager.Unload(mPurchaseUIBags, false);
            }
        }
    }
}
