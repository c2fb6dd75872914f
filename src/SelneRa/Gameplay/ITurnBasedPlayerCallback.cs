namespace SelneRa.Gameplay
{
	/// <summary>
	/// A player of a turn-based match, told when each turn begins.
	/// </summary>
	public interface ITurnBasedPlayerCallback
	{
		void TurnBegan(int turn);
	}
}
