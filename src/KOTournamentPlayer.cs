/*
 * Holds one player's state for a knockout tournament match as named player properties, read and
 * written through GetProperty and SetProperty. OnShotEnd folds a finished shot into score,
 * multiplier, combo and counters. OnPropertiesUpdated raises OnShotCompleted, OnNewBallSelect or
 * OnChatMessageReceived for whichever keys appear in an update. For the local player, Init
 * publishes the avatar outfit as JSON, Start and OnDestroy attach and detach a customisation
 * listener that publishes a newly picked ball, and SendChatMessage also counts the message and
 * reports it to analytics.
 */
using System.Collections.Generic;
using SelneRa;
using SelneRa.Gameplay;
using SelneRa.Gameplay.KOTournament;
using SelneRa.Networking;
using SelneRa.SoccerHeroes.Gameplay.Avatar;
using UnityEngine;

public class KOTournamentPlayer : CGKOTournamentPlayer {
	// keys
	public const string GMNPY_PROPKEY_NewBall = "new_ball_equipped";
	public const string CustomisedAvatarKey = "CusAv";
	const string CurrentShotScoreKey = "CSS";
	const string MedalKey = "MK";
	const string AvgScoreKey = "ASK";
	const string GoalsScoredKey = "GLSR";
	const string TotalShotsKey = "PLTSK";
	const string MaxComboKey = "PLMC";
	protected const string CurrentMultiplierKey = "CMS";
	protected const string MultiplierProgressKey = "MPK";
	protected const string ChatMessageKey = "CHMSG";
	// Events
	public System.Action<KOTournamentPlayer, int> OnShotCompleted;
	/// <summary>
	/// Each event is raised from OnPropertiesUpdated only when an attached handler exists and the
	/// update contains the matching key.
	/// </summary>
	public System.Action<KOTournamentPlayer> OnNewBallSelect;
	public System.Action<string> OnChatMessageReceived;

	/// <summary>
	/// Filled once, on the first property update that finds a non-empty CountryID, and then kept;
	/// GetCountry returns null until then.
	/// </summary>
	protected Texture CountryTexture;

	/// <summary>
	/// Holds only the last shot's points, not a running total; its key appearing in an update is
	/// what raises OnShotCompleted.
	/// </summary>
	protected int CurrentShotScore { get { return GetProperty<int> (CurrentShotScoreKey); } set { SetProperty (CurrentShotScoreKey, value); } }

	protected int CurrentMultiplier { get { return GetProperty<int> (CurrentMultiplierKey); } set { SetProperty (CurrentMultiplierKey, value); } }

	protected float MultiplierProgressValue { get { return GetProperty<float> (MultiplierProgressKey); } set { SetProperty (MultiplierProgressKey, value); } }

	public int GoalsScored { get { return GetProperty<int> (GoalsScoredKey); } set { SetProperty (GoalsScoredKey, value); } }

	public int TotalShots { get { return GetProperty<int> (TotalShotsKey); } set { SetProperty (TotalShotsKey, value); } }

	public int MaxCombo { get { return GetProperty<int> (MaxComboKey); } set { SetProperty (MaxComboKey, value); } }

	public int CurrentMedal { get { return GetProperty<int> (MedalKey); } set { SetProperty (MedalKey, value); } }

	public int AvgScore { get { return GetProperty<int> (AvgScoreKey); } set { SetProperty (AvgScoreKey, value); } }

	/// <summary>
	/// There is no setter; OnPlayerCustomizationUpdate writes this value through SetProperty under
	/// the same key.
	/// </summary>
	public string pNewEquippedBallID {
		get { return GetProperty<string> (GMNPY_PROPKEY_NewBall); }
	}

	/// <summary>
	/// The private setter means SendChatMessage is the only writer here.
	/// </summary>
	public string CurrentChatMessage { get { return GetProperty<string> (ChatMessageKey); } private set { SetProperty (ChatMessageKey, value); } }

	//Use this for the profile picture in game
	protected Texture mAvatarPicture;
	/// <summary>
	/// Init sets this only for the local player; for other players it stays null unless a caller
	/// assigns it.
	/// </summary>
	public Texture pAvatarPicture {
		get {
			return mAvatarPicture;
		}
		set {
			mAvatarPicture = value;
		}
	}

	protected KOPlayerAvatarData mAvatarData;
	protected PicSource mPicSource;

	public PicSource PicSource {
		get {
			return mPicSource;
		}
		set {
			mPicSource = value;
		}
	}

	/// <summary>
	/// The getter parses the JSON once and caches it; a missing key gives null and is parsed again
	/// on the next read. The setter writes only the property, so a read after a set returns the
	/// earlier cached object if one was already parsed.
	/// </summary>
	public KOPlayerAvatarData CustomisedAvatarData {
		get {
			if (mAvatarData == null) {
				var json = GetProperty<string> (CustomisedAvatarKey, null);
				mAvatarData = json == null ? null : json.FromJson<KOPlayerAvatarData> ();
			}
			return mAvatarData;
		}
		set {
			SetProperty (CustomisedAvatarKey, JsonUtility.ToJson (value));
		}
	}

	public override void Init () {
		base.Init ();
		if (IsLocal) {
			// Setting the CustomisedAvatarData when there is a UserData
			CustomisedAvatarData = GetLocalPlayerAvatarData ();
			//Setting pAvatarPicture only if the player is local player. Because we dont need to update others picture as its defined till app runtime.
			pAvatarPicture = UserData.pPicture;

		}
	}

	/// <summary>
	/// Multiplier and progress restart at 1, not 0. CurrentMedal and AvgScore are left as they are.
	/// </summary>
	public override void Reset () {
		base.Reset ();
		CurrentShotScore = 0;
		CurrentMultiplier = 1;
		MultiplierProgressValue = 1f;
		GoalsScored = 0;
		TotalShots = 0;
		MaxCombo = 0;
	}

	/// <summary>
	/// Example: Score 100, shotScore 30, multiplier 2, progress 3.7 with MaxCombo 3 gives Score
	/// 130, CurrentMultiplier 2, and MaxCombo set to 3 again, because the float is truncated. A
	/// shot worth 0 still counts in TotalShots but not in GoalsScored.
	/// </summary>
	public void OnShotEnd (int shotScore, int multiplier, float multiplierProgressValue) {
		Score += shotScore; // Update the total score
		MultiplierProgressValue = multiplierProgressValue;
		if (multiplier != CurrentMultiplier) {
			CurrentMultiplier = multiplier;
		}
		if (multiplierProgressValue > MaxCombo) {
			MaxCombo = (int) multiplierProgressValue;
		}
		CurrentShotScore = shotScore; // Set the current shot score
		TotalShots++;
		if (shotScore > 0) {
			GoalsScored++;
		}
	}

	/// <summary>
	/// The base handler runs first. Each event below checks its own key, so one update can raise
	/// several events or none.
	/// </summary>
	protected override void OnPropertiesUpdated (Dictionary<string,object> updatedproperties) {
		base.OnPropertiesUpdated (updatedproperties);
		if(OnShotCompleted != null && updatedproperties.ContainsKey (CurrentShotScoreKey)) {
			OnShotCompleted (this , CurrentShotScore);
		}
		if(CountryTexture == null && !string.IsNullOrEmpty (CountryID)) {
			CountryTexture = UserData.GetCountryFlag (CountryID);
		}

		if(updatedproperties.ContainsKey(GMNPY_PROPKEY_NewBall) 
			&& OnNewBallSelect != null){
			OnNewBallSelect(this);
		}

		if (updatedproperties.ContainsKey (ChatMessageKey) && OnChatMessageReceived != null) {
			OnChatMessageReceived (CurrentChatMessage);
		}

	}

	/// <summary>
	/// Gets the multiplier progress value.
	/// </summary>
	/// <returns>The multiplier progress value.</returns>
	public float GetMultiplierProgressValue () {
		return MultiplierProgressValue;
	}
	/// <summary>
	/// Gets the current multiplier.
	/// </summary>
	/// <returns>The current multiplier.</returns>
	public int GetCurrentMultiplier () {
		return CurrentMultiplier;
	}

	void Start () {
		if (IsLocal) {
			// Only the local player will be notified to change the article by that article type
			UserData.OnPlayerCustomizationUpdate += OnPlayerCustomizationUpdate;
		}
	}

	void OnDestroy () {
		if (IsLocal) {
			// Only the local player will be notified to change the article by that article type
			UserData.OnPlayerCustomizationUpdate -= OnPlayerCustomizationUpdate;
		}
	}

	/// <summary>
	/// Starts from empty-string ids, so with no Mannequin every slot stays empty. Article types
	/// outside the switch are ignored, and a later article of the same type overwrites an earlier
	/// one. The local mAvatarData shadows the field, so the cached value is not touched.
	/// </summary>
	KOPlayerAvatarData GetLocalPlayerAvatarData () {
		List<AbstractArticle> articleSet = null;
		if (Mannequin.Instance != null) {
			articleSet = Mannequin.Instance.GetArticleList ();
		}
		KOPlayerAvatarData mAvatarData = new KOPlayerAvatarData ();
		if (articleSet != null) {
			foreach (var eachArticle in articleSet) {
				switch (eachArticle.type) {
					case ArticleType.shirt:
						mAvatarData._ShirtId = eachArticle.ID;
						break;
					case ArticleType.shorts:
						mAvatarData._ShortsId = eachArticle.ID;
						break;
					case ArticleType.socks:
						mAvatarData._SocksId = eachArticle.ID;
						break;
					case ArticleType.hair:
						mAvatarData._HairId = eachArticle.ID;
						break;
					case ArticleType.shoes:
						mAvatarData._ShoesId = eachArticle.ID;
						break;
					case ArticleType.skin:
						mAvatarData._SkinId = eachArticle.ID;
						break;
					case ArticleType.ball:
						mAvatarData._BallId = eachArticle.ID;
						break;
					case ArticleType.face:
						mAvatarData._FaceId = eachArticle.ID;
						break;
				}
			}
		}
		// Gender always comes from AvatarManager, replacing the "Male" default.
		mAvatarData._Gender = AvatarManager.GetCurrentGender ();
		return mAvatarData;
	}

	//Setting the ball of that player from the customizeData sent by the player
	void OnPlayerCustomizationUpdate (ArticleType type, string ID) {
		if (type == ArticleType.ball) {
			//We need to update the ball only
			if (CatalogueManager.GetArticleByID (type, ID) != null) {
				Log ("Player picked a new ball of ID : " + ID
					, CGDebug.Mask.Gameplay
					, "Player"
				);

				SetProperty (GMNPY_PROPKEY_NewBall, ID);
			}
		}
	}

	public Texture GetCountry () {
		return CountryTexture;
	}
	/*
	 * Chat Message region + Analytics 
	 */
	public void SendChatMessage (string chatMsgKey) {
		CurrentChatMessage = chatMsgKey;
		if (IsLocal) {
			RecordChatEvents (chatMsgKey);
		}
	}
	private void RecordChatEvents (string chatMsgKey) {
		if (UserData.pInstance.EmojiUsedCount.ContainsKey (chatMsgKey)) {
			UserData.pInstance.EmojiUsedCount [chatMsgKey]++;
		} else {
			UserData.pInstance.EmojiUsedCount.Add (chatMsgKey, 1);
		}
		Dictionary<string, object> eventParams = new Dictionary<string, object> ();
		if (CGMatch.pCurrentMatch == null) {
			eventParams.Add ("room_hash_key", "currentMatchNull");
			eventParams.Add ("chatMsgKey", chatMsgKey);
		} else {
			List<KOTournamentPlayer> listPlayers = CGMatch.pCurrentMatch.GetPlayersInMatch<KOTournamentPlayer> ();
			//Build player ID hash string
			string roomProp = CGMultiplayerManager.GetRoomProperty<string> ("room_hash_key", "abcd1234");
			for (int i = 0; i < listPlayers.Count; i++) {
				roomProp += listPlayers [i].UserID;
			}
			eventParams.Add ("room_hash_key", roomProp);
			eventParams.Add ("chatMsgKey", chatMsgKey);
			//Build "emojiPlacement"
			string emoPlace = "cutScene";
			// Any status past Ready is treated as post-match. A null winner is reported as a loss.
			if (pStatus > Status.Ready) {
				emoPlace = "postMatchWon";
				//Am I the loser?
				var winner = CGMatch.pCurrentMatch.GetWinner ();
				if (winner == null || !winner.IsLocal)
					emoPlace = "postMatchLost";
			}
			//Build "playersType"
			int numRealPlayers = 0;
			foreach (CGKOTournamentPlayer player in listPlayers) {
				if (!player.IsBot)
					numRealPlayers++;
			}
			// Example: two players with one bot gives 1 real player, so "bots_and_realplayers". An
			// empty list gives 0 == 0, so "only_realplayers".
			string playersType = "only_bots";
			if (numRealPlayers == listPlayers.Count) {
				playersType = "only_realplayers";
			} else if (numRealPlayers != 0 && numRealPlayers < listPlayers.Count) {
				playersType = "bots_and_realplayers";
			}
			eventParams.Add (CGAnalyticEventsData.pInstance._PlayersType_Params, playersType);
			eventParams.Add ("emojiPlacement", emoPlace);
		}
		// The mode comes from the current FSM state name; any other state falls back to
		// "vs_global".
		string _mode = "vs_global";
		if (DalvarenFSM.pInstance.current.name == "KOTournament") {
			_mode = "tournaments";
		} else if (DalvarenFSM.pInstance.current.name == "ChallengeFriends") {
			_mode = "vs_friends";
		}
		eventParams.Add (CGAnalyticEventsData.pInstance._GameMode_Params, _mode);

		CGAnalyticsManager.SendCustomEvent ("emojiSent", eventParams);
		// Called on every chat message sent by the local player, adding one step each time.
		CGGooglePlayAchievementManager.Instance.IncrementAchievement ((int)CGGooglePlayAchievementManager.Achievements.Achievement_first_emoji_sent, 1);


	}

	/// <summary>
	/// JsonUtility serializes these public fields for CustomisedAvatarData; an empty id means no
	/// article was found for that slot.
	/// </summary>
	public class KOPlayerAvatarData {
		public string _SkinId = string.Empty;
		public string _HairId = string.Empty;
		public string _ShirtId = string.Empty;
		public string _ShortsId = string.Empty;
		public string _SocksId = string.Empty;
		public string _ShoesId = string.Empty;
		public string _BallId = string.Empty;
		public string _FaceId = string.Empty;
		public string _Gender = "Male";
	}

}
