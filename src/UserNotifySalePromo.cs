/*
 * A sale-promo entry for the notification queue that UserNotifyManager drives: it calls Load and
 * CanShow when scanning for a popup, calls CanShow and then Show when this entry's turn comes, and
 * polls IsDone in Update before advancing. The entry shows the sale promo panel once per launch or
 * on every Nth focus session. It keeps a popup history (show count and last-shown server time) in
 * PlayerPrefs as JSON, which pauses the promo for a day after a run of shows.
 */
using UnityEngine;
using System;
using SelneRa;

public class UserNotifySalePromo : UserNotify
{
    #region Member variables

    /// <summary>
    /// Shows whether app was brought to foreground.
    /// </summary>
    private int mPreviousFocusCount = -1;

    /// <summary>
    /// Shows whether the personal offer panel was shown in the current session.
    /// </summary>
    private bool mShownOnLaunch = false;

    /// <summary>
    /// PlayerPrefs key holding the JSON history; whether it exists also decides if Load reads
    /// anything and if CanShow applies the one-day pause.
    /// </summary>
    private string mPopupDataKey = "SalePromoPopupDataKey";

    /// <summary>
    /// Set after a successful read so later Load calls do not overwrite the in-memory history,
    /// which ShowPromoPanel keeps changing.
    /// </summary>
    private bool mLoaded = false;

    /// <summary>
    /// In-memory history: ShowPromoPanel updates it, Save persists it, and CanShow reads its
    /// last-shown time.
    /// </summary>
    PopupHistoryData mPopupData = new PopupHistoryData();
    #endregion

    #region Implementation

    /// <summary>
    /// Determines whether this instance is ready
    /// </summary>
    /// <returns><c>true</c> if this instance is ready; otherwise, <c>false</c>.</returns>
    public override bool IsReady()
    {
        return (SalePromoManager.IsSalePromoAvailable() == true &&
                SalePromoManager.pSalePromoItem != null &&
                ConnectivityMonitor.pIsInternetAvailable == true);
    }

    /// <summary>
    /// Load available items if any. 
    /// </summary>
    public override void Load()
    {
        // Load returns without reading while the promo is unavailable or offline, so it can run
        // again on a later check.
        if (IsReady() == true && 
            UnityEngine.PlayerPrefs.HasKey(mPopupDataKey) == true && 
            mLoaded == false)
        {
            try
            {
                string promoData = UnityEngine.PlayerPrefs.GetString(mPopupDataKey);

                if (string.IsNullOrEmpty(promoData) == false)
                {
                    mPopupData = JSONDeserializer.Get<PopupHistoryData>(promoData);
                    mLoaded = true;
                }
                else
                {
                    mLoaded = false;
                }
            }
            catch (Exception e)
            {
                SelneRa.CGDebug.LogError("Failed to deserialize sale promo popup data " + e, SelneRa.CGDebug.Mask.None, SelneRa.CGDebug.Priority.High);
                mLoaded = false;
            }
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether promo is already shown in current session.
    /// </summary>
    public override bool pShownOnLaunch
    {
        get
        {
            return mShownOnLaunch;
        }

        set
        {
            mShownOnLaunch = value;
        }
    }

    /// <summary>
    /// Determines whether this instance can show
    /// </summary>
    public override bool CanShow()
    {
        if (IsReady() == true &&
            SalePromoPanel.pIsShowing == false &&
            GuiPanel._ExclusiveCount == 0 &&
            GuiSingleton<UiMainMenu>.Instance != null &&
            GuiSingleton<UiMainMenu>.Instance._ModeChangedInSession == true)
        {
            if (PlayerPrefs.HasKey(mPopupDataKey) == true)
            {
                DateTime lastPopupShown = mPopupData.mLastPopupShown;
                // Any stored history blocks the promo until a full day of server time has passed
                // since the last stamped show.
                if ((ServerTime.pCurrentTime - lastPopupShown).TotalDays < 1.0f)
                {
                    return false;
                }
            }

            int focusSessionsToShowSaleOffer = (SalePromoManager.pSalePromoItem != null ? SalePromoManager.pSalePromoItem.FocusSessionsToShowSalePromo : 1);
            // Shows only on a new focus count that is a positive multiple of the interval; with an
            // interval of 3, focus counts 3 and 6 pass, while 4 fails and a repeat of 6 fails.
            if ((mPreviousFocusCount != UserNotifyManager.pFocusCount) &&
                    focusSessionsToShowSaleOffer > 0 &&
                    UserNotifyManager.pFocusCount > 0 &&
                    UserNotifyManager.pFocusCount % focusSessionsToShowSaleOffer == 0)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Show this instance.
    /// </summary>
    public override void Show()
    {
        if (IsReady() == true &&
            SalePromoPanel.pIsShowing == false)
        {
            int launchSessionToShowSaleOffer = (SalePromoManager.pSalePromoItem != null ? SalePromoManager.pSalePromoItem.LaunchSessionsToShowSalePromo : 1);
            int focusSessionsToShowSaleOffer = (SalePromoManager.pSalePromoItem != null ? SalePromoManager.pSalePromoItem.FocusSessionsToShowSalePromo : 1);
            int launchCount = UnityEngine.PlayerPrefs.GetInt("DDNA_LaunchCount", -1);

            // The launch rule is tried first and fires at most once per instance because
            // pShownOnLaunch is then set; with an interval of 2, a launch count of 4 passes and 5
            // does not.
            if (pShownOnLaunch == false &&
                launchSessionToShowSaleOffer > 0 &&
                launchCount % launchSessionToShowSaleOffer == 0)
            {
                pShownOnLaunch = true;
                ShowPromoPanel();
            }
            else if ((mPreviousFocusCount != UserNotifyManager.pFocusCount) &&
                    focusSessionsToShowSaleOffer > 0 &&
                    UserNotifyManager.pFocusCount > 0 &&
                    UserNotifyManager.pFocusCount % SalePromoManager.pSalePromoItem.FocusSessionsToShowSalePromo == 0)
            {
                ShowPromoPanel();
                // Recording the focus count stops the same session from showing the panel twice.
                mPreviousFocusCount = UserNotifyManager.pFocusCount;
            }
        }
    }


    /// <summary>
    /// Shows the personal offer panel.
    /// </summary>
    void ShowPromoPanel()
    {
        SalePromoPanel.ShowSalePromoPanel(false);

        // The count is read after the panel opens. With 4 per day, the first four shows raise it
        // to 4; the fifth stamps the time and resets it to 0, and CanShow then refuses for a day.
        if (mPopupData.mTotalPopupsShown > 0 && mPopupData.mTotalPopupsShown % (SalePromoManager.pSalePromoItem != null ? SalePromoManager.pSalePromoItem.TotalPopupsToShowPerDay : 4) == 0)
        {
            mPopupData.mLastPopupShown = ServerTime.pCurrentTime;
            mPopupData.mTotalPopupsShown = 0;
        }
        else
        {
            mPopupData.mTotalPopupsShown++;
        }

        Save();
    }

    void Save()
    {
        try
        {
            // Only a non-empty serialization is written; a serializer exception is logged and
            // leaves the stored value as it was.
            string jsonData = JSONDeserializer.Set<PopupHistoryData>(mPopupData);
            if (string.IsNullOrEmpty(jsonData) == false)
            {
                UnityEngine.PlayerPrefs.SetString(mPopupDataKey, jsonData);
                UnityEngine.PlayerPrefs.Save();
            }
        }
        catch (Exception e)
        {
            SelneRa.CGDebug.LogError("Failed to serialize sale promo popup data " + e, SelneRa.CGDebug.Mask.None, SelneRa.CGDebug.Priority.High);
        }
    }
    /// <summary>
    /// Determines whether this instance is done
    /// </summary>
    public override bool IsDone()
    {
        // The manager moves to the next entry only once the promo panel is closed and no exclusive
        // panel remains open.
        return (SalePromoPanel.pIsShowing == false && GuiPanel._ExclusiveCount == 0);
    }

    #endregion
}
