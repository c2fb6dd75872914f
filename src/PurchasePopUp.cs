/*
 * Confirms an in-game exchange of one currency for another, as described by _MarketItem. Show
 * fills the price, name, reward amount and both icons from the item. OnBuy checks the balance,
 * moves the currencies, saves, records analytics and hides the popup. When the balance falls short
 * it sends the player to the hard-currency tab of the shop instead.
 */
using UnityEngine;
using System.Collections.Generic;

public class PurchasePopUp : GuiPanel
{
    public UILabel _ItemName;
    public UITexture _IconTexture;
    public UISprite _RewardingIcon;
    public UILabel _Value;
    public UISprite _PurchaseIcon;
    public UILabel _Cost;

    public SelneRa.CGMarkeItem _MarketItem;

    /// <summary>
    /// Maps each currency type to an icon name; Show uses the first entry whose type matches.
    /// </summary>
    public UiPurchaseItem.CurrencyItemReference[] _ItemReference;

    public override void Show(bool animate = true)
    {
        base.Show(animate);

        _Cost.text = _MarketItem._Price.ToString();

        foreach(UiPurchaseItem.CurrencyItemReference reference in _ItemReference)
        {
            if(reference._Type == _MarketItem._SpendingCurrencyType)
            {
                _PurchaseIcon.spriteName = reference._IconName;
                break;
            }
        }

        _ItemName.text = Localization.Get(_MarketItem._Name);
        _Value.text = Utilities.GetNumInUSFormat(_MarketItem._RewardCount);

        foreach(UiPurchaseItem.CurrencyItemReference reference in _ItemReference)
        {
            if(reference._Type == _MarketItem._RewardingCurrencyType)
            {
                _RewardingIcon.spriteName = reference._IconName;
                break;
            }
        }
    }

    public void OnBack()
    {
        Hide();
    }

    public void OnBuy()
    {
		// Store currency types are converted to the user-data types that hold the balances.
		CurrencyType rewarded_inventory = SelneRa.StorePurchaseCurrencyTypeExtensions.GetUserDataCurrencyTypeFor( _MarketItem._RewardingCurrencyType );
		CurrencyType spending_inventory = SelneRa.StorePurchaseCurrencyTypeExtensions.GetUserDataCurrencyTypeFor( _MarketItem._SpendingCurrencyType );

		// The cast to int truncates any fractional part of the price before the check and the
		// deduction.
		int price = (int)_MarketItem._Price;

		// GetCurrencyByType returns -1 for unhandled types, so any price of 0 or more takes the
		// shortfall branch for them.
		if( GetCurrencyByType( spending_inventory ) >= price)
        {
            if(spending_inventory == CurrencyType.HardCurrency)
            {
                SelneRa.AudioController.PlaySFX("Purchase_With_Gold", false);
            }

            // An energy reward is not added as currency; instead it switches on unlimited energy
            // for the configured number of minutes below.
            if(rewarded_inventory != CurrencyType.Energy) UserData.pInstance.AddCurrency(rewarded_inventory, _MarketItem._RewardCount);
            // The cost is deducted after the reward is added, and Save then persists both
            // together.
            UserData.pInstance.SubtractCurrency(spending_inventory, price);
            UserData.Save();

            if(rewarded_inventory == CurrencyType.Energy)
            {
                EnergyManager.GetInstance().SetUnlimitedEnergyStatus(true, EnergyManager.GetInstance()._UnlimitedEnergyDurationInMin);
                Dictionary<string, object> dict = new Dictionary<string, object>();
                dict.Add("livesRefill", price);
                dict.Add("currency_type", spending_inventory.ToString() );
                SelneRa.CGAnalyticsManager.SendCustomEvent(SelneRa.CGAnalyticEventsData.pInstance._SoftPurchaseEvent, dict);               
            }
            else if(rewarded_inventory == CurrencyType.SoftCurrency)
            {
                Dictionary<string, object> dict = new Dictionary<string, object>();
                dict.Add("cash_pack", _MarketItem._ProductId);
                dict.Add("cash_pack_amount", price);
                dict.Add("currency_type", spending_inventory.ToString());
                SelneRa.CGAnalyticsManager.SendCustomEvent(SelneRa.CGAnalyticEventsData.pInstance._SoftPurchaseEvent, dict);
            }

			SelneRa.CGAnalyticEventsData.pInstance.RecordCurrencySpentEvent(CurrencyType.HardCurrency, price, "PurchasePanel");
        }
        else
        {
			UiShop.ChangeTab( "Store" );
			UiPurchase.ChangeSubTab( CurrencyType.HardCurrency, false );
		}
        // Hide runs on both branches.
        Hide();
    }

    private int GetCurrencyByType(CurrencyType type)
    {
        if(type == CurrencyType.SoftCurrency)
        {
            return UserData.pInstance.pSoftCurrency;
        }
        else if(type == CurrencyType.HardCurrency)
        {
            return UserData.pInstance.pHardCurrency;
        }
        else if(type == CurrencyType.Energy)
        {
            // Energy is read from the energy data's count rather than from a currency field.
            return UserData.pInstance.energyData.energyCount;
        }
        return -1;
    }
}
