using SelneRa;
using SelneRa.Gameplay;
using SelneRa.SoccerHeroes.Gameplay.MedalSystem;
using SelneRa.SoccerHeroes.Gameplay.BagSlot;
using UnityEngine;
using Xunit;

// The knock-out tournament from the main menu's tournament list, where bots fill the
// bracket; the player wins a semi-final with fed flicks, moves up to the final and plays it to the tournament's result.
public class TournamentTests : HostTest
{
	[Fact]
	public void KnockOutTournamentAdvancesTheWinnerThroughTheBracketToTheFinal()
	{
		StartOnMainMenu();
		// Pro Cup: four players, semi-finals then the final; 250 to enter, open at 50 medals.
		UserData.pInstance.AddCurrency(CurrencyType.SoftCurrency, 250);
		MedalSystemManager.AddTotalAmount(50);
		UnityEngine.Random.InitState(1);
		Tap("_TournamentButton");
		PlayerCommands.Wait(2f);
		Assert.Equal("KOTournament", GameHost.pCurrentState);
		Tap("Pro Cup");
		PlayerCommands.Wait(20f);
		// The bots join one by one and take the other seats: two semi-finals of two.
		Assert.Equal(4, PlayerManager.Players.Count);
		Assert.True(PlayerManager.Players.TrueForAll(p => ((KOTournamentPlayer)p).pCurrentStage == TournamentStages.SemiFinal));
		Assert.True(UIKOTournamentTree.Instance != null);

		// The local player's semi-final plays on the 1v1 HUD, where fed flicks win it; the other semi-final is the bots'.
		KOTournamentPlayer me = PlayerManager.GetLocalPlayer<KOTournamentPlayer>();
		System.Collections.Generic.List<KOTournamentPlayer> others = PlayerManager.Players.ConvertAll(p => (KOTournamentPlayer)p).FindAll(p => p.pGroupId != me.pGroupId);
		Assert.True(EngineLoop.RunUntil(() => me.pStatus == Player.Status.StartedPlaying, 6000));
		Assert.True(GuiSingleton<UiHudOneVsOne>.Instance.isShown);
		Assert.Contains("panel Hud\n  text: SEMI-FINAL |", PlayerCommands.Screen());
		PlayWhile(me, () => me.pCurrentStage == TournamentStages.SemiFinal);
		Assert.Equal(TournamentStages.Final, me.pCurrentStage);

		// The other semi-final's winner moves up to the final's seat; its loser stays behind.
		Assert.True(EngineLoop.RunUntil(() => others.Exists(p => p.pCurrentStage == TournamentStages.Final), 30 * 240));
		others.Sort((a, b) => a.pCurrentStage.CompareTo(b.pCurrentStage));
		Assert.Equal(me.pGroupId, others[0].pGroupId);
		Assert.Equal(Player.Status.Ended, others[1].pStatus);
		Assert.Equal(TournamentStages.SemiFinal, others[1].pCurrentStage);

		// The bracket shows the final ready, and the two play it: the player wins the tournament and its prize.
		KOTournamentStageMatch final = (KOTournamentStageMatch)CGMatch.pCurrentMatch;
		Assert.Equal(TournamentStages.Final, final.pStage);
		PlayWhile(me, () => final.GetStatus() != CGMatch.Status.Ended);
		Assert.Same(me, final.GetWinner());
		PlayerCommands.Wait(10f);
		Assert.True(UIKOTournamentTree.Instance.isShown);
		Assert.Equal("You Won", System.Array.Find(Object.FindObjectsOfType<KOStageMatchUI>(), ui => ui.Stage == TournamentStages.Final)._Status.text);
		Assert.Equal(800, UserData.pInstance.SoftCurrency);
	}

	[Fact]
	public void TheCupListShowsAgainOnASecondVisitAndAfterTheBracketsBack()
	{
		StartOnMainMenu();
		UserData.pInstance.AddCurrency(CurrencyType.SoftCurrency, 100);
		// The first visit plays Rookie Cup's unlock, then its Back leads to the main menu.
		Tap("_TournamentButton");
		PlayerCommands.Wait(2f);
		Tap("TournamentSelection/Back");
		Assert.Equal("MainMenu", GameHost.pCurrentState);
		Tap("_TournamentButton");
		PlayerCommands.Wait(2f);
		// Rookie Cup's final against a bot is played out without kicks; the bracket then offers Back.
		Tap("Rookie Cup");
		PlayerCommands.Wait(90f);
		Tap("Panel - KOTreeUI/Back");
		PlayerCommands.Wait(3f);
		Assert.True(UiTournamentSelection.Instance.isShown);
		Assert.Equal(3, System.Array.FindAll(Object.FindObjectsOfType<UiTournamentSelectionWidget>(), w => w.gameObject.activeInHierarchy).Length);
	}

	[Fact]
	public void ARookieCupBagWonBeforeGoesIntoASlotFromTheCupList()
	{
		StartOnMainMenu();
		Data.Persistent.MarkTutorialComplete("TutorialvsBot");
		// The first visit gives Rookie Cup (tier 0, one round) its bag; then wins (10 medals each) fill its meter.
		Tap("_TournamentButton");
		PlayerCommands.Wait(2f);
		Tap("TournamentSelection/Back");
		for (int won = 0; won < MedalSystemManager.GetRequiredAmountToUnlockBagForTier(0, GameType.OneRound); won += 10)
			MedalSystemManager.AddAmountForTier(0, GameType.OneRound);

		// The next visit puts the bag into a free slot, empties the meter and gives Back again.
		Tap("_TournamentButton");
		PlayerCommands.Wait(10f);
		Assert.Equal(UserData.pInstance.GetTierInfoForMode(0, GameType.OneRound)._Bag.ID, BagSlotsManager.GetBagSlotAt(0)._BagID);
		Assert.Equal(0, MedalSystemManager.GetAmountWonForTier(0, GameType.OneRound));
		Tap("TournamentSelection/Back");
		Assert.Equal("MainMenu", GameHost.pCurrentState);
	}

	// Flicks at the far side of the goal from the ball whenever the player's match takes one.
	static void PlayWhile(KOTournamentPlayer me, System.Func<bool> playing)
	{
		for (int frame = 0; playing() && frame < 120 * 30; frame++)
		{
			ScenarioLogic scenario = Object.FindObjectOfType<ScenarioLogic>();
			if (scenario == null || !scenario.AcceptingSwipes || me.pStatus != Player.Status.StartedPlaying)
			{
				EngineLoop.Step();
				continue;
			}
			PlayerCommands.Wait(0.3f);
			MatchTests.Flick(scenario, new Vector3(scenario.ball.position.x < -0.5f ? -3f : 3f, 1.6f, 0f));
			// A flick the kicker does not take yet is made again.
			EngineLoop.RunUntil(() => !scenario.AcceptingSwipes, 90);
		}
	}
}
