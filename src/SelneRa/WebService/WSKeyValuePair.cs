namespace SelneRa
{
	/// <summary>
	/// Key-value pairs kept on the server for the player (KVPSet/KVPGet/KVPGetKeys/KVPDelete).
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

		/// <summary>
		/// COMPLETE with the stored value, ERROR when the key is not stored.
		/// </summary>
		public static void Get(WebServiceEventHandler inHandler, string inKey, object inUserData = null)
		{
			WebRequest request = WebService.Create(WebService.GetURL(c => c.KVPGet), inHandler, inUserData);
			request.AddData(inKey);
			request.Execute();
		}

		/// <summary>
		/// Answers a JSON array of the player's keys.
		/// </summary>
		public static void GetKeys(WebServiceEventHandler inHandler, object inUserData = null)
		{
			WebService.Create(WebService.GetURL(c => c.KVPGetKeys), inHandler, inUserData).Execute();
		}

		public static void Delete(WebServiceEventHandler inHandler, string inKey, object inUserData = null)
		{
			WebRequest request = WebService.Create(WebService.GetURL(c => c.KVPDelete), inHandler, inUserData);
			request.AddData(inKey);
			request.Execute();
		}
	}
}
