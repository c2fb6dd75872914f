/*
 * Top-bar HUD that shows gold, cash, energy, medal count and profile picture, and routes currency,
 * energy, settings and profile taps to their screens. Awake starts it hidden and listens for user
 * data and picture changes. Start subscribes to the energy manager's events and seeds the energy
 * display. On hiding it records the soft and hard currency balances. When it is shown, or when
 * user data changes while it is active, it plays a particle burst for each currency that has grown
 * since then. While the rewards bag screen is open, that check waits until the bag closes, plus
 * half a second.
 */
using UnityEngine;
using System;
using SelneRa;
using SelneRa.UI;
using SelneRa.SoccerHeroes.Gameplay.MedalSystem;
using SelneRa.SoccerHeroes.UI.Bag;

public class UiTopBar : GuiSingleton<UiTopBar>
{
	public UILabel 		  _Gold				  = null;
	public UILabel 		  _Cash				  = null;
	public UILabel 		  _Energy			  = null;
	public UIButton 	  _EnergyBtn          = null;
	public UIButton 	  _Settings 		  = null;
	public UIProfilePicture2D _ProfilPic 	  = null;
	public UILabel 		  _PlayerMedal		  = null;
	public UILabel		  _EnergyRefillTimer  = null;
	public GameObject	  _EnergyIcon		  = null;
	public GameObject	  _UnlimitedEnergyIcon = null;
	public BoxCollider	  _InputBlocker  	  = null;
	public ParticleSystem _CashParticles	  = null;
	public ParticleSystem _GoldParticles	  = null;

	private EnergyManager mEnergyManager	  = null;
	/// <summary>
	/// Baselines captured in OnHidden and raised by CheckCurrencyUpdates after it plays particles.
	/// Both start at 0, so a check before any hide plays particles for any positive balance.
	/// </summary>
	private int			  mCashOnHiding		  = 0;
	private int			  mGoldOnHiding		  = 0;

	/// <summary>
	/// Stops the bag-close handler from being subscribed more than once while waiting.
	/// </summary>
	private bool		  mIsRegisteredBagClose = false;

	protected override void Awake ()
	{
	    UserData.AddListener(this.OnUserDataUpdated);
	    Hide(true);
	    UserData.OnPlayerPicIsUpdated += this.OnPlayerPicUpdated;
	}

    private void Start()
    {
	    mEnergyManager 										 =  EnergyManager.GetInstance();
	    mEnergyManager.EnergyRefillCountdown	 		+=  this.HandleOnRefillingEnergy;
	    mEnergyManager.UnlimitedEnergyCountdown	        +=  this.HandleUnlimitedEnergyCountDown;
	    mEnergyManager.OnEnergyUpdate			 		+=  this.OnEnergyUpdate;
	    mEnergyManager.OnUnlimitedEnergyStatusUpdate    +=  this.HandleUnlimitedEnergyStatusUpdated;
	    // initialize the current Energy Display
	    this.OnEnergyUpdate(mEnergyManager.EnergyCount, mEnergyManager.MaxEnergy);
    }

	void OnEnergyUpdate (int currentEnergy, int maxEnergy)
	{
		bool  shouldActivateTimer = false;
		if ((_EnergyRefillTimer != null ) )
		{
			// The refill timer label is enabled while energy is below max or unlimited energy is
			// on; for example, 3/5 shows it, while 5/5 without unlimited energy hides it.
			if ((currentEnergy < maxEnergy) || (EnergyManager.GetInstance().pIsUnlimitedEnergyOn))
			{
				shouldActivateTimer = true;
				_EnergyRefillTimer.enabled  =  (shouldActivateTimer);
			}
			else 
			{
				_EnergyRefillTimer.enabled  = shouldActivateTimer;
			}
		}
	}

	protected override void OnShown ()
	{
	    base.OnShown();

	    _PlayerMedal.text 		= 	(MedalSystemManager.GetCurrentMedalCount().GetNumInUSFormat());

	    // The energy button replaces the settings button while the shop is shown or the FSM's
	    // current state is "Career Map"; exactly one of the two is active.
	    bool shopShowing 		=  	(GuiSingleton<UiShop>.HasInstance() && GuiSingleton<UiShop>.Instance.isShown)
		                        || 	(DalvarenFSM.pInstance != null && DalvarenFSM.pInstance.current.name == "Career Map");
	    _EnergyBtn.gameObject.SetActive(shopShowing);
	    _Settings.gameObject.SetActive(!shopShowing);

	    // Hide the energy count if unlimited energy is on.
	    if (mEnergyManager != null)
	    {
	    	_Energy.gameObject.SetActive(!mEnergyManager.pIsUnlimitedEnergyOn);
	        _UnlimitedEnergyIcon.SetActive(mEnergyManager.pIsUnlimitedEnergyOn);
	    }	

	    CheckCurrencyUpdates();
	}

	void OnUserDataUpdated (UserData obj)
	{
		if(obj == null)
			return;

		_Gold.text 			= 	(obj.HardCurrency.GetNumInUSFormat());
		_Cash.text 			= 	(obj.SoftCurrency.GetNumInUSFormat());

		if (EnergyManager.GetInstance() != null)
		{
		    // Energy text reads "count/max", for example "3/5".
		    _Energy.text    = 	obj.energyData.energyCount + "/" + EnergyManager.GetInstance().MaxEnergy;
		}
		_PlayerMedal.text 	= 	(MedalSystemManager.GetCurrentMedalCount().GetNumInUSFormat());

		// The particle check runs only while the bar's object is active.
		if (gameObject.activeSelf)
		{
			CheckCurrencyUpdates();
		}
	}

	protected override void OnHidden()
	{
	    base.OnHidden();
		// Balances at hide time become the baselines that later decide whether particles play.
		mCashOnHiding = UserData.pInstance.SoftCurrency;
		mGoldOnHiding = UserData.pInstance.HardCurrency;
	}

	public void OnGoldClick ()
	{
		// If a shop instance exists, it is switched to the hard-currency tab; otherwise the
		// purchase sub-tab is preset and the store UI is opened. The cash and energy handlers
		// below follow the same pattern.
		if(GuiSingleton<UiShop>.Instance != null)
		{
			UiShop.LoadStoreWithType(CurrencyType.HardCurrency);
		}
		else
		{
			UiPurchase._SubTab = CurrencyType.HardCurrency;
			UiShop.ShowUi("Store");
		}
	}

	public void OnCashClick ()
	{
		if(GuiSingleton<UiShop>.Instance != null)
		{
			UiShop.LoadStoreWithType(CurrencyType.SoftCurrency);
		}
		else
		{
			UiPurchase._SubTab = CurrencyType.SoftCurrency;
			UiShop.ShowUi("Store");
		}
	}

	public void OnEnergyBtnClick()
	{
		if(GuiSingleton<UiShop>.Instance != null)
		{
			UiShop.LoadStoreWithType(CurrencyType.Energy);
		}
		else
		{
			UiPurchase._SubTab = CurrencyType.Energy;
			UiShop.ShowUi("Store");
		}
	}	
	
	public void OnClickSettings()
	{
		SettingsPanel.ShowSettingsPanel();
	}

	public void OnProfileClick ()
	{
        UiProfile.ShowUi(UserData.pInstance.UUID);
	}

	public void OnPlayerPicUpdated (Texture tex = null)
	{
		_ProfilPic.SetTexture(UserData.pPicture);
	}

    void HandleOnRefillingEnergy(double inNextLiveCountdown)
    {
		// Prevent negative time being seen.
		if (inNextLiveCountdown < 0)
			inNextLiveCountdown = 0;
		
        TimeSpan unTime		=  TimeSpan.FromSeconds(inNextLiveCountdown);
        // Total minutes are floored, so countdowns over an hour stay in minutes; for example, 3725
        // s shows "62:05".
        _EnergyRefillTimer.text  =  string.Format("{0:00}:{1:00}", Mathf.Floor((float)unTime.TotalMinutes), unTime.Seconds);
    }

	private void HandleUnlimitedEnergyCountDown(double countDownTime)
	{
        TimeSpan unTime			=  TimeSpan.FromSeconds(countDownTime);
        // Over 24 hours the label shows days, hours and minutes; for example, 90000 s gives
        // "01d:01h:00m". Shorter countdowns show hours, minutes and seconds.
        if (unTime.TotalHours  >  24)
        {
            _EnergyRefillTimer.text  =  string.Format ("{0:00}d:{1:00}h:{2:00}m", unTime.Days, unTime.Hours, unTime.Minutes);
        }
        else
        {
            _EnergyRefillTimer.text  =  string.Format ("{0:00}h:{1:00}m:{2:00}s", unTime.Hours, unTime.Minutes, unTime.Seconds);
        }
	}

	private void HandleUnlimitedEnergyStatusUpdated(bool isOn)
	{
		_Energy.gameObject.SetActive(isOn  ==  false);
		_UnlimitedEnergyIcon.SetActive(isOn);
	}

	private void CheckCurrencyUpdates()
	{
		// While the bag screen is showing, the particle check is deferred to its close event
		// instead of running now.
		if(UIBagController.pIsBagShowing)
		{
			if(!mIsRegisteredBagClose)
			{
				UiRewardsBagScreen.OnOpenBagPanelClosed += this.HandleOnBagScreenClosed;
				mIsRegisteredBagClose = true;
			}
		}
		else
		{
			if(mCashOnHiding < UserData.pInstance.SoftCurrency)
			{
				_CashParticles.Play();
				mCashOnHiding = UserData.pInstance.SoftCurrency;
			}
			if(mGoldOnHiding < UserData.pInstance.HardCurrency)
			{
				_GoldParticles.Play();
				mGoldOnHiding = UserData.pInstance.HardCurrency;
			}
		}
	}

	private void HandleOnBagScreenClosed(string inBag)
	{
		UiRewardsBagScreen.OnOpenBagPanelClosed -= this.HandleOnBagScreenClosed;
		// Unsubscribes first, then re-runs the check after 0.5 s through Invoke by method name, so
		// renaming CheckCurrencyUpdates would break this without a compile error.
		Invoke("CheckCurrencyUpdates", 0.5f);
		mIsRegisteredBagClose = false;
	}
}
