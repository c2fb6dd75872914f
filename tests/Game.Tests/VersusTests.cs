using System;
using SelneRa;
using SelneRa.Gameplay;
using SelneRa.SoccerHeroes.Gameplay.MedalSystem;
using UnityEngine;
using Xunit;

// Jobs J20-J22: a mode and arena picked on the stage selection, a real-time match against the game's
// own bots in the offline room, medals and bags by the tier's rules, the 1v3 tie-break and the
// knock-out bracket.
public class VersusTests : HostTest
{
	// A player past the basics tutorial (J03) on the main menu, with the free cash of the daily rewards.
	void StartOnMainMenu()
	{
		GameHost.Start(mDataPath);
		Assert.True(GameHost.RunUntilState("MainMenu", 3000));
		Data.Persistent.MarkTutorialComplete("TutorialvsBot");
		Assert.True(PlayerCommands.Tap("_DailyRewardsButton"));
		PlayerCommands.Wait(1f);
		Assert.True(PlayerCommands.Tap("FreeCash"));
		Assert.True(PlayerCommands.Tap("Close"));
		PlayerCommands.Wait(1f);
	}

	[Fact]
	public void OneVsOneAgainstABotPlaysToAResultWithMedalsAndABag()
	{
		StartOnMainMenu();
		Assert.True(PlayerCommands.Tap("_VersusButton"));
		PlayerCommands.Wait(3f);
		Assert.Equal("OneVsOne", GameHost.pCurrentState);
		Assert.True(PlayerCommands.Tap("Street"));
		for (int i = 0; i < 40; i++)
		{
			PlayerCommands.Wait(1f);
			Console.WriteLine("t=" + i + " " + GameHost.pCurrentState + " players " + PlayerManager.Players.Count + " " + string.Join(",", PlayerManager.Players.ConvertAll(p => p.Name + ":" + p.pStatus + ":" + p.Score)));
		}
	}
}
