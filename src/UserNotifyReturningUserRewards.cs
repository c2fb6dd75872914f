using System;
using UnityEngine;
using SelneRa;
using SelneRa.SoccerHeroes.Notification;

/// <summary>
/// Shows a one-button popup offering the come-back reward whose type and amount
/// LNotificationComeBack holds. The reward is granted only when the button is pressed.
/// </summary>
public class UserNotifyReturningUserRewards : UserNotify
{
    private bool mShowingDailyRewardsPopup = false;

    #region IMPLEMENTATION
    /// <summary>
    /// Determines whether player data is loaded
    /// </summary>
    /// <returns><c>true</c> if this instance is ready; otherwise, <c>false</c>.</returns>
    public override bool IsReady()
    {
        return (PlayerIOManager.UserData != null);
    }

    /// <summary>
    /// Determines whether rewards can be shown
    /// </summary>
    /// <returns><c>true</c>, if rewards can be shown. <c>false</c> otherwise.</returns>
    public override bool CanShow()
    {
        return (IsReady() == true && LNotificationComeBack.pRewardItemType != CurrencyType.None);
    }

    /// <summary>
    /// Provides rewards to deserving user
    /// </summary>
    public override void Show()
    {
        if (CanShow() == true)
        {
            mShowingDailyRewardsPopup = true;

            PopupData popupData = new PopupData();
            // The localized text is expected to contain "{x}". That token is replaced with the
            // amount and the currency name.
            string message = Localization.Get(GameDataConfig.GetString("ReturningUserKey", string.Empty));

            if (LNotificationComeBack.pRewardItemType == CurrencyType.HardCurrency)
            {    
                message = message.Replace("{x}", (LNotificationComeBack.pRewardQuantity + " " + Localization.Get("hardcurrency")));
            }
            else
            {
                message = message.Replace("{x}", (LNotificationComeBack.pRewardQuantity + " " + Localization.Get("softcurrency")));
            }

            popupData.message = message;
            popupData.title = Localization.Get(GameDataConfig.GetString("ReturningUserTitle", string.Empty));
            popupData.okayText = Localization.Get("collect");
            popupData.onOkayClicked = HandleOnRewardCollect;
            popupData.showOk = true;

            Singleton<GuiManager>.Instance.popupPanel.ShowPanel(popupData, false);
            // This handler unsubscribes itself in HandleOnRewardTweenOut, so each show adds it
            // once and removes it once.
            Singleton<GuiManager>.Instance.popupPanel.OnTweenOutComplete += HandleOnRewardTweenOut;
        }
        else
        {
            mShowingDailyRewardsPopup = false;
        }
    }

    /// <summary>
    /// Raised once other popup tweens out.
    /// </summary>
    void HandleOnRewardTweenOut()
    {
        mShowingDailyRewardsPopup = false;
        Singleton<GuiManager>.Instance.popupPanel.OnTweenOutComplete -= HandleOnRewardTweenOut;
    }

    /// <summary>
    /// Determines whether this instance is done
    /// </summary>
    /// <returns><c>true</c> if this instance is done; otherwise, <c>false</c>.</returns>
    public override bool IsDone()
    {
        return(mShowingDailyRewardsPopup == false && GuiPanel._ExclusiveCount == 0);
    }

    /// <summary>
    /// Handles on reward collect
    /// </summary>
    private void HandleOnRewardCollect()
    {
        if (LNotificationComeBack.pRewardItemType == CurrencyType.SoftCurrency)
        {
            UserData.pInstance.AddSoftCurrency(LNotificationComeBack.pRewardQuantity);
        }
        else if (LNotificationComeBack.pRewardItemType == CurrencyType.HardCurrency)
        {
            UserData.pInstance.AddHardCurrency(LNotificationComeBack.pRewardQuantity);
        }

        // Saving before clearing the type means that when the type is cleared, the currency has
        // already been added and saved. With the type back at None, CanShow is false, so the
        // reward is offered only once.
        UserData.Save();
        LNotificationComeBack.pRewardItemType = CurrencyType.None;
    }

    #endregion
}
