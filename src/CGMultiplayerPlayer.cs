using SelneRa.Gameplay;

/// <summary>
/// The multiplayer player's app states under their "AS_" names, as Player.AppStatus values.
/// </summary>
public static class CGMultiplayerPlayer
{
	public static class AppStatus
	{
		public const Player.AppStatus AS_OUT_OF_FOCUS = Player.AppStatus.OutOfFocus;
	}
}
