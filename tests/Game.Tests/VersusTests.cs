using SelneRa;
using SelneRa.Gameplay;
using SelneRa.SoccerHeroes.Gameplay.MedalSystem;
using Xunit;

// Jobs J20-J21: the versus mode's stage selection, its arena pick joining the offline room where the
// game's own bot takes the other seat and plays its shots on the 1v1 HUD; the medals of a win and a
// loss by the tier's rules, and what they unlock.
public class VersusTests : HostTest
{
	[Fact]
	public void ArenaPickJoinsARoomWhereABotPlaysTheMatch()
	{
		GameHost.Start(mDataPath);
		Assert.True(GameHost.RunUntilState("MainMenu", 3000));
		// A player past the basics tutorial (J03), whose first match against a bot it is.
		Data.Persistent.MarkTutorialComplete("TutorialvsBot");

		UserData.pInstance.AddCurrency(CurrencyType.SoftCurrency, 100);
		Assert.True(PlayerCommands.Tap("_VersusButton"));
		PlayerCommands.Wait(3f);
		Assert.Equal("OneVsOne", GameHost.pCurrentState);
		Assert.True(PlayerCommands.Tap("Street"));
		PlayerCommands.Wait(20f);

		// The fee and a loss are booked when the match begins; the bot scores its planned shots.
		Assert.Equal(0, UserData.pInstance.SoftCurrency);
		Assert.Equal(1, UserData.pInstance.GetTierInfoForMode(0, GameType.OneVsOne).TotalLosses);
		Assert.Equal(2, PlayerManager.Players.Count);
		Player bot = PlayerManager.Players.Find(p => p.IsBot);
		Assert.Equal(Player.Status.StartedPlaying, PlayerManager.GetLocalPlayer<KOTournamentPlayer>().pStatus);
		Assert.True(GuiSingleton<UiHudOneVsOne>.Instance.isShown);
		PlayerCommands.Wait(60f);
		Assert.True(bot.Score > 0);
		Assert.Equal(Player.Status.Ended, bot.pStatus);
	}

	[Fact]
	public void WinsAndLossesMoveMedalsByTheTierRulesAndUnlockTiersModesAndBags()
	{
		GameHost.Start(mDataPath);
		Assert.True(GameHost.RunUntilState("MainMenu", 3000));

		// medal_system_rule_set.xml: tier 0 of 1v1 gives 10 for a win and takes 2 for a loss; tier 1
		// opens at 50 medals, 1v3 at 30.
		Assert.Equal(10, MedalSystemManager.GetAmountOnWinForMode(GameType.OneVsOne, 0));
		Assert.Equal(2, MedalSystemManager.GetAmountOnLoseForMode(GameType.OneVsOne, 0));
		Assert.Equal(50, MedalSystemManager.GetTotalAmountToUnlockTier(1, GameType.OneVsOne));
		Assert.Equal(30, MedalSystemManager.GetRequiredQuanitityToUnlockMode(GameType.OneVsThree));

		// A loss, then wins, as the match manager books them.
		MedalSystemManager.AddOrDeductCurrentAmount(2, false);
		Assert.Equal(0, MedalSystemManager.GetCurrentMedalCount());
		for (int i = 0; i < 5; i++)
		{
			MedalSystemManager.AddAmountForTier(0, GameType.OneVsOne);
			MedalSystemManager.AddTotalAmount(MedalSystemManager.GetAmountOnWinForMode(GameType.OneVsOne, 0));
			MedalSystemManager.AddOrDeductCurrentAmount(MedalSystemManager.GetAmountOnWinForMode(GameType.OneVsOne, 0), true);
		}
		Assert.Equal(50, MedalSystemManager.GetCurrentMedalCount());
		Assert.True(MedalSystemManager.GetPlayersTotalMedals() >= MedalSystemManager.GetTotalAmountToUnlockTier(1, GameType.OneVsOne));
		Assert.True(MedalSystemManager.GetPlayersTotalMedals() >= MedalSystemManager.GetRequiredQuanitityToUnlockMode(GameType.OneVsThree));

		// The tier's bag is won once its medals reach the bag's threshold.
		new UnityEngine.GameObject("StageSelectionBase").AddComponent<UiStageSelectionBase>().UpdateBag(0, GameType.OneVsOne);
		int needed = MedalSystemManager.GetRequiredAmountToUnlockBagForTier(0, GameType.OneVsOne);
		Assert.True(needed > 0);
		Assert.Equal(needed <= 50, MedalSystemManager.CanRewardBagForTier(0, GameType.OneVsOne));
	}
}
