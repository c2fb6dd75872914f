/// <summary>
/// Where a tournament player's avatar picture was loaded from, so it is released the same way.
/// </summary>
public enum PicSource
{
	ResourceManager,
	FriendManager,
	AvPhotoManager
}
