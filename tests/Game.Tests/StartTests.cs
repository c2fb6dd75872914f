/*
 * Launches the game through GameHost on the test data path and runs it to the MainMenu state. It
 * then checks what boot, guest login, analytics, startup popups, ban handling and connectivity
 * leave behind. Another start on the same path stands for a relaunch on the same device. Server
 * answers come through callbacks polled with EngineLoop.RunUntil, whose frame limit turns a
 * missing answer into a failed assertion instead of a hang.
 */
using System;
using System.IO;
using SelneRa;
using UnityEngine;
using Xunit;

// Boot, guest login and sync, startup popup queue: the game started the way the host starts it.
public class StartTests : HostTest
{
	[Fact]
	public void BootLoadsConfigAndDataThenReachesMainMenu()
	{
		GameHost.Start(mDataPath);

		Assert.True(GameHost.RunUntilState("MainMenu", 3000));
		Assert.True(ProductConfig.pIsReady);
		Assert.True(ArticleCatalogue.pIsReady);
		Assert.True(UserData.pLoggedIn);
		Assert.Equal("mainscene", ResourceManager.pCurrentLevel);
	}

	[Fact]
	public void GuestLoginCreatesTheAccountThenSyncsItOnTheNextLaunch()
	{
		GameHost.Start(mDataPath);
		Assert.True(GameHost.RunUntilState("MainMenu", 3000));
		// The UUID taken after the first launch must come back unchanged after the second, so the
		// guest account is reused rather than made again.
		string uuid = Utilities.GetUUID();
		Assert.True(Utilities.IsGuestAccountCreated());

		// The next launch on the same device syncs the account to the server.
		GameHost.Start(mDataPath);
		Assert.True(GameHost.RunUntilState("MainMenu", 3000));
		Assert.Equal(uuid, Utilities.GetUUID());
		Assert.Equal(2, UserData.pInstance.SessionCount);
		string stored = null;
		// The server's copy, fetched for that UUID, must already carry the second session's count.
		WSBuddySystem.GetUserData((e, d, u) => stored = d, uuid);
		Assert.True(EngineLoop.RunUntil(() => stored != null, 300));
		Assert.Contains("\"SessionCount\":2", stored);
	}

	// The launch count the SDK keeps: the first launch alone sends the first loading step.
	[Fact]
	public void OnlyTheFirstLaunchSendsTheFirstLoadingStep()
	{
		System.Collections.Generic.List<string> log = new System.Collections.Generic.List<string>();
		for (int launch = 0; launch < 2; launch++)
		{
			GameHost.Start(mDataPath);
			// The handler reads launch when each message arrives, so every line is tagged with the
			// launch then running; only launch 0 may log the initial_loading step.
			Application.logMessageReceived += (text, trace, type) => log.Add(launch + text);
			Assert.True(GameHost.RunUntilState("MainMenu", 3000));
		}
		Assert.Contains(log, line => line.StartsWith("0[Analytics]") && line.Contains("\"initial_loading\""));
		Assert.DoesNotContain(log, line => line.StartsWith("1[Analytics]") && line.Contains("\"initial_loading\""));
	}

	[Fact]
	public void PopupQueueOffersTheDailyRewardFromTheSecondSession()
	{
		GameHost.Start(mDataPath);
		Assert.True(GameHost.RunUntilState("MainMenu", 3000));
		// 150 frames of the first session must pass without the daily reward. In the second
		// session it must appear within 300 frames, and claiming it must raise soft currency.
		EngineLoop.Step(150);
		Assert.False(DailyRewards.UiDailyRewards.pIsShown);

		GameHost.Start(mDataPath);
		Assert.True(GameHost.RunUntilState("MainMenu", 3000));

		Assert.True(EngineLoop.RunUntil(() => DailyRewards.UiDailyRewards.pIsShown, 300));
		int cash = UserData.pInstance.SoftCurrency;
		Transform claim = UnityEngine.Object.FindObjectOfType<DailyRewards.UiDailyRewards>().transform.Find("Claim");
		Assert.True(UICamera.Click(claim.gameObject));
		Assert.True(UserData.pInstance.SoftCurrency > cash);
	}

	// The console's "lb ban w <uuid>" black-lists the player; the next start shows the banned-user popup, which
	// holds the startup popup queue (the second session's daily reward); its button opens support.
	[Fact]
	public void ABannedPlayersNextStartShowsThePopupAndHoldsThePlayer()
	{
		GameHost.Start(mDataPath);
		Assert.True(GameHost.RunUntilState("MainMenu", 3000));
		string answer = null;
		// Black-lists the player's own UUID on the weekly leaderboard through the server, which
		// must answer COMPLETE:true before the next start.
		WSLeague.AddToBlackList((e, d, u) => answer = e + ":" + d, WSLeague.pWeeklyLeaderboard, Utilities.GetUUID());
		Assert.True(EngineLoop.RunUntil(() => answer != null, 300));
		Assert.Equal("COMPLETE:true", answer);

		GameHost.StartOtherPlayer(mDataPath);
		Assert.True(GameHost.RunUntilState("MainMenu", 3000));
		Assert.True(EngineLoop.RunUntil(() => CGUI.pCurrentExclusiveUI is BannedUserPopup, 300));
		Assert.Contains("Contact support", PlayerCommands.Screen());
		// A false RunUntil here means all 300 frames passed without the daily reward appearing.
		Assert.False(EngineLoop.RunUntil(() => DailyRewards.UiDailyRewards.pIsShown, 300));

		string opened = null;
		// The handler catches the mailto OpenURL log line and is removed right after the tap; that
		// link must carry the player's UUID.
		Application.LogCallback log = (text, stack, type) => { if (text.StartsWith("OpenURL: mailto:")) opened = text; };
		Application.logMessageReceived += log;
		Assert.True(PlayerCommands.Tap("Support"));
		Application.logMessageReceived -= log;
		Assert.Contains(Utilities.GetUUID(), opened);
	}

	[Fact]
	public void ConnectivityFollowsWhetherTheServerAnswers()
	{
		GameHost.Start(mDataPath);
		Assert.True(GameHost.RunUntilState("MainMenu", 3000));
		Assert.True(ConnectivityMonitor.pIsInternetAvailable);

		GameHost.Stop();
		// Stopping the host must turn the monitor Offline within 400 frames. A server started on
		// the same port must bring it back, and the using block disposes of that server
		// afterwards.
		Assert.True(EngineLoop.RunUntil(() => ConnectivityMonitor.pStatus == ConnectivityMonitor.Status.Offline, 400));

		using (var server = new GameServer.Server(GameHost.ServerPort()))
		{
			server.Start();
			Assert.True(EngineLoop.RunUntil(() => ConnectivityMonitor.pIsInternetAvailable, 400));
		}
	}
}
