using UnityEngine;
using SelneRa.Spinner.XML;

namespace SelneRa.UI.Spinner
{
	/// <summary>
	/// Shows the price of a paid spin: the amount and the currency icon.
	/// </summary>
	public class UISpinCost : MonoBehaviour
	{
		public UILabel _Value;
		public UISprite _CurrencyIcon;
		public string _SoftCurrencySprite = "Cash";
		public string _HardCurrencySprite = "Gold";

		public void Set(XMLSpinRuleSet.Spin.Cost cost)
		{
			gameObject.SetActive(cost._Value > 0);
			if (_Value != null)
			{
				_Value.text = string.Format(WheelController.WHEEL_TEXT_FORMAT, cost._Value);
			}
			if (_CurrencyIcon != null)
			{
				_CurrencyIcon.gameObject.SetActive(cost._Type != CurrencyType.RealCurrency);
				_CurrencyIcon.spriteName = cost._Type == CurrencyType.SoftCurrency ? _SoftCurrencySprite : _HardCurrencySprite;
			}
		}
	}
}
