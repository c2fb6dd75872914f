using System;
using SelneRa;
using UnityEngine;
using Xunit;

// Jobs J23 play with friends, J24 Blitz, J25 turn-based play, J26 free-kick mini-game, from the main menu.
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

	[Fact]
	public void BlitzFromThePreMatchPanelPostsItsScoreAndShowsItsRank()
	{
		GameHost.Start(mDataPath);
		Assert.True(GameHost.RunUntilState("MainMenu", 3000));
		// The Clash button of the career HUD, once the first level's highlight is done with; the pre-match
		// panel shows.
		Tap("_CareerButton");
		Tap("Later");
		Tap("FirstLevelHighlight");
		Tap("Panel - PreLevelUI(Clone)/Close");
		Tap("_ClashBtn");
		Assert.True(GameHost.RunUntilState("Blitz Pre Match", 300));
		Assert.True(UnityEngine.Object.FindObjectOfType<BlitzPreMatchPanel>().isShown);
		// A draw of the first stage has nothing to play (its first ten levels are left out and the shipped
		// stage has nine): the panel's other button goes back to the map, and the pre-match draws again.
		while (StageManager.Instance.blitzData.randomBlitz.randomScenarios.Count == 0)
		{
			Tap("retryButton");
			Assert.True(GameHost.RunUntilState("Career Map", 300));
			DalvarenFSM.pInstance.ChangeState("Blitz Pre Match");
			PlayerCommands.Wait(1f);
		}

		// The pre-match panel's Play starts the round the blitz server drew.
		Tap("playButton");
		Assert.Equal("Blitz", GameHost.pCurrentState);
		PlayerCommands.Wait(2f);
		Assert.Equal(MatchData.Type.Blitz, StageManager.CurrentMatchType);

		// Kicks until the round's clock runs out; the score goes to the blitz server, which ranks it.
		ScenarioLogic scenario = UnityEngine.Object.FindObjectOfType<ScenarioLogic>();
		int ended = 0;
		Action onEnded = () => ended++;
		MatchLogic.OnMatchEnded += onEnded;
		for (int kicks = 0; kicks < 40 && EngineLoop.RunUntil(() => scenario.AcceptingSwipes || ended > 0, 600) && ended == 0; kicks++)
		{
			PlayerCommands.Wait(0.3f);
			MatchTests.Flick(scenario, new Vector3(scenario.ball.position.x < -0.5f ? -3f : 3f, 1f, 0f));
			PlayerCommands.Wait(1f);
		}
		MatchLogic.OnMatchEnded -= onEnded;
		Assert.Equal(1, ended);
		int score = StageManager.matchStateData.matchScoreRecord.Score;
		Assert.True(score > 0);
		Assert.True(StageManager.matchStateData.TimeRemaining <= 0f);
		PostBlitzUserData mine = StageManager.Instance.postBlitzUserData[0];
		Assert.Equal(1, mine.rank);
		Assert.Equal(score, mine.score);
		Assert.Equal(score, (int)UserData.GetData(OfflineBlitzServer.BLITZ_SCORE_KEY, 0));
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
	public void ChallengingAFriendOpensAPrivateRoomForTheLiveMatchAndOneForTheAsyncChallenge()
	{
		// The friend: a second guest account on the same server.
		GameHost.Start(System.IO.Path.Combine(mDataPath, "friend"));
		Assert.True(GameHost.RunUntilState("MainMenu", 3000));
		CGPlayerInfo friend = new CGPlayerInfo { _UUID = UserData.GetPlayerID(), _BuddyCode = UserData.pInstance.BuddyCode, _IsOnline = true };

		// The challenger's live match: a hidden room named by both buddy codes, made for the friend.
		GameHost.StartOtherPlayer(mDataPath);
		Assert.True(GameHost.RunUntilState("MainMenu", 3000));
		CGMatchArenaSettings.CGMatchAreana arena = PWFModeManager.pInstance.pArenaInfo._Arena[0];
		string room = UserData.pInstance.BuddyCode + ";" + friend._BuddyCode + ";" + PhotonNetwork.time;
		DalvarenFSM.pInstance.ChangeState(PWFModeManager.StateName);
		PWFModeManager.pInstance.CreatePrivateTournament(arena, room, new[] { friend });
		Assert.True(EngineLoop.RunUntil(() => SelneRa.Networking.CGMultiplayerManager.pIsInRoom, 300));
		Assert.Equal("ChallengeFriends", GameHost.pCurrentState);
		Assert.Equal(room, SelneRa.Networking.CGMultiplayerManager.pRoomName);
		Assert.False(PhotonNetwork.room.IsVisible);
		Assert.Equal(2, PhotonNetwork.room.MaxPlayers);
		// Giving up before the friend came: the match that never began is cancelled on the way out.
		DalvarenFSM.pInstance.ChangeState("MainMenu");
		PlayerCommands.Wait(1f);
		Assert.Equal("MainMenu", GameHost.pCurrentState);

		// An async challenge plays in a room of its own.
		GameHost.StartOtherPlayer(mDataPath);
		Assert.True(GameHost.RunUntilState("MainMenu", 3000));
		PWFModeManager.pInstance.OnInitiatingAsyncChallenge(arena, new[] { friend });
		Assert.True(EngineLoop.RunUntil(() => SelneRa.Networking.CGMultiplayerManager.pIsInRoom, 300));
		Assert.Equal("ChallengeFriends", GameHost.pCurrentState);
		Assert.StartsWith(UserData.pInstance.BuddyCode + ";;", SelneRa.Networking.CGMultiplayerManager.pRoomName);

	}

	// A player's challenges on the server, as the challenges list fetches them.
	static CGChallengeData[] FetchChallenges()
	{
		string data = null;
		WSChallengeSystem.GetChallenges((e, d, u) => { if (e == WebServiceEvent.COMPLETE) data = d; });
		Assert.True(EngineLoop.RunUntil(() => data != null, 300));
		return data.FromJson<CGChallengeData[]>();
	}

	// The async match is played alone against the score on the HUD's other seat; a few kicks, then the
	// HUD's quit ends it.
	static int PlayAsyncMatch()
	{
		Assert.True(EngineLoop.RunUntil(() => UnityEngine.Object.FindObjectOfType<ScenarioLogic>() != null && UnityEngine.Object.FindObjectOfType<ScenarioLogic>().AcceptingSwipes, 1200));
		Assert.Equal(1, SelneRa.Gameplay.PlayerManager.Players.Count);
		for (int i = 0; i < 3; i++)
		{
			ScenarioLogic scenario = UnityEngine.Object.FindObjectOfType<ScenarioLogic>();
			EngineLoop.RunUntil(() => scenario.AcceptingSwipes, 600);
			MatchTests.Flick(scenario, new Vector3(2.5f, 1f, 0f));
			PlayerCommands.Wait(8f);
		}
		int score = SelneRa.Gameplay.PlayerManager.GetLocalPlayer<KOTournamentPlayer>().Score;
		UiHudOneVsOne.OnExitGameButtonCallback();
		PlayerCommands.Wait(3f);
		return score;
	}

	[Fact]
	public void AnAsyncChallengeIsFetchedAndRepliedByTheFriendAndTheResultReachesTheSender()
	{
		GameHost.Start(System.IO.Path.Combine(mDataPath, "friend"));
		Assert.True(GameHost.RunUntilState("MainMenu", 3000));
		CGPlayerInfo friend = new CGPlayerInfo { _UUID = UserData.GetPlayerID(), _BuddyCode = UserData.pInstance.BuddyCode, _Name = UserData.GetName() };

		// The challenger plays the arena's match alone; its score goes to the friend through the server.
		GameHost.StartOtherPlayer(mDataPath);
		Assert.True(GameHost.RunUntilState("MainMenu", 3000));
		string challenger = UserData.GetPlayerID();
		PWFModeManager.pInstance.OnInitiatingAsyncChallenge(PWFModeManager.pInstance.pArenaInfo._Arena[0], new[] { friend });
		Assert.Equal(CGChallengeData.ChallengeState.Opponent_00_00, UiHudOneVsOne.mChallengerInfo._ChallengeState);
		int score = PlayAsyncMatch();
		Assert.Single(PWFModeManager.GetSavedChallenges());

		// The friend fetches it and replies: the same match against the score to beat.
		GameHost.StartOtherPlayer(System.IO.Path.Combine(mDataPath, "friend"));
		Assert.True(GameHost.RunUntilState("MainMenu", 3000));
		CGChallengeData challenge = Assert.Single(FetchChallenges());
		Assert.Equal(challenger, challenge.Challenger);
		Assert.Equal(score, challenge.ChallengerScore);
		Assert.Equal(CGChallengeData.ChallengeState.Waiting, challenge.State);
		challenge.State = CGChallengeData.ChallengeState.Accepted;
		challenge.Receivers = new[] { challenge.Challenger };
		challenge.Challenger = UserData.GetPlayerID();
		PWFModeManager.pInstance.OnAcceptingAsyncChallenge(challenge);
		Assert.Equal(score, UiHudOneVsOne.mChallengerInfo._ScoreToBeat);
		int reply = PlayAsyncMatch();

		// The result comes back to the challenger, who finds the answer to the challenge it sent.
		GameHost.StartOtherPlayer(mDataPath);
		Assert.True(GameHost.RunUntilState("MainMenu", 3000));
		CGChallengeData result = Assert.Single(FetchChallenges());
		Assert.Equal(PWFModeManager.GetSavedChallenges()[0].ChallengeID, result.ChallengeID);
		Assert.Equal(CGChallengeData.ChallengeState.Completed, result.State);
		Assert.Equal(score, result.ChallengerScore);
		Assert.Equal(reply, result.OpponentScore);
	}
}
