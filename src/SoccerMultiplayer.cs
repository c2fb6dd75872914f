/*
 * A turn-based player carrying a ready flag and a "Ready" property key.
 */
using UnityEngine;
using SelneRa.Gameplay;

public class SoccerMultiplayer : CGTurnBasedPlayer {

	public const string ReadyProp = "Ready";

	public bool pIsReady;

}
