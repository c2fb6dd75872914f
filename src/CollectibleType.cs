/// <summary>
/// Items a scenario can spawn for the ball to collect. The names are used in quest_data.xml and
/// as the names of the pooled collectible objects.
/// </summary>
public enum CollectibleType
{
	NONE = 0,
	BOOSTER_FIRE,
	BOOSTER_ICE,
	BOOSTER_MULTI,
	CASH_CURRENCY,
	GAME_CURRENCY,
	DRINK_BOTTLE,
	ENERGY,
	MULTIPLIER_2X,
	MULTIPLIER_3X,
	SCORE_100,
	SCORE_500,
	SCORE_1000,
	STUDS,
	TARGET_BOARD,
	TIMER_5,
	TIMER_10
}
