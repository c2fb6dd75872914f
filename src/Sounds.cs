/*
 * Collects sound and voice-over names as constants and static read-only arrays for the audio
 * controllers to pass to AudioController, such as CrowdAudioController's per-stage kick-fail and
 * loyalty choices and PowerupAudioController's booster sounds. readonly fixes only each array
 * reference; the elements stay writable.
 */
using SelneRa;

public class Sounds
{
	// SFX
	public const string KickFailStreet = "CrowdDisappointed";

	/// <summary>
	/// Per-stage song and high-drone names; CrowdAudioController reads those two from the
	/// CrowdAudio asset instead.
	/// </summary>
	public const string SongStreet = "Music_Env_Street";
	public const string DroneHighStreet = "Env_Street";

	public const string KickFailIndoor = "JuniorCrowdDisappointed";

	public const string SongIndoor = "Music_Env_Indoor";
	public const string DroneHighIndoor = "Env_Indoor";

	/// <summary>
	/// Shared by the FTUE and National stages in CrowdAudioController.
	/// </summary>
	public const string KickFailNational = "WorldCupCrowdAwwMedium";

	public const string SongNational = "Music_Env_National";
	public const string DroneHighNational = "Env_National";

	public const string SongSea = "Music_Env_Sea";
	public const string DroneHighSea = "Env_Sea";

	public const string CarFireLoop = "CarFireLoop";

	public const string UnlockingBallLandsOnStage = "New_Stage_Unlocking_Ball_Lands_On_Stage";
	
	public const string BallUnlockingLoop = "New_Stage_Unlocking_Ball_Moving_Loop";
	
	public const string LockedStage = "Stage_Locked";
	
	/// <summary>
	/// Goal-burst sounds that PowerupAudioController.PlayGoalSFX plays when the matching power-up
	/// was used.
	/// </summary>
	public const string FireBallUsed = "FireballAsplode";
	public const string IceBallUsed = "IceballShatter";
	public const string MultiBallUsed = "MultiballAsplode";

	/// <summary>
	/// Started as looping music on the first Fireball selection and stopped by StopMusic on the
	/// next kick or DeInit.
	/// </summary>
	public const string FireBallBurningLoop = "FireballBurningLoop";
	
	/// <summary>
	/// Played on kick for each flagged power-up.
	/// </summary>
	public const string FireBallFlying = "FireballFlying";
	public const string IceBallFlying = "IceballFlying";
	public const string MultiBallFlying = "MultiballFlying";
	
	public const string SelectingComboBooster = "Booster_Combo_Variation";
	
	/// <summary>
	/// Played on every matching AddPower call, unlike the burning loop.
	/// </summary>
	public const string SelectingFireBooster = "Booster_Fire";
	public const string SelectingIceBooster = "Booster_Freezeball";
	public const string SelectingMultiBooster = "Booster_Multiball";
	
	public const string FireBallIgnite = "FireballIgnite";
	public const string IceBallFreeze = "IceBallFreeze";
	public const string MultiBallIgnite = "MultiballIgnite";
	
	public const string PutOnHat = "Put_On_Hat";
	
	public const string MainMenuMusicIntro = "Hit_The_Floor_15s_Intro";

	public const string MainMenuMusicLoop = "Hit_The_Floor_30s_Loop";
	
	public const string BagFalls = "Bag_Falls";
	public const string BagTapFirst = "Bag_First_Tap";
	public const string BagTapAdditonal = "Bag_Tap_Additional";
	public const string BagMeterFillingLoop = "Bag_Meter_Filling_Up_Loop";
	public const string BagMeterHitsTop = "Bag_Meter_Hits_Top";
	public const string CashLoop = "Get_Cash_Loop";
	public const string Joker = "Joker_7";
	public const string PurchaseWithGold = "Purchase_With_Gold";
	
	public const string SinglePlayerScoreFillUp = "Stage_Complete_Score_Fillup";
	public const string StarPing = "FreeS_glass_ping";
	
	public const string MatchFound = "Tournament_Match_Found";
	public const string SearchingForOpponetLoop = "Versus_Searching_For_Opponent_Loop";
	
	public const string Lose = "Stage_Lose";
	public const string Win = "Stage_Win";
	public const string CountDown = "Timer_Countdown";
	public const string TimesUp = "Times_Up";
	
	/// <summary>
	/// Empty, so CrowdAudioController never starts its loyalty coroutine on the stages that use it:
	/// Street, SnowCliff and OverSea.
	/// </summary>
	public static readonly string[] LoyaltyStreet = new string[]
	{
	};
	
	/// <summary>
	/// A single entry, so the loyalty picker always plays it.
	/// </summary>
	public static readonly string[] LoyaltyIndoor = new string[]
	{
		"JuniorLeagueClaps"
	};
	
	/// <summary>
	/// The loyalty picker's index range gives each of these three names a chance.
	/// </summary>
	public static readonly string[] LoyaltyNational = new string[]
	{
		"NationalLeagueClaps",
		"AirHornSteady",
		"AirHornRapid"
	};

	public static readonly string[] MatchLoseVOs = new string[]
	{
		"VO_Good_Effort_8",
		"VO_Give_It_Another_Go_6",
		"VO_Try_Again_Mate_1",
		"VO_Unlucky_6"
	};

	public static readonly string[] MatchWonVOs = new string[]
	{
		"VO_Well_Played_12",
		"VO_Bravo_2",
		"VO_Great_Game_7",
		"VO_Great_Win_6",
		"VO_Impressive_1",
		"VO_Nice_Win_1",
		"VO_What_A_Finish_2"
	};
};
