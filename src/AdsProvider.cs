/// <summary>
/// Ad networks named in ads_data.xml.
/// </summary>
public enum AdsProvider
{
	Appodeal = 0,
	Domob,
	Fyber,
	Vungle
}
