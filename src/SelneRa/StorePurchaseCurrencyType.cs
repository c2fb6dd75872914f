namespace SelneRa
{
	/// <summary>
	/// What a store item pays with or gives (purchase_items.xml RewardingCurrencyType,
	/// SpendingCurrencyType and VirtualCurrency text). RealMoney and MarketCash name the same
	/// value: real money paid through the app store (CGPurchaseManager registers RealMoney items
	/// with the store, the shop tiles sell MarketCash items through it).
	/// </summary>
	public enum StorePurchaseCurrencyType
	{
		SoftCurrency = 0,
		HardCurrency,
		Energy,
		Gift,
		Ads,
		MarketCash,
		RealMoney = MarketCash
	}
}
