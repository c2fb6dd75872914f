/*
 * Serializable size data for reward items: one reward item type holds a list of entries, and each
 * entry gives a clothing or ball category, a Vector2 size and an aspect ratio.
 */
namespace SelneRa.SoccerHeroes.UI.Bag
{
	using System;
	using System.Collections.Generic;
	using static SelneRa.SoccerHeroes.XML.Bag.Rewards;
	using UnityEngine;

	[Serializable]
	public class RewardItemsSizeInfo
	{
		public Item.Type _Type;
		public List<SizeInfo> _SizeInfo;

		[Serializable]
		public class SizeInfo
		{
			public enum CategoryType
			{
				none,
				skin,
				hair,
				shirt,
				shorts,
				socks,
				shoes,
				ball
			}

			public CategoryType _Type;
			public Vector2 _Size;
			public float _AspectRatio;
		}
	}
}
