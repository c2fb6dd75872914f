using System;
using UnityEngine;

/// <summary>
/// One slot of an ItemListPanel: the reward type's icon (sprite named after the type), the amount
/// and the new/locked badges. Clicking an unlocked equipment reward raises OnRewardClicked, which
/// takes the player to try it on.
/// </summary>
public class ItemListSlot : MonoBehaviour
{
	public static event Action OnRewardClicked;

	public UISprite typeSprite;
	public UILabel quantityLabel;
	public GameObject newBadge;
	public GameObject lockedBadge;

	private ItemListData mData;

	public void SetData(ItemListData inData)
	{
		mData = inData;
		if (inData == null)
		{
			return;
		}

		if (typeSprite != null)
		{
			typeSprite.spriteName = inData.itemType.ToString();
		}

		if (quantityLabel != null)
		{
			// Equipment has no amount to show.
			bool showQuantity = inData.itemType != ItemListType.EQUIPMENT;
			quantityLabel.gameObject.SetActive(showQuantity);
			quantityLabel.text = inData.quantity.ToString();
		}

		if (newBadge != null)
		{
			newBadge.SetActive(inData.isNew);
		}

		if (lockedBadge != null)
		{
			lockedBadge.SetActive(inData.isLocked);
		}
	}

	void OnClick()
	{
		if (mData != null && mData.itemType == ItemListType.EQUIPMENT && !mData.isLocked && OnRewardClicked != null)
		{
			OnRewardClicked();
		}
	}
}
