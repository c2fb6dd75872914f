using SelneRa;
using SelneRa.Gameplay;
using SelneRa.SoccerHeroes.Gameplay.MedalSystem;
using UnityEngine;
using Xunit;

// Job J22: the knock-out tournament from the main menu's tournament list, where bots fill the
// bracket and a semi-final's winner moves up to the final.
public class TournamentTests : HostTest
{
	[Fact]
	public void KnockOutTournamentAdvancesTheWinnerThroughTheBracketToTheFinal()
	{
		StartOnMainMenu();
		// Pro Cup: four players, semi-finals then the final; 250 to enter, open at 50 medals.
		UserData.pInstance.AddCurrency(CurrencyType.SoftCurrency, 250);
		MedalSystemManager.AddTotalAmount(50);
		Tap("_TournamentButton");
		PlayerCommands.Wait(2f);
		Assert.Equal("KOTournament", GameHost.pCurrentState);
		Tap("Pro Cup");
		PlayerCommands.Wait(20f);
		// The bots join one by one and take the other seats: two semi-finals of two.
		Assert.Equal(4, PlayerManager.Players.Count);
		Assert.True(PlayerManager.Players.TrueForAll(p => ((KOTournamentPlayer)p).pCurrentStage == TournamentStages.SemiFinal));
		Assert.True(UIKOTournamentTree.Instance != null);

		// The local player's semi-final plays on the 1v1 HUD; the other semi-final is the bots'.
		KOTournamentPlayer me = PlayerManager.GetLocalPlayer<KOTournamentPlayer>();
		System.Collections.Generic.List<KOTournamentPlayer> others = PlayerManager.Players.ConvertAll(p => (KOTournamentPlayer)p).FindAll(p => p.pGroupId != me.pGroupId);
		Assert.True(EngineLoop.RunUntil(() => me.pStatus == Player.Status.StartedPlaying, 6000));
		Assert.True(GuiSingleton<UiHudOneVsOne>.Instance.isShown);

		// The other semi-final's winner moves up to the final's seat; its loser stays behind.
		Assert.True(EngineLoop.RunUntil(() => others.Exists(p => p.pCurrentStage == TournamentStages.Final), 30 * 240));
		others.Sort((a, b) => a.pCurrentStage.CompareTo(b.pCurrentStage));
		Assert.Equal(TournamentStages.Final, others[0].pCurrentStage);
		Assert.Equal(1, others[0].pGroupId);
		Assert.Equal(Player.Status.Ended, others[1].pStatus);
		Assert.Equal(TournamentStages.SemiFinal, others[1].pCurrentStage);
	}
}
