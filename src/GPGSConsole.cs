/*
 * Registers itself with UiConsole under "gpgs" and handles the "ach" command, which increments a
 * Google Play achievement picked by index from resource data.
 */
using UnityEngine;
using SelneRa;

public class GPGSConsole : BaseBehaviour, IConsole
{
	void Start()
	{
		UiConsole.Register("gpgs", this);
	}

	#region CgConsole
	public void OnHelp()
	{
		UiConsole.WriteLine("Help from GPGSConsole");
	}

	public bool OnExecute(string[] args, string baseCommand)
	{
		if(args[0] == "ach")
		{
			int achievementIndex = int.Parse(args[1]);
			CGGooglePlayAchievementsData data = ResourceManager.LoadFromResources<CGGooglePlayAchievementsData>("CGGooglePlayAchievements");

			// Indices at or past the list count are only logged; with three achievements, index 3
			// is rejected.
			if(achievementIndex >= data._Achievements.Count)
			{
				Debug.Log("Couldn't find the index " + achievementIndex);
			}
			else
			{
				int stepCount = int.Parse(args[2]);
				CGGooglePlayAchievementManager.Instance.IncrementAchievement(achievementIndex, stepCount);
			}
			
		}

		return true;
	}

	#endregion
}
