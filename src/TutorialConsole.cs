/*
 * Registers with UiConsole under "Tutorial" so a console command can set the static flag that
 * makes every tutorial report as complete.
 */
using UnityEngine;
using SelneRa;

public class TutorialConsole : MonoBehaviour, IConsole {

	// Use this for initialization
	void Start () {

        UiConsole.Register("Tutorial", this);
	}
	
	public void OnHelp()
	{
        UiConsole.WriteLine( "Tutorial is failed to update" );
	}

	public bool OnExecute(string[] args, string baseCommand)
	{
		bool parsedBool = false;
		if (args.Length > 0)
		{
			if (bool.TryParse(args[0], out parsedBool))
			{
                UiConsole.WriteLine("tutorial compete :" + parsedBool);
			}
			// This runs even when parsing fails, so a non-boolean argument clears the flag.
			TutorialManager._TutorialsComplete = parsedBool;
		}
		return parsedBool;
	}
}
