/// <summary>
/// Where a bot's emoji set is used.
/// </summary>
public enum MultiplayerBotEmojiLoc
{
	CutScene
}
