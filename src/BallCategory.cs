/// <summary>
/// The ball store's tabs, one per ball rarity (the catalogue's _RarityType text).
/// </summary>
public enum BallCategory
{
	Common = 0,
	Rare,
	Premium
}
