/// <summary>
/// Categories of avatar articles in the catalogue.
/// </summary>
public enum ArticleType
{
	skin = 0,
	face,
	hair,
	shirt,
	shorts,
	socks,
	shoes,
	ball
}
