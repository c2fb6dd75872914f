using SelneRa;

/// <summary>
/// Screen state of the career HUD's multiplayer button: the mode tiles. A tile's name is the mode
/// picked, and the game goes on to that mode's state and its selection screen, as the main menu's
/// versus and tournament buttons do.
/// </summary>
public class MultiplayerLogic : StateBase
{
	protected override void Init()
	{
		base.Init();
		UiModeSelection.OnModeSelection = HandleOnModeSelected;
		UiModeSelection.ShowModeSelection();
	}

	protected override void DeInit()
	{
		base.DeInit();
		UiModeSelection.OnModeSelection = null;
		UiModeSelection.HideModeSelection();
	}

	private void HandleOnModeSelected(string inMode)
	{
		DalvarenFSM.pInstance.ChangeState(inMode);
		if (inMode == "KOTournament")
		{
			UiTournamentSelection.ShowTournamentSelection();
		}
		else
		{
			UiStageSelection.ShowStageSelection(inMode);
		}
	}
}
