/*
 * Subclass of CGPhotonPlayer that adds no members of its own.
 */
using UnityEngine;
using ExitGames.Client.Photon;

public class RealTimeMatchPlayer : SelneRa.Gameplay.CGPhotonPlayer
{
}
