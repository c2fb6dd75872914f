using UnityEngine;
using System.Collections.Generic;
using SelneRa;

public static class GuiRadioGroupController
{
	/// <summary>
	/// Static for the app's lifetime; entries are removed only when found destroyed during a group reset, and each Awake adds its button
	/// with no duplicate check.
	/// </summary>
	private static Dictionary< string, List<GuiRadioButton> > _radioGroups = new Dictionary<string, List<GuiRadioButton>>();

	// This is just a helper function to make it easier to track all radio buttons.
	public static void Subscribe(string groupName, GuiRadioButton radio)
	{
		if(_radioGroups.ContainsKey( groupName ))
		{
			_radioGroups[ groupName ].Add( radio );
		}
		else
		{
			List< GuiRadioButton > list = new List<GuiRadioButton>();
			list.Add(radio);
			_radioGroups.Add( groupName, list );
		}
	}

	public static void ResetGroupByName(string groupName)
	{
		if(_radioGroups.ContainsKey(groupName))
		{
			List<GuiRadioButton> radioGroup = _radioGroups [groupName];
			radioGroup.RemoveAll(r => r == null);
			
			foreach(GuiRadioButton radio in radioGroup)
			{
				CGDebug.Log("Resetting: " + radio.gameObject.name);
				radio.ResetDefaults();
			}
		}
		else
		{
			// An unknown name only logs; nothing is reset.
			CGDebug.LogWarning("Radio group name does not exist in controller.");
		}
	}

	public static void ResetAllRadioGroups()
	{
		foreach(List< GuiRadioButton > groupList in _radioGroups.Values)
		{
			groupList.RemoveAll(r => r == null);
			foreach(GuiRadioButton radio in groupList)
			{
				radio.ResetDefaults();
			}
		}
	}
}
