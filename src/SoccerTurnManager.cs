using UnityEngine;
using SelneRa.Gameplay;
using SelneRa.Networking;

/// <summary>
/// Counts the turns of a turn-based match. The master client begins each turn: the number is
/// shared as the room property "Turn" and every turn-based player is told of it.
/// </summary>
public class SoccerTurnManager : MonoBehaviour
{
	public const string TurnProp = "Turn";

	private int mTurn;

	public void Init(MatchLogic inMatchLogic)
	{
		mTurn = 0;
	}

	public void BeginTurn()
	{
		mTurn++;
		if (CGMultiplayerManager.pIsInRoom)
		{
			CGMultiplayerManager.SetRoomProperty(TurnProp, mTurn);
		}
		foreach (Player player in PlayerManager.Players)
		{
			ITurnBasedPlayerCallback callback = player as ITurnBasedPlayerCallback;
			if (callback != null)
			{
				callback.TurnBegan(mTurn);
			}
		}
	}

	public void DeInit()
	{
		mTurn = 0;
		Destroy(gameObject);
	}
}
