/// <summary>
/// Colours of the custom jersey text, in the order of CustomJerseyColorStrings.colorStrings.
/// </summary>
public enum CustomJerseyColor
{
	BLACK = 0,
	WHITE,
	YELLOW,
	RED,
	GREEN,
	BLUE,
	PURPLE,
	RAINBOW
}
