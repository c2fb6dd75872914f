/*
 * A modal panel that confirms a one-off booster purchase. BuyBooster shows it and stores the price
 * and currency, and the game stays paused while it is visible. The buy button deducts the stored
 * price and reports the outcome through OnBoosterPurchased.
 */
using UnityEngine;
using System;

public class PurchaseBooster : GuiPanel
{
    /// <summary>
    /// The first argument is whether the deduction succeeded; the second is always false here.
    /// </summary>
    public event Action<bool, bool> OnBoosterPurchased;
    public string _TitleText = "PURCHASE BOOSTER";
    public CGWidget _CloseBtn;
    public CGWidget _BuyBtn;

    public CGWidget _TitleWidget;
    public CGWidget _DescriptionWidget;
    public CGWidget _CashWidget;

    int mPrice;
    CurrencyType mCurrencyType;

    protected override void Awake()
    {
        base.Awake();
        if(_CloseBtn != null)
        {
            UIEventListener.Get(_CloseBtn.gameObject).onClick += OnClick;
        }
        if(_BuyBtn != null)
        {
            UIEventListener.Get(_BuyBtn.gameObject).onClick += OnClick;
        }
        if(_TitleWidget != null)
        {
            _TitleWidget.SetText(_TitleText, true);
        }
    }

    void OnClick(GameObject inObj)
    {
        if(inObj == _CloseBtn.gameObject)
        {
            Hide(true);
        }
        else if(inObj == _BuyBtn.gameObject)
        {
            Hide(true);
            if(OnBoosterPurchased != null)
            {
                // Hide runs before listeners are told. The deduction happens only when at least
                // one listener is subscribed.
                OnBoosterPurchased(PlayerIOManager.UserData.SubtractCurrency(mCurrencyType, mPrice), false);
            }
        }
    }

    protected override void OnShown()
    {
        base.OnShown();
        // Paired with Unpause in OnHidden, so play resumes only once the panel is hidden.
        PauseManager.Pause();
    }

    protected override void OnHidden()
    {
        base.OnHidden();
        PauseManager.Unpause();
    }

    public void BuyBooster(CurrencyType inType, int inPrice, string inDescription)
    {
        Show(true);
        if(_DescriptionWidget != null)
        {
            _DescriptionWidget.SetText(inDescription, true);
        }
        if(_CashWidget != null)
        {
            _CashWidget.SetText(inPrice.ToString(), true);
        }
        mPrice = inPrice;
        mCurrencyType = inType;
    }
}
