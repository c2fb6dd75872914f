using UnityEngine;
using SelneRa.SoccerHeroes.Gameplay.Ball;
using SelneRa.SoccerHeroes.UI.Bag;

/// <summary>
/// Select balls template.
/// </summary>
public class SelectBallsTemplate : MonoBehaviour {

	public UITexture _BallTexture;
	public UILabel _NumberOfRoundsLeft;
	public GameObject _InfinityObj;
	public UILabel _RarityType;
	public UISprite _CurrencySprite;
	public UILabel _Cost;
	public GameObject _SelectGo;
	public GameObject _Tick;
	public GameObject _CostGO;
	
	private BallData mBall;

	public BallData pBall
	{
		get
		{
			return mBall;
		}
		set
		{
			mBall = value;
		}
	}

	/// <summary>
	/// Updates the owned template.
	/// </summary>
	/// <param name="inBall">In ball.</param>
	public void UpdateOwnedTemplate(BallData inBall)
	{
		// A negative count means unlimited rounds and shows the infinity icon; zero shows neither.
		int lRemainingRounds = BallSystemManager.GetRemainingRounds(inBall.ID);

		_SelectGo.SetActive(true);
		_CostGO.SetActive(false);
		_Tick.SetActive(false);

		_NumberOfRoundsLeft.gameObject.SetActive( lRemainingRounds > 0);
		_InfinityObj.SetActive(lRemainingRounds < 0);
		// Set even when hidden; a negative count would read like "x-1" if the label were shown.
		_NumberOfRoundsLeft.text = "x" + lRemainingRounds.ToString();
	}

	/// <summary>
	/// Updates the lagging rounds template.
	/// </summary>
	/// <param name="inCostDetail">In cost detail.</param>
	/// <param name="isOwned">If set to <c>true</c> is owned.</param>
	public void UpdateLaggingRoundsTemplate(BallData.CostDetails.Details inCostDetail, bool isOwned)
	{
		// Unowned balls become unclickable and hide their cost and rounds frame.
		GetComponent<UIButton>().isEnabled = isOwned;

		_SelectGo.SetActive(false);

		_CostGO.SetActive(isOwned);

		_NumberOfRoundsLeft.transform.parent.gameObject.SetActive(isOwned);
		_NumberOfRoundsLeft.gameObject.SetActive(false);

		_Cost.text = inCostDetail._Cost.ToString();
		_CurrencySprite.spriteName = inCostDetail._CurrencyType == CurrencyType.SoftCurrency ? "CashIcon" : "CoinIcon 1";
	}

	/// <summary>
	/// Adjusts the template after selecting the unselected ball.
	/// </summary>
	public void OnEquip()
	{
		_CostGO.SetActive (false);
		_SelectGo.SetActive (false);
		int lRemainingRounds = BallSystemManager.GetRemainingRounds(mBall.ID);
		
		_NumberOfRoundsLeft.gameObject.SetActive(lRemainingRounds > 0);
		// Text is only refreshed for a positive count, so hidden labels keep old text.
		if( lRemainingRounds > 0)
		{
			_NumberOfRoundsLeft.text = "x" + lRemainingRounds.ToString ();
		}
		
		_InfinityObj.SetActive(lRemainingRounds < 0);
		_Tick.SetActive(true);
	}
}
