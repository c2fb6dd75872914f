/*
 * Subclass of CGMatch that adds no members of its own.
 */
using UnityEngine;
using SelneRa.Gameplay;

public class RealTimeMultiplayerMatch : SelneRa.Gameplay.CGMatch
{
}
