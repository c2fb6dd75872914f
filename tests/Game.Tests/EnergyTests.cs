using System;
using System.IO;
using SelneRa;
using UnityEngine;
using Xunit;

// Energy: a career round spends it, it refills by its recovery time in game time, the buy-lives panel
// refills it for gold and gives it for a watched video up to the daily cap.
public class EnergyTests : HostTest
{
	[Fact]
	public void RoundSpendsEnergyAndItRefillsAfterItsTime()
	{
		GameHost.Start(mDataPath);
		Assert.True(GameHost.RunUntilState("MainMenu", 3000));
		EnergyManager energy = EnergyManager.GetInstance();
		UILabel counter = GuiSingleton<UiTopBar>.Instance._Energy;
		Assert.Equal("5/5", counter.text);

		// The career round's first kick spends the round's cost (MatchLogic.DeductEnergy).
		RoundBasedEnergy round = StageManager.Instance.GetLivesForAllRounds(StageManager.currentMatch);
		Assert.True(round._ReduceLivesOnLevelComplete);
		PlayerIOManager.Energy.LostEnergy(round._LivesDeduction);
		Assert.Equal("4/5", counter.text);

		PlayerCommands.Wait(energy._RecoveryEnergyDuration - 1);
		Assert.Equal(4, energy.EnergyCount);
		PlayerCommands.Wait(2);
		Assert.Equal("5/5", counter.text);

		// Recovery never goes past the maximum.
		PlayerCommands.Wait(energy._RecoveryEnergyDuration * 2);
		Assert.Equal(energy.MaxEnergy, energy.EnergyCount);
	}

	[Fact]
	public void BuyLivesPanelRefillsForItsCostAndGivesVideoEnergyUpToTheDailyCap()
	{
		GameHost.Start(mDataPath);
		Assert.True(GameHost.RunUntilState("MainMenu", 3000));
		Assert.True(PlayerCommands.Tap("_CareerButton"));
		Assert.True(GameHost.RunUntilState("Career Map", 300));
		PlayerCommands.Wait(1);
		Assert.True(PlayerCommands.Tap("_LivesBtn"));
		Assert.True(EngineLoop.RunUntil(() => LivesRefillPanel.HasInstance() && LivesRefillPanel.Instance.isShown, 60));
		EnergyManager energy = EnergyManager.GetInstance();
		UserData user = UserData.pInstance;

		// One life missing costs 5 gold (FullRefillValues 1-2), three cost 10 (3-5); no gold, no refill: the
		// purchase panel opens on its gold.
		energy.LostEnergy(1);
		EngineLoop.Step();
		Assert.True(PlayerCommands.Tap("Refill"));
		Assert.Equal(4, energy.EnergyCount);
		Assert.True(EngineLoop.RunUntil(() => GameObject.Find("Toggle-Gold") != null && GameObject.Find("Toggle-Gold").GetComponent<UIToggle>().value, 60));
		Assert.True(PlayerCommands.Tap("Panel - Purchase(Clone)/Close"));
		user.AddCurrency(CurrencyType.HardCurrency, 5);
		Assert.True(PlayerCommands.Tap("Refill"));
		Assert.Equal(5, energy.EnergyCount);
		Assert.Equal(0, user.HardCurrency);
		energy.LostEnergy(3);
		user.AddCurrency(CurrencyType.HardCurrency, 12);
		EngineLoop.Step();
		Assert.True(PlayerCommands.Tap("Refill"));
		Assert.Equal(5, energy.EnergyCount);
		Assert.Equal(2, user.HardCurrency);

		// Each video gives FreeEnergyOnWatchingVideoAd, MaxEnergyPerDayByVideoAds times a day.
		energy.LostEnergy(5);
		EngineLoop.Step();
		for (int i = 0; i < energy._MaxEnergyPerDayByVideoAds; i++)
		{
			Assert.True(PlayerCommands.Tap("FreeLives"));
			PlayerCommands.Wait(1);
		}
		Assert.Equal(energy._MaxEnergyPerDayByVideoAds * energy._FreeEnergyOnWatchingVideoAd, energy.EnergyCount);
		energy.LostEnergy(1);
		EngineLoop.Step();
		Assert.False(PlayerCommands.Tap("FreeLives"));
		Assert.Equal(4, energy.EnergyCount);
	}
}
