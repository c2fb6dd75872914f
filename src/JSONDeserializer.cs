/// <summary>
/// Turns the game's small data objects into JSON text for UserData and PlayerPrefs, and back.
/// </summary>
public static class JSONDeserializer
{
	public static string Set<T>(T inObject)
	{
		return inObject == null ? string.Empty : inObject.ToJson();
	}

	public static T Get<T>(string inJson)
	{
		return inJson.FromJson<T>();
	}
}
