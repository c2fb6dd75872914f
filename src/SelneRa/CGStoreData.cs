/*
 * Declares the XML shape of the store catalogue that CGPurchaseManager deserializes, plus a
 * mapping from catalogue currency types to user data currency types. The XmlElement names must
 * match the element names in the catalogue file, while the C# field names can change freely.
 */
using System;
using System.Xml.Serialization;

namespace SelneRa
{
public static class StorePurchaseCurrencyTypeExtensions
{
    /// <summary>
    /// Only SoftCurrency, HardCurrency and Energy have a user data counterpart; every other value,
    /// including RealMoney, maps to None.
    /// </summary>
    public static CurrencyType GetUserDataCurrencyTypeFor(this StorePurchaseCurrencyType type)
    {
        if ( type == StorePurchaseCurrencyType.SoftCurrency )
            return CurrencyType.SoftCurrency;
        else if ( type == StorePurchaseCurrencyType.HardCurrency )
            return CurrencyType.HardCurrency;
        else if ( type == StorePurchaseCurrencyType.Energy)
            return CurrencyType.Energy;
        else
            return CurrencyType.None;
    }
}

public class CGPurchasableItem
{
    [XmlElement("Name")]
    public string _Name;
    [XmlElement("Description")]
    public string _Description;
    [XmlElement("ActualReward")]
    public int _ActualRewardCount;
    [XmlElement("RewardCount")]
    public int _RewardCount;
    [XmlElement("RewardingCurrencyType")]
    public StorePurchaseCurrencyType _RewardingCurrencyType;
    [XmlElement("SpendingCurrencyType")]
    public StorePurchaseCurrencyType _SpendingCurrencyType;
    [XmlElement("InGameItemId")]
    public string _ItemId;
    [XmlElement("IconPath")]
    public string _IconPath;

    [XmlElement("ExtraOffer")]
    public int _ExtraOffer;
    [XmlElement("OnSale")]
    public bool _OnSale;
    [XmlElement("Popular")]
    public bool _Popular;
    [XmlElement("DebugItem")]
    public bool _DebugItem;

    [XmlElement("IsIndependentItem")]
    public bool _IsIndependentItem;
}

/// <summary>
/// Adds the store-facing fields: the product id registered with the store, the catalogue price sent
/// as the USD price during verification, and an AdjustItemID.
/// </summary>
public class CGMarkeItem : CGPurchasableItem
{
    [XmlElement("ProductIdInStore")]
    public string _ProductId;
    [XmlElement("Price")]
    public double _Price;
    [XmlElement("AdjustItemID")]
    public string _AdjustItemID;
}

[XmlRoot("PurchaseItems")]
public class CGStoreData
{
    [XmlElement("Version")]
    public int _Version;
    [XmlElement("VirtualCurrency")]
    public StorePurchaseCurrencyType[] _VirtualCurrencyTypes;

    /// <summary>
    /// Because XmlElement sits on the array, the file lists repeated MarketItem elements directly
    /// under PurchaseItems, with no wrapping element.
    /// </summary>
    [XmlElement("MarketItem")]
    public CGMarkeItem[] _MarketItems;
}
}
