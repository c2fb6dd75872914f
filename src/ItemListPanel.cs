using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A row of reward slots: one ItemListSlot, copied from the template and named after its reward type,
/// per entry of the list it is given, laid out by the grid. It keeps the entries it shows as they were given.
/// </summary>
public class ItemListPanel : MonoBehaviour
{
	public ItemListSlot _SlotTemplate;
	public UIGrid _Grid;

	private List<ItemListSlot> mSlots = new List<ItemListSlot>();

	public List<ItemListData> pDataList { get; private set; }

	public void SetDataList(List<ItemListData> inDataList)
	{
		foreach (ItemListSlot slot in mSlots)
		{
			if (slot != null)
			{
				slot.gameObject.SetActive(false);
				Destroy(slot.gameObject);
			}
		}
		mSlots.Clear();
		pDataList = inDataList != null ? new List<ItemListData>(inDataList) : null;

		if (_SlotTemplate == null || inDataList == null)
		{
			return;
		}

		_SlotTemplate.gameObject.SetActive(false);
		GameObject parent = _Grid != null ? _Grid.gameObject : gameObject;
		foreach (ItemListData data in inDataList)
		{
			GameObject slotObject = NGUITools.AddChild(parent, _SlotTemplate.gameObject);
			slotObject.name = data.itemType.ToString();
			slotObject.SetActive(true);
			ItemListSlot slot = slotObject.GetComponent<ItemListSlot>();
			slot.SetData(data);
			mSlots.Add(slot);
		}

		if (_Grid != null)
		{
			_Grid.Reposition();
		}
	}
}
