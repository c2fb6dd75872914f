namespace SelneRa
{
	/// <summary>
	/// What a voice-over line is for; AudioController.PlayVO takes it with a list of lines.
	/// </summary>
	public enum VOType
	{
		UI = 0
	}
}
