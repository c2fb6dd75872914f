/*
 * Stores a bot's difficulty and multiplayer tier as enum fields.
 */
using UnityEngine;
using SelneRa;
using SelneRa.SoccerHeroes.Gameplay.Avatar;

public class Bot : MonoBehaviour {

	public enum BotDifficulty
	{		
		easy,
		med,
		hard,
		bounme
	};

	public enum MutiplayerType
	{
		/// <summary>
		/// Numbering starts at 1, so veteran is 2 and king is 3.
		/// </summary>
		beginner = 1,
		veteran,
		king,
	};

	public BotDifficulty botDifficulty;


	public MutiplayerType mutiplayerType = MutiplayerType.beginner;
}
