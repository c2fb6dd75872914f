/// <summary>
/// A GuiPanel with no logic of its own, for views whose buttons and tweens are set up in the
/// scene (such as HomeLogic's login view), and the base of simple popups.
/// </summary>
public class GenericGuiPanel : GuiPanel
{
}
