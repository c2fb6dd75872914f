/// <summary>
/// Kinds of reward a quest gives (ball rewards, gift boxes, collectibles). The XML uses these
/// names.
/// </summary>
public enum ItemListType
{
	CASH = 0,
	CROWNS,
	ENERGY,
	EQUIPMENT,
	SCORE,
	TIME
}
