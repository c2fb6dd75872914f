/*
 * Shows the reward popup for an awarded booster: the icon sprite comes from the booster's rule set
 * key, the popup data carries the message, the Collect button and the callback, and the amount
 * label is filled after ShowPanel.
 */
using System;
using SelneRa.SoccerHeroes.Gameplay.Booster;
using UnityEngine;

public class BoosterVideoRewardPopup : PopupPanel {

    public UISprite _Icon;
    public UILabel _RewardAmount;

    public void ShowRewardPopup(PowerupType powerType, int rewardAmount, string message, Action onOkayClicked)
    {
        PopupData data = new PopupData();
        data.message = message;
        data.okayText = "Collect";
        data.title = "thank_you";
        data.onOkayClicked = onOkayClicked;
        data.showOk = true;
        BoosterRuleSet ruleSet = BoosterManager.GetRuleSetFor(powerType);
        _Icon.spriteName = ruleSet._Key;

        ShowPanel(data, true);

        _RewardAmount.text = rewardAmount.ToString();
        // The amount is visible only for more than one item, so a single booster shows just the
        // icon.
        _RewardAmount.gameObject.SetActive(rewardAmount > 1);
    }
}
