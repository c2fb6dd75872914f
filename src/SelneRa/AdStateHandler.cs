namespace SelneRa
{
	/// <summary>
	/// Callback an ad provider calls with the state of a requested ad; the sender is the provider's
	/// own object or null.
	/// </summary>
	public delegate void AdStateHandler(object inSender, AdState inState);
}
