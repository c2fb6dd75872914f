/// <summary>
/// One entry of a reward list (ItemListPanel): its type, amount, and for equipment the item ids
/// ("a/b" when several).
/// </summary>
public class ItemListData
{
	public ItemListType itemType;
	public int quantity;
	public string idString = string.Empty;
	public bool isLocked;
	public bool isNew;
}
