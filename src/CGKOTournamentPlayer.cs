using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using SelneRa.Gameplay;

/// <summary>
/// A knockout tournament player: its group (the match it plays in a stage), its current stage and
/// its tournament wins, all kept as its room properties. Room property changes under this
/// player's prefix come back here as OnPropertiesUpdated with the plain keys.
/// </summary>
public class CGKOTournamentPlayer : CGPhotonPlayer
{
	public const string PROPKEY_GroupId = "GRP";
	public const string PROPKEY_CurrentStage = "STG";
	public const string PROPKEY_TournamentsWon = "TWS";

	/// <summary>
	/// Raised on every client when the player's group is (re)assigned.
	/// </summary>
	public Action<CGKOTournamentPlayer> OnAssigningGroupId;

	public int pGroupId
	{
		get
		{
			return GetProperty<int>(PROPKEY_GroupId);
		}
	}

	public TournamentStages pCurrentStage
	{
		get
		{
			return GetProperty(PROPKEY_CurrentStage, TournamentStages.None);
		}
		set
		{
			SetProperty(PROPKEY_CurrentStage, value);
		}
	}

	public int pTournamentsWonInSession
	{
		get
		{
			return GetProperty<int>(PROPKEY_TournamentsWon);
		}
		set
		{
			SetProperty(PROPKEY_TournamentsWon, value);
		}
	}

	public void AssignGroup(int groupId)
	{
		SetProperty(PROPKEY_GroupId, groupId);
	}

	public virtual void OnMatchTimeOver()
	{
	}

	protected virtual void Update()
	{
	}

	protected override void OnPropertiesUpdated(Dictionary<string, object> updatedproperties)
	{
		base.OnPropertiesUpdated(updatedproperties);
		if (updatedproperties.ContainsKey(PROPKEY_GroupId) && OnAssigningGroupId != null)
		{
			OnAssigningGroupId(this);
		}
	}

	/// <summary>
	/// Photon callback for room property changes: the ones under this player's prefix
	/// ("PDATA" + 4-digit id) are handed on without it.
	/// </summary>
	private void OnPhotonCustomRoomPropertiesChanged(Hashtable propertiesThatChanged)
	{
		string prefix = PROPPREFIX_PlayerData + ID.ToString("0000");
		Dictionary<string, object> updated = new Dictionary<string, object>();
		foreach (KeyValuePair<object, object> pair in propertiesThatChanged)
		{
			string key = pair.Key as string;
			if (key != null && key.Length > prefix.Length && key.StartsWith(prefix, StringComparison.Ordinal))
			{
				updated[key.Substring(prefix.Length)] = pair.Value;
			}
		}
		if (updated.Count > 0)
		{
			OnPropertiesUpdated(updated);
		}
	}
}
