namespace SelneRa
{
	/// <summary>
	/// What a store item pays with or gives (purchase_items.xml RewardingCurrencyType,
	/// SpendingCurrencyType and VirtualCurrency text).
	/// </summary>
	public enum StorePurchaseCurrencyType
	{
		SoftCurrency = 0,
		HardCurrency,
		Energy,
		Gift,
		Ads,
		MarketCash,
		RealMoney
	}
}
