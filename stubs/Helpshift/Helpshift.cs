// Stand-in for the Helpshift SDK: its config and the install, user and metadata the game hands it, kept in this process.
using System.Collections.Generic;

namespace Helpshift
{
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

		public bool Installed { get; private set; }
		public string ApiKey { get; private set; }
		public string DomainName { get; private set; }
		public string AppId { get; private set; }
		public Dictionary<string, object> InstallConfig { get; private set; }
		public string UserName { get; private set; }
		public string UserEmail { get; private set; }
		public string UserIdentifier { get; private set; }
		public Dictionary<string, object> MetaData { get; private set; }
		public int FAQsShown { get; private set; }
		public Dictionary<string, object> LastFAQsConfig { get; private set; }

		public void install(string apiKey, string domainName, string appId, Dictionary<string, object> config)
		{
			ApiKey = apiKey;
			DomainName = domainName;
			AppId = appId;
			InstallConfig = config != null ? new Dictionary<string, object>(config) : null;
			Installed = true;
		}

		public void setNameAndEmail(string userName, string email)
		{
			UserName = userName;
			UserEmail = email;
		}

		public void setUserIdentifier(string identifier)
		{
			UserIdentifier = identifier;
		}

		public void updateMetaData(Dictionary<string, object> metaData)
		{
			MetaData = metaData != null ? new Dictionary<string, object>(metaData) : null;
		}

		public void showFAQs(Dictionary<string, object> configMap)
		{
			LastFAQsConfig = configMap != null ? new Dictionary<string, object>(configMap) : null;
			FAQsShown++;
		}
	}
}
