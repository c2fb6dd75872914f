using System.Collections.Generic;
using UnityEngine;
using SelneRa;

/// <summary>
/// The emoji picker of a chat panel: one clone of _EmojiTemplate (a sprite named by the emoji id) per
/// emoji and, when _ChatTemplate is set, one clone (a label with the localized text) per chat message.
/// A click tells the panel above through OnEmojiIconClicked(id) or OnChatMessageClicked(id).
/// </summary>
public class UiEmoji : MonoBehaviour
{
	public UIGrid _EmojiGrid;
	public GameObject _EmojiTemplate;
	public UIGrid _ChatGrid;
	public GameObject _ChatTemplate;

	private Dictionary<GameObject, EmojiData.EmojiItem> mItems = new Dictionary<GameObject, EmojiData.EmojiItem>();

	public void PopulateEmojis()
	{
		Reset();
		if (EmojiData.pInstance == null)
		{
			return;
		}
		AddItems(EmojiData.pInstance.GetItems(ChatType.Emoji), _EmojiGrid, _EmojiTemplate);
		AddItems(EmojiData.pInstance.GetItems(ChatType.ChatText), _ChatGrid, _ChatTemplate);
	}

	public void Reset()
	{
		foreach (GameObject item in mItems.Keys)
		{
			if (item != null)
			{
				// Hidden at once so a grid repositioned this frame leaves it out; destroyed at frame end.
				item.SetActive(false);
				Destroy(item);
			}
		}
		mItems.Clear();
	}

	private void AddItems(List<EmojiData.EmojiItem> inItems, UIGrid inGrid, GameObject inTemplate)
	{
		if (inGrid == null || inTemplate == null || inItems.Count == 0)
		{
			return;
		}
		inTemplate.SetActive(false);
		foreach (EmojiData.EmojiItem item in inItems)
		{
			GameObject go = NGUITools.AddChild(inGrid.gameObject, inTemplate);
			go.name = item._ID;
			UISprite sprite = go.GetComponentInChildren<UISprite>(true);
			if (item._Type == ChatType.Emoji && sprite != null)
			{
				sprite.spriteName = item._ID;
			}
			UILabel label = go.GetComponentInChildren<UILabel>(true);
			if (item._Type == ChatType.ChatText && label != null)
			{
				label.text = Localization.Get(item._ID);
			}
			UIEventListener.Get(go).onClick = OnItemClicked;
			go.SetActive(true);
			mItems.Add(go, item);
		}
		inGrid.Reposition();
	}

	private void OnItemClicked(GameObject inItem)
	{
		EmojiData.EmojiItem item;
		if (!mItems.TryGetValue(inItem, out item))
		{
			return;
		}
		string message = item._Type == ChatType.Emoji ? "OnEmojiIconClicked" : "OnChatMessageClicked";
		SendMessageUpwards(message, item._ID, SendMessageOptions.DontRequireReceiver);
	}
}
