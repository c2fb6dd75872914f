using System;
using System.Collections.Generic;

namespace SelneRa.SoccerHeroes.ItemsHistory
{
	/// <summary>
	/// Items of one kind (e.g. "IH_BallCards") that the player got and has not looked at yet, with
	/// how many of each; the UI shows them as "new" badges.
	/// </summary>
	[Serializable]
	public class ItemHistory
	{
		[Serializable]
		public class ItemHistoryInfo
		{
			public string _Id;
			public int _Quantity;
		}

		public string _Type;
		public List<ItemHistoryInfo> _Items = new List<ItemHistoryInfo>();
	}
}
