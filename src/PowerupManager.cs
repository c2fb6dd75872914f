/*
 * Keeps one scene-wide instance that turns booster requests from the UI panels, tutorials and
 * purchase callbacks into spawned powerup effects. Awake sets Instance and subscribes to the UI,
 * purchase, kick, state and climax events. Initialize must then supply the ball and origin
 * transforms before _ActivatePowerup will go past its checks. An activation is free when the item
 * is owned or a stored free count remains; otherwise currency is subtracted.
 * HandleOnBoosterPurchased then spawns the effect, triggers a retake or opens the purchase UI.
 * Active effects sit in a dictionary keyed by type, which the kick, goal, miss and scenario-end
 * calls fan out to and which Clear and Deinitialize empty.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;

using SelneRa.SoccerHeroes.Gameplay.Booster;
using SelneRa;

public class PowerupManager : MonoBehaviour 
{
    /// <summary>
    /// Assigned in Awake. Most static members dereference it without a null check, so they need
    /// some instance to have woken first.
    /// </summary>
    public static PowerupManager Instance = null;

	/// <summary>
	/// Raised from InitPowerup for ComboBooster and for prefab-spawned types other than BonusShot,
	/// and from ActivatePassiveBooster. For spawned types it fires before the effect's Initialize
	/// runs.
	/// </summary>
	public static event
        System.Action<PowerupType>  OnPowerupActivated;
	        

    /// <summary>
    /// Indexed by the PowerupType value cast to int, and by that value minus one for BonusShot, so
    /// the array order has to line up with the enum.
    /// </summary>
    public GameObject[] powerupPrefabs;
    public PowerupAudioController powerupAudio;
	public Hud hud;
	public MatchLogic _MatchLogic;
    public PurchaseBooster _PurchaseBooster;

    /// <summary>
    /// Set by _ActivatePowerup once its checks pass, and read afterwards by
    /// HandleOnBoosterPurchased and RecordBoosters. Only the most recent activation's type is held,
    /// and a purchase callback acts on whatever type was set last.
    /// </summary>
    public PowerupType mCurrentPowerUpType = PowerupType.Undefined;
    /// <summary>
    /// Filled by OnBoosterDataLoaded. IsReady reports true once the usage details taken from it are
    /// non-null.
    /// </summary>
    private BoosterPricingData mData = null;
    private List<PowerUpUsageDetail> mPowerUpUsageDetails = null;

    public string _FireBallDescriptionText = "This is Fire Ball";
    public string _FreezeBallDescriptionText = "This is Freeze Ball";
    public string _MagnetBallDescriptionText = "This is Magnet Ball";
    public string _MultiBallDescriptionText = "This is Multi Ball";
    public string _RetakeDescriptionText = "This is Retake";

	public List<PowerUpUnLockData> _PowerUpUnLockData = null;
	/// <summary>
	/// In real-time multiplayer, every booster except ComboBooster is ignored until this is true.
	/// Deinitialize resets it to false.
	/// </summary>
	public bool _HasCompletedApproachAnimation = false;

    /// <summary>
    /// Set by Initialize and cleared by Deinitialize. _ActivatePowerup refuses to run while it is
    /// false, and the tutorial coroutines wait on it.
    /// </summary>
    private bool                                        initialized;
    private bool                                        purchasingEnabled;
    /// <summary>
    /// Remaining free uses per type. FreePowerUps fills it, and a single-player button press uses
    /// up one before activating.
    /// </summary>
    public Dictionary<PowerupType, int> freePowerUps = new Dictionary<PowerupType, int>();
    private PowerupType                                 freeType;
    /// <summary>
    /// Set only on paid activations. The failure branch of HandleOnBoosterPurchased reads it to
    /// decide whether to open the purchase UI and which currency that UI offers.
    /// </summary>
    private CurrencyType                                mCurrencyType;
    /// <summary>
    /// Holds at most one effect per type. Dictionary.Add throws on an existing key, so activation
    /// first asks PowerupIsActive.
    /// </summary>
    private Dictionary<PowerupType, PowerupEffect>      activePowerups;
    private Transform                                   ball;
    /// <summary>
    /// Gives the position and rotation for spawned prefabs. It falls back to the ball when
    /// Initialize gets no origin.
    /// </summary>
    private Transform                                   originObject;
    private Vector3                                     lookAt;

    /// <summary>
    /// UpdatePowerupPrice indexes this by type, so it needs an entry for any type passed there.
    /// </summary>
    public Dictionary<PowerupType, int> powerupPrice;

    /// <summary>
    /// Reset by Initialize. While it is true, ActivatePowerup calls DisableBoosterHighlight before
    /// activating.
    /// </summary>
    private bool mHasStartedHighlighting = false;
    /// <summary>
    /// While this is true, the HUD slot and mulligan panel refreshes after a purchase are skipped.
    /// Any FSM state change clears it.
    /// </summary>
    private bool mIsClimaxActive = false;


    public List<PowerUpUsageDetail> pPowerUpUsageDetails { get { return mPowerUpUsageDetails; } }
    public BoosterPricingData pBoosterData { get { return mData; } }

    public bool IsReady()
    {
        return (mPowerUpUsageDetails != null);
    }

    // Property for accessing the PowerupManager's initialization status
    public static bool Initialized 
    {
        get { return Instance.initialized; }
    }
    
    // Property for enableing/disabling purchasing
    public static bool PurchasingEnabled 
    {
        get { return Instance.purchasingEnabled; }
    }

    // Property for accessing the PowerupAudioController
    public static PowerupAudioController PowerupAudio 
    {
        get { return Instance.powerupAudio; }
    }

    public static PowerupType FreeType 
    {
        get { return Instance.freeType; }
        set { Instance.freeType = value; }
    }

    // Property for accessing all currently active powerups
    public static PowerupEffect[] ActivePowerups 
    {
        get {
            // Copies the values into a new array, so callers can iterate it while Clear or a new
            // activation changes the dictionary. The order follows dictionary enumeration.
            PowerupEffect[] returnValue = new PowerupEffect[Instance.activePowerups.Count];
            Instance.activePowerups.Values.CopyTo(returnValue, 0);
            return returnValue;
        }
    }

	///////////////////////////////////////////////////////////////////////
    public static void FetchBoosters()
    {
		// Reads the stored free counts for FireBall, FreezeBall and MultiBall, and only positive
		// counts become entries. For example, FireBall=2, FreezeBall=0 and no MultiBall key give a
		// single FireBall entry with count 2. inUpdate false merges the counts into the existing
		// table without clearing it. When no count is positive, nothing is called and the HUD is
		// not refreshed.
		List<MatchData.FreePowerup> inPowerups = null;

        int tempCount = 0;
        
        if (UserData.HasKey(PowerupType.FireBall.ToString()))
        {
            tempCount = UserData.GetInt(PowerupType.FireBall.ToString(), 0);
            if (tempCount > 0)
            {
                inPowerups = new List<MatchData.FreePowerup>();
                MatchData.FreePowerup powerup = new MatchData.FreePowerup();
                
                
                powerup.powerupType = PowerupType.FireBall;
                powerup.count = tempCount;
                inPowerups.Add(powerup);
            }
        }
        
        if (UserData.HasKey(PowerupType.FreezeBall.ToString()))
        {
            tempCount = UserData.GetInt(PowerupType.FreezeBall.ToString(), 0);
            if (tempCount > 0)
            {
                if (inPowerups == null)
                {
                    inPowerups = new List<MatchData.FreePowerup>();
                }
    
                MatchData.FreePowerup powerup = new MatchData.FreePowerup();
                
                powerup.powerupType = PowerupType.FreezeBall;
                powerup.count = tempCount;
                inPowerups.Add(powerup);
            }
        }

        if(UserData.HasKey(PowerupType.MultiBall.ToString()))
        {
            tempCount = UserData.GetInt(PowerupType.MultiBall.ToString(), 0);
            if (tempCount > 0)
            {
                if (inPowerups == null)
                {
                    inPowerups = new List<MatchData.FreePowerup>();
                }
                MatchData.FreePowerup powerup = new MatchData.FreePowerup();

                powerup.powerupType = PowerupType.MultiBall;
                powerup.count = tempCount;
                inPowerups.Add(powerup);
            }
        }

        if(inPowerups != null)
        {
            FreePowerUps(inPowerups.ToArray(), false);
        }
    }

	/// <summary>
	/// With inUpdate true the table is cleared first, so the list replaces all counts; with false
	/// the counts are merged, and a later entry for a type overwrites an earlier one. A null list
	/// with true just empties the table, as Deinitialize uses it. The HUD slots refresh in every
	/// case, so hud and its power-up panel must be set.
	/// </summary>
	public static void FreePowerUps(MatchData.FreePowerup[] powerupList, bool inUpdate = true)
	{
		if(inUpdate == true)
        {
            Instance.freePowerUps.Clear();
        }

		if(powerupList != null)
		{
			foreach (MatchData.FreePowerup freePowerup in powerupList)
			{
			    Instance.freePowerUps[freePowerup.powerupType] = freePowerup.count;                     
			}
		}        

        if(inUpdate == true)
        {
            Instance.UpdatePowerupsPrice();
        }
        Instance.hud.powerUpPanel.UpdateAllPowerUpSlots();
	}
	///////////////////////////////////////////////////////////////////////

	private void Start()
    {
		// Subscribed in Start rather than Awake, so TutorialManager.Instance only needs to exist
		// by the first frame.
		TutorialManager.Instance.OnTutorialFinsihed += HandleOnTutorialFinsihed;
    }

    private void Awake()
    {
        // Each Awake overwrites the static reference, so the instance that woke last is the one
        // every static member uses.
        Instance = this;

        activePowerups = new Dictionary<PowerupType, PowerupEffect>();
        
        // Panel clicks and mulligan activations both go to the same handler, so they follow
        // identical free or paid rules.
        PowerUpPanel.OnPowerUpClicked += HandlePowerUpButtonPressed;
        
		MulliganPanel.OnPowerUpActivated += HandlePowerUpButtonPressed;

        if(_PurchaseBooster != null)
        {
            _PurchaseBooster.OnBoosterPurchased += HandleOnBoosterPurchased;
        }

        UpdatePowerupsPrice();

        PrototypePlayer.OnKickImpactTrigger += HandleOnKickImpactTrigger;
        // Needs PlayerIOManager.Instance and its fsm to exist before this Awake runs.
        PlayerIOManager.Instance.fsm.OnStateChange += HandleOnStateChange;
        MatchLogic.OnClimaxActivated += HandleOnClimaxActivated;
    }

    void HandleOnClimaxActivated(bool inIsClimaxActive)
    {
        mIsClimaxActive = inIsClimaxActive;
    }

	void HandleOnStateChange()
	{
		// The state is matched by its name string, and only "Single Player" refreshes the slots.
		// The climax flag below is cleared on every state change.
		if(PlayerIOManager.Instance.fsm.current.name == "Single Player")
        {
            hud.powerUpPanel.UpdateAllPowerUpSlots();
        }


        mIsClimaxActive = false;
	}
	
	void HandleOnKickImpactTrigger()
    {
        DisableBoosterHighlight();
    }

    public void DisableBoosterHighlight()
    {
    }

    /// <summary>
    /// Resource loader callback. COMPLETE parses the XML text into mData and exposes its booster
    /// list through the usage details. On a parse exception it logs and requests booster_data.xml
    /// again with this same callback, so each failed parse starts another load. ERROR only logs,
    /// and other events do nothing.
    /// </summary>
    void OnBoosterDataLoaded(SelneRa.ResourceEvent inEvent, string inURL, object inObject, object inUserdata)
    {
        switch (inEvent)
        {
            case SelneRa.ResourceEvent.COMPLETE:
                {
                    try
                    {
                        mData = Utilities.DeserializeFromXml<BoosterPricingData>((string)inObject, inURL, true);
                        mPowerUpUsageDetails = mData._BoosterData;

                    }
                    catch (Exception e)
                    {
                        SelneRa.CGDebug.LogError("Failed to load : " + inURL + "\n" + e.Message);
						SelneRa.ResourceManager.Load("booster_data.xml", OnBoosterDataLoaded, SelneRa.ResourceManager.ResourceType.Text);
                        return;
                    }
                }
                break;
            case SelneRa.ResourceEvent.ERROR:
                {
                    SelneRa.CGDebug.LogError("Failed to load the booster data xml" + inURL);
                }
                break;
        }
    }

	void HandleOnTutorialFinsihed (Tutorial obj)
	{
		// Tutorial names are matched exactly. Any other finished tutorial starts no coroutine.
		if(obj.name == "TutorialFireBall")
		{
			StartCoroutine(StartPowerupTutorial(PowerupType.FireBall));
		}
		else if(obj.name == "TutorialMultiBall")
		{
			StartCoroutine(StartPowerupTutorial(PowerupType.MultiBall));
		}
		else if(obj.name == "TutorialRetake")
		{
			StartCoroutine(StartPowerupTutorial(PowerupType.Retake));			
		}
		else if(obj.name == "TutorialFreezeBall")
		{
			StartCoroutine(StartPowerupTutorial(PowerupType.FreezeBall));
		}
	}   

	IEnumerator StartPowerupTutorial(PowerupType inType)
	{
		// Waits until Initialize has run, then activates at price 0 through the normal button
		// path, so the free-or-paid rules still apply.
		yield return new WaitUntil(()=>initialized);

		HandlePowerUpButtonPressed(inType, 0);
	}

    void ResetPowerUpUses()
    {

    }
    
	void UpdatePowerupsPrice()
	{
        ResetPowerUpUses();        
	}

    // Static class for initializing the Powerup Manager, must be done externally to the class
    public static void Initialize(Transform ball, Transform originObject, Vector3 lookAt) 
    {
        // Sets everything _ActivatePowerup checks. A null originObject makes prefabs spawn at the
        // ball's own position and rotation.
        Instance.ball = ball;
		if(originObject == null)
        {
            Instance.originObject = ball;
        }
        else
        {
            Instance.originObject = originObject;            
        }
        Instance.lookAt = lookAt;
        // Purchasing is switched back on here, so re-initializing undoes an earlier
        // DisablePurchasing.
        Instance.purchasingEnabled = true;
        Instance.mHasStartedHighlighting = false;
        Instance.initialized = true;
    }

    // Static class for deinitializing the Powerup Manager, should be done before every instance
    public static void Deinitialize() 
    {
        SelneRa.CGDebug.Log("Powerupmanager.Deinitialize");

        // Clear runs first, cleaning up every effect and de-initializing audio before the
        // references are dropped.
        Clear();
        Instance.initialized = false;
        Instance.ball = null;
        Instance.originObject = null;
        Instance.purchasingEnabled = false;
        Instance.lookAt = Vector3.zero;        
		Instance._HasCompletedApproachAnimation = false;
        Instance.DisableBoosterHighlight();

        // Uses the default inUpdate, so this empties all free counts and refreshes the HUD slots.
        FreePowerUps(null);
    }
    
    // Static class for disabling the purchasing of powerups
    public static void DisablePurchasing()
    {
        Instance.purchasingEnabled = false;
    }
    
    public void EnablePurchasing()
    {
        // This is an instance method, but it writes the singleton's flag, so calling it on any
        // component changes Instance.
        Instance.purchasingEnabled = true;
    }
    private void HandlePowerUpButtonPressed(PowerupType powerup, int price) 
    {
		if(StageManager.CurrentMatchType == MatchData.Type.SinglePlayer)
		{
	        // In single player an owned item is free. Otherwise a positive stored count is spent
	        // before activation, so it is used up even if _ActivatePowerup then refuses. For
	        // example, freePowerUps[FireBall]=1 makes this press free and leaves 0, and the next
	        // press is paid.
	        bool forceFree = SelneRa.SoccerHeroes.Gameplay.Booster.BoosterManager.IsItemOwend(powerup);

	        if(forceFree == false && freePowerUps.ContainsKey(powerup) && freePowerUps[powerup] > 0)
	        {
	            forceFree = true;
	            freePowerUps[powerup]--;
	        }

			if(powerup == PowerupType.Retake && _HasCompletedApproachAnimation == false)
			{			
                ActivatePowerup(powerup, price, forceFree);
			}	
			else
			{
				ActivatePowerup(powerup, price, forceFree);
			}
		}
		else if(StageManager.CurrentMatchType == MatchData.Type.RealTimeMultiplayer)
		{
			// In real-time multiplayer only ownership makes a booster free; stored free counts are
			// not consulted. Any match type other than these two does nothing.
			if(_HasCompletedApproachAnimation == true)			
            {
                bool forceFree = SelneRa.SoccerHeroes.Gameplay.Booster.BoosterManager.IsItemOwend(powerup);
				ActivatePowerup(powerup, price, forceFree);
			}
            else if(powerup == PowerupType.ComboBooster)
            {
                // It should be possible to activate a combo booster before the player! 
                InitPowerup(powerup);
            }
		}
    }
    
    void UpdatePowerupPrice(PowerupType powerup, PowerUpUsageDetail inDetails)
    {
        if (powerupPrice[powerup] > 0)
        {
            if (inDetails.GetUsedCount() > inDetails._CostDetail.Count)
            {
                powerupPrice[powerup]  = inDetails._CostDetail[inDetails.GetUsedCount()]._Cost;
            }
        }
    }
    
    // Static class for activating a specific powerup
    // This method must be run after calling Initialize()
    public static void ActivatePowerup(PowerupType pType, bool forceFree, Transform ball, Transform originObject, Vector3 lookAt) 
    {
        // Re-initializes with the given transforms and then activates, passing a price of 0.
        Initialize(ball, originObject, lookAt);     
        ActivatePowerup(pType, 0, forceFree);
    }
    
    public static void ActivatePowerup(PowerupType pType, int price = 0, bool forceFree = false) 
    {
        // Clears any started highlight before the activation attempt.
        if(Instance.mHasStartedHighlighting == true)
        {
            Instance.DisableBoosterHighlight();
        }
        
        Instance._ActivatePowerup(pType, price, forceFree);
    }

    private string GetDescriptionText(PowerupType inType)
    {
        // Any type not listed, such as ComboBooster or BonusShot, gets an empty string.
        string desc = string.Empty;

        if(inType == PowerupType.FireBall)
        {
            desc = _FireBallDescriptionText;
        }
        else if(inType == PowerupType.FreezeBall)
        {
            desc = _FreezeBallDescriptionText;
        }
        else if(inType == PowerupType.MagnetBall)
        {
            desc = _MagnetBallDescriptionText;
        }
        else if(inType == PowerupType.MultiBall)
        {
            desc = _MultiBallDescriptionText;
        }
        else if(inType == PowerupType.Retake)
        {
            desc = _RetakeDescriptionText;
        }


        return desc;
    }
    
    // Method used to determine what type of powerup is being should be activated,
    // and determines how the various powerups should affect eachother
	private void _ActivatePowerup(PowerupType pType, int price, bool forceFree)
    {
        pmDebug();

		// The checks run in this order: already active, not initialized, purchasing disabled. Each
		// refusal only logs and returns, so no currency is touched.
		if(PowerupIsActive(pType)) 
        {
            SelneRa.CGDebug.LogWarning(pType.ToString() + "powerup already active", SelneRa.CGDebug.Mask.None, SelneRa.CGDebug.Priority.Mid);
            return;
        }

        if(!initialized) 
        {
            SelneRa.CGDebug.LogWarning("Powerup manager not initialized before use", SelneRa.CGDebug.Mask.None, SelneRa.CGDebug.Priority.Mid);
            return;
        }
        
        if(!purchasingEnabled) 
        {
            SelneRa.CGDebug.LogWarning("Purchasing not enabled", SelneRa.CGDebug.Mask.None, SelneRa.CGDebug.Priority.Mid);
            return;
        }       
        mCurrentPowerUpType = pType;
		
		// Audio is initialised only when no effect is active, so it starts once per batch; Clear
		// de-initialises it.
		if(Instance.activePowerups.Count <= 0)
		{
			powerupAudio.Init();
		}
		
		// NOTIFY THE GAME TO ACTIVATE, AND SUBTRACT THE APPROPRIATE CURRENCY TYPE
		if(forceFree == false)
		{
            // The currency comes from the cheapest cost entry for the type, but the amount
            // subtracted is the caller's price.
            mCurrencyType = SelneRa.SoccerHeroes.Gameplay.Booster.BoosterManager.GetMinCostDetailsFor(pType)._CurrencyType;
            
            if(mCurrentPowerUpType != PowerupType.Retake)
            {				
                // The bool returned by SubtractCurrency counts as purchase success; false leads
                // towards the purchase popup.
                HandleOnBoosterPurchased(PlayerIOManager.UserData.SubtractCurrency(mCurrencyType, price), false);
            }
            else if(mCurrentPowerUpType == PowerupType.Retake)
            {
                // A paid Retake is charged only when MatchLogic allows a mulligan. Otherwise
                // nothing is charged, activated or shown.
                if(_MatchLogic.CanMulligan())
                {
                    HandleOnBoosterPurchased(PlayerIOManager.UserData.SubtractCurrency(mCurrencyType, price), false);
                }
            }
            else
            {
                HandleOnBoosterPurchased(false, false);
            }
		}
		else
		{
			// The free path skips currency entirely and is recorded in analytics as cost 0 with
			// type "FREE".
			HandleOnBoosterPurchased(true, true);
		}
	}
    
    void RecordBoosters(SelneRa.SoccerHeroes.Gameplay.Booster.BoosterCostDetails.Details inDetails, bool inFree)
    {       
        // Null details send no event. A paid use reports the amount and currency of the cheapest
        // cost entry, not the price actually subtracted, and also records a currency-spent event.
        if(inDetails != null)
        {
            var tempDictionary = new Dictionary<string, object>();
            
            tempDictionary.Add(SelneRa.CGAnalyticEventsData.pInstance._BoosterID, mCurrentPowerUpType.ToString());
            
            if(inFree == false)
            {
                tempDictionary.Add(SelneRa.CGAnalyticEventsData.pInstance._BoosterCost, inDetails._Amount);
                tempDictionary.Add(SelneRa.CGAnalyticEventsData.pInstance._BoosterCostType, inDetails._CurrencyType.ToString());
                SelneRa.CGAnalyticEventsData.pInstance.RecordCurrencySpentEvent(inDetails._CurrencyType, inDetails._Amount, mCurrentPowerUpType.ToString() + "PowerUpManager");
                
            }
            else
            {
                tempDictionary.Add(SelneRa.CGAnalyticEventsData.pInstance._BoosterCost, 0);
                tempDictionary.Add(SelneRa.CGAnalyticEventsData.pInstance._BoosterCostType, "FREE");
            }
            
            SelneRa.CGAnalyticsManager.SendCustomEvent(SelneRa.CGAnalyticEventsData.pInstance._BoosterUseEvent, tempDictionary);
        }
    }
    
	void HandleOnBoosterPurchased(bool inResult, bool inFree = false)
	{
		// Also subscribed to _PurchaseBooster.OnBoosterPurchased, so an external purchase acts on
		// the last mCurrentPowerUpType. On success, a type other than Retake is spawned, logged to
		// analytics (except BonusShot) and its HUD slot refreshed outside climax. A Retake
		// re-checks CanMulligan before it activates, records, updates the mulligan panel and
		// increments an achievement.
		if(inResult == true)
		{
            if(mCurrentPowerUpType != PowerupType.Retake)
            {
                SelneRa.CGDebug.Log("Activating Paid Powerup", SelneRa.CGDebug.Mask.None, SelneRa.CGDebug.Priority.Low);
    
                InitPowerup(mCurrentPowerUpType);

                // TRACK PERFORMED BOOSTERS TO GRAPH
                if(mCurrentPowerUpType != PowerupType.BonusShot)
                {
                    SelneRa.SoccerHeroes.Gameplay.Booster.BoosterCostDetails.Details powerUpCost = SelneRa.SoccerHeroes.Gameplay.Booster.BoosterManager.GetMinCostDetailsFor(mCurrentPowerUpType);
                    RecordBoosters(powerUpCost, inFree);
                }

				if(hud != null && hud.powerUpPanel != null && mIsClimaxActive == false)
				{
					hud.powerUpPanel.UpdatePowerUpSlot();
				}
            }
            else if(_MatchLogic != null && _MatchLogic.CanMulligan() == true)
            {				
                if(_MatchLogic != null)
                {
                    _MatchLogic.ActivateRetake(inResult);
                }
                
                SelneRa.SoccerHeroes.Gameplay.Booster.BoosterCostDetails.Details replayCost = SelneRa.SoccerHeroes.Gameplay.Booster.BoosterManager.GetMinCostDetailsFor(mCurrentPowerUpType);
                RecordBoosters(replayCost, inFree);

				if(hud != null && hud.mulliganPanel != null && mIsClimaxActive == false)
				{
					hud.mulliganPanel.UpdateUI();
				}
				CGGooglePlayAchievementManager.Instance.IncrementAchievement(GooglePlayAchievementType.BOOSTER_10, 1);                
            }
            
		}
		else
		{
			// On failure the purchase popup appears only in single player and only when the
			// currency is not Money.
			if(mCurrencyType != CurrencyType.Money && StageManager.CurrentMatchType == MatchData.Type.SinglePlayer)
			{
				UiLoadingCursor.Show(true);
				// The loading cursor covers the 0.5 second wait before the purchase UI opens.
				StartCoroutine(PopupPurchasePanel(0.5f));
			}
		}  
	}
    
	IEnumerator PopupPurchasePanel(float inDelay)
	{
		yield return new WaitForSeconds(inDelay);       
		UiLoadingCursor.Show(false);
		// Sends false while the purchase UI is open; OnPurchaseUiClosed sends true when it closes.
		OnOutOfCurrency(false); // hide the mulligan button
		PurchaseManager.Instance.ShowPurchaseUI(mCurrencyType , OnPurchaseUiClosed);       
	}
	
    private void OnPurchaseUiClosed()
	{
        OnOutOfCurrency(true); // show the mulligan button
    }
   

    /// <summary>
    /// Carries false just before the purchase UI opens and true once it closes.
    /// </summary>
    public static event System.Action<bool> OnOutOfCurrency;
    
    private void InitPowerup(PowerupType pType) 
    {
        // ComboBooster spawns no prefab and adds no dictionary entry, so it never counts as active
        // and can be activated again.
        if(pType == PowerupType.ComboBooster)
        {
            if(OnPowerupActivated != null)
            {
                OnPowerupActivated.Invoke(pType);
            }
            
            StageManager.matchStateData.matchScoreRecord.powerupsUsed.Add(pType);
            
            CGGooglePlayAchievementManager.Instance.IncrementAchievement(GooglePlayAchievementType.BOOSTER_8, 1);
        }
        else if(pType == PowerupType.BonusShot)
        {
            // DO NOT TRACK PERFORMED BOOSTERS TO GRAPH        
            GameObject bonusObj = (GameObject)Instantiate(powerupPrefabs[(int)pType - 1], originObject.position, originObject.rotation);
            // BonusShot uses the prefab at index (int)BonusShot - 1. It is not added to
            // powerupsUsed and raises no OnPowerupActivated.
            PowerupEffect bonusEffect = bonusObj.GetComponent<PowerupEffect>();

            activePowerups.Add(pType, bonusEffect);

            bonusEffect.Initialize(ball, originObject, lookAt);
        }
        else
        {  
            // Other types use the prefab at their enum value. They are recorded as used, and
            // listeners are notified before effect.Initialize gives the effect its transforms.
            GameObject obj = (GameObject)Instantiate(powerupPrefabs[(int)pType], originObject.position, originObject.rotation);

            // TRACK PERFORMED BOOSTERS TO GRAPH
            StageManager.matchStateData.matchScoreRecord.powerupsUsed.Add(pType);
            
            PowerupEffect effect = obj.GetComponent<PowerupEffect>();

            activePowerups.Add(pType, effect);

            SelneRa.CGDebug.LogWarning("goal needs to \"StopTrackingMisses\" now. Listen to the OnPowerupActivated event", SelneRa.CGDebug.Mask.None, SelneRa.CGDebug.Priority.Mid);
            if(OnPowerupActivated != null)
            {
               OnPowerupActivated.Invoke(pType);
            }
            
            effect.Initialize(ball, originObject, lookAt);
			
			if(pType == PowerupType.FireBall)
            {
				CGGooglePlayAchievementManager.Instance.IncrementAchievement(GooglePlayAchievementType.BOOSTER_7, 1);
			}
            else if(pType == PowerupType.FreezeBall)
            {
				CGGooglePlayAchievementManager.Instance.IncrementAchievement(GooglePlayAchievementType.BOOSTER_9, 1);
			}            
        }
    }
    
    // Static method used for handling the player kicking the ball,
    // must be done after Initialize()
    public static void HandleOnKick()
    {
        // The kick sound plays even with no active powerups. Null entries, including destroyed
        // Unity objects, are skipped.
        PowerupAudio.PlayKickSFX();
        
        if(Instance.activePowerups != null)
        {
            foreach(PowerupEffect p in Instance.activePowerups.Values)
            {
                if(p != null)
                {
                    p.HandleOnKick();
                }
            }
        }
    }
    
    // Static class used for handling the player scoring a goal,
    // must be done after Initialize()
    public static void HandleOnGoal() 
    {
        PowerupAudio.PlayGoalSFX();
        
        if(Instance.activePowerups != null)
        {
            foreach(PowerupEffect p in Instance.activePowerups.Values)
            {
                if(p != null)
                {
                    p.HandleOnGoal();
                }
            }
        }
    }
    
    // Static class used for handling the player missing,
    // must be done after Initialize()
    public static void HandleOnMiss() 
    {
        // Unlike the kick and goal handlers, this and HandleScenarioEnd call every entry without a
        // null check.
        foreach(PowerupEffect p in Instance.activePowerups.Values) 
        {
            p.HandleOnMiss();
        }
    }
    
    public static void HandleScenarioEnd()
    {
        foreach(PowerupEffect p in Instance.activePowerups.Values) 
        {
            p.HandleEndScenario();
        }
    }

    // Static class used for finding a powerup of a specific type,
    // if no class of that type exists, null is returned instead    
    public static PowerupEffect FindFirstPowerupOfType<T>() 
    {
        foreach(PowerupEffect p in Instance.activePowerups.Values) 
        {
            // Matches the exact runtime type, so a subclass of T is not returned. The first match
            // in dictionary enumeration order wins.
            if(p.GetType() == typeof(T)) 
            {
                return p;
            }
        }
        return null;
    }
    
    // Static class used for clearing out all active powerup effects
    public static void Clear() 
    {
        if(Instance != null && Instance.activePowerups != null)
        {
            string powerString = string.Empty;
            // Lists the active types for the log message before anything is cleaned up.
            foreach(PowerupEffect p in Instance.activePowerups.Values) 
            {
                powerString += "\n" + p.type.ToString();
            }
            
            SelneRa.CGDebug.Log("PowerupManager.Clear()\nDestroying VFX, PowerupObject now, clearing list, deinitializing audio" + powerString, SelneRa.CGDebug.Mask.None, SelneRa.CGDebug.Priority.Low);
            
            foreach(PowerupEffect p in Instance.activePowerups.Values) 
            {
                // Cleanup runs on every effect before the audio is de-initialised and the
                // dictionary emptied.
                p.Cleanup();
            }
            
            PowerupAudio.DeInit();
            Instance.activePowerups.Clear();
        }
    }
    
    // Static class which returns whether or not a specific powerup type is active or not
    public static bool PowerupIsActive(PowerupType pType) 
    {
		// Whenever QuickPlay.pInstance exists, this always reports false.
		if(QuickPlay.pInstance == null)
		{
			return Instance.activePowerups.ContainsKey(pType);
		}
		
		return false;		
    }
    
    public bool IsPowerUpUsed(PowerupType pType) 
    {
        // Does the same lookup, but returns false when there is no instance or dictionary and
        // ignores QuickPlay.
        if(Instance != null && Instance.activePowerups != null)
        {
            return Instance.activePowerups.ContainsKey(pType);
        }
		else
		{
        	return false;
		}
    }

	void Update()
	{		
	}        
    
    void pmDebug()
    {
    }

	public static void ActivatePassiveBooster(PowerupType inType)
	{
		// Only raises the event, with no prefab, no charge and no usage record.
		if(OnPowerupActivated != null)
		{
			OnPowerupActivated.Invoke(inType);
		}
	}
}
