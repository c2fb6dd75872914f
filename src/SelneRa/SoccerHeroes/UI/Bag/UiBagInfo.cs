/*
 * Serializable set of UI references for one bag tile: labels, a texture, a coming-soon object, and
 * Description entries that each map a bag ID to the GameObject shown for that bag.
 */
namespace SelneRa.SoccerHeroes.UI.Bag
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;

	[Serializable]
	public class UiBagInfo
	{
		public UILabel _BagTypeLabel;
		public UITexture _BagTypeTexture;
		public UILabel _NumberOfItems;
		public UILabel _NumberOfItemsUnderDescription;
		public List<Description> _DescriptionInfo;
		public UILabel _Amount;
		public GameObject _ComeingSoon;

		[Serializable]
		public class Description
		{
			public string _BagID;
			public GameObject _Description;
		}

	}
}
