/*
 * Debug console handler for the "ach" command. It parses arguments to set or clear achievement
 * progress locally, and to claim an achievement or fetch achievement data or config through the
 * web service. Start registers the instance with UiConsole, and OnExecute receives the split
 * command words. Web replies come back through OnAchievementEvent, which gets the label string
 * that was passed as user data.
 */
using System;
using UnityEngine;

public class AchievementConsole : MonoBehaviour, SelneRa.IConsole
{
	private	void Start()
	{
		// Registers this handler with the console under the key "ach".
		SelneRa.UiConsole.Register("ach", this);
	}

	public void OnHelp()
	{
		SelneRa.UiConsole.WriteLine("help from achievement console");
	}

	/// <summary>
	/// args[0] is the subcommand and any values follow it, so "ach set 3 10" gives three args.
	/// Returns false only when the argument count is wrong. int.Parse throws on non-numeric ids or
	/// counts.
	/// </summary>
	public bool OnExecute(string[] args, string baseCommand)
	{
		if (Utilities.Equals(args[0], "set"))
		{
			if (args.Length == 3)
			{
				int id	 = int.Parse(args[1]);
				int count= int.Parse(args[2]);
				// Any integer casts to AchievementType without a check, so an id with no matching
				// member still reaches SetAchievement.
				SelneRa.Gameplay.Achievements.CGAchievementManager.SetAchievement((SelneRa.Gameplay.Achievements.AchievementType)id, count);
				return true;
			}
			else
			{
				SelneRa.UiConsole.WriteLine("invalid args, usage ach set 1 1");
				return false;
			}
		}

		if (Utilities.Equals(args[0], "claim"))
		{
			if (args.Length == 3)
			{
				int id	 = int.Parse(args[1]);
				// The label string travels as user data so OnAchievementEvent can prefix the reply
				// with it.
				SelneRa.WSAchievements.SetAchievementClaimed (new WebServiceEventHandler (OnAchievementEvent), id, "Set Achievement claimed : ");
                
			}
			else
			{
				SelneRa.UiConsole.WriteLine("invalid args, usage ach claim rewardID index");
				return false;
			}
		}

		if (Utilities.Equals(args[0], "clear") || Utilities.Equals(args[0], "cls"))
		{
			if (args.Length == 2)
			{
				int id	 = int.Parse(args[1]);
				SelneRa.Gameplay.Achievements.CGAchievementManager.ClearAchievement(id);
			}
			else
			{
				SelneRa.UiConsole.WriteLine("invalid args, usage ach clear 1");
				return false;
			}
		}

		if (Utilities.Equals(args[0], "get"))
		{
			SelneRa.WSAchievements.GetAchievements(new WebServiceEventHandler (OnAchievementEvent), "Get Achievement : ");
			return true;
		}

        if (Utilities.Equals(args[0], "config"))
		{
			SelneRa.WSAchievements.GetAchievementsConfig(new WebServiceEventHandler (OnAchievementEvent), "Get Achievement Config : ");
			return true;
		}

		return true;
	}

	private void OnAchievementEvent (SelneRa.WebServiceEvent inEvent, string inData, object inUserData)
	{
		// With the label "Get Achievement : " the line reads that label, then the event value, " :
		// " and the response text. Non-string user data becomes null through "as" and adds
		// nothing.
		string msg = (inUserData as string)+ inEvent + " : "+inData;
		SelneRa.UiConsole.WriteLine (msg);
		Debug.Log (msg);
	}
}
