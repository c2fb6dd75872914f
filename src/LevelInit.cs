using System;

/// <summary>
/// Tells listeners that a level has finished loading and its objects have started. ResourceManager
/// raises it one frame after the level it loads is built.
/// </summary>
public static class LevelInit
{
	public static event Action<string> OnLevelReady;

	public static void LevelReady(string inLevelName)
	{
		if (OnLevelReady != null)
		{
			OnLevelReady(inLevelName);
		}
	}
}
