using UnityEngine;
using UnityEngine.UI;
using SelneRa;

// UI to display during turnbased multiplayer gameplay.
public class UITurnbased : CGUI
{	
	/// <summary>
	/// Label showing the latest network event name.
	/// </summary>
	public Text _ConnectionState;

	public void SetConnectionState (string inState)
	{
		_ConnectionState.text = inState;
	}
}
