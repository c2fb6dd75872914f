/*
 * Keeps the player's energy. Settings are read from energy_data.xml into EnergyData and reloaded
 * when UpdateManager reports a new copy, while the player's balance and timers live in
 * UserData.pInstance.energyData and are saved through UserData.Save. GetInstance runs Init once
 * the XML has arrived, and Init works out maxEnergy from unlocked gates and the current stage and
 * credits refills earned while away. Each frame, Update counts down to the next refill and to the
 * end of unlimited energy, adding energy as deadlines pass. Changes go out through the events and
 * UpdateUI, which also rechecks whether the daily energy ad may be offered.
 */
using UnityEngine;
using System;
using System.Globalization;
using SelneRa;
using Facebook.Unity;
using System.Xml.Serialization;

[XmlRoot("EnergyData")]
public class EnergyData
{
    public int BaseMaxEnergy;                   //Base "Limit"  of how much your life can go up/down to
    public int AdditionalMaxEnergy;             //Additional "Limit" gain for your limit after completing each gate
    public int MaxEnergyLimit;                  //Absolute  "Limit" of your energy can go up to(extra bar)
    public int MaxEnergyAchievable;             //Absolute  "Limit" of your energy can go up to(normal  bar)
    public int RecoverEnergyCount;              //energy recovered when timer's up
    public float RecoveryEnergyDuration;        //How Long will it take for an energy to fully recover in seconds
    [XmlElement("FullRefillValues")]
    public FullRefillSetUp[] FullRefillValues;  //FullRefill values
    public int UnlimitedEnergyDurationInMin;    //Unlimited Energy in Mins when player bought "unlimited"
    public int UnlimitedEnergyIIDurationInMin;  //Unlimited Energy in Mins when player bought "unlimited II"
    public int FreeEnergyOnWatchingVideoAd;     //Free Energy after watching video
    public int MaxEnergyPerDayByVideoAds;       //Maximum Video Ad views per day
}

[Serializable]
public class FullRefillSetUp
{
    [XmlElement("EnergyRange")]
    public IntRange _EnergyRange;               
    [XmlElement("Cost")]
    public int _Cost;                         
}

/// <summary>
/// Saved per-player energy state. A DateTime equal to the Unix epoch means "not set", and
/// EnergyManager tests for that against its own timeZero of the same value.
/// </summary>
public class PlayerEnergyData
{
    public bool     isAdditionalEnergyUnlocked;
    public int      energyCount             = 0;
    public DateTime _NextEnergyRefillTime   = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    public DateTime _UnlimitedEnergyEndTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    public DateTime _FreeEnergyVideoTime    = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    public int      _VideosWatchedCount     = 0;
    public DateTime _LatestEnergyRecoveredTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
}

public class EnergyManager : WaitList
{
    /// <summary>
    /// Set by OnEnergyDataLoaded on a completed load before parsing, so it is true even if parsing
    /// then throws; GetInstance will not run Init until it is true.
    /// </summary>
    public static bool pIsReady = false;

           /// <summary>
           /// Parsed settings, null until a load succeeds; most properties below read it without a
           /// null check.
           /// </summary>
           EnergyData   mData;
           /// <summary>
           /// Seconds left until the next tick in CountdownCoroutine; it starts at 0, so the first
           /// frame ticks at once.
           /// </summary>
           float        mRefreshTime;
    /// <summary>
    /// UserData key for the server time, stored as an invariant-culture string, of the first energy
    /// ad reward of the day.
    /// </summary>
    const  string       mLastVideoEnergyRefillTime      = "LastVidEnergyRefill";
    const  string       mVideoEnergyRefillCount         = "VidEnergyRefillCount";
           /// <summary>
           /// Energy ad rewards taken today. CheckVideoAdButtonStatus reloads it from UserData on
           /// the same day and resets it to 0 on a later day.
           /// </summary>
           int          mVideosWatchedCount             = 0;
           /// <summary>
           /// Current energy cap, set only by ReadEnergyData and 0 before that runs.
           /// </summary>
           int          maxEnergy                       = 0;

    static EnergyManager mInstance = null;

    /// <summary>
    /// True while a refill deadline is pending. SetNextRefillTime sets it, and it is cleared when
    /// energy is full or the deadline is reached; EnergyCountdown does nothing while it is false.
    /// </summary>
    bool mIsEnergyCooldownOn = false;
    /// <summary>
    /// Static, so Init runs at most once through GetInstance.
    /// </summary>
    static bool mInitialized = false;

    #region public Variables
    /// <summary>
    /// Seconds between countdown ticks.
    /// </summary>
    public float        _RefreshTime = 1.0f;
    #endregion

    #region Properties
    /// <summary>
    /// Writable, so the console can change it at runtime; maxEnergy only picks up the new value on
    /// the next ReadEnergyData.
    /// </summary>
    public int      _BaseMaxEnergy
    {
        get 
        { return mData.BaseMaxEnergy; }
        set
        { mData.BaseMaxEnergy = value; }
    }
    public int      _AdditionalMaxEnergy
    {
        get { return mData.AdditionalMaxEnergy; }
    }
    public int      _MaxEnergyLimit
    {
        get { return mData.MaxEnergyLimit; }
    }
    public int      _RecoverEnergyCount
    {
        get
        { return mData.RecoverEnergyCount; }
    }
    public float    _RecoveryEnergyDuration
    {
        get
        { return mData.RecoveryEnergyDuration; }
        set
        { mData.RecoveryEnergyDuration = value; }
    }
    public FullRefillSetUp [] _FullRefillValues
    {
        get { return mData.FullRefillValues; }
    }
    public double   _UnlimitedEnergyDurationInMin
    {
        get { return mData.UnlimitedEnergyDurationInMin; }
    }
    public double   _UnlimitedEnergyIIDurationInMin
    {
        get { return mData.UnlimitedEnergyIIDurationInMin; }
    }
    public int      _FreeEnergyOnWatchingVideoAd
    {
        get { return mData.FreeEnergyOnWatchingVideoAd; }
    }
    public int      _MaxEnergyPerDayByVideoAds
    {
        get { return mData.MaxEnergyPerDayByVideoAds; }
    }

    /// <summary>
    /// Sentinel for "no time set", equal to the defaults in PlayerEnergyData.
    /// </summary>
    private DateTime timeZero = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    #endregion

    #region public events

    /// <summary>
    /// Raised on each tick while a refill is pending, with the seconds left.
    /// </summary>
    public event Action<double>   EnergyRefillCountdown;
    /// <summary>
    /// Raised by UpdateUI with the current count and maxEnergy.
    /// </summary>
    public event Action<int, int> OnEnergyUpdate;
    public event Action           OnEnergyFull;
    public event Action<bool>     OnUnlimitedEnergyStatusUpdate;
    public event Action<double>   UnlimitedEnergyCountdown;
    public event Action           OnReachingMaxVideoCount;
    public event Action<bool>     OnEnergyAdButtonStatus;

    #endregion

    public bool               pIsUnlimitedEnergyOn  { get; set; }
    /// <summary>
    /// Energy missing up to the cap. It is negative when an unclamped AddEnergy took the count
    /// above maxEnergy, and pHasFullEnergy still counts that as full.
    /// </summary>
    public int                pEnergyEmpty      { get { return maxEnergy - energyData.energyCount; } }
    public int                EnergyCount           { get { return energyData.energyCount; } }
    public int                MaxEnergy             { get { return maxEnergy; } }
    public bool               pHasFullEnergy        { get { return pEnergyEmpty <= 0; } }
    /// <summary>
    /// Negative once the deadline has passed. With no refill pending, the deadline is the epoch, so
    /// the value is a large negative number.
    /// </summary>
    public double             pNextRefillTimeLeft   { get { return (pNextRefillTime - ServerTime.pCurrentTime).TotalSeconds; } }
    public DateTime           pNextRefillTime       { get { return energyData._NextEnergyRefillTime; } }
    /// <summary>
    /// Time when energy will be full: the current refill plus one duration for each further missing
    /// point, e.g. 3 missing, 100 s left and 300 s per refill gives now + 100 + 600 seconds.
    /// </summary>
    public DateTime           pFullRefillTime       { get { return ServerTime.pCurrentTime.AddSeconds(pNextRefillTimeLeft + GetRefillSecFor(pEnergyEmpty - 1)); } }
    #region private Variables
    /// <summary>
    /// All player energy state is read and written through the UserData singleton, so it is saved
    /// together with the rest of the user data.
    /// </summary>
    private PlayerEnergyData energyData 
    {
        get { return UserData.pInstance.energyData; }
        set { UserData.pInstance.energyData = value; }
    }    
    #endregion

    /// <summary>
    /// Decides whether the energy ad button is active and reports it through
    /// OnEnergyAdButtonStatus. It is inactive when energy is full or unlimited. Otherwise it is
    /// active when no ad date is stored, or when the stored date is an earlier day, or when today's
    /// count is below CGAdManager's daily maximum. A stored date later than today leaves it
    /// inactive.
    /// </summary>
    void CheckVideoAdButtonStatus()
    {
        bool isActiveState = false;
        string lastEnergyRefillTime = UserData.GetString(mLastVideoEnergyRefillTime, string.Empty);

        // Reads the full state through mInstance, so this needs the instance that
        // OnEnergyDataLoaded sets.
        if(mInstance.pHasFullEnergy == false && pIsUnlimitedEnergyOn == false)
        {
            if(string.IsNullOrEmpty(lastEnergyRefillTime))
            {
                isActiveState = true;
            }
            else
            {
                // The stored string comes from DateTime.ToString in the invariant culture; a value
                // that does not parse stays DateTime.MinValue and counts as an earlier day.
                DateTime lastEnergyRefillDate;
                DateTime.TryParse(lastEnergyRefillTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out lastEnergyRefillDate);
                TimeSpan timeDiffrence    = ServerTime.pCurrentTime.Date.Subtract(lastEnergyRefillDate.Date);

                if(timeDiffrence.Days == 0)
                {
                    mVideosWatchedCount = UserData.GetInt(mVideoEnergyRefillCount, 0);

                    if(mVideosWatchedCount < CGAdManager.GetMaxRewardsAdsPerDay(VideoRewardTypes.Energy))
                    {
                        isActiveState = true;
                    }
                }
                else if(timeDiffrence.Days > 0)
                {
                    // A new day clears only the in-memory count; the stored count is overwritten
                    // when the next ad is rewarded.
                    mVideosWatchedCount = 0;

                    isActiveState = true;
                }
            }
        }

        if (OnEnergyAdButtonStatus != null)
        {
            OnEnergyAdButtonStatus(isActiveState);
        }
    }

    public bool HasAdsLimitReached()
    {
        // Compares the in-memory count, which is only as current as the last
        // CheckVideoAdButtonStatus call.
        return (mVideosWatchedCount >= CGAdManager.GetMaxRewardsAdsPerDay(VideoRewardTypes.Energy));
    }

    public bool CanShowVideoAd()
    {
        // Checks only for full or unlimited energy, not the daily ad limit.
        return !(mInstance.pHasFullEnergy || mInstance.pIsUnlimitedEnergyOn);
    }

    /// <summary>
    /// AddEnergy runs first, and its UpdateUI calls CheckVideoAdButtonStatus. While energy is not
    /// full and not unlimited, that call reloads today's count or resets it to 0 on a new day, so
    /// the check below stores the date for the first ad of a day.
    /// </summary>
    public void AddEnergyViaAd(int inQuantity)
    {
        if (mInstance != null)
        {
            mInstance.AddEnergy(inQuantity);

            if(mVideosWatchedCount == 0)
            {
                UserData.AddData(mLastVideoEnergyRefillTime, ServerTime.pCurrentTime.ToString(CultureInfo.InvariantCulture));
            }

            mVideosWatchedCount++;

            // Stores the count, then saves all user data.
            UserData.AddData(mVideoEnergyRefillCount, mVideosWatchedCount);

            UserData.Save();
        }
    }

    /// <summary>
    /// Determines whether this instance is ready.
    /// </summary>
    public override bool IsReady()
    {
        // Ready for the WaitList once the settings have been parsed.
        return mData != null;
    }
    /// <summary>
    /// Gets the instance.
    /// </summary>
    public static EnergyManager GetInstance()
    {
        // Runs Init only the first time and only after the XML has loaded; before the load
        // completes, this returns null.
        if (!mInitialized && mInstance != null && pIsReady)
        {
            mInstance.Init();
        }

        return mInstance;
    }
    /// <summary>
    /// Inits this instance.
    /// </summary>
    public void Init()
    {
        // Set before any work, so later GetInstance calls never enter Init again.
        mInitialized = true;

        ReadEnergyData();

        // Asks Unity to keep running without focus, then reuses the focus handler to refresh
        // energy, which rereads only while a stage match is active.
        Application.runInBackground = true;
        OnApplicationFocus(true);
    }

    #region Energy Handler functions
    /// <summary>
    /// Reads the energy data.
    /// </summary>
    public void ReadEnergyData()
    {
        // Sets maxEnergy and applies elapsed recovery. On the first run it creates player data at
        // full energy; otherwise it combines a gate-based floor with a stage-based value, caps the
        // result and credits refills missed since the last deadline.
        if (energyData == null)
        {
            energyData = new PlayerEnergyData();

            //Set Values for Level 1
            if (mData != null)
            {
                // A new player starts full, at the base max from the settings, or at 20 without
                // them.
                maxEnergy = energyData.energyCount = _BaseMaxEnergy;
            }
            else
            {
                maxEnergy = energyData.energyCount = 20;
            }

            SaveEnergyData();
        }
        else
        {
            int gateMaxEnergy = 0;
            if (StageManager.CurrentStageMatchInfo == null && UserData.pInstance != null && UserData.pInstance.pUnlockedGates != null)
            {
                // The local baseMaxEnergy holds the per-gate addition and maxEnergyLimit holds the
                // base from the settings, as the sum below uses them.
                int baseMaxEnergy = 2;
                int maxEnergyLimit = 20;
                if (mData != null)
                {
                    baseMaxEnergy = _AdditionalMaxEnergy;
                    maxEnergyLimit = _BaseMaxEnergy;
                }
                // Outside a match, the gate count sets a floor, e.g. base 20 + 2 × 3 gates = 26,
                // which the stage-based value below cannot lower.
                gateMaxEnergy = maxEnergyLimit + baseMaxEnergy * UserData.pInstance.pUnlockedGates.Count;
                maxEnergy = Mathf.Max(maxEnergy, gateMaxEnergy);
            }

            // Stage defaults to Street. In a match, it is looked up by the number of entries in
            // the current match info, and a stage that is not yet unlocked is replaced by the
            // previous match's stage.
            Stage stage = Stage.Street;
            if (StageManager.Instance != null && StageManager.CurrentStageMatchInfo != null)
            {
                stage = StageManager.Instance.GetStageByIndex(StageManager.CurrentStageMatchInfo.Length, MatchData.Type.Career);
                if (!UserData.pInstance.pUnlockedGates.Contains(stage.ToString()) && stage != Stage.Street)
                {
                    MatchData prevmatchData = StageManager.GetMatch(StageManager.CurrentStageMatchInfo.Length - 1);
                    if (prevmatchData != null)
                    {
                        stage = prevmatchData.stage;
                    }
                }
            }

            if (mData != null)
            {
                // The stage's enum value scales the addition, e.g. base 20 + 2 × stage 4 = 28. The
                // larger of this and the gate floor is then capped at MaxEnergyLimit, so the cap
                // also limits the gate floor.
                maxEnergy = Mathf.Max(gateMaxEnergy, _BaseMaxEnergy + (_AdditionalMaxEnergy * (int)stage));
                if(maxEnergy > _MaxEnergyLimit)
                {
                    maxEnergy = _MaxEnergyLimit;
                }
            }
            else
            {
                // Without settings, the cap is set but recovery and the UI update are skipped.
                maxEnergy = Mathf.Max(gateMaxEnergy, 20);
                return;
            }

            RecoverEnergy();
        }
        UpdateUI();
    }
    /// <summary>
    /// Determines whether [is have energy] [the specified count].
    /// </summary>
    /// <param name="count">The count.</param>
    /// <returns>
    /// <c>true</c> if [is have energy] [the specified count]; otherwise, <c>false</c>.
    /// </returns>
    public bool IsHaveEnergy(int count = 1)
    {
        // True when at least count energy remains; count defaults to one.
        return energyData.energyCount >= count;
    }
    /// <summary>
    /// Losts the energy.
    /// </summary>
    /// <param name="count">The count.</param>
    public void LostEnergy(int count = 1)
    {
        // Spends energy unless unlimited energy is on, in which case nothing changes and nothing
        // is saved. Spending more than is held only logs an error, and the count stops at 0. A
        // refill deadline one recovery duration away starts only if none is pending, so a running
        // countdown keeps its deadline.
        if (pIsUnlimitedEnergyOn)
        {
            return;
        }

        if (!IsHaveEnergy(count))
        {
            CGDebug.LogError("You have " + energyData.energyCount + " energy, but lost " + count + " energy");
        }

        energyData.energyCount -= count;
        if (energyData.energyCount < 0)
            energyData.energyCount = 0;

        DateTime nextEnergyRefillTime = timeZero;

        if (energyData._NextEnergyRefillTime == timeZero)
        {
            nextEnergyRefillTime = ServerTime.pCurrentTime.AddSeconds(_RecoveryEnergyDuration);
        }

        if (nextEnergyRefillTime != timeZero)
        {
            SetNextRefillTime(nextEnergyRefillTime);
        }

        SaveEnergyData();

        UpdateUI();
    }
    /// <summary>
    /// Adds the energy.
    /// </summary>
    /// <param name="count">The count.</param>
    /// <param name="clamp">if set to <c>true</c> [clamp].</param>
    /// <param name="inSave">if set to <c>true</c> [in save].</param>
    public void AddEnergy(int count = 1, bool clamp = true, bool inSave = true)
    {
        if (clamp)
        {
            // A clamped add keeps the count between 0 and maxEnergy. An unclamped add can go above
            // the cap, and a negative count can take the balance below 0.
            energyData.energyCount = Mathf.Clamp(energyData.energyCount + count, 0, maxEnergy);
        }
        else
        {
            energyData.energyCount = energyData.energyCount + count;
        }

        // Reaching the cap stops the countdown and clears the deadline, so the next LostEnergy
        // starts a new full duration.
        if (energyData.energyCount >= maxEnergy)
        {
            energyData._NextEnergyRefillTime = timeZero;
            mIsEnergyCooldownOn = false;
            OnFullEnergy();
        }

        // With inSave false nothing is written, but the UI is still updated.
        if (inSave)
        {
            SaveEnergyData();
        }

        UpdateUI();
    }

    /// <summary>
    /// Sets the unlimited energy status.
    /// </summary>
    /// <param name="turnOn">if set to <c>true</c> [turn on].</param>
    public void SetUnlimitedEnergyStatus(bool turnOn, double inAdditionalUnlimitedTimeInMin)
    {
        // Turning on adds the minutes to an existing end time, even one already past, or counts
        // from now when none is set, and it fills energy. Turning off clears the end time.
        // RecoverEnergy calls this with 0 minutes to restore the flag from a saved end time, and
        // CountdownCoroutine turns it off on its next tick if that time has passed.
        pIsUnlimitedEnergyOn = turnOn;

        if(turnOn == true)
        {
            if (energyData._UnlimitedEnergyEndTime == timeZero)
            {
                energyData._UnlimitedEnergyEndTime = ServerTime.pCurrentTime.AddMinutes(inAdditionalUnlimitedTimeInMin);
            }
            else
            {
                energyData._UnlimitedEnergyEndTime = energyData._UnlimitedEnergyEndTime.AddMinutes(inAdditionalUnlimitedTimeInMin);
            }

            if (maxEnergy > energyData.energyCount)
            {
                SetToFullEnergy();
            }
        }
        else
        {
            energyData._UnlimitedEnergyEndTime = timeZero;
        }

        if (OnUnlimitedEnergyStatusUpdate != null)
        {
            OnUnlimitedEnergyStatusUpdate(turnOn);
        }

        SaveEnergyData();
        UpdateUI();
    }

    /// <summary>
    /// Determines whether this instance [can show free energy video].
    /// </summary>
    /// <returns>
    ///   <c>true</c> if this instance [can show free energy video]; otherwise, <c>false</c>.
    /// </returns>
    public bool CanShowFreeEnergyVideo()
    {
        // Uses the device's local date, not ServerTime. The unset epoch date is always an earlier
        // day, so a player who has never watched gets true.
        TimeSpan timeDiffrence = DateTime.Today.Subtract(energyData._FreeEnergyVideoTime);
        if (timeDiffrence.Days > 0 || energyData._VideosWatchedCount < _MaxEnergyPerDayByVideoAds)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Increments the energy vid count.
    /// </summary>
    public void IncrementEnergyVidCount()
    {
        // A stored date other than today starts a new daily count.
        if (energyData._FreeEnergyVideoTime != DateTime.Today)
        {
            energyData._VideosWatchedCount = 0;
            energyData._FreeEnergyVideoTime = DateTime.Today;
        }

        energyData._VideosWatchedCount++;
		
		// The equality test makes OnReachingMaxVideoCount fire once per day, when the count first
		// reaches the configured maximum.
		if (energyData._VideosWatchedCount == _MaxEnergyPerDayByVideoAds)
		{
			if (OnReachingMaxVideoCount != null)
			{
				OnReachingMaxVideoCount();
			}
		}
        
		SaveEnergyData();
    }

	/// <summary>
	/// Rewards the video ad energy.
	/// </summary>
	public void RewardVideoAdEnergy()
	{
		// Adds the configured energy, clamped and saved, then counts the video and saves again.
		AddEnergy(_FreeEnergyOnWatchingVideoAd);

		IncrementEnergyVidCount();	
	}

    /// <summary>
	/// Energies the countdown.
	/// </summary>
	public void EnergyCountdown()
	{
		// Reports the seconds left on the pending refill on each tick. Once the deadline passes,
		// OnCooldownTimeReach credits energy and moves the deadline on, which restarts the
		// countdown if energy is still short. The value reported is then the full duration, or the
		// non-positive remainder if energy is now full.
		if (mIsEnergyCooldownOn)
		{
            TimeSpan timeDiff = energyData._NextEnergyRefillTime.Subtract(ServerTime.pCurrentTime);
			double remaingTime  = timeDiff.TotalSeconds;    
			if (remaingTime <= 0)
			{
                mIsEnergyCooldownOn = false;
                OnCooldownTimeReach();
                
                if (energyData.energyCount < maxEnergy)
                {
				    remaingTime = _RecoveryEnergyDuration;
                }
			}
			
			if (EnergyRefillCountdown != null)
            {
				EnergyRefillCountdown(remaingTime);
            }
		}
	}

	/// <summary>
    /// Sets to full energy.
    /// </summary>
    public void SetToFullEnergy()
    {
        // Adds the gap to the cap. When the count is above the cap, the gap is negative and the
        // clamp brings the count back to exactly maxEnergy.
        AddEnergy(maxEnergy - energyData.energyCount);
    }

    /// <summary>
    /// Gets the refill sec for.
    /// </summary>
    /// <param name="count">The count.</param>
    public float GetRefillSecFor(int count)
    {
        // A negative count gives 0; otherwise e.g. 3 × 300 s = 900 s.
        return _RecoveryEnergyDuration * (count < 0 ? 0 : count);
    }
    #endregion

    #region Mono Methods
    /// <summary>
    /// Loading works through a callback: OnEnergyDataLoaded sets the settings, mInstance and
    /// pIsReady when it completes. OnDestroy removes the update listener using the same file name
    /// and handler.
    /// </summary>
    void Awake()
    {
        LoadXML("energy_data.xml");
        UpdateManager.AddUpdateListener("energy_data.xml", OnUpdateAvailable);
    }

    void OnDestroy()
    {
        UpdateManager.RemoveUpdateListener("energy_data.xml", OnUpdateAvailable);
    }

    void OnUpdateAvailable(string assetName)
    {
        LoadXML(assetName);
        UpdateUI();
    }

    void LoadXML(string fileName)
    {
        ResourceManager.Load(fileName, OnEnergyDataLoaded, ResourceManager.ResourceType.Text);
    }

    void OnEnergyDataLoaded(ResourceEvent inEvent, string inURL, object inObject, object inUserdata)
    {
        switch (inEvent)
        {
            // Sets mInstance and pIsReady before parsing, so both hold even when parsing throws. A
            // parse failure requests energy_data.xml again through this same handler.
            case ResourceEvent.COMPLETE:  
                mInstance = this;
                try
                {
                    pIsReady = true;
                    mData = Utilities.DeserializeFromXml<EnergyData>((string)inObject, inURL);
                }
                catch (Exception e)
                {
                    CGDebug.LogError("Failed to load : " + inURL + "\n" + e.Message);

                    ResourceManager.Load("energy_data.xml", OnEnergyDataLoaded, ResourceManager.ResourceType.Text);
                }

                break;

            // A load error only logs, leaving mInstance and the settings as they were.
            case ResourceEvent.ERROR:
                CGDebug.LogError("Failed to load EnergyData xml" + inURL);
                break;
        }
    }

    void SaveEnergyData()
    {
        // Saves all user data, not only energy.
        UserData.Save();
    }

    /// <summary>
    /// Listeners first get the count and cap, then the ad button is rechecked, then UserData raises
    /// its update event.
    /// </summary>
    void UpdateUI()
    {
        if (OnEnergyUpdate != null)
        {
            OnEnergyUpdate(energyData.energyCount, maxEnergy);
        }
        CheckVideoAdButtonStatus();
        UserData.InvokeUpdatedEvent();
    }

    /// <summary>
    /// Applies elapsed time on load. A stored unlimited end time reapplies unlimited energy and
    /// skips refills. A pending deadline credits each refill whose time has passed. With no
    /// deadline and energy short, a fresh deadline is started.
    /// </summary>
    void RecoverEnergy()
    {
        if (energyData._UnlimitedEnergyEndTime != timeZero)
        {
            SetUnlimitedEnergyStatus(true, 0);
        }
        else if (energyData._NextEnergyRefillTime != timeZero)
        {
            TimeSpan timeElapsed    = ServerTime.pCurrentTime.Subtract(energyData._NextEnergyRefillTime);

            int recoveredEnergyCount = 0;
            if (timeElapsed.TotalSeconds > 0)
            {
                // Counts the refill at the deadline plus one for each full duration after it, e.g.
                // 700 s past with 300 s per refill gives 700 / 300 = 2, plus 1 = 3 energy.
                recoveredEnergyCount                          = Mathf.CeilToInt((float)timeElapsed.TotalSeconds) / (int)_RecoveryEnergyDuration + 1;
                AddEnergy(recoveredEnergyCount);
                energyData._LatestEnergyRecoveredTime    = ServerTime.pCurrentTime;
            }

            if (energyData.energyCount != maxEnergy)
            {
                // Moves the deadline forward by the refills credited, e.g. 3 × 300 = 900 s from
                // 700 s ago leaves 200 s. If energy became full, AddEnergy has already cleared the
                // deadline and this step is skipped.
                energyData._NextEnergyRefillTime         = energyData._NextEnergyRefillTime.AddSeconds(_RecoveryEnergyDuration * recoveredEnergyCount);
                SetNextRefillTime(energyData._NextEnergyRefillTime);
            }

            SaveEnergyData();
        }
        else if (energyData.energyCount < maxEnergy)
        {
            SetNextRefillTime(ServerTime.pCurrentTime.AddSeconds(_RecoveryEnergyDuration));
        }
    }

    /// <summary>
    /// Sets the deadline and turns on the cooldown flag that EnergyCountdown needs.
    /// </summary>
    void SetNextRefillTime(DateTime inDatetime)
    {
        energyData._NextEnergyRefillTime = inDatetime;
        mIsEnergyCooldownOn             = true;
    }


    void OnFullEnergy()
    {
        if (OnEnergyFull != null)
        {
            OnEnergyFull();
        }
    }
    #endregion

    /// <summary>
    /// Despite its name, a plain method called from Update every frame. It ticks once every
    /// _RefreshTime seconds, driving the refill countdown and checking whether unlimited energy has
    /// ended.
    /// </summary>
    void CountdownCoroutine()
    {
        mRefreshTime -= Time.deltaTime;
        if (mRefreshTime <= 0)
        {
            mRefreshTime = _RefreshTime;
            EnergyCountdown();

            if (pIsUnlimitedEnergyOn && energyData != null)
            {
                TimeSpan timeDiff    = energyData._UnlimitedEnergyEndTime.Subtract(ServerTime.pCurrentTime);
                double time = timeDiff.TotalSeconds;
                // Once the end time passes, unlimited energy is switched off and the cleared state
                // is saved; listeners still receive the last non-positive time.
                if (time <= 0)
                {
                    pIsUnlimitedEnergyOn = false;
                    SetUnlimitedEnergyStatus(false, 0);
                }

                if (UnlimitedEnergyCountdown != null)
                {
                    UnlimitedEnergyCountdown(time);
                }
            }
        }
    }

    /// <summary>
    /// Unity calls this when focus changes. Regaining focus rereads energy to credit the time spent
    /// away, but only while StageManager has current match info.
    /// </summary>
    void OnApplicationFocus(bool inFocus)
    {
        if (StageManager.Instance == null || StageManager.CurrentStageMatchInfo == null)
        {
            return;
        }

        if (inFocus)
        {
            ReadEnergyData();
        }
    }

    private void OnCooldownTimeReach()
    {
        // Same arithmetic as the deadline branch of RecoverEnergy, without saving; e.g. 1 s past
        // with 300 s per refill gives 0 + 1 = 1 energy and a deadline 299 s ahead.
        TimeSpan timeElapsed = ServerTime.pCurrentTime.Subtract(energyData._NextEnergyRefillTime);

        int recoveredEnergyCount = 0;
        if (timeElapsed.TotalSeconds > 0)
        {
            recoveredEnergyCount = Mathf.CeilToInt((float)timeElapsed.TotalSeconds) / (int)_RecoveryEnergyDuration + 1;
            AddEnergy(recoveredEnergyCount);
            energyData._LatestEnergyRecoveredTime = ServerTime.pCurrentTime;
        }

        if (energyData.energyCount != maxEnergy)
        {
            energyData._NextEnergyRefillTime = energyData._NextEnergyRefillTime.AddSeconds(_RecoveryEnergyDuration * recoveredEnergyCount);
            SetNextRefillTime(energyData._NextEnergyRefillTime);
        }
    }

    void Update()
    {
        CountdownCoroutine();
    }
    
    public int MaxRewardableEnergy() 
    {
        // Room left below MaxEnergyAchievable, never negative, e.g. 30 − 24 = 6, or 0 when the
        // count is above it.
        int num = mData.MaxEnergyAchievable - energyData.energyCount;
        if (num < 0)
            num = 0; 
        return num;
    }
}
