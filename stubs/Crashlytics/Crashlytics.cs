// Stand-in for Fabric Crashlytics: the user and the key-values the game sets are kept in this process.
using System.Collections.Generic;

namespace Fabric.Crashlytics
{
	public static class Crashlytics
	{
		private static readonly Dictionary<string, string> mKeyValues = new Dictionary<string, string>();

		public static string UserIdentifier { get; private set; }

		public static string UserName { get; private set; }

		public static IDictionary<string, string> KeyValues
		{
			get { return mKeyValues; }
		}

		public static void SetKeyValue(string key, string value)
		{
			mKeyValues[key] = value;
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
