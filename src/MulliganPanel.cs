/*
 * Drives the retake button with two flags: mShown means it is on screen and mActive means it can
 * be pressed. Bringing the button in sets both flags and refreshes the price. Taking it out clears
 * both, plays the out animation and hides the content when that animation ends. A valid press
 * raises the static event and then the instance event, both with the price computed by the last
 * UpdateUI.
 */
using System;
using SelneRa;
using SelneRa.SoccerHeroes.Gameplay.Booster;
using UnityEngine;

/// <summary>
/// The retake (mulligan) button of the HUD. It comes in after a kick and goes out on the last
/// scenario or when the match ends. A press asks for the Retake booster at the button's price:
/// free while the player owns a charge, else its cheapest cost.
/// </summary>
public class MulliganPanel : MonoBehaviour
{
	/// <summary>
	/// This event is static, so subscribers hear presses from every MulliganPanel.
	/// </summary>
	public static event Action<PowerupType, int> OnPowerUpActivated;
	public event Action<int> HandleMulliganOnPress;

	public GameObject _Content;
	public GameObject _Button;
	public UISprite _CurrencyIcon;
	public UILabel _Cost;
	public UILabel _Charges;
	public CGWidget _LockedWidget;
	public Anim3D _Anim;
	public string _InAnimName = "In";
	public string _OutAnimName = "Out";

	/// <summary>
	/// The price is set by UpdateUI and read at press time. It keeps its last value until UpdateUI
	/// runs again.
	/// </summary>
	[HideInInspector]
	public int _Price;

	private bool mShown;
	private bool mActive;

	public bool mulliganShown
	{
		get { return mShown; }
	}

	public bool mulliganActive
	{
		get { return mActive; }
	}

	void Awake()
	{
		if (_Button != null)
		{
			UIEventListener.Get(_Button).onClick += OnButtonClick;
		}
		if (_Anim != null)
		{
			_Anim._OnAnimationDone.AddListener(OnAnimDone);
		}
		if (_Content != null)
		{
			// The content starts hidden until AnimateMulliganIn.
			_Content.SetActive(false);
		}
	}

	public void UpdateUI()
	{
		BoosterCostDetails.Details costDetails = BoosterManager.GetMinCostDetailsFor(PowerupType.Retake);
		bool isFree = BoosterManager.GetQuantityForItem(PowerupType.Retake) > 0;
		// An owned charge makes the price 0. For example, with no charges and a cheapest cost of
		// 50 soft currency, the price is 50.
		_Price = isFree || costDetails == null ? 0 : costDetails._Amount;

		// Each && binds before the ||. For example, a cost of 50 soft currency with 30 soft in
		// hand locks the button. A free press is never locked.
		bool isLocked = !isFree && costDetails != null &&
			(costDetails._CurrencyType == CurrencyType.HardCurrency && costDetails._Amount > UserData.pInstance.HardCurrency
			|| costDetails._CurrencyType == CurrencyType.SoftCurrency && costDetails._Amount > UserData.pInstance.SoftCurrency);
		if (_LockedWidget != null)
		{
			_LockedWidget.SetDisabled(isLocked || !mActive, true);
		}

		if (_CurrencyIcon != null)
		{
			_CurrencyIcon.gameObject.SetActive(!isFree);
			if (costDetails != null)
			{
				// Hard currency uses "CoinIcon 1", and any other currency uses "CashIcon".
				_CurrencyIcon.spriteName = costDetails._CurrencyType == CurrencyType.HardCurrency ? "CoinIcon 1" : "CashIcon";
			}
		}

		if (_Cost != null)
		{
			_Cost.gameObject.SetActive(!isFree);
			_Cost.text = _Price.ToString();
		}

		if (_Charges != null)
		{
			_Charges.gameObject.SetActive(isFree);
			_Charges.text = BoosterManager.GetQuantityForItem(PowerupType.Retake).ToString();
		}
	}

	public void AnimateMulliganIn()
	{
		mShown = true;
		mActive = true;
		if (_Content != null)
		{
			_Content.SetActive(true);
		}
		UpdateUI();
		if (_Anim != null && _Anim.gameObject.activeInHierarchy)
		{
			_Anim.Play(_InAnimName);
		}
	}

	public void AnimateMulliganOut()
	{
		// An earlier Out or a button never shown returns after clearing the flags, so the out
		// animation does not replay.
		bool wasShown = mShown;
		mShown = false;
		mActive = false;
		if (!wasShown)
		{
			return;
		}

		if (_Anim != null && _Anim.gameObject.activeInHierarchy)
		{
			_Anim.Play(_OutAnimName);
		}
		else if (_Content != null)
		{
			// Without a playable animation, the content hides at once instead of in OnAnimDone.
			_Content.SetActive(false);
		}
	}

	/// <summary>
	/// Leaves the button up but no longer usable.
	/// </summary>
	public void DisableMulligan()
	{
		// mShown stays true, so the button remains visible. A later UpdateUI keeps it disabled
		// through !mActive.
		mActive = false;
		if (_LockedWidget != null)
		{
			_LockedWidget.SetDisabled(true, true);
		}
	}

	void OnAnimDone(Anim3D inAnim, string inName)
	{
		// Checking !mShown keeps the content up if the button was brought back in before the out
		// animation ended.
		if (!mShown && inName == _OutAnimName && _Content != null)
		{
			_Content.SetActive(false);
		}
	}

	void OnButtonClick(GameObject inButton)
	{
		// Presses are ignored while the button is out or disabled.
		if (!mShown || !mActive)
		{
			return;
		}

		if (OnPowerUpActivated != null)
		{
			OnPowerUpActivated(PowerupType.Retake, _Price);
		}
		if (HandleMulliganOnPress != null)
		{
			HandleMulliganOnPress(_Price);
		}
	}
}
