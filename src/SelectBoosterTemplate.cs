/*
 * Fills one booster entry in a selection list, showing either the player's free charges or the
 * booster's price and currency.
 */
using UnityEngine;
using SelneRa;
using SelneRa.SoccerHeroes.Gameplay.Booster;
/// <summary>
/// Select booster template.
/// </summary>
public class SelectBoosterTemplate : MonoBehaviour
{
	public UISprite _BoosterSprite;
	public UILabel _NumberOfChargers;
	public UISprite _CurrencySprite;
	public UILabel _Cost;
	public GameObject _SelectGo;
	public GameObject _Tick;

	/// <summary>
	/// Updates the template.
	/// </summary>
	/// <param name="inDetail">In detail.</param>
	/// <param name="inCostDetails">In cost details.</param>
	public void UpdateTemplate(BoosterRuleSet inDetail, BoosterCostDetails.Details inCostDetails = null)
	{
		_BoosterSprite.spriteName = inDetail._Key;
		// Passing no cost details makes the entry show free charges. Otherwise, price and currency
		// are shown and the charge container is hidden.
		bool inIsFreeCharges =  inCostDetails == null;

		_CurrencySprite.gameObject.SetActive(inIsFreeCharges == false);
		_Cost.gameObject.SetActive(inIsFreeCharges == false);

		_NumberOfChargers.transform.parent.gameObject.SetActive(inIsFreeCharges);

		if(_SelectGo != null)
			{_SelectGo.SetActive(inIsFreeCharges);}

		if(inIsFreeCharges == true) 
		{

			UpdateCharges (BoosterManager.GetQuantityForItem(inDetail._Type));

		}
		else
		{
			// Soft currency uses the cash sprite and any other currency the coin sprite.
			_CurrencySprite.spriteName = inCostDetails._CurrencyType == CurrencyType.SoftCurrency ? "CashIcon" : "CoinIcon 1";
			_Cost.text = inCostDetails._Amount.ToString();
		}
	}

	/// <summary>
	/// Updates the template on equip.
	/// </summary>
	/// <param name="charges">Charges.</param>
	public void UpdateTemplateOnEquip (int charges)
	{
		_CurrencySprite.gameObject.SetActive(false);
		_Cost.gameObject.SetActive(false);
		// Zero hides the charge container, because UpdateCharges shows it only for positive
		// counts.
		UpdateCharges(0);

		if(_SelectGo != null) 
		{
			_SelectGo.SetActive(false);
		}

       	if(_Tick != null) 
       	{
            _Tick.SetActive(true);
        }
	}

	public void UpdateCharges(int inCharges)
	{
		// Negative counts also hide the container; the label text is still written.
		_NumberOfChargers.transform.parent.gameObject.SetActive(inCharges > 0);
		_NumberOfChargers.text = inCharges.ToString();
	}
}
