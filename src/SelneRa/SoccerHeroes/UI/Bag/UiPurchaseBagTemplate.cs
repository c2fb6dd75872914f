/*
 * Fills one purchasable bag tile. UiPurchaseBagTemplate writes a bag's cost, localized name,
 * texture, description and item-count text into its UiBagInfo references. It then passes the bag
 * ID to UiBagVisuals, which tints its sprites from the color entry with the same ID.
 * UiPurchaseBags clones this template and calls UpdateBagInfo once per clone. A static counter
 * shared by every template grows for each fixed-quantity bag and is reset to 1 on destroy.
 */
namespace SelneRa.SoccerHeroes.UI.Bag
{
	using Bag = SelneRa.SoccerHeroes.XML.Bag.ProbabilityRule.Rule.Declaration.Bag;
	using System;
	using System.Collections.Generic;
	using static SelneRa.SoccerHeroes.XML.Bag.ProbabilityRule.Rule.Declaration;
	using UnityEngine;

	[Serializable]
	public class UiBagVisuals
	{
		public UISprite[] _ShineEffects;
		public UISprite _GlowEffect;
		public UISprite _BackGround;
		public UISprite _BGShine;
		public List<UiBagColorEffects> _BagColorEffects;

		[Serializable]
		public class UiBagColorEffects
		{
			public string _BagID;
			public Color _ShineEffectsColor;
			public Color _GlowEffectsColor;
			public Color _BackGroundColor;
			public Color _BGShineColor;
		}

        /// <summary>
        /// Looks up the color entry whose _BagID equals the given ID. If the list is null or no
        /// entry matches, it logs an error and returns, leaving every sprite color unchanged.
        /// </summary>
        public void UpdateBagVisuals(string inBagID)
        {
            UiBagColorEffects uiBag = null;

            if(_BagColorEffects != null)
            {
                uiBag = _BagColorEffects.Find(c => c._BagID == inBagID);
            }
            else
            {
                CGDebug.LogError("Please populate the bag color effects, failed to apply color info for bag type " + inBagID);
                return;
            }

            if (uiBag == null)
            {
                CGDebug.LogError("Failed to apply color effects to bag type " + inBagID + ", the required color information is null");
                return;
            }

            if (_ShineEffects != null)
            {
                // Every shine sprite gets the same color.
                for (int i = 0; i < _ShineEffects.Length; i++)
                {
                    _ShineEffects[i].color = uiBag._ShineEffectsColor;
                }
            }

            // Null sprite fields are skipped, so a tile may omit any of them.
            if (_GlowEffect != null)
            {
                _GlowEffect.color = uiBag._GlowEffectsColor;
            }

            if (_BackGround != null)
            {
                _BackGround.color = uiBag._BackGroundColor;
            }

            if (_BGShine != null)
            {
                _BGShine.color = uiBag._BGShineColor;
            }
        }
    }

	public class UiPurchaseBagTemplate : MonoBehaviour
	{
        public UiBagInfo _BagInfo;
        public UiBagVisuals _BagVisuals;

		public void UpdateBagInfo(Bag inBag)
		{
			// A null bag leaves the tile untouched.
			if (inBag != null)
			{
                _BagInfo._Amount.text = inBag.Cost.ToString();
                // The localization key is the lower-cased bag ID.
                _BagInfo._BagTypeLabel.text = Localization.Get(inBag.ID.ToLower());
                _BagInfo._BagTypeTexture.mainTexture = UIBagController.GetBagTextureFor(inBag.ID);

                // Needs a Description entry whose _BagID matches this bag's ID; the matching
                // GameObject is switched on.
                _BagInfo._DescriptionInfo.Find(p => p._BagID == inBag.ID)._Description.SetActive(true);

				// With Min 3 and Max 5, the format fills "min_max_items" with 3 and 5, and the
				// text under the description reads 3, the upper-cased localized "or", 5 and the
				// upper-cased localized "items". Equal bounds, such as 4 and 4, use "fixed_items"
				// with 4 and the localized bag name instead.
				if (inBag.MinQuantity != inBag.MaxQuantity)
				{
                    _BagInfo._NumberOfItems.text = string.Format(Localization.Get("min_max_items"), inBag.MinQuantity, inBag.MaxQuantity);
                    _BagInfo._NumberOfItemsUnderDescription.text = inBag.MinQuantity + " " + Localization.Get("or").ToUpper() + " " + inBag.MaxQuantity + " " + Localization.Get("items").ToUpper();
				}
				else
				{
                    _BagInfo._NumberOfItems.text = string.Format(Localization.Get("fixed_items"), inBag.MinQuantity);
                    _BagInfo._NumberOfItemsUnderDescription.text = inBag.MinQuantity + " " + Localization.Get(inBag.ID.ToLower()) + " " + Localization.Get("items").ToUpper();

                    mCurrentMinItemsForBag++;
				}

                // The coming-soon marker is shown only for the bag ID "National".
                _BagInfo._ComeingSoon.SetActive(inBag.ID == "National");

                _BagVisuals.UpdateBagVisuals(inBag.ID);
			}
		}

		/// <summary>
		/// Static, so every template instance shares this one count.
		/// </summary>
		static int mCurrentMinItemsForBag = 1;

        /// <summary>
        /// Destroying any template resets the shared count to 1.
        /// </summary>
        void OnDestroy()
        {
            mCurrentMinItemsForBag = 1;
        }
    }
}
