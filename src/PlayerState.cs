/// <summary>
/// The kind of kick the player model performs. The name is the prefix of its animation clips.
/// </summary>
public enum PlayerState
{
	Volley = 0,
	Low_Volley,
	High_Volley,
	Header,
	Scissor_Kick,
	Bicycle_Kick
}
