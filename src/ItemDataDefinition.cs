/// <summary>
/// Shared item definitions. Rarity names match the _RarityType text of the catalogue's articles.
/// </summary>
public static class ItemDataDefinition
{
	public enum Rarity
	{
		Common = 0,
		Rare,
		Premium
	}
}
