using System;
using JsonFx.Json;

namespace SelneRa
{
	/// <summary>
	/// Account and service calls to the game server, posted to the URLs of ProductConfig. Every call
	/// carries the player's UUID; the handler gets the server's answer text.
	/// </summary>
	public static class WebService
	{
		/// <summary>
		/// Creates the guest account from the local save data; the answer is the account's save data.
		/// </summary>
		public static void InitGuest(WebServiceEventHandler inHandler, object inLocalData, object inUserData = null)
		{
			WebRequest request = Create(GetURL(c => c.InitGuest), inHandler, inUserData);
			request.AddData(ToText(inLocalData));
			request.Execute();
		}

		/// <summary>
		/// Syncs the local save data: "true" when the server keeps it, "false" on a problem, or the
		/// server's save data to use instead.
		/// </summary>
		public static void SyncGuest(WebServiceEventHandler inHandler, object inLocalData, object inUserData = null)
		{
			WebRequest request = Create(GetURL(c => c.SyncGuest), inHandler, inUserData);
			request.AddData(ToText(inLocalData));
			request.Execute();
		}

		/// <summary>
		/// Answers GeoInfo JSON, e.g. {"country":"US"}.
		/// </summary>
		public static void GetGeoInfo(WebServiceEventHandler inHandler, object inUserData = null)
		{
			Create(GetURL(c => c.GetGeoInfo), inHandler, inUserData).Execute();
		}

		/// <summary>
		/// Sends the purchase receipt for checking; only a COMPLETE answer means the purchase is valid.
		/// </summary>
		public static void IAPVerify(WebServiceEventHandler inHandler, string inVerificationJson, object inUserData = null)
		{
			WebRequest request = Create(GetURL(c => c.IAPVerify), inHandler, inUserData);
			request.pCanBeKilled = false;
			request.AddData(inVerificationJson);
			request.Execute();
		}

		/// <summary>
		/// Marks the player online; inFriendsJson is a JSON array of friend UUIDs, the answer those online.
		/// </summary>
		public static void ReportOnline(WebServiceEventHandler inHandler, string inFriendsJson, object inUserData = null)
		{
			WebRequest request = Create(GetURL(c => c.ReportOnline), inHandler, inUserData);
			request.AddData(inFriendsJson);
			request.Execute();
		}

		public static void ReportViolation(WebServiceEventHandler inHandler, string inViolationJson, object inUserData = null)
		{
			WebRequest request = Create(GetURL(c => c.ReportViolation), inHandler, inUserData);
			request.AddData(inViolationJson);
			request.Execute();
		}

		/// <summary>
		/// Answers a JSON array of ServerAwards waiting for the player.
		/// </summary>
		public static void GetAdminAwards(WebServiceEventHandler inHandler, object inUserData = null)
		{
			Create(GetURL(c => c.GetAdminAwards), inHandler, inUserData).Execute();
		}

		public static void DeleteAdminAward(WebServiceEventHandler inHandler, string inRewardID, object inUserData = null)
		{
			WebRequest request = Create(GetURL(c => c.DeleteAdminAward), inHandler, inUserData);
			request.pCanBeKilled = false;
			request.AddData(inRewardID);
			request.Execute();
		}

		/// <summary>
		/// The endpoint URL from the loaded ProductConfig; null (the call then fails) before it is loaded.
		/// </summary>
		internal static string GetURL(Func<ProductConfig, string> inEndpoint)
		{
			ProductConfig config = ProductConfig.pInstance;
			return (config != null) ? inEndpoint(config) : null;
		}

		internal static WebRequest Create(string inURL, WebServiceEventHandler inHandler, object inUserData)
		{
			WebRequest request = new WebRequest(inURL, inHandler, inUserData);
			request.AddUUID(Utilities.GetUUID());
			return request;
		}

		private static string ToText(object inData)
		{
			if (inData == null)
			{
				return string.Empty;
			}
			string text = inData as string;
			return (text != null) ? text : JsonWriter.Serialize(inData);
		}
	}
}
