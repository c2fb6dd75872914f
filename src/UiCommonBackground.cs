/// <summary>
/// The menu background that sits behind the main menu and the mode screens. It lives in the
/// scene; screens show and hide it as they open and close.
/// </summary>
public class UiCommonBackground : GuiSingleton<UiCommonBackground>
{
}
