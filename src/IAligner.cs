/// <summary>
/// A model that can be placed for a screen (home, locker room, cutscenes) and set idling.
/// </summary>
public interface IAligner
{
	void SetPositionMode(PositionMode positionMode);

	void PlayIdleAnimation();
}
