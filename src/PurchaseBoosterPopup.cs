/*
 * Fills a booster purchase popup from a BoosterRuleSet and shows it. The title, icon and
 * description come from the rule set, and each cost entry is written into the BoosterCostInfo slot
 * with the same index. UiPurchaseBoosters wires the buy buttons in those slots and uses the same
 * index to pick the cost entry. The back button only hides the popup.
 */
using System;
using System.Collections.Generic;
using SelneRa.SoccerHeroes.Gameplay.Booster;
using UnityEngine;

public class PurchaseBoosterPopup : GuiPanel
{
    /// <summary>
    /// Inspector Variables
    /// </summary>
    public UILabel _Title;
    public UISprite _BoosterIcon;
    public UILabel _BoosterDescription;
    public List<BoosterCostInfo> _BoosterCostInfo;       //info which populates the btn for buying with both types of currency

    void Start()
    {
        // Subscription for back button
        if (_BackButton != null)
        {
            UIEventListener.Get(_BackButton.gameObject).onClick += (GameObject go) =>
            {
                Hide();
            };
        }
    }

    public void ShowPanel(BoosterRuleSet inDetails)
    {
        // The title is the localized booster type name in upper case, and the icon sprite name is
        // the rule set's key.
        _Title.text = Localization.Get(inDetails._Type.ToString()).ToUpper();
        _BoosterIcon.spriteName = inDetails._Key;
        _BoosterDescription.text = Localization.Get(inDetails._BoosterDescriptionKey);

        if (_BoosterCostInfo != null)
        {
            // The loop runs over the rule set's cost entries, so the list needs at least that many
            // slots. Slots beyond the entry count keep their earlier values.
            for (int i = 0; i < inDetails._CostDetails._Details.Count; ++i)
            {
                //set the amount required
                if (_BoosterCostInfo[i]._CostLabel != null)
                {
                    _BoosterCostInfo[i]._CostLabel.text = inDetails._CostDetails._Details[i]._Amount.ToString();
                }

                //set the currency sprite
                if (_BoosterCostInfo[i]._CurrencySprite != null)
                {
                    // Hard currency shows the coin sprite, and any other currency shows the cash
                    // sprite.
                    _BoosterCostInfo[i]._CurrencySprite.spriteName =
                        inDetails._CostDetails._Details[i]._CurrencyType == CurrencyType.HardCurrency
                            ? "CoinIcon 1"
                            : "CashIcon";
                }

                // set number of charges for this currency
                if (_BoosterCostInfo[i]._xCharges != null)
                {
                    // For example, 3 charges shows "X3".
                    _BoosterCostInfo[i]._xCharges.text = "X" + inDetails._CostDetails._Details[i]._Charges;
                }
            }
        }
        
        Show();
    }

    /// <summary>
    /// One buy-button slot. Its index in _BoosterCostInfo matches the cost entry it displays and
    /// buys.
    /// </summary>
    [Serializable]
    public class BoosterCostInfo
    {
        public UISprite _CurrencySprite;
        public UIButton _Button;
        public UILabel _CostLabel;
        public UILabel _xCharges;
    }
}
