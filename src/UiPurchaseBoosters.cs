/*
 * Booster shop panel. Each time it is shown it builds one PurchaseBoosterTemplate per non-saga
 * booster rule in a grid, adds the video-ad reward entry and repositions the layout behind a
 * loading cursor. Clicking a template remembers that template and rule set and opens the purchase
 * popup. A popup buy button then spends currency for the cost entry with that button's index, adds
 * charges and refreshes the template. Video-ad rewards refresh every template's count, and on
 * destroy the panel drops its ad subscription and unloads its asset bundle.
 */
using System.Collections.Generic;
using SelneRa;
using SelneRa.SoccerHeroes.Gameplay.Booster;
using UnityEngine;

public class UiPurchaseBoosters : GuiPanel
{
    #region Inspector Variables

    public UIGrid _Grid;
    public GameObject _BoosterTemplate;
    public PurchaseBoosterPopup _PurchaseBoosterPopup;
    public BoosterVideoAdRewardTemplate _BoosterVideoAdRewardTemplate;
    public UITable _ParentTable;
    public UITable _GrandParentTable;

    #endregion

    #region Public Variables

    /// <summary>
    /// Asset path that OnDestroy unloads if it is loaded.
    /// </summary>
    public const string mBoostersUiPath = "purchaseboosters.unity3d/Panel-PurchaseBooster";

    #endregion

    #region Private Variables

    /// <summary>
    /// Set when a template is clicked and read by HandleOnBuyClick. While it is null, buy clicks do
    /// nothing.
    /// </summary>
    private BoosterRuleSet mCurrentBoosterRuleSet;
    private PurchaseBoosterTemplate mCurrentBoosterTemplate;

    #endregion

    #region Unity Methods

    protected override void Awake()
    {
        base.Awake();
        if (_PurchaseBoosterPopup != null && _PurchaseBoosterPopup._BoosterCostInfo != null)
        {
            for (int i = 0; i < _PurchaseBoosterPopup._BoosterCostInfo.Count; ++i)
            {
                // Copies the loop index so each handler captures its own button index rather than
                // the shared loop variable.
                int current_idx = i;
                UIEventListener.Get(_PurchaseBoosterPopup._BoosterCostInfo[i]._Button.gameObject).onClick += (GameObject go) =>
                {
                    HandleOnBuyClick(current_idx);
                };
            }
        }
    }

    protected override void OnShown()
    {
        base.OnShown();
        UpdatePanel();
    }

    #endregion

    #region Public Methods

    public void UpdatePanel()
    {
        UiLoadingCursor.Show(true);

        List<BoosterRuleSet> rules_list = BoosterManager.GetRulesList();

        for (int i = 0; i < rules_list.Count; ++i)
        {
            // Rules flagged for saga mode get no template in this shop.
            if (rules_list[i]._ForSagaMode)
                continue;

            GameObject go = NGUITools.AddChild(_Grid.gameObject, _BoosterTemplate);
            // The template prefab's scale is copied onto the new child.
            go.transform.localScale = _BoosterTemplate.transform.localScale;
            go.transform.localPosition = Vector3.zero;
            PurchaseBoosterTemplate template = go.GetComponent<PurchaseBoosterTemplate>();

            // A per-iteration copy, so each click handler captures its own rule set.
            BoosterRuleSet rule_set = rules_list[i];
            // Clearing onClick first leaves this handler as the only one on the object.
            UIEventListener.Get(template.gameObject).onClick = null;
            UIEventListener.Get(template.gameObject).onClick += (GameObject obj) =>
            {
                HandleOnBoosterTemplateClick(rule_set);
                mCurrentBoosterTemplate = template;
                mCurrentBoosterRuleSet = rule_set;
            };

            template.UpdateTemplate(rule_set);
            go.SetActive(true); 
        }

        //Add Video Ad Booster reward template
        _BoosterVideoAdRewardTemplate.transform.parent = _Grid.transform;
        _BoosterVideoAdRewardTemplate.transform.localPosition = Vector3.zero;
        _BoosterVideoAdRewardTemplate.gameObject.SetActive(true);
        _BoosterVideoAdRewardTemplate.OnBoosterAwarded += OnBoosterAwarded;
        UIEventListener.Get(_BoosterVideoAdRewardTemplate.gameObject).onClick = null;
        UIEventListener.Get(_BoosterVideoAdRewardTemplate.gameObject).onClick += (GameObject obj) =>
        {
            _BoosterVideoAdRewardTemplate.HandleOnWatchVideoAdClick();
        };

        // The loading cursor shown at the start is hidden once the parent table finishes
        // repositioning.
        UITable.OnReposition on_reposition = delegate()
        {
            UiLoadingCursor.Show(false);
        };
        
        // The grid is repositioned, then the parent table, whose callback ends the loading cursor.
        _Grid.DelayedReposition();
        _ParentTable.DelayedReposition(on_reposition);

        //show sale promo if available
        if (SalePromoManager.IsSalePromoAvailable())
        {
            // The sale banner is placed into the outer table.
            ShopSalePromoItem.ShowSalePromoBanner(_GrandParentTable);
        }
    }
    
    #endregion

    #region Private Methods

    private void HandleOnBoosterTemplateClick(BoosterRuleSet inDetails)
    {
        if (_PurchaseBoosterPopup != null)
        {
            _PurchaseBoosterPopup.ShowPanel(inDetails);
        }
    }

    private void HandleOnBuyClick(int inCurrentBtn)
    {
        if (mCurrentBoosterRuleSet != null)
        {
            // The button index selects the same cost entry the popup wrote into that slot. For
            // example, slot 1 buys _Details[1].
            var purchase_details = mCurrentBoosterRuleSet._CostDetails._Details[inCurrentBtn];
            // SubtractCurrency returning false means nothing was bought, and the mini store opens
            // instead.
            if (UserData.pInstance.SubtractCurrency(purchase_details._CurrencyType, purchase_details._Amount))
            {
                // The entry's charges are added to the inventory for this booster type.
                BoosterManager.AddQuantityToInventory(purchase_details._Charges, mCurrentBoosterRuleSet._Type, true);
                if (purchase_details._CurrencyType == CurrencyType.HardCurrency)
                {
                    // The gold purchase sound plays only for hard currency.
                    AudioController.PlaySFX("Purchase_With_Gold");
                }

                if (mCurrentBoosterTemplate != null)
                {
                    // Refreshes the clicked template so its count shows the new charges.
                    mCurrentBoosterTemplate.UpdateCharges(mCurrentBoosterRuleSet);
                }

                if (_PurchaseBoosterPopup != null)
                {
                    _PurchaseBoosterPopup.Hide();
                }

                //Analytics for the booster purchase
                Dictionary<string, object> analytic_data = new Dictionary<string, object>();
                analytic_data.Add("booster_purchase_cost", purchase_details._Amount);
                analytic_data.Add("booster_type", mCurrentBoosterRuleSet._Type.ToString());
                analytic_data.Add("currency_type", purchase_details._CurrencyType.ToString());

                CGAnalyticsManager.SendCustomEvent(CGAnalyticEventsData.pInstance._SoftPurchaseEvent, analytic_data);
                // The spend is tagged with the booster type, for example "BoosterPurchasePanel-"
                // followed by the type name.
                CGAnalyticEventsData.pInstance.RecordCurrencySpentEvent(purchase_details._CurrencyType, purchase_details._Amount, "BoosterPurchasePanel-" + mCurrentBoosterRuleSet._Type);
            }
            else
            {
                UiMiniStore.ShowUi();
            }
        }
    }

    private void OnBoosterAwarded()
    {
        if (_Grid.transform.childCount > 0)
        {
            // Passing true includes inactive templates, so every template's count is re-read after
            // an ad reward.
            PurchaseBoosterTemplate[] templates = _Grid.GetComponentsInChildren<PurchaseBoosterTemplate>(true);
            for (int i = 0; i < templates.Length; ++i)
            {
                templates[i].RefreshCharges();
            }
        }
    }
    #endregion

    #region Unity Methods

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (_BoosterVideoAdRewardTemplate != null)
        {
            // Removes the ad-reward subscription that UpdatePanel adds.
            _BoosterVideoAdRewardTemplate.OnBoosterAwarded -= OnBoosterAwarded;
        }
        
        //unload the booster ui asset
        if (ResourceManager.IsAssetLoaded(mBoostersUiPath))
        {
            // Unloads the shop's asset bundle when the panel is destroyed.
            ResourceManager.Unload(mBoostersUiPath, false, true);
        }
    }

    #endregion

}
