/*
 * Serializable pairing of a string ID with a Unity texture.
 */
namespace SelneRa.SoccerHeroes.UI.Bag
{
	using System;
	using UnityEngine;

	[Serializable]
	public class OpenBagTexInfo
	{
		public string _Id;
		public Texture _Texture;
	}
}
