// Stand-in for Fabric Crashlytics: the user the game sets is kept in this process; key-values are dropped.
namespace Fabric.Crashlytics
{
	public static class Crashlytics
	{
		public static string UserIdentifier { get; private set; }

		public static string UserName { get; private set; }

		public static void SetKeyValue(string key, string value)
		{
		}

		public static void SetUserIdentifier(string identifier)
		{
			UserIdentifier = identifier;
		}

		public static void SetUserName(string name)
		{
			UserName = name;
		}
	}
}
