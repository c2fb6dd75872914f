///<summary>
/// Panel that appears if user gets no rwards
///</summary>
using UnityEngine;

/// <summary>
/// Result panel for a week without promotion; it uses the base layout with no bag texture.
/// </summary>
public class UiLeagueNoPromotion : UiLeaguePromotionBase
{

}
