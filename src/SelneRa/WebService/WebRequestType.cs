namespace SelneRa
{
	/// <summary>
	/// How a WebRequest sends its fields: as a posted form or in the query string.
	/// </summary>
	public enum WebRequestType
	{
		POST,
		GET
	}
}
