// Stand-in for the Helpshift SDK: its config. No help desk is here: install, user, metadata and FAQ calls do nothing.
using System.Collections.Generic;

namespace Helpshift
{
	/// <summary>
	/// Only lazily created singletons of the config and SDK classes exist here; the config
	/// properties start empty and no method reads them.
	/// </summary>
	public class HelpshiftConfig
	{
		private static HelpshiftConfig mInstance;

		public static HelpshiftConfig Instance
		{
			get
			{
				if (mInstance == null)
				{
					mInstance = new HelpshiftConfig();
				}
				return mInstance;
			}
		}

		public string ApiKey { get; set; } = string.Empty;

		public string DomainName { get; set; } = string.Empty;

		public string AndroidAppId { get; set; } = string.Empty;
	}

	public class HelpshiftSdk
	{
		private static HelpshiftSdk mInstance;

		public static HelpshiftSdk getInstance()
		{
			if (mInstance == null)
			{
				mInstance = new HelpshiftSdk();
			}
			return mInstance;
		}

		public void install(string apiKey, string domainName, string appId, Dictionary<string, object> config)
		{
		}

		public void setNameAndEmail(string userName, string email)
		{
		}

		public void setUserIdentifier(string identifier)
		{
		}

		public void updateMetaData(Dictionary<string, object> metaData)
		{
		}

		/// <summary>
		/// Opens nothing here, where the SDK shows its FAQ screen.
		/// </summary>
		public void showFAQs(Dictionary<string, object> configMap)
		{
		}
	}
}
