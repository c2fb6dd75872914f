using System;
using SelneRa;
using UnityEngine;
using Xunit;

// Play with friends, Blitz, turn-based play, free-kick mini-game, from the main menu.
public class FriendPlayTests : HostTest
{
	static void Tap(string name)
	{
		Assert.True(PlayerCommands.Tap(name), name);
		PlayerCommands.Wait(1f);
	}

	[Fact]
	public void FreeKickCardPaysItsRewardAndARetryCostsTheDataPrice()
	{
		GameHost.Start(mDataPath);
		Assert.True(GameHost.RunUntilState("MainMenu", 3000));
		Tap("_MiniGamesButton");
		Tap("FreeKick/Play");
		PlayerCommands.Wait(3f);
		Assert.Equal("Single Player", GameHost.pCurrentState);
		Assert.Equal(3, UnityEngine.Object.FindObjectsOfType<Collectibles>().Length);

		// The kick opens a card: its first-stage reward is paid and the free play waits out its cool-down.
		MatchTests.Flick(UnityEngine.Object.FindObjectOfType<ScenarioLogic>(), new Vector3(-2f, 1.2f, 0f));
		Assert.True(GameHost.RunUntilState("MainMenu", 600));
		MiniGameStageData card = FreeKickManager.Instance.pCurrentStageData;
		Assert.Equal(card.Reward, card.Type == CurrencyType.SoftCurrency ? UserData.pInstance.SoftCurrency : UserData.pInstance.pHardCurrency);
		Assert.True(UnityEngine.Object.FindObjectOfType<MiniGamePopup>().isShown);
		Assert.True(UnityEngine.Object.FindObjectOfType<MiniGamePopup>()._FreekickTimer.gameObject.activeSelf);

		// A retry costs the data's gold: refused without it (the mini-store opens), paid with it.
		int gold = UserData.pInstance.pHardCurrency;
		Tap("FreeKick/Play");
		Assert.Equal("MainMenu", GameHost.pCurrentState);
		Assert.True(UnityEngine.Object.FindObjectOfType<UiMiniStore>().isShown);
		Assert.Equal(gold, UserData.pInstance.pHardCurrency);
		UserData.pInstance.AddHardCurrency(10);
		MiniGamePopup.ShowMiniGamesPopUp();
		Tap("FreeKick/Play");
		Assert.True(GameHost.RunUntilState("Single Player", 300));
		Assert.Equal(gold, UserData.pInstance.pHardCurrency);
	}

	// The Clash button of the career HUD, once the first level's highlight is done with: the pre-match panel.
	void OpenClash()
	{
		GameHost.Start(mDataPath);
		Assert.True(GameHost.RunUntilState("MainMenu", 3000));
		Tap("_CareerButton");
		Tap("Later");
		Tap("FirstLevelHighlight");
		Tap("Panel - PreLevelUI(Clone)/Close");
		Tap("_ClashBtn");
		Assert.True(GameHost.RunUntilState("Blitz Pre Match", 300));
	}

	[Fact]
	public void BlitzRoundPlayedFromThePreMatchPanelPostsItsScoreAndLeadsBackToIt()
	{
		OpenClash();
		Assert.True(UnityEngine.Object.FindObjectOfType<BlitzPreMatchPanel>().isShown);
		// Either stage's draw has levels to play (the first stage's from its eleventh level on).
		Assert.NotEmpty(StageManager.Instance.blitzData.randomBlitz.randomScenarios);

		// The pre-match panel's Play starts the round the blitz server drew, with the HUD and the round's clock
		// and score.
		Tap("playButton");
		Assert.Equal("Blitz", GameHost.pCurrentState);
		PlayerCommands.Wait(2f);
		Assert.Equal(MatchData.Type.Blitz, StageManager.CurrentMatchType);
		Assert.True(UnityEngine.Object.FindObjectOfType<Hud>().isShown);
		BlitzTimerPanel clock = UnityEngine.Object.FindObjectOfType<BlitzTimerPanel>();
		Assert.True(clock.isShown);
		Assert.Equal("60", clock._TimeLabel.text);

		// Kicks until the round's clock runs out; the score goes to the blitz server, which ranks it, and the
		// round leads back to the pre-match panel.
		ScenarioLogic scenario = UnityEngine.Object.FindObjectOfType<ScenarioLogic>();
		int ended = 0, score = 0;
		string shownScore = null;
		Action onEnded = () => { ended++; score = StageManager.matchStateData.matchScoreRecord.Score; shownScore = clock._ScoreLabel.text; };
		MatchLogic.OnMatchEnded += onEnded;
		for (int kicks = 0; kicks < 40 && EngineLoop.RunUntil(() => scenario.AcceptingSwipes || ended > 0, 600) && ended == 0; kicks++)
		{
			PlayerCommands.Wait(0.3f);
			MatchTests.Flick(scenario, new Vector3(scenario.ball.position.x < -0.5f ? -3f : 3f, 1f, 0f));
			PlayerCommands.Wait(1f);
		}
		MatchLogic.OnMatchEnded -= onEnded;
		Assert.Equal(1, ended);
		Assert.True(score > 0);
		Assert.Equal(score.ToString(), shownScore);
		Assert.Equal("Blitz Pre Match", GameHost.pCurrentState);
		Assert.False(clock.isShown);
		PostBlitzUserData mine = StageManager.Instance.postBlitzUserData[0];
		Assert.Equal(1, mine.rank);
		Assert.Equal(score, mine.score);

		// Its other button goes back to the map, whose back button to the main menu.
		Tap("retryButton");
		Assert.True(GameHost.RunUntilState("Career Map", 300));
		Tap("UICareerHud/_BackButton");
		Assert.True(GameHost.RunUntilState("MainMenu", 600));
	}

	[Fact]
	public void BlitzRoundRestartedPlaysAgainAndGivenUpLeadsBackToThePreMatchPanelAndTheNextRoundsClockWaitsForItsKick()
	{
		OpenClash();
		Tap("playButton");
		ScenarioLogic scenario = UnityEngine.Object.FindObjectOfType<ScenarioLogic>();
		// A kick starts the round's clock.
		void KickAndSeeTheClockRun()
		{
			Assert.True(EngineLoop.RunUntil(() => scenario.AcceptingSwipes, 600));
			MatchTests.Flick(scenario, new Vector3(3f, 1f, 0f));
			PlayerCommands.Wait(2f);
			Assert.True(StageManager.matchStateData.TimeRemaining < 60f);
		}
		KickAndSeeTheClockRun();

		// The pause menu's Restart plays the round again: its clock stands at 60 until its first kick.
		Tap("_PauseBtn");
		Tap("_RestartBtn");
		PlayerCommands.Wait(2f);
		Assert.Equal("Blitz", GameHost.pCurrentState);
		Assert.Equal("60", UnityEngine.Object.FindObjectOfType<BlitzTimerPanel>()._TimeLabel.text);
		KickAndSeeTheClockRun();

		// The pause menu's Give Up leaves the round for the pre-match panel.
		Tap("_PauseBtn");
		Tap("_GiveUpBtn");
		Assert.Equal("Blitz Pre Match", GameHost.pCurrentState);
		Assert.True(UnityEngine.Object.FindObjectOfType<BlitzPreMatchPanel>().isShown);

		// The next round's clock stands until its own first kick.
		Tap("playButton");
		Assert.Equal("Blitz", GameHost.pCurrentState);
		PlayerCommands.Wait(3f);
		Assert.Equal("60", UnityEngine.Object.FindObjectOfType<BlitzTimerPanel>()._TimeLabel.text);
	}

	[Fact]
	public void CareerHudLeaderboardShowsTheEventBoardWithThePlayersRankAndLastWeeksWinners()
	{
		GameHost.Start(mDataPath);
		Assert.True(GameHost.RunUntilState("MainMenu", 3000));
		// The player's total mission score on the event board, as the career map posts it on a Facebook login.
		string posted = null;
		WSLeague.PostToGlobalLeaderboardSafeOff((e, d, u) => posted = d, CareerMap.GlobalLBName, 420, 1, 0, 0);
		Assert.True(EngineLoop.RunUntil(() => posted != null, 300));
		Tap("_CareerButton");
		Tap("Later");
		Tap("FirstLevelHighlight");
		Tap("Panel - PreLevelUI(Clone)/Close");
		Tap("LeaderboardButton");
		UiLeaderboardItem mine = UnityEngine.Object.FindObjectOfType<EventLeaderboard>()._PlayerTemplate.GetComponent<UiLeaderboardItem>();
		Assert.True(mine.gameObject.activeInHierarchy);
		Assert.Equal("# 1", mine._Rank.text);
		Assert.Equal("420", mine._Score.text);

		// Last week's winners replace the board; OK closes them.
		Tap("LastWinners");
		Assert.Null(UnityEngine.Object.FindObjectOfType<EventLeaderboard>());
		Assert.True(UnityEngine.Object.FindObjectOfType<LastWeeksWinnerPanel>().isShown);
		Tap("OK");
		PlayerCommands.Wait(1f);
		Assert.Null(UnityEngine.Object.FindObjectOfType<LastWeeksWinnerPanel>());
	}

	[Fact]
	public void TurnBasedStateRunsWhenEntered()
	{
		GameHost.Start(mDataPath);
		Assert.True(GameHost.RunUntilState("MainMenu", 3000));
		// No code changes to it: the state is entered as the others are.
		DalvarenFSM.pInstance.ChangeState("TurnbasedMultiplayer");
		PlayerCommands.Wait(2f);
		Assert.Equal("TurnbasedMultiplayer", GameHost.pCurrentState);
		Assert.True(UnityEngine.Object.FindObjectOfType<TurnbasedMultiplayerLogic>().isRunning);
		UITurnbased ui = UnityEngine.Object.FindObjectOfType<UITurnbased>();
		Assert.NotNull(ui);
		// It connects, joins the lobby and then a two-player room of the Photon stand-in.
		Assert.Equal("JoinedRoom", ui._ConnectionState.text);
		Assert.True(SelneRa.Networking.CGMultiplayerManager.pIsInRoom);
	}

	[Fact]
	public void ALiveChallengeWaitsForTheFriendAndGivesUpBackToThePanel()
	{
		// The friend: a second guest account on the same server, online.
		GameHost.Start(System.IO.Path.Combine(mDataPath, "friend"));
		Assert.True(GameHost.RunUntilState("MainMenu", 3000));
		CGPlayerInfo friend = new CGPlayerInfo { _UUID = UserData.GetPlayerID(), _BuddyCode = UserData.pInstance.BuddyCode, _Name = UserData.GetName(), _IsOnline = true };

		// The challenger's live match: a hidden two-seat room named by both buddy codes, and the pre-match
		// waits for the friend (the panel's friends list that would start it is filled by no code).
		GameHost.StartOtherPlayer(mDataPath);
		Assert.True(GameHost.RunUntilState("MainMenu", 3000));
		FriendManager.AddFriend(friend);
		Tap("_PlayWithFriendsButton");
		string room = UserData.pInstance.BuddyCode + ";" + friend._BuddyCode + ";" + PhotonNetwork.time;
		PWFModeManager.pInstance.CreatePrivateTournament(PWFModeManager.pInstance.pArenaInfo._Arena[0], room, new[] { friend });
		Assert.True(EngineLoop.RunUntil(() => SelneRa.Networking.CGMultiplayerManager.pIsInRoom, 300));
		Assert.Equal(room, PhotonNetwork.room.Name);
		Assert.False(PhotonNetwork.room.IsVisible);
		Assert.Equal(2, PhotonNetwork.room.MaxPlayers);
		PlayerCommands.Wait(2f);
		Assert.Equal("Waiting for " + friend.Name, GuiSingleton<UiOneVsOnePreMatch>.Instance._Header.text);

		// Nobody came in the data's wait: the popup offers an offline challenge or going back; back closes
		// the room (nobody can join it) and shows the panel again.
		PlayerCommands.Wait(30f);
		Assert.Equal("Friend not here", Singleton<GuiManager>.Instance.popupPanel._Title.text);
		Tap("_CancelButtonUI");
		Assert.False(PhotonNetwork.room.IsOpen);
		Assert.Equal("ChallengeFriends", GameHost.pCurrentState);
		Assert.True(GuiSingleton<UiPlayWithFriends>.Instance.isShown);
	}

	// Kicks until the kicks are done or the match ends by itself (a reply that beats the score to beat
	// ends it early, else its clock does); the match's continue shows the panel again.
	static int PlayAsyncMatch(int kicks)
	{
		Assert.True(EngineLoop.RunUntil(() => UnityEngine.Object.FindObjectOfType<ScenarioLogic>() != null && UnityEngine.Object.FindObjectOfType<ScenarioLogic>().AcceptingSwipes, 1200));
		ScenarioLogic scenario = UnityEngine.Object.FindObjectOfType<ScenarioLogic>();
		for (int i = 0; i < kicks && EngineLoop.RunUntil(() => scenario.AcceptingSwipes, 600); i++)
		{
			MatchTests.Flick(scenario, new Vector3(2.5f, 1f, 0f));
			PlayerCommands.Wait(7f);
		}
		int score = SelneRa.Gameplay.PlayerManager.GetLocalPlayer<KOTournamentPlayer>().Score;
		Assert.True(EngineLoop.RunUntil(() => GuiSingleton<UiPlayWithFriends>.Instance.isShown, 3600));
		return score;
	}

	[Fact]
	public void FromTheMainMenuAChallengeToAPlayerOfTheWorldIsRepliedAndItsResultShown()
	{
		string friendPath = System.IO.Path.Combine(mDataPath, "friend");
		GameHost.Start(friendPath);
		Assert.True(GameHost.RunUntilState("MainMenu", 3000));
		string friend = UserData.GetPlayerID();
		string friendCode = UserData.pInstance.BuddyCode;

		// The challenger picks the friend among the world's players and plays the arena's match alone.
		GameHost.StartOtherPlayer(mDataPath);
		Assert.True(GameHost.RunUntilState("MainMenu", 3000));
		string challenger = UserData.GetPlayerID();
		UserData.pInstance.AddCurrency(CurrencyType.SoftCurrency, 100);
		Tap("_PlayWithFriendsButton", "Player0", "Street");
		Assert.Equal("ChallengeFriends", GameHost.pCurrentState);
		int score = PlayAsyncMatch(4);
		Assert.Equal(0, UserData.pInstance.SoftCurrency);
		CGChallengeData sent = Assert.Single(PWFModeManager.GetSavedChallenges());
		Assert.Equal(friend, sent.Receivers[0]);
		Assert.Equal(score, sent.ChallengerScore);
		Assert.Equal("Guest-" + UserData.pInstance.BuddyCode, sent.ChallengerName);

		// The friend replies from its challenges tab: the result panel's Accept plays the same match.
		GameHost.StartOtherPlayer(friendPath);
		Assert.True(GameHost.RunUntilState("MainMenu", 3000));
		UserData.pInstance.AddCurrency(CurrencyType.SoftCurrency, 100);
		Tap("_PlayWithFriendsButton", "Challenges");
		// The tab shown again lists each challenge once.
		int rows = UnityEngine.Object.FindObjectsOfType<UiChallengeItem>().Length;
		Tap("World", "Challenges");
		Assert.Equal(rows, UnityEngine.Object.FindObjectsOfType<UiChallengeItem>().Length);
		UiChallengeItem item = Array.Find(UnityEngine.Object.FindObjectsOfType<UiChallengeItem>(), i => i.pChallengeData != null && i.pChallengeData.Challenger == challenger);
		Assert.True(UICamera.Click(item._ReplyBtn.gameObject));
		PlayerCommands.Wait(1f);
		Tap("Button-AcceptGroup");
		int reply = PlayAsyncMatch(10);

		// The challenger's challenges tab has the answer; its result panel shows both scores.
		GameHost.StartOtherPlayer(mDataPath);
		Assert.True(GameHost.RunUntilState("MainMenu", 3000));
		Tap("_PlayWithFriendsButton", "Challenges", "Result");
		UiChallengeResult result = UnityEngine.Object.FindObjectOfType<UiChallengeResult>();
		Assert.True(result.isShown);
		Assert.Equal(score.ToString(), result._MyScore.text);
		Assert.Equal(reply.ToString(), result._OtherPlayerScore.text);
		Assert.Equal("Guest-" + friendCode, result._OtherPlayerName.text);
	}

	[Fact]
	public void ARejectedChallengeGivesTheStakeBackOnceWhenItsOkDeletesIt()
	{
		string friendPath = System.IO.Path.Combine(mDataPath, "friend");
		GameHost.Start(friendPath);
		Assert.True(GameHost.RunUntilState("MainMenu", 3000));

		// The challenger stakes its 100 on a challenge to the friend.
		GameHost.StartOtherPlayer(mDataPath);
		Assert.True(GameHost.RunUntilState("MainMenu", 3000));
		UserData.pInstance.AddCurrency(CurrencyType.SoftCurrency, 100);
		Tap("_PlayWithFriendsButton", "Player0", "Street");
		PlayAsyncMatch(1);
		Assert.Equal(0, UserData.pInstance.SoftCurrency);

		// The friend rejects it from its challenges tab.
		GameHost.StartOtherPlayer(friendPath);
		Assert.True(GameHost.RunUntilState("MainMenu", 3000));
		Tap("_PlayWithFriendsButton", "Challenges", "Reply", "Reject");

		// The challenger's tab shows the rejection, shown again too; its OK deletes the challenge and gives
		// the stake back once.
		GameHost.StartOtherPlayer(mDataPath);
		Assert.True(GameHost.RunUntilState("MainMenu", 3000));
		Tap("_PlayWithFriendsButton", "Challenges", "World", "Challenges");
		UiChallengeItem item = Array.Find(UnityEngine.Object.FindObjectsOfType<UiChallengeItem>(), i => i.pChallengeData != null && i.pChallengeData.State == CGChallengeData.ChallengeState.Rejected);
		Assert.True(item._OkayBtn.gameObject.activeInHierarchy);
		Tap("Okay");
		Assert.Equal(100, UserData.pInstance.SoftCurrency);
	}
}
