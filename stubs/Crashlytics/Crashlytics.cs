// Stand-in for Fabric Crashlytics: no crash reporter is here, so the user and key-values the game sets are dropped.
namespace Fabric.Crashlytics
{
	public static class Crashlytics
	{
		public static void SetKeyValue(string key, string value)
		{
		}

		public static void SetUserIdentifier(string identifier)
		{
		}

		public static void SetUserName(string name)
		{
		}
	}
}
