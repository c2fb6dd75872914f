/// <summary>
/// Kind of a chat item: an emoji icon (its id is a sprite name) or a text message (its id is a localization key).
/// </summary>
public enum ChatType
{
	ChatText,
	Emoji
}
