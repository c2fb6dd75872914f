namespace SelneRa
{
	/// <summary>
	/// Gift calls. A gift goes out as GiftsData JSON and the server keeps it for its Receivers;
	/// GetGiftRequests answers a JSON array of the gifts sent to the player, DeleteGiftRequests takes
	/// gift IDs or sender UUIDs (one, or a JSON array) and answers "true" when any was removed.
	/// </summary>
	public static class WSGiftingSystem
	{
		/// <summary>
		/// extraData comes back to the handler as its user data.
		/// </summary>
		public static void SendGiftRequest(WebServiceEventHandler inHandler, string inGiftJson, object extraData = null)
		{
			WebRequest request = WebService.Create(WebService.GetURL(c => c.SendGiftRequests), inHandler, extraData);
			request.AddData(inGiftJson);
			request.Execute();
		}

		public static void GetGiftRequests(WebServiceEventHandler inHandler, object inUserData = null)
		{
			WebService.Create(WebService.GetURL(c => c.GetGiftRequests), inHandler, inUserData).Execute();
		}

		public static void DeleteGiftRequests(WebServiceEventHandler inHandler, string inIDsJson, object inUserData = null)
		{
			WebRequest request = WebService.Create(WebService.GetURL(c => c.DeleteGiftRequests), inHandler, inUserData);
			request.AddData(inIDsJson);
			request.Execute();
		}
	}
}
