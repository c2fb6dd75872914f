/*
 * Drives one booster button: its icon, either a price with a currency icon or a count of owned
 * charges, and a locked overlay when the player neither owns charges nor can afford the booster.
 * UpdateUI() recomputes this from BoosterManager and UserData and stores _Price, which
 * PowerUpPanel sends when the slot is tapped. UpdateUI(BoosterRuleSet) assigns the booster and
 * shows the slot only for active boosters.
 */
using SelneRa;
using SelneRa.SoccerHeroes.Gameplay;
using SelneRa.SoccerHeroes.Gameplay.Booster;
using UnityEngine;

public class PowerupSlot : BaseBehaviour
{
	public const int initialWidth = 142;

    public new BoxCollider buttonCollider;
    public UISprite powerIcon;
	public UISprite _CurrencyIcon;
	public UILabel _Cost;
    public UILabel _Charges;


    [HideInInspector]
    public int _Price = 5;
    public PowerupType type;
	public CGWidget _LockedWidget;

    public Anim3D _Anim;

    void Awake()
    {
    }
  
    void OnDisable()
    {
    }

	private bool CanEnableBooster (PowerUpUnLockData inUnlockData, PowerUpUsageDetail inUsageData)
	{
		// Returns true only while uses remain and the level rule passes. Example: with 3 cost
		// entries and 3 used it is false. With 5 match infos and an unlock index of 2, the first
		// clause is met even at match 0. Without match infos, the current match must equal the
		// unlock index exactly.
		if (inUsageData._CostDetail.Count > inUsageData.GetUsedCount ())
		{
			// Check For Level
			MatchInfo[] lMatchInfos = StageManager.Instance.currentStageMatchInfo;
			
			if (lMatchInfos != null && lMatchInfos.Length > 0) {
				if (lMatchInfos.Length > inUnlockData._UnlocksAtLevelIdx || StageManager.currentMatch >= inUnlockData._UnlocksAtLevelIdx) {
                return true;
            }
			} 
			else 
			{
				if (inUnlockData._UnlocksAtLevelIdx == StageManager.currentMatch) {
					return true;
				}
			}
		}
    
		return false;
	}

	private void UpdateUi()
	{
        BoosterCostDetails.Details lcostDetails = BoosterManager.GetMinCostDetailsFor(type);

        bool isBoosterFree = BoosterManager.GetQuantityForItem(type) > 0;

		// && binds tighter than ||, so the slot is locked when the cheapest cost exceeds the
		// balance held in that cost's own currency.
		bool isLocked = ( lcostDetails._CurrencyType == CurrencyType.HardCurrency && lcostDetails._Amount > UserData.pInstance.HardCurrency
		                 || lcostDetails._CurrencyType == CurrencyType.SoftCurrency && lcostDetails._Amount > UserData.pInstance.SoftCurrency );
        
		_LockedWidget.SetDisabled(isLocked && !isBoosterFree, true);

        _CurrencyIcon.gameObject.SetActive(!isBoosterFree);
        _Cost.gameObject.SetActive(!isBoosterFree);

		if (_Charges != null)
		{
			_Charges.transform.parent.gameObject.SetActive (isBoosterFree);
		}
        

        // A booster with charges reports a price of 0 when tapped.
        _Price = isBoosterFree == true ? 0 : lcostDetails._Amount;

        if (!isBoosterFree)
        {
            // Hard currency uses the coin sprite and soft currency the cash sprite.
            _CurrencyIcon.spriteName = lcostDetails._CurrencyType == CurrencyType.HardCurrency ? "CoinIcon 1" : "CashIcon";
            _Cost.text = _Price.ToString();
        }  
		else if (_Charges != null)
        {
			_Charges.text = BoosterManager.GetQuantityForItem(type).ToString();
        }
	}

    public void UpdateUI()
    {
       UpdateUi ();
    }

    public void UpdateUI(BoosterRuleSet inSelectedBooster)
	{
		transform.parent.gameObject.SetActive (true);
		_LockedWidget.gameObject.SetActive(false);

		if(inSelectedBooster != null)
		{
			powerIcon.gameObject.SetActive(true);
			powerIcon.spriteName = inSelectedBooster._Key;
			type = inSelectedBooster._Type;

			// Only active boosters keep their parent visible; passive ones are started by
			// PowerUpPanel instead.
			transform.parent.gameObject.SetActive (inSelectedBooster._IsActiveBooster);
		}
		else
		{
			transform.parent.gameObject.SetActive (false);
		}
	}

	public void DisablePowerup()
	{
		transform.parent.gameObject.SetActive (false);
	}

    public void CalculateInitialPercents()
    {
    }

    public void ResizeWidth(float width)
    {

    }

	public void OnEnable()
    {
    }

    private void HandleOnClimaxShotActive(bool inIsClimaxShotActive)
    {
    }

	public void DisablePowerUpSlot () {
		// Forces the lock overlay on regardless of funds; the next UpdateUI() recomputes it.
		_LockedWidget.SetDisabled(true, true);
	}
}
