/// <summary>
/// A goalkeeper's hand, used to pick the dominant one.
/// </summary>
public enum Hand
{
	Left = 0,
	Right
}
