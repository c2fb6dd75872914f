using System.Collections.Generic;

namespace SelneRa.SoccerHeroes.ItemsHistory
{
	/// <summary>
	/// Keeps the not-yet-seen items per kind in the player's UserData (key "ItemsHistory", JSON), so
	/// the history is saved and synced with the rest of the player's data.
	/// </summary>
	public static class CGItemsHistoryManager
	{
		private const string DataKey = "ItemsHistory";

		/// <summary>
		/// Adds inQuantity of the item under its kind; an item already there gets the quantity added.
		/// </summary>
		public static void AddItem(string inType, string inId, int inQuantity = 1)
		{
			if (string.IsNullOrEmpty(inType) || string.IsNullOrEmpty(inId) || inQuantity <= 0)
			{
				return;
			}
			List<ItemHistory> histories = Read();
			ItemHistory history = histories.Find(h => h._Type == inType);
			if (history == null)
			{
				history = new ItemHistory();
				history._Type = inType;
				histories.Add(history);
			}
			ItemHistory.ItemHistoryInfo info = history._Items.Find(i => i._Id == inId);
			if (info == null)
			{
				info = new ItemHistory.ItemHistoryInfo();
				info._Id = inId;
				history._Items.Add(info);
			}
			info._Quantity += inQuantity;
			Write(histories);
		}

		/// <summary>
		/// A copy of the kind's entries in the order they were first added, so callers may remove
		/// items while they walk it.
		/// </summary>
		public static List<ItemHistory.ItemHistoryInfo> GetAllItemsForType(string inType)
		{
			ItemHistory history = Read().Find(h => h._Type == inType);
			return history != null ? history._Items : new List<ItemHistory.ItemHistoryInfo>();
		}

		/// <summary>
		/// Drops the item from every kind (it has been seen).
		/// </summary>
		public static void RemoveItem(string inId)
		{
			List<ItemHistory> histories = Read();
			int removed = 0;
			foreach (ItemHistory history in histories)
			{
				removed += history._Items.RemoveAll(i => i._Id == inId);
			}
			if (removed > 0)
			{
				Write(histories);
			}
		}

		/// <summary>
		/// How many of the item are unseen, over every kind.
		/// </summary>
		public static int GetCountForItem(string inId)
		{
			int count = 0;
			foreach (ItemHistory history in Read())
			{
				foreach (ItemHistory.ItemHistoryInfo info in history._Items)
				{
					if (info._Id == inId)
					{
						count += info._Quantity;
					}
				}
			}
			return count;
		}

		private static List<ItemHistory> Read()
		{
			List<ItemHistory> histories = UserData.GetString(DataKey, null).FromJson<List<ItemHistory>>();
			return histories ?? new List<ItemHistory>();
		}

		private static void Write(List<ItemHistory> inHistories)
		{
			inHistories.RemoveAll(h => h._Items.Count == 0);
			UserData.AddData(DataKey, inHistories.ToJson());
			UserData.Save();
		}
	}
}
