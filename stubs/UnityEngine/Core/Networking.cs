// Stand-in for the Unity engine: UnityEngine.Networking, which the game names in a using; nothing in it is called.
namespace UnityEngine.Networking
{
	public class UnityWebRequest
	{
	}
}
