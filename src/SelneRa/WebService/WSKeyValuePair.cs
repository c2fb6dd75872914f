namespace SelneRa
{
	/// <summary>
	/// Key-value pairs kept on the server for the player.
	/// </summary>
	public static class WSKeyValuePair
	{
		public static void Set(WebServiceEventHandler inHandler, string inKey, string inValue, object inUserData = null)
		{
			WebRequest request = WebService.Create(WebService.GetURL(c => c.KVPSet), inHandler, inUserData);
			request.AddData(inKey);
			request.AddData(inValue);
			request.Execute();
		}
	}
}
