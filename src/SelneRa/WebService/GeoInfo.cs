namespace SelneRa
{
	/// <summary>
	/// Where the server places the player, read from the GetGeoInfo answer ({"country":"US"}).
	/// </summary>
	public class GeoInfo
	{
		public string country;

		private static GeoInfo mInstance = null;

		public static GeoInfo pInstance
		{
			get
			{
				return mInstance;
			}
			set
			{
				mInstance = value;
			}
		}
	}
}
