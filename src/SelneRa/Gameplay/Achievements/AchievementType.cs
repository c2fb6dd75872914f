namespace SelneRa.Gameplay.Achievements
{
	/// <summary>
	/// The game's achievements. The league members from League3_NormalMode1st on must stay
	/// consecutive: CGAchievementManager.SetLeagueAchievements adds a league index to it.
	/// </summary>
	public enum AchievementType
	{
		FirstWin = 0,
		ScoreGoals,
		Perfection,
		Perfectionist,
		NoShotsMissed,
		MaxComboOnce,
		MaxComboMultipleTimes,
		FirstTimeBoosterUse,
		UseAllBoosters,
		GrandMaster_Booster,
		CustomizeAvatar,
		CollectAvatarItems,
		CollectBags,
		CompleteOneCity,
		Explorer,
		PlaySpinner,
		AddFriends,
		SendGifts,
		ShareVictory,
		WinAgainstFriends,
		GrandMaster_FriendsLostTo,
		ChallengeRandomPlayer,
		PlayLiveMatch,
		WinLiveMatches,
		OnevsOneWinStreak3,
		PerfectShield3,
		LoseMatchAndWinRematch,
		GetEven,
		Domination,
		Unstoppable,
		WinTournaments,
		League3_NormalMode1st,
		League4_NormalMode1st,
		League5_NormalMode1st,
		League6_NormalMode1st,
		League7_NormalMode1st
	}

	/// <summary>
	/// Lets an achievement report itself: AchievementType.SendGifts.SetAchievement(n).
	/// </summary>
	public static class AchievementTypeExtensions
	{
		public static void SetAchievement(this AchievementType inType, int inValue = 1)
		{
			CGAchievementManager.SetAchievement(inType, inValue);
		}
	}
}
