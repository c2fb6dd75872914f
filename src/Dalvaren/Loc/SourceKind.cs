namespace Dalvaren.Loc
{
	/// <summary>
	/// Kind of asset a localized string was found in (SourceInfo).
	/// </summary>
	public enum SourceKind
	{
		Prefab
	}
}
