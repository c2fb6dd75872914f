/*
 * Schedules recurring host cash and energy gifts. Each gift is kept as a GiftsData cached in a
 * static field and stored as JSON in PlayerPrefs. Init runs both setups and saves PlayerPrefs once
 * if either was due. A gift is due when none is stored or its Time has passed. The new record's
 * Time is the next due moment: the first-time delay on first use, and the gifting frequency
 * afterwards.
 */
using UnityEngine;
using SelneRa;

public class HostGiftingSystem  {
	
	public const string HostGiftingCashKey = "HostCash";
	public const string HostGiftingEnergyKey = "HostEnergy";
	
	HostSettings mHostSettings;
	
	private static GiftsData mEnergyGiftsData;
	private static GiftsData mCashGiftsData;
	
	public HostGiftingSystem(){}
	
	public void Init(HostSettings hostSettings) {
		mHostSettings = hostSettings;
		
		bool cashUpdated = SetupCashGift();
		bool energyUpdated = SetupEnergyGift();
		if(cashUpdated || energyUpdated) {
			PlayerPrefs.Save();
		}
	}
	
	/// <summary>
	/// Returns whether the gift was due, even when no SoftCurrency setup exists and nothing is
	/// written. It does not save PlayerPrefs, so callers other than Init must save.
	/// </summary>
	public bool SetupCashGift() {
		//Validate if cash gifting is in progress
		GiftsData cashGift = GetHostCashGiftData();
		bool shouldUpdate = false;
		bool firstTimeUsage = false;
		if(cashGift == null) {
			firstTimeUsage = true;
			shouldUpdate = true;
		} else if(cashGift.Time < ServerTime.pCurrentTime) {
			shouldUpdate = true;	
		}
		
		if(shouldUpdate) {
			HostGiftingSetUp hostGifting = GetGiftDataByType(CurrencyType.SoftCurrency);
			
			if(hostGifting != null) {
				GiftsData data = new GiftsData();
				data.SenderUUID = mHostSettings.HostUserID;
				
				string hostName;
				// "HostName" is written when the cash notification is scheduled, so the gift
				// reuses the name the player was shown.
				if(PlayerPrefs.HasKey("HostName")) {
					hostName = PlayerPrefs.GetString("HostName");
				} else {
					int index = Random.Range(0,mHostSettings.HostNames.Count);
					hostName = mHostSettings.HostNames[index];
				}
				data.SenderName = hostName;
				
			    data.Data = "CASH";
				// First use gets RequestType None and a FirstTimeDelay wait. Later gifts are
				// marked Sent and wait GiftingFrequency minutes: with a frequency of 60, a gift
				// found expired at server time T is replaced by one due at T plus 60 minutes.
				if(!firstTimeUsage) {
					data.Time = ServerTime.pCurrentTime.AddMinutes(hostGifting.GiftingFrequency);
					data.RequestType = GiftsData.GiftRequestType.Sent;
					// The first-gift notification time is kept only until the first regular gift
					// replaces it.
					if(PlayerPrefs.HasKey("CashGiftFristTime")) {
						PlayerPrefs.DeleteKey("CashGiftFristTime");
					}
				} else {
					data.Time = ServerTime.pCurrentTime.AddMinutes(hostGifting.FirstTimeDelay);
					data.RequestType = GiftsData.GiftRequestType.None;
					// Stored as invariant text from UtcNow and read back with DateTime.TryParse when
					// scheduling the cash notification.
					PlayerPrefs.SetString("CashGiftFristTime",System.DateTime.UtcNow.AddMinutes(hostGifting.FirstTimeDelay).ToString(System.Globalization.CultureInfo.InvariantCulture));
				}
				PlayerPrefs.SetString(HostGiftingCashKey,JSONDeserializer.Set<GiftsData>(data));
				mCashGiftsData = data;
			}
		}
		return shouldUpdate;
	}
	
	public bool SetupEnergyGift() {
		//Validate if energy gifting is in progress
		
		GiftsData energyGift = GetHostEnergyGiftData();
		bool shouldUpdate = false;
		bool firstTimeUsage = false;
		if(energyGift == null) {
			firstTimeUsage = true;
			shouldUpdate = true;
		} else if(energyGift.Time < ServerTime.pCurrentTime) {
			shouldUpdate = true;	
		}
		
		if(shouldUpdate) {
			HostGiftingSetUp hostGifting = GetGiftDataByType(CurrencyType.Energy);
			
			if(hostGifting != null) {
				GiftsData data = new GiftsData();
				data.SenderUUID = mHostSettings.HostUserID;
				// Unlike the cash gift, the energy sender is always a fresh random host name.
				int index = Random.Range(0,mHostSettings.HostNames.Count);
				data.SenderName = mHostSettings.HostNames[index];
				data.Data = "ENERGY";
				if(!firstTimeUsage) {
					data.Time = ServerTime.pCurrentTime.AddMinutes(hostGifting.GiftingFrequency);
					data.RequestType = GiftsData.GiftRequestType.Sent;
				} else {
					data.Time = ServerTime.pCurrentTime.AddMinutes(hostGifting.FirstTimeDelay);
					data.RequestType = GiftsData.GiftRequestType.None;
				}
				PlayerPrefs.SetString(HostGiftingEnergyKey,JSONDeserializer.Set<GiftsData>(data));
				mEnergyGiftsData = data;
			}
		}
		return shouldUpdate;
	}
	
	/// <summary>
	/// Returns the first setup of the given type, or null when the settings or their setups are
	/// missing.
	/// </summary>
	private HostGiftingSetUp GetGiftDataByType(CurrencyType inType) {
		if(mHostSettings != null && mHostSettings.GiftingSetups != null) {
			return mHostSettings.GiftingSetups.Find(p => p.GiftingType == inType);
		}
		return null;
	}
	
	
	
	
	/// <summary>
	/// Deserializes from PlayerPrefs only while the cache is empty, so later changes must go
	/// through the update methods to be seen.
	/// </summary>
	public static GiftsData GetHostCashGiftData() {
		string data = PlayerPrefs.GetString(HostGiftingCashKey,string.Empty);
		if(mCashGiftsData == null && !string.IsNullOrEmpty(data)) {
			mCashGiftsData = JSONDeserializer.Get<GiftsData>(data);
		}
		return mCashGiftsData;
	}
	
	public static GiftsData GetHostEnergyGiftData() {
		string data = PlayerPrefs.GetString(HostGiftingEnergyKey,string.Empty);
		if(mEnergyGiftsData == null && !string.IsNullOrEmpty(data)) {
			mEnergyGiftsData = JSONDeserializer.Get<GiftsData>(data);
		}
		return mEnergyGiftsData;
	}
	
	/// <summary>
	/// Saves at once and replaces the cache, so the next setup check compares against this record.
	/// </summary>
	public static void UpdateCashGiftData(GiftsData cashGift) {
		PlayerPrefs.SetString(HostGiftingCashKey,JSONDeserializer.Set<GiftsData>(cashGift));
		PlayerPrefs.Save();
		mCashGiftsData = cashGift;
	}
	
	public static void UpdateEnergyGiftData(GiftsData energyGift) {
		PlayerPrefs.SetString(HostGiftingEnergyKey,JSONDeserializer.Set<GiftsData>(energyGift));
		PlayerPrefs.Save();
		mEnergyGiftsData = energyGift;
	}
}
