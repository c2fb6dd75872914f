// Stand-in for Google Play Games (GooglePlayGames.BasicApi): the client configuration and response codes.
namespace GooglePlayGames.BasicApi
{
	public enum ResponseStatus
	{
		Success = 1
	}

	public class PlayGamesClientConfiguration
	{
		public class Builder
		{
			public Builder EnableSavedGames()
			{
				return this;
			}

			public PlayGamesClientConfiguration Build()
			{
				return new PlayGamesClientConfiguration();
			}
		}
	}
}
