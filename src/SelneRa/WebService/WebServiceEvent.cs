namespace SelneRa
{
	/// <summary>
	/// What a web service handler is told: the answer arrived (COMPLETE, with the response text),
	/// the call failed (ERROR, with the error text) or it is still running (PROGRESS, no data).
	/// </summary>
	public enum WebServiceEvent
	{
		COMPLETE,
		ERROR,
		PROGRESS
	}
}

/// <summary>
/// Handler of a web service call. inUserData is the object the caller passed with the request.
/// </summary>
public delegate void WebServiceEventHandler(SelneRa.WebServiceEvent inEvent, string inData, object inUserData);
