/// <summary>
/// Events raised for a playing audio clip.
/// </summary>
public enum SoundEvent
{
	Start = 0,
	End
}
