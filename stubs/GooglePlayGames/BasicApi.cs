// Stand-in for Google Play Games (GooglePlayGames.BasicApi): the client configuration and response codes.
namespace GooglePlayGames.BasicApi
{
	public enum ResponseStatus
	{
		Success = 1,
		SuccessWithStale = 2,
		LicenseCheckFailed = -1,
		InternalError = -2,
		NotAuthorized = -3,
		VersionUpdateRequired = -4,
		Timeout = -5
	}

	public class PlayGamesClientConfiguration
	{
		private PlayGamesClientConfiguration(bool enableSavedGames)
		{
			EnableSavedGames = enableSavedGames;
		}

		public bool EnableSavedGames { get; private set; }

		public class Builder
		{
			private bool mEnableSavedGames;

			public Builder EnableSavedGames()
			{
				mEnableSavedGames = true;
				return this;
			}

			public PlayGamesClientConfiguration Build()
			{
				return new PlayGamesClientConfiguration(mEnableSavedGames);
			}
		}
	}
}
