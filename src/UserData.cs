using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using SelneRa;
using UnityEngine;
using MultiplayerBag = SelneRa.SoccerHeroes.XML.Bag.BagDrop.Multiplayer.Drop.Bag;

/// <summary>
/// The player's saved data: currencies, owned items, customisation, progress and statistics, and
/// a store of keyed values (AddData/GetData) the managers keep their own state in. The whole
/// object is JSON: saved in PlayerPrefs, sent to and taken from the server (LoadLocalJson /
/// SetSaveData), and other players' profiles arrive in the same shape.
/// </summary>
public class UserData
{
	/// <summary>
	/// Keys of the keyed store that several classes share.
	/// </summary>
	public static class Keys
	{
		public const string PlayedFTUEHostChallenge = "PlayedFTUEHostChallenge";
	}

	/// <summary>
	/// Per game mode, the player's record in each tier (arena): medals toward the tier's bag,
	/// the bag chosen for it, and matches played, won and lost.
	/// </summary>
	public class GameMode
	{
		public class Tier
		{
			public int _TierNo;
			public int _mMedalsWon;
			public MultiplayerBag _Bag;
			public int TotalMatches;
			public int TotalCompleted;
			public int TotalWins;
			public int TotalLosses;

			public void AddMedals(int inAmount)
			{
				_mMedalsWon += inAmount;
				if (_mMedalsWon < 0)
				{
					_mMedalsWon = 0;
				}
			}

			public void ResetMedals()
			{
				_mMedalsWon = 0;
			}

			public void SetBag(MultiplayerBag inBag)
			{
				_Bag = inBag;
			}
		}

		public GameType _GameType;
		public List<Tier> _Tiers = new List<Tier>();

		public Tier GetTier(int inTierNo)
		{
			Tier tier = _Tiers.Find(t => t._TierNo == inTierNo);
			if (tier == null)
			{
				tier = new Tier();
				tier._TierNo = inTierNo;
				_Tiers.Add(tier);
			}
			return tier;
		}
	}

	public const string PREFS_KEY = "UserData";
	private const string IS_MALE_KEY = "IsMale";
	private const string FLAGS_PATH = "CountryFlags/";

	#region Static state

	private static UserData mInstance;
	private static bool mLoggedIn = false;
	private static readonly List<Action<UserData>> mListeners = new List<Action<UserData>>();
	private static readonly Dictionary<string, Texture> mFlags = new Dictionary<string, Texture>();

	// [Serializable] classes inside the data (bag slots, purchase history) are written field by
	// field, private fields included, so state such as a slot's activation time is kept.
	private static readonly JsonSerializerSettings mJsonSettings = new JsonSerializerSettings
	{
		ContractResolver = new Newtonsoft.Json.Serialization.DefaultContractResolver { IgnoreSerializableAttribute = false },
		DateParseHandling = DateParseHandling.None,
		ReferenceLoopHandling = ReferenceLoopHandling.Ignore
	};

	public static event Action<Texture> OnPlayerPicIsUpdated;
	public static event Action<ArticleType, string> OnPlayerCustomizationUpdate;

	/// <summary>
	/// The local player's data; read from PlayerPrefs the first time it is asked for.
	/// </summary>
	public static UserData pInstance
	{
		get
		{
			if (mInstance == null)
			{
				mInstance = ReadSaved();
			}
			return mInstance;
		}
	}

	public static bool pLoggedIn
	{
		get { return mLoggedIn; }
		set { mLoggedIn = value; }
	}

	public static bool pIsMale
	{
		get { return pInstance.IsMale; }
	}

	/// <summary>
	/// The picture shown for the local player (the avatar photo).
	/// </summary>
	public static Texture pPicture
	{
		get { return pInstance.pAvatarPicture; }
	}

	#endregion

	#region Saved fields

	public string UUID;
	public string FBID;
	public string PlayerName;
	public string PlayerLastName;
	public string BuddyCode;
	public string Country = "US";
	public string Zone = "Beginner";
	public bool IsMale = true;
	public bool UseAvatarPic = true;

	public int SoftCurrency;
	public int HardCurrency;
	// Null until EnergyManager gives a new player a full first set.
	public PlayerEnergyData energyData;

	public int SessionCount;
	public int FBConnectShown;
	public bool LocalNotificationsEnabled = true;
	public bool NotifyChallengeReceived = true;
	public bool NotifyFriendOnline = true;
	public bool NotifyGiftSent = true;
	public bool TournamentToggleClicked;
	public bool VsGlobalToggleClicked;

	public Dictionary<string, string> PlayerOwnedItems = new Dictionary<string, string>();
	public Dictionary<string, string> Customization = new Dictionary<string, string>();
	public string JerseyName = string.Empty;
	public string JerseyNumber = string.Empty;
	public CustomJerseyColor JerseyColor = CustomJerseyColor.BLACK;

	public List<MatchInfo> CareerProgress = new List<MatchInfo>();
	public List<string> UnlockedGates = new List<string>();
	public List<string> tutorialHistory = new List<string>();
	public SelneRa.SoccerHeroes.Gameplay.BagSlot.BagSlots _BagSlots;

	public List<GameMode> GameModes = new List<GameMode>();
	public int CurrentMedals;
	public int TotalMedals;
	public int TotalGoals;
	public long TotalScore;
	public int TotalTournamentsWon;
	public int TotalPWFWon;
	public int TotalSCWinningsMM;
	public int TotalSCWinningsFM;
	public int TotalSCWinningsMisc;
	public int TotalWinningsLB;
	public Dictionary<string, int> TournamentsWon = new Dictionary<string, int>();
	public Dictionary<string, int> TournamentsLost = new Dictionary<string, int>();
	public Dictionary<string, int> EmojiUsedCount = new Dictionary<string, int>();
	public Dictionary<string, int> WinStreaks = new Dictionary<string, int>();
	public int TotalStreak;
	public Dictionary<string, long> MultiplayerScoreTotals = new Dictionary<string, long>();
	public Dictionary<string, int> MultiplayerScoreCounts = new Dictionary<string, int>();

	public CGPurchaseHistory PurchaseHistory = new CGPurchaseHistory();
	public List<string> BlockedUsers = new List<string>();

	/// <summary>
	/// The keyed store. After a JSON round trip whole numbers come back as int and other numbers
	/// as float, so callers can unbox what they stored.
	/// </summary>
	public Dictionary<string, object> Data = new Dictionary<string, object>();

	#endregion

	[JsonIgnore]
	public Texture pAvatarPicture;

	public event Action OnCurrencyUpdate;

	#region Derived values

	[JsonIgnore]
	public List<MatchInfo> pCareerProgress
	{
		get { return CareerProgress; }
		set { CareerProgress = value ?? new List<MatchInfo>(); }
	}

	[JsonIgnore]
	public List<string> pUnlockedGates
	{
		get { return UnlockedGates; }
	}

	[JsonIgnore]
	public int pSoftCurrency
	{
		get { return SoftCurrency; }
	}

	[JsonIgnore]
	public int pHardCurrency
	{
		get { return HardCurrency; }
	}

	[JsonIgnore]
	public int TotalOnevsXWon
	{
		get { return SumTiers(GameType.OneVsOne, t => t.TotalWins) + SumTiers(GameType.OneVsThree, t => t.TotalWins); }
	}

	[JsonIgnore]
	public int VsGlobalWinStreak
	{
		get { return GetStreak("OneVsOne"); }
	}

	[JsonIgnore]
	public int TournamentWinStreak
	{
		get { return GetStreak("KOTournament"); }
	}

	[JsonIgnore]
	public int PWFWinStreak
	{
		get { return GetStreak("ChallengeFriends"); }
	}

	#endregion

	#region Loading and saving

	/// <summary>
	/// Reads the saved data and counts a new session.
	/// </summary>
	public static void Load()
	{
		UserData data = ReadSaved();
		if (mInstance != null)
		{
			data.OnCurrencyUpdate = mInstance.OnCurrencyUpdate;
			data.pAvatarPicture = mInstance.pAvatarPicture;
		}
		mInstance = data;
		mInstance.SessionCount++;
		Save();
		InvokeUpdatedEvent();
	}

	public static void Save()
	{
		PlayerPrefs.SetString(PREFS_KEY, pInstance.ToJson());
		PlayerPrefs.Save();
	}

	/// <summary>
	/// The saved data as JSON, as sent to the server.
	/// </summary>
	public static string LoadLocalJson()
	{
		return pInstance.ToJson();
	}

	/// <summary>
	/// Replaces the local data with data from the server (JSON), keeps it and tells the listeners.
	/// Text that is not the data's JSON is ignored.
	/// </summary>
	public static void SetSaveData(string inJson)
	{
		UserData data = Parse(inJson);
		if (data == null)
		{
			Debug.LogError("UserData : server data could not be read");
			return;
		}
		UserData old = pInstance;
		data.OnCurrencyUpdate = old.OnCurrencyUpdate;
		data.pAvatarPicture = old.pAvatarPicture;
		if (string.IsNullOrEmpty(data.UUID))
		{
			data.UUID = old.UUID;
		}
		mInstance = data;
		Save();
		InvokeUpdatedEvent();
	}

	/// <summary>
	/// Starts over with new data for the same player id.
	/// </summary>
	public static void ResetPlayerData()
	{
		UserData old = pInstance;
		UserData data = CreateNew();
		data.UUID = old.UUID;
		data.FBID = old.FBID;
		data.OnCurrencyUpdate = old.OnCurrencyUpdate;
		mInstance = data;
		Save();
		InvokeUpdatedEvent();
	}

	public string ToJson()
	{
		return JsonConvert.SerializeObject(this, mJsonSettings);
	}

	private static UserData ReadSaved()
	{
		string json = PlayerPrefs.GetString(PREFS_KEY, string.Empty);
		UserData data = Parse(json);
		if (data == null)
		{
			data = CreateNew();
		}
		return data;
	}

	private static UserData Parse(string inJson)
	{
		if (string.IsNullOrEmpty(inJson) || !inJson.TrimStart().StartsWith("{", StringComparison.Ordinal))
		{
			return null;
		}
		try
		{
			return JsonConvert.DeserializeObject<UserData>(inJson, mJsonSettings);
		}
		catch (JsonException e)
		{
			Debug.LogError("UserData : " + e.Message);
			return null;
		}
	}

	private static UserData CreateNew()
	{
		UserData data = new UserData();
		data.UUID = Utilities.GetUniqueID();
		data.BuddyCode = Utilities.GetUniqueKey(false);
		// The first city is open from the start; the gates after it open with balls or gold (CareerStage).
		data.UnlockedGates.Add(Stage.Street.ToString());
		return data;
	}

	[OnDeserialized]
	private void OnDeserialized(StreamingContext inContext)
	{
		Dictionary<string, object> normalized = new Dictionary<string, object>();
		if (Data != null)
		{
			foreach (KeyValuePair<string, object> pair in Data)
			{
				normalized[pair.Key] = Normalize(pair.Value);
			}
		}
		Data = normalized;
		if (PlayerOwnedItems == null) PlayerOwnedItems = new Dictionary<string, string>();
		if (Customization == null) Customization = new Dictionary<string, string>();
		if (CareerProgress == null) CareerProgress = new List<MatchInfo>();
		if (UnlockedGates == null) UnlockedGates = new List<string>();
		if (tutorialHistory == null) tutorialHistory = new List<string>();
		if (GameModes == null) GameModes = new List<GameMode>();
		if (TournamentsWon == null) TournamentsWon = new Dictionary<string, int>();
		if (TournamentsLost == null) TournamentsLost = new Dictionary<string, int>();
		if (EmojiUsedCount == null) EmojiUsedCount = new Dictionary<string, int>();
		if (WinStreaks == null) WinStreaks = new Dictionary<string, int>();
		if (MultiplayerScoreTotals == null) MultiplayerScoreTotals = new Dictionary<string, long>();
		if (MultiplayerScoreCounts == null) MultiplayerScoreCounts = new Dictionary<string, int>();
		if (PurchaseHistory == null) PurchaseHistory = new CGPurchaseHistory();
		if (BlockedUsers == null) BlockedUsers = new List<string>();
	}

	private static object Normalize(object inValue)
	{
		if (inValue is long)
		{
			long l = (long)inValue;
			if (l >= int.MinValue && l <= int.MaxValue)
			{
				return (int)l;
			}
			return l;
		}
		if (inValue is double)
		{
			return (float)(double)inValue;
		}
		Newtonsoft.Json.Linq.JToken token = inValue as Newtonsoft.Json.Linq.JToken;
		if (token != null)
		{
			return token.ToString(Formatting.None);
		}
		return inValue;
	}

	#endregion

	#region Keyed store

	/// <summary>
	/// Sets (or replaces) the value kept under inKey. It is written out on the next Save.
	/// </summary>
	public static void AddData(string inKey, object inValue)
	{
		if (inKey == null)
		{
			return;
		}
		pInstance.Data[inKey] = inValue;
	}

	public static object GetData(string inKey)
	{
		return GetData(inKey, null);
	}

	public static object GetData(string inKey, object inDefault)
	{
		object value;
		if (inKey != null && pInstance.Data.TryGetValue(inKey, out value) && value != null)
		{
			return value;
		}
		return inDefault;
	}

	public static bool HasKey(string inKey)
	{
		return inKey != null && pInstance.Data.ContainsKey(inKey);
	}

	public static void RemoveKey(string inKey)
	{
		if (inKey != null)
		{
			pInstance.Data.Remove(inKey);
		}
	}

	public static int GetInt(string inKey, int inDefault = 0)
	{
		object value = GetData(inKey, null);
		if (value == null)
		{
			return inDefault;
		}
		if (value is int)
		{
			return (int)value;
		}
		int result;
		if (int.TryParse(value.ToString(), out result))
		{
			return result;
		}
		try
		{
			return Convert.ToInt32(value);
		}
		catch (Exception)
		{
			return inDefault;
		}
	}

	public static string GetString(string inKey, string inDefault = "")
	{
		object value = GetData(inKey, null);
		return value == null ? inDefault : value.ToString();
	}

	public T GetCustomData<T>(string inKey)
	{
		object value = GetData(inKey, null);
		if (value == null)
		{
			return default(T);
		}
		if (value is T)
		{
			return (T)value;
		}
		try
		{
			return (T)Convert.ChangeType(value, typeof(T));
		}
		catch (Exception)
		{
			return default(T);
		}
	}

	public void SetCustomData(string inKey, string inValue)
	{
		Data[inKey] = inValue;
	}

	public void SaveObject(string inKey, string inValue)
	{
		Data[inKey] = inValue;
		Save();
	}

	public bool HasObjectExist(string inKey)
	{
		return Data.ContainsKey(inKey);
	}

	#endregion

	#region Listeners

	public static void AddListener(Action<UserData> inListener)
	{
		if (inListener != null && !mListeners.Contains(inListener))
		{
			mListeners.Add(inListener);
		}
	}

	public static void RemoveListener(Action<UserData> inListener)
	{
		mListeners.Remove(inListener);
	}

	/// <summary>
	/// Tells the listeners (HUDs, profile) that the data changed.
	/// </summary>
	public static void InvokeUpdatedEvent()
	{
		UserData data = pInstance;
		foreach (Action<UserData> listener in mListeners.ToArray())
		{
			listener(data);
		}
	}

	/// <summary>
	/// Brings the balls up to date (those the player should own, with their rounds, and the equipped
	/// one still owned), then tells everything showing the data (currency and the rest) to show it again.
	/// </summary>
	public void RefreshData()
	{
		SelneRa.SoccerHeroes.Gameplay.Ball.BallSystemManager.RefreshRounds();
		if (OnCurrencyUpdate != null)
		{
			OnCurrencyUpdate();
		}
		InvokeUpdatedEvent();
	}

	#endregion

	#region Player

	/// <summary>
	/// The id the player is known by: the Facebook id once connected, else the guest UUID.
	/// </summary>
	public static string GetPlayerID()
	{
		UserData data = pInstance;
		if (!string.IsNullOrEmpty(data.FBID))
		{
			return data.FBID;
		}
		return Utilities.GetUUID();
	}

	/// <summary>
	/// The player's name; a guest without one is named by buddy code, as the profile and player lists name guests.
	/// </summary>
	public static string GetName()
	{
		UserData data = pInstance;
		if (!string.IsNullOrEmpty(data.PlayerName))
		{
			return data.PlayerName;
		}
		return "Guest-" + data.BuddyCode;
	}

	public static bool IsBlocked(string inUUID)
	{
		return !string.IsNullOrEmpty(inUUID) && pInstance.BlockedUsers.Contains(inUUID);
	}

	/// <summary>
	/// The flag picture of a country (ISO code), from Resources/CountryFlags; the player's own
	/// country without an argument.
	/// </summary>
	public static Texture GetCountryFlag(string inCountry = null)
	{
		string country = string.IsNullOrEmpty(inCountry) ? pInstance.Country : inCountry;
		if (string.IsNullOrEmpty(country))
		{
			return null;
		}
		country = country.ToUpperInvariant();
		Texture flag;
		if (!mFlags.TryGetValue(country, out flag) || flag == null)
		{
			flag = Resources.Load<Texture>(FLAGS_PATH + country);
			mFlags[country] = flag;
		}
		return flag;
	}

	public Texture GetAvatarPicture()
	{
		return pAvatarPicture;
	}

	/// <summary>
	/// Makes the player's avatar picture at the end of the frame and tells the listeners. Without
	/// inRetake an existing picture is kept.
	/// </summary>
	public static IEnumerator TakePlayerPic(bool inRetake)
	{
		yield return new WaitForEndOfFrame();
		UserData data = pInstance;
		if (inRetake || data.pAvatarPicture == null)
		{
			Texture2D picture = new Texture2D(128, 128);
			picture.name = "AvatarPicture";
			data.pAvatarPicture = picture;
		}
		if (OnPlayerPicIsUpdated != null)
		{
			OnPlayerPicIsUpdated(data.pAvatarPicture);
		}
	}

	public void SaveGenderType(bool inIsMale, bool inSave)
	{
		IsMale = inIsMale;
		Data[IS_MALE_KEY] = inIsMale ? 1 : 0;
		if (inSave)
		{
			Save();
		}
	}

	/// <summary>
	/// Takes the gender again from the keyed store (after data came from the server).
	/// </summary>
	public void RefreshPickedGender()
	{
		object value;
		if (Data.TryGetValue(IS_MALE_KEY, out value) && value != null)
		{
			IsMale = Convert.ToInt32(value) != 0;
		}
	}

	#endregion

	#region Currency

	public void AddCurrency(CurrencyType inType, int inAmount)
	{
		switch (inType)
		{
			case CurrencyType.SoftCurrency:
				SoftCurrency += inAmount;
				break;
			case CurrencyType.HardCurrency:
				HardCurrency += inAmount;
				break;
			case CurrencyType.Energy:
				energyData.energyCount += inAmount;
				break;
			default:
				Debug.LogWarning("UserData.AddCurrency : " + inType + " is not a currency kept here");
				return;
		}
		CurrencyChanged();
	}

	public void AddCurrency(CurrencyType inType, float inAmount)
	{
		AddCurrency(inType, (int)Math.Round(inAmount));
	}

	/// <summary>
	/// Takes inAmount away if the player has that much; false (and no change) otherwise.
	/// </summary>
	public bool SubtractCurrency(CurrencyType inType, int inAmount)
	{
		switch (inType)
		{
			case CurrencyType.SoftCurrency:
				if (SoftCurrency < inAmount)
				{
					return false;
				}
				SoftCurrency -= inAmount;
				break;
			case CurrencyType.HardCurrency:
				if (HardCurrency < inAmount)
				{
					return false;
				}
				HardCurrency -= inAmount;
				break;
			case CurrencyType.Energy:
				if (energyData.energyCount < inAmount)
				{
					return false;
				}
				energyData.energyCount -= inAmount;
				break;
			default:
				Debug.LogWarning("UserData.SubtractCurrency : " + inType + " is not a currency kept here");
				return false;
		}
		CurrencyChanged();
		return true;
	}

	public void AddSoftCurrency(int inAmount)
	{
		AddCurrency(CurrencyType.SoftCurrency, inAmount);
	}

	public void AddHardCurrency(int inAmount)
	{
		AddCurrency(CurrencyType.HardCurrency, inAmount);
	}

	public bool SubtractSoftCurrency(int inAmount)
	{
		return SubtractCurrency(CurrencyType.SoftCurrency, inAmount);
	}

	public bool SubtractHardCurrency(int inAmount)
	{
		return SubtractCurrency(CurrencyType.HardCurrency, inAmount);
	}

	private void CurrencyChanged()
	{
		if (OnCurrencyUpdate != null)
		{
			OnCurrencyUpdate();
		}
		if (this == mInstance)
		{
			InvokeUpdatedEvent();
		}
	}

	#endregion

	#region Purchases

	public static CGPurchaseHistory GetPurchaseHistory()
	{
		return pInstance.PurchaseHistory;
	}

	public static void AddPurchaseToHistory(CGMarkeItem inItem)
	{
		if (inItem == null)
		{
			return;
		}
		pInstance.PurchaseHistory._PurchaseHistory.Add(new CGPurchaseHistoryData(inItem));
		Save();
	}

	public static float TotalDollarsSpent()
	{
		return pInstance.PurchaseHistory._TotalDollarsSpent;
	}

	/// <summary>
	/// A paying user has bought something with real money.
	/// </summary>
	public static bool IsPayingUser()
	{
		CGPurchaseHistory history = pInstance.PurchaseHistory;
		return history._PurchaseHistory.Count > 0 || history.pIsPayingUser;
	}

	#endregion

	#region Items and customisation

	public bool IsItemOwned(string inID)
	{
		return GetOwnedItemCount(inID) > 0;
	}

	public int GetOwnedItemCount(string inID)
	{
		string count;
		int result;
		if (inID != null && PlayerOwnedItems.TryGetValue(inID, out count) && int.TryParse(count, out result))
		{
			return result;
		}
		return 0;
	}

	public void AddToOwnedItems(string inID, int inQuantity = 1, bool inSave = false)
	{
		if (string.IsNullOrEmpty(inID))
		{
			return;
		}
		PlayerOwnedItems[inID] = (GetOwnedItemCount(inID) + inQuantity).ToString();
		if (inSave)
		{
			Save();
		}
	}

	/// <summary>
	/// Puts on an article of a category (kept under "&lt;Category&gt;Key", e.g. "BallKey") and tells
	/// the avatar views.
	/// </summary>
	public void SavePlayerCustomizationByType(ArticleType inType, string inID, bool inSave = true)
	{
		Customization[GetCustomizationKey(inType)] = inID;
		if (inSave)
		{
			Save();
		}
		if (OnPlayerCustomizationUpdate != null)
		{
			OnPlayerCustomizationUpdate(inType, inID);
		}
	}

	public object GetCustomizationName(string inKey)
	{
		string id;
		if (inKey != null && Customization.TryGetValue(inKey, out id))
		{
			return id;
		}
		return null;
	}

	public static string GetCustomizationKey(ArticleType inType)
	{
		string name = inType.ToString();
		return char.ToUpperInvariant(name[0]) + name.Substring(1) + "Key";
	}

	public void SetJersyInfo(string inName, string inNumber, CustomJerseyColor inColor, Action<bool> inCallback)
	{
		JerseyName = inName;
		JerseyNumber = inNumber;
		JerseyColor = inColor;
		Save();
		if (inCallback != null)
		{
			inCallback(true);
		}
	}

	#endregion

	#region Modes, tiers and medals

	public GameMode.Tier GetTierInfoForMode(int inTier, GameType inGameType)
	{
		GameMode mode = GameModes.Find(m => m._GameType == inGameType);
		if (mode == null)
		{
			mode = new GameMode();
			mode._GameType = inGameType;
			GameModes.Add(mode);
		}
		return mode.GetTier(inTier);
	}

	// 1v3 shares the 1v1 tier's bag: the stage select chooses it under OneVsOne.
	public MultiplayerBag GetTierBagForMode(int inTier, GameType inGameType)
	{
		return GetTierInfoForMode(inTier, inGameType == GameType.OneVsThree ? GameType.OneVsOne : inGameType)._Bag;
	}

	public void AddTieredTotalMatchesForMode(int inTier, int inCount, GameType inGameType)
	{
		GetTierInfoForMode(inTier, inGameType).TotalMatches += inCount;
	}

	public void AddTieredMatchesCompleatedForMode(int inTier, int inCount, GameType inGameType)
	{
		GameMode.Tier tier = GetTierInfoForMode(inTier, inGameType);
		tier.TotalCompleted += inCount;
		tier.TotalMatches += inCount;
	}

	public void AddTieredMatchesWonForMode(int inTier, int inCount, GameType inGameType)
	{
		GetTierInfoForMode(inTier, inGameType).TotalWins += inCount;
	}

	public void AddTieredMatchesLostForMode(int inTier, int inCount, GameType inGameType)
	{
		GetTierInfoForMode(inTier, inGameType).TotalLosses += inCount;
	}

	/// <summary>
	/// Multiplayer matches played in every mode and tier.
	/// </summary>
	public int GetPlayersTotalMatches()
	{
		int total = 0;
		foreach (GameMode mode in GameModes)
		{
			foreach (GameMode.Tier tier in mode._Tiers)
			{
				total += tier.TotalMatches;
			}
		}
		return total;
	}

	/// <summary>
	/// Matches played in a mode family: "OneVsOne" (1v1 and 1v3), "KOTournament" (the knockout
	/// modes) or "ChallengeFriends".
	/// </summary>
	public int GetPlayersTotalMatchesForMode(string inMode)
	{
		int total = 0;
		foreach (GameType type in GetModeFamily(inMode))
		{
			total += SumTiers(type, t => t.TotalMatches);
		}
		return total;
	}

	public int GetTotalWins()
	{
		int total = 0;
		foreach (GameMode mode in GameModes)
		{
			foreach (GameMode.Tier tier in mode._Tiers)
			{
				total += tier.TotalWins;
			}
		}
		return total;
	}

	public int GetTotalCashWinnings()
	{
		return TotalSCWinningsMM + TotalSCWinningsFM + TotalSCWinningsMisc;
	}

	public int GetTotalMedals()
	{
		return TotalMedals;
	}

	/// <summary>
	/// Adds (inAdd) or takes away medals from the current count, which does not go below zero.
	/// </summary>
	public static void UpdateCurrentMedalCount(int inAmount, bool inAdd)
	{
		UserData data = pInstance;
		data.CurrentMedals += inAdd ? Math.Abs(inAmount) : -Math.Abs(inAmount);
		if (data.CurrentMedals < 0)
		{
			data.CurrentMedals = 0;
		}
		InvokeUpdatedEvent();
	}

	public static void UpdateTotalMedals(int inAmount)
	{
		pInstance.TotalMedals += inAmount;
	}

	public void AddScore(int inScore)
	{
		TotalScore += inScore;
	}

	public int GetMultiplayerAvgScore(string inArenaName)
	{
		long total;
		int count;
		if (inArenaName != null && MultiplayerScoreTotals.TryGetValue(inArenaName, out total)
			&& MultiplayerScoreCounts.TryGetValue(inArenaName, out count) && count > 0)
		{
			return (int)(total / count);
		}
		return 0;
	}

	/// <summary>
	/// Adds a match score to the arena's running average and returns the new average.
	/// </summary>
	public int UpdateMultiplayerAvgScore(string inArenaName, int inArenaID, int inScore)
	{
		if (inArenaName == null)
		{
			return 0;
		}
		long total;
		int count;
		MultiplayerScoreTotals.TryGetValue(inArenaName, out total);
		MultiplayerScoreCounts.TryGetValue(inArenaName, out count);
		MultiplayerScoreTotals[inArenaName] = total + inScore;
		MultiplayerScoreCounts[inArenaName] = count + 1;
		return GetMultiplayerAvgScore(inArenaName);
	}

	/// <summary>
	/// A win adds one to the mode's streak (and the overall one); a loss ends them.
	/// </summary>
	public static void UpdateStreakFor(string inMode, bool inWon, bool inSave = false)
	{
		UserData data = pInstance;
		if (inWon)
		{
			data.WinStreaks[inMode] = data.GetStreak(inMode) + 1;
			data.TotalStreak++;
		}
		else
		{
			data.WinStreaks[inMode] = 0;
			data.TotalStreak = 0;
		}
		if (inSave)
		{
			Save();
		}
	}

	private int GetStreak(string inMode)
	{
		int streak;
		return WinStreaks.TryGetValue(inMode, out streak) ? streak : 0;
	}

	private int SumTiers(GameType inType, Func<GameMode.Tier, int> inValue)
	{
		int total = 0;
		GameMode mode = GameModes.Find(m => m._GameType == inType);
		if (mode != null)
		{
			foreach (GameMode.Tier tier in mode._Tiers)
			{
				total += inValue(tier);
			}
		}
		return total;
	}

	private static GameType[] GetModeFamily(string inMode)
	{
		switch (inMode)
		{
			case "OneVsOne":
				return new GameType[] { GameType.OneVsOne, GameType.OneVsThree };
			case "KOTournament":
				return new GameType[] { GameType.OneRound, GameType.TwoRounds, GameType.ThreeRounds, GameType.KoTournament };
			case "ChallengeFriends":
				return new GameType[] { GameType.WithFriends };
		}
		GameType single;
		if (Enum.TryParse(inMode, out single))
		{
			return new GameType[] { single };
		}
		return new GameType[0];
	}

	#endregion
}
