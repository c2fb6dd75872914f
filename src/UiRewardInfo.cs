/*
 * A widget that pairs a reward item's sprite with its amount label.
 */
using UnityEngine;
using SelneRa;

public class UiRewardInfo: CGWidget
{
	public UISprite 		_ItemSprite;
	public UILabel 			_ItemAmount;
}
