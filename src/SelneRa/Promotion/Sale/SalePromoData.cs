/*
 * Defines the shapes that the sale promo XML is deserialized into. A SalePromoData root holds
 * repeated SalePromoItem elements in Items. Each item carries its IDs, its start and end times as
 * text that SalePromoManager and SalePromoPanel parse later, prices, targeting and purchase enums,
 * rewards, and per-language titles and banners. Array fields marked XmlElement are read from
 * repeated elements with no wrapper, so each reward is its own PromoRewards element. Fields
 * without an attribute, including all of SalePromoRewards and SaleInfo, use the field name as the
 * element name. Enum values are written by member name, and an absent element leaves the field at
 * its initializer.
 */
using System;
using System.Xml.Serialization;

namespace SelneRa.Promotion.Sale
{
    /// <summary>
    /// Sale promo rewards.
    /// </summary>
    public class SalePromoRewards
    {
        /// <summary>
        /// The type of the reward.
        /// </summary>
        public string Type;

        /// <summary>
        /// The count in reward.
        /// </summary>
        public int Count;

        /// <summary>
        /// The icon URL of the reward to be shown till the fetching completes.
        /// </summary>
        public string IconPath;

        /// <summary>
        /// The asset path in reward.
        /// </summary>
        public string AssetPath;

        /// <summary>
        /// Type of the reward.
        /// </summary>
        public SalePromoItemData.SaleRewardType RewardType = SalePromoItemData.SaleRewardType.End;
    }

    /// <summary>
    /// Sale promo item data.
    /// </summary>
    [Serializable]
    public class SalePromoItemData
    {
        /// <summary>
        /// All and End match neither branch of the user-type check in SalePromoManager, so such
        /// packs are offered to everyone. FreeUser and PaidUser are split by the in-app purchase
        /// flag.
        /// </summary>
        public enum TargetUserType
        {
            All,
            FreeUser,
            PaidUser,
            End
        }

        /// <summary>
        /// AppStore packs are bought through the store products, and InGame packs are paid for with
        /// hard currency at _SalePrice.
        /// </summary>
        public enum PurchaseType
        {
            AppStore,
            InGame,
            End,
        }

        /// <summary>
        /// This type decides both how a reward is granted and which slot object is shown. End is
        /// the value a reward keeps when its XML omits RewardType.
        /// </summary>
        public enum SaleRewardType
        {
            HardCurrency,
            SoftCurrency,
            Energy,
            Ball,
            AvatarItems,
            Bag,
            End,
        }

        /// <summary>
        /// The sale identifier.
        /// </summary>
        [XmlElement(ElementName = "SaleId")]
        public string _SaleId;

        /// <summary>
        /// The icon path.
        /// </summary>
        [XmlElement(ElementName = "IconPath")]
        public string _IconPath;

        /// <summary>
        /// The start time.
        /// </summary>
        [XmlElement(ElementName = "StartTime")]
        public string _StartTime;

        /// <summary>
        /// The end time.
        /// </summary>
        [XmlElement(ElementName = "EndTime")]
        public string _EndTime;

        /// <summary>
        /// The original price.
        /// </summary>
        [XmlElement(ElementName = "OriginalPrice")]
        public float _OriginalPrice;

        /// <summary>
        /// The sale price.
        /// </summary>
        [XmlElement(ElementName = "SalePrice")]
        public float _SalePrice;

        /// <summary>
        /// The discount.
        /// </summary>
        [XmlElement(ElementName = "Discount")]
        public float _Discount;

        /// <summary>
        /// The product identifier.
        /// </summary>
        [XmlElement("ProductIdInStore")]
        public string _ProductId;

        /// <summary>
        /// The product identifier.
        /// </summary>
        [XmlElement("ProductIdInStoreOriginal")]
        public string _ProductIdOriginal;

        /// <summary>
        /// The price.
        /// </summary>
        [XmlElement("PriceInDollars")]
        public double _Price;

        /// <summary>
        /// The type of the TargetUserType in SaleData
        /// </summary>
        [XmlElement("TargetUserType")]
        public TargetUserType _UserType;

        /// <summary>
        /// The type of the PurchaseType in SaleData
        /// </summary>
        [XmlElement("PurchaseType")]
        public PurchaseType _PurchaseType;

        /// <summary>
        /// The number of launch sessions before showing to the user
        /// </summary>
        [XmlElement("LaunchSessionsToShowSalePromo")]
        public int LaunchSessionsToShowSalePromo = 1;

        /// <summary>
        /// The number of focus sessions before showing to the user
        /// </summary>
        [XmlElement("FocusSessionsToShowSalePromo")]
        public int FocusSessionsToShowSalePromo = 1;

        /// <summary>
        /// Total popups to show per day.
        /// </summary>
        [XmlElement("TotalPopupsToShowPerDay")]
        public int TotalPopupsToShowPerDay = 5;

        /// <summary>
        /// In Promo rewards.
        /// </summary>
        [XmlElement(ElementName = "PromoRewards")]
        public SalePromoRewards[] PromoRewards;

        /// <summary>
        /// Sale info to be displayed
        /// </summary>
        public string SaleInfo;

        /// <summary>
        /// The titles.
        /// </summary>
        [XmlElement(ElementName = "Titles")]
        public Locale[] _Titles;

        /// <summary>
        /// The banners.
        /// </summary>
        [XmlElement(ElementName = "Banner")]
        public Locale[] _Banners;

        /// <summary>
        /// Gets the title.
        /// </summary>
        /// <returns>The title.</returns>
        public string GetTitle()
        {
            // Returns the ID of the first title whose Language exactly equals
            // Localization.language. No match, or no titles, gives an empty string rather than
            // another language.
            if (_Titles != null)
            {
                for (int i = 0; i < _Titles.Length; i++)
                {
                    if (Localization.language.Equals(_Titles[i].Language))
                    {
                        return _Titles[i].ID;
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the banner text.
        /// </summary>
        /// <returns>The banner text.</returns>
        public string GetBannerText()
        {
            // Uses the same lookup as GetTitle, applied to the banners.
            if (_Banners != null)
            {
                for (int i = 0; i < _Banners.Length; i++)
                {
                    if (Localization.language.Equals(_Banners[i].Language))
                    {
                        return _Banners[i].ID;
                    }
                }
            }

            return string.Empty;
        }
    }

    /// <summary>
    /// Sale promo data.
    /// </summary>
    [XmlRoot(ElementName = "SalePromoData", Namespace = "")]
    [Serializable]
    public class SalePromoData
    {
        /// <summary>
        /// The items.
        /// </summary>
        [XmlElement(ElementName = "SalePromoItem")]
        public SalePromoItemData[] Items;
    }
}
