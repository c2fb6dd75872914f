/*
 * Shows the detail popup for the ball named by _ID, where the player can buy packs of rounds for
 * it and equip it. OnShown picks the visible groups from ownership and remaining rounds and fills
 * the purchase templates. Showing, equipping and buying all end in UpdateCardEquippedStatus, which
 * refreshes the labels, the equip button and its animations. An owned ball with a negative round
 * count has unlimited rounds. The caller sets _ID, _InUse and _CurrentBallsMenuItem before
 * showing; purchases draw on the user's balance and open the mini store when it falls short.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using SelneRa;
using SelneRa.SoccerHeroes.Gameplay.Ball;

public class BallPopUp : GuiPanel
{
    public UILabel _BallName;
    public UITexture _InfiniteRounds;
    public UILabel _RemainingRounds;
    public Anim3D _RemainingRoundsAnim;
    public UILabel _BallProgressText;
    public UILabel _BallCardsRemaining;
    public UITexture _BallTexture;
    public UISprite _DisabledButton;

    public UILabel _CurveValue;
    public UIProgressBar _Curve;

    public UILabel _SpeedValue;
    public UIProgressBar _Speed;

    public UILabel _AccuracyValue;
    public UIProgressBar _Accuracy;

    public UIProgressBar _BallProgressBar;

    public UILabel _InUseLbl;
    public UIButton _UseNow;
    public Anim3D _UseNowBtnAnim;
    public CGWidget _EquipBtn;
    public Anim3D _EquipBtnAnim;

	public SelneRa.UI.UiPurchaseBalls _PurchaseBallPanel;

    public GameObject _NotEnoughGroup;

    public UITable _StatsTable;
    public UITable _Table;
	public List<BallPurchaseTemplate> _Templates;

	/// <summary>
	/// One row of the purchase table, filled from the cost option with the matching position in the
	/// rounds-sorted list.
	/// </summary>
	[Serializable]
	public class BallPurchaseTemplate
	{
		public GameObject _ParentGO;
		public UILabel _Rounds;
		public UITexture _BallTexture;
		public UILabel _PostRoundsTextLbl;
		public UILabel _Cost;
		public UISprite _CurrencyIcon;
	}

	[HideInInspector]
	public string _ID;
	[HideInInspector]
	public CurrencyType _CurrencyType;
	[HideInInspector]
	public int _BallCost;
	[HideInInspector]
	public bool _InUse;
	[HideInInspector] 
	public UiBallsMenuItem _CurrentBallsMenuItem;

    public void OnBack()
    {
        Hide();
    }

    /// <summary>
    /// Returns the hard or soft currency balance, and -1 for any other type.
    /// </summary>
    public int GetCurrencyAmount(CurrencyType type)
    {
        if(type == CurrencyType.HardCurrency)
        {
            return UserData.pInstance.pHardCurrency;
        }
        else if(type == CurrencyType.SoftCurrency)
        {
            return UserData.pInstance.pSoftCurrency;
        }

        return -1;
    }

    protected override void OnShown()
    {
        base.OnShown();

        bool is_owned = BallSystemManager.IsOwned(_ID);
        // An unowned ball is never unlimited, whatever count GetRemainingRounds returns for it.
        bool is_infinite = is_owned && BallSystemManager.GetRemainingRounds(_ID) < 0;

        _UseNow.transform.parent.gameObject.SetActive(false);
        _NotEnoughGroup.SetActive(!is_owned);

        // The rounds purchase table shows only for an owned ball with a finite supply.
        _Table.gameObject.SetActive(is_owned && !is_infinite);

        UpdateCardEquippedStatus();

        if(is_owned)
        {
			ShowPurchaseTemplate();
        }
    }

    //Equip ball
    public void EquipBall()
    {
        ProcessEquipping();
    }

    protected override void OnAnimInComplete()
    {
        base.OnAnimInComplete();
    }

	/// <summary>
	/// Runs once: when the pick-ball tutorial ends it unsubscribes itself, equips this ball and
	/// hides the popup.
	/// </summary>
	void HandleOnTutorialFinished (Tutorial inTutorial)
	{
		if (inTutorial.name == "TutorialPickBall")
		{
			Singleton<TutorialManager>.Instance.OnTutorialFinsihed -= HandleOnTutorialFinished;
			EquipBall ();
			Hide (true);
		}
	}

	/// <summary>
	/// Unsubscribes itself only after the close-shop tutorial starts; other tutorials leave it
	/// subscribed.
	/// </summary>
	void HandleOnTutorialStarted (Tutorial inTutorial)
	{
		if (inTutorial.name == "TutorialCloseShop")
		{
			Hide (true);
			Singleton<TutorialManager>.Instance.OnTutorialStarted -= HandleOnTutorialStarted;
		}
	}

    private void ProcessEquipping()
    {
        //Save and use ball
        PlayerIOManager.UserData.SavePlayerCustomizationByType(ArticleType.ball, _ID, false);
        // The customization is saved first and then read back through "BallKey", so the mannequin
        // applies whatever ball the saved data now holds.
        Singleton<Mannequin>.Instance.ApplyCategory(ArticleType.ball, CatalogueManager.GetArticleByID(ArticleType.ball, (string)PlayerIOManager.UserData.GetCustomizationName("BallKey")));
        // _InUse must be set before UpdateCardEquippedStatus so the equip button turns disabled
        // and reads "in_use".
        _InUse = true;
		if (_PurchaseBallPanel != null)
		{
			_PurchaseBallPanel.UpdatePreviousMenuItemStatus();
		}
		if(_CurrentBallsMenuItem != null)
		{
           _CurrentBallsMenuItem.SetInUseStatus();
				
        }
		UpdateCardEquippedStatus();

        SelneRa.AudioController.PlaySFX("Use_Ball", false);
    }

	private void ShowPurchaseTemplate()
	{
		BallData.CostDetails cost_details = BallSystemManager.GetCostDetails(_ID);
		// Ascending order puts the smallest pack in template 0. For example, packs of 10, 1 and 5
		// rounds fill the templates as 1, 5, 10. The details list must hold at least
		// _Templates.Count entries.
		cost_details._Details.Sort((x, y) => x._Rounds.CompareTo(y._Rounds));
		for(int i = 0; i < _Templates.Count; i++)
		{
			BallData.CostDetails.Details cost_detail = cost_details._Details[i];
			_Templates[i]._Rounds.text = "x" + cost_detail._Rounds.ToString();
			_Templates[i]._PostRoundsTextLbl.text = (cost_detail._Rounds == 1) ? Localization.Get("round").ToUpper() : Localization.Get("rounds").ToUpper();
			_Templates[i]._BallTexture.mainTexture = _BallTexture.mainTexture;
			_Templates[i]._Cost.text = cost_detail._Cost.ToString();
			_Templates[i]._CurrencyIcon.spriteName = cost_detail._CurrencyType == CurrencyType.SoftCurrency ? "CashIcon" : "CoinIcon 1";
			// Clearing onClick first stops handlers from stacking when the popup is shown again.
			// cost_detail is declared inside the loop, so each closure keeps its own option.
			UIEventListener.Get(_Templates[i]._ParentGO).onClick = null;
			UIEventListener.Get(_Templates[i]._ParentGO).onClick += delegate(GameObject go) {HandleOnPurchaseClick(cost_detail);};
		}
	}

	private void HandleOnPurchaseClick(BallData.CostDetails.Details inDetails)
	{
		// SubtractCurrency reports whether the balance covered the cost, and rounds are granted
		// only in that case.
		if(UserData.pInstance.SubtractCurrency(inDetails._CurrencyType, inDetails._Cost))
		{
			BallSystemManager.AddRoundsToInventory(_ID, inDetails._Rounds);
			UpdateCardEquippedStatus();
			// Played after UpdateCardEquippedStatus, which silently resets this same animation.
			_RemainingRoundsAnim.Play("OnPurchase");
			_CurrentBallsMenuItem.UpdateRemainingRounds();
			RecordBallEvent(BallSystemManager.GetDataFor(_ID), inDetails);
		}
		else
		{
			UiMiniStore.ShowUi();
		}
    }

	private void RecordBallEvent(BallData inBall, BallData.CostDetails.Details inCostDetail)
	{
        Dictionary<string, object> dictionary = new Dictionary<string, object>();
        dictionary.Add(CGAnalyticEventsData.pInstance._BallTypeKey, inBall._RarityType);
		dictionary.Add(CGAnalyticEventsData.pInstance._Ball_Purchase_Location, "store");
		dictionary.Add(CGAnalyticEventsData.pInstance._Ball_Currency_Type, inCostDetail._CurrencyType);
		dictionary.Add(CGAnalyticEventsData.pInstance._Ball_Currency_Spent, inCostDetail._Cost);
		CGAnalyticsManager.SendCustomEvent(CGAnalyticEventsData.pInstance._BallEvent, dictionary);
		CGAnalyticEventsData.pInstance.RecordCurrencySpentEvent((CurrencyType)inCostDetail._CurrencyType, inCostDetail._Cost, "BallStorePopup");
    }

    /// <summary>
    /// With 3 rounds left and the ball not in use, this shows "x3" with ROUNDS, an enabled
    /// "use_now" button and a playing Active animation. With 0 rounds on a finite ball it hides the
    /// whole equip group. An unlimited ball that is equipped shows the button disabled, reading
    /// "in_use".
    /// </summary>
    private void UpdateCardEquippedStatus()
    {
        bool is_infinite = BallSystemManager.IsOwned(_ID) && BallSystemManager.GetRemainingRounds(_ID) < 0;	
		int remaining_rounds = BallSystemManager.GetRemainingRounds(_ID);
		_RemainingRounds.gameObject.SetActive(remaining_rounds > 0 && !is_infinite);
		_RemainingRoundsAnim.SilentReset("OnPurchase");
        _InfiniteRounds.gameObject.SetActive(is_infinite);

		_EquipBtnAnim.SilentReset("Active");
        bool btn_can_be_enabled = (remaining_rounds > 0 || is_infinite) && !_InUse;

        _EquipBtn.transform.parent.gameObject.SetActive(remaining_rounds > 0 || is_infinite);
        _EquipBtn.SetDisabled(!btn_can_be_enabled);
        _EquipBtn._Label.text = btn_can_be_enabled ? Localization.Get("use_now") : Localization.Get("in_use");
        if (btn_can_be_enabled)
        {
            _EquipBtnAnim.Play("Active");
        }
		else
		{
			_EquipBtnAnim.StopAndResetToBeginning("Active");
		}

		// The unlimited caption appears only for a negative count. It reads as equipped when
		// _InUse is set and as the unlimited description otherwise.
		_InUseLbl.gameObject.SetActive((_InUse || is_infinite) && remaining_rounds < 0);
		_InUseLbl.text = _InUse ? Localization.Get("ball_unlimited_equipped") : Localization.Get("ball_unlimited_round_descr");

		_StatsTable.Reposition();

		if(remaining_rounds > 0)
		{
			_RemainingRounds.text = "x" + remaining_rounds.ToString() + "\n" + ((remaining_rounds == 1) ? Localization.Get("round").ToUpper() : Localization.Get("rounds").ToUpper());
		}
    }
}
