/// <summary>
/// What the blitz server hands out for a run; StageManager keeps it while the run is played.
/// </summary>
[System.Serializable]
public class BlitzData
{
	public RandomBlitz randomBlitz;
}
