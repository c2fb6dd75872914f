/// <summary>
/// Skin tones of the player models; the first four are the human tones.
/// </summary>
public enum SkinType
{
	LightSkin = 0,
	MediumSkin,
	DarkSkin,
	DarkerSkin,
	BlueAlienSkin,
	ZombieSkin,
	GreenAlienSkin,
	PinkAlienSkin,
	RedAlienSkin
}
