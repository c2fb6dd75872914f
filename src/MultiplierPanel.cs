/// <summary>
/// The HUD panel around the combo multiplier meter. The Hud shows it in modes that keep lives and
/// hides it elsewhere; the meter itself is driven by the Hud.
/// </summary>
public class MultiplierPanel : GuiPanel
{
}
