/// <summary>
/// The kind of account a player's saved data belongs to.
/// </summary>
public enum UserTypes
{
	Guest,
	Facebook
}
