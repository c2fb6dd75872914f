/*
 * Static entry points for achievement web-service calls. Each takes a WebServiceEventHandler for
 * the reply and optional user data that is handed back with it. Only GetAchievementsConfig has a
 * body: it builds a POST to the achievement-config address from ProductConfig, carrying the device
 * UUID and the current language.
 */
using UnityEngine;
using JsonFx.Json;
using SelneRa.Notifications;


namespace SelneRa
{
	public static class WSAchievements
	{
		public static void SetAchievement(WebServiceEventHandler handler, int achievementID, int count, object inUserData = null)
		{
		}

		public static void SetAchievementClaimed(WebServiceEventHandler handler, int achievementID, object inUserData = null)
		{
		}

		public static void GetAchievements(WebServiceEventHandler handler, object inUserData = null)
		{
		}

		public static void GetAchievementsConfig(WebServiceEventHandler handler, object inUserData = null)
		{
			// The handler and user data given here are the ones the reply is delivered with.
			WebRequest request = new WebRequest(ProductConfig.pInstance.GetAchievementConfig, handler, inUserData);
			request.pCanBeKilled = false;
			request.AddUUID (Utilities.GetUUID ()); 
			request.AddData (Localization.language);
			request.Execute(WebRequestType.POST);

		}

		public static void GetRunningAchievements(WebServiceEventHandler handler, object inUserData = null)
		{
		}

		public static void ClearAchievement(WebServiceEventHandler handler, int achievementID, object inUserData = null)
		{
		}
	
	}
}
