using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelneRa
{
	/// <summary>
	/// The emojis and quick chat messages players can send in multiplayer matches, loaded from
	/// emojidata.unity3d/EmojiData while a match manager is running (Init/DeInit).
	/// </summary>
	public class EmojiData : ScriptableObject
	{
		public const string AssetPath = "emojidata.unity3d/EmojiData";

		[Serializable]
		public class EmojiItem
		{
			public string _ID;
			public ChatType _Type = ChatType.Emoji;
		}

		/// <summary>
		/// The item kinds by their older name; the values are ChatType's.
		/// </summary>
		public static class EmojiType
		{
			public const ChatType Emoji = ChatType.Emoji;
		}

		public List<EmojiItem> _Emojis = new List<EmojiItem>();

		private static bool mLoading;

		public static EmojiData pInstance { get; private set; }

		public static void Init()
		{
			if (pInstance != null || mLoading)
			{
				return;
			}
			mLoading = true;
			ResourceManager.Load(AssetPath, OnLoaded, ResourceManager.ResourceType.Object);
		}

		private static void OnLoaded(ResourceEvent inEvent, string inPath, object inObject, object inUserData)
		{
			mLoading = false;
			EmojiData data = inObject as EmojiData;
			if (inEvent == ResourceEvent.COMPLETE && data != null)
			{
				pInstance = data;
			}
			else
			{
				CGDebug.LogError("EmojiData : failed to load " + inPath);
			}
		}

		public void DeInit()
		{
			if (pInstance == this)
			{
				pInstance = null;
			}
		}

		public EmojiItem GetEmojiData(string inID)
		{
			if (string.IsNullOrEmpty(inID) || _Emojis == null)
			{
				return null;
			}
			return _Emojis.Find(item => item != null && item._ID == inID);
		}

		public List<EmojiItem> GetItems(ChatType inType)
		{
			List<EmojiItem> items = new List<EmojiItem>();
			if (_Emojis != null)
			{
				items.AddRange(_Emojis.FindAll(item => item != null && item._Type == inType));
			}
			return items;
		}
	}
}
