// Stand-in for the Unity engine: SystemLanguage, the device language enum.
namespace UnityEngine
{
	public enum SystemLanguage
	{
		English = 10,
		SerboCroatian = 31,
	}
}
