/// <summary>
/// Outcome reported by an ad provider for a requested ad.
/// </summary>
public enum AdState
{
	NotEnabled = 0,
	AdFailedToLoad,
	ReachedMaxLimit,
	AdCloseAborted,
	AdCloseFinish
}
