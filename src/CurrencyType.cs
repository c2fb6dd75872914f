/// <summary>
/// Kinds of currency and reward the player's data keeps track of.
/// </summary>
public enum CurrencyType
{
	None = 0,
	SoftCurrency,
	HardCurrency,
	Energy,
	Bag,
	Money,
	RealCurrency,
	Empty
}
