namespace SelneRa.UI.Spinner
{
	/// <summary>
	/// Look of a wheel sector: Disabled when its reward can no longer be awarded.
	/// </summary>
	public enum WheelSectorState
	{
		Regular,
		Disabled
	}
}
