/*
 * Panel that only holds inspector references for the league result screen.
 */
using UnityEngine;

public class LeagueResult : GuiPanel
{
	public UIButton _CollectBtn;
	public UISprite _Bag;	
	public UIButton _Continue;
	public UITable _TableBtn;
	public UiMyLeagueMenu _Menu;
}
