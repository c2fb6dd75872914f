using System;
using UnityEngine;

/// <summary>
/// The local player's play-with-friends record against one other player, kept in PlayerPrefs
/// under that player's id.
/// </summary>
[Serializable]
public class PWFStats
{
	private const string KeyPrefix = "PWFStats_";

	public int Wins { get; set; }
	public int Losses { get; set; }
	public int Draws { get; set; }

	/// <summary>
	/// The stored record, or a new empty one when nothing is stored for this player.
	/// </summary>
	public static PWFStats Load(string inPlayerID)
	{
		string json = PlayerPrefs.GetString(KeyPrefix + inPlayerID, string.Empty);
		PWFStats stats = string.IsNullOrEmpty(json) ? null : json.FromJson<PWFStats>();
		return stats ?? new PWFStats();
	}

	public void Save(string inPlayerID)
	{
		PlayerPrefs.SetString(KeyPrefix + inPlayerID, this.ToJson());
		PlayerPrefs.Save();
	}
}
