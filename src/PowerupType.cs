/// <summary>
/// Boosters the player can use in a match; the names are used in booster_data.xml and as keys.
/// </summary>
public enum PowerupType
{
	FireBall = 0,
	FreezeBall,
	MultiBall,
	MagnetBall,
	GoldenBall,
	ComboBooster,
	BonusShot,
	Retake,
	Undefined
}
