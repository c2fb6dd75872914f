using ExitGames.Client.Photon;
using SelneRa;
using SelneRa.Gameplay;
using SelneRa.Networking;

/// <summary>
/// A match of one stage of a knockout tournament, told apart from the others by stage and group.
/// The master publishes the winner as a room property (stage + group + "wnr") so every client
/// agrees on it.
/// </summary>
public class CGKOTournamentStageMatch : CGMatch
{
	public const string PROPKEY_Winner = "wnr";

	public TournamentStages pStage { get; set; }

	public int pGroupId { get; set; }

	/// <summary>
	/// Seats the player while there is room. The owner moves the player to this stage; one who
	/// already played an earlier stage waits for the set-up of this one.
	/// </summary>
	public virtual void AddPlayersToMatch<T>(T inPlayer) where T : Player
	{
		if (inPlayer == null || mPlayers.Contains(inPlayer))
		{
			return;
		}
		if (mPlayers.Count >= MaxPlayersCount)
		{
			CGDebug.LogWarning("CGKOTournamentStageMatch: " + pStage + " " + pGroupId + " is full, " + inPlayer.Name + " not added", CGDebug.Mask.KOTournament);
			return;
		}
		mPlayers.Add(inPlayer);
		CGKOTournamentPlayer player = inPlayer as CGKOTournamentPlayer;
		if (player != null && IsOwned(player))
		{
			player.pCurrentStage = pStage;
			if (player.pStatus > Player.Status.GamePlaySetupDone && player.pStatus != Player.Status.Exited)
			{
				player.pStatus = Player.Status.WaitingGamePlaySetup;
			}
		}
		if (OnAddingPlayerToMatch != null)
		{
			OnAddingPlayerToMatch(inPlayer);
		}
	}

	public void RemovePlayerFromMatch(CGKOTournamentPlayer player)
	{
		mPlayers.Remove(player);
		mScoreTiedPlayers.Remove(player);
	}

	public void OnRoomPropertiesUpdated(Hashtable propertiesThatChanged)
	{
		string winnerID = propertiesThatChanged[WinnerKey] as string;
		if (winnerID != null && !CGMultiplayerManager.pIsMaster)
		{
			Player winner = mPlayers.Find(p => p.UserID == winnerID);
			if (winner != null && winner != GetWinner())
			{
				SetWinner(winner);
			}
		}
	}

	protected override void OnWinnerSet(Player player)
	{
		if (CGMultiplayerManager.pIsMaster)
		{
			CGMultiplayerManager.SetRoomProperty(WinnerKey, player.UserID);
		}
	}

	private string WinnerKey
	{
		get
		{
			return pStage.ToString() + pGroupId + PROPKEY_Winner;
		}
	}
}
